/*
 * Answers questions about External Data files for the outline, property views and data
 * specification by reading bound data-model entities. Most helpers take a file entity, bind it to
 * ExternalLoadFileData through the current query context, follow its FileDataProperty to the
 * settings and read the columns from there; when a step does not bind, most return a neutral
 * answer (false, null, or true for checks that fail only on bad data). Column unit checks go
 * through ColumnQuantity, which maps a data type to the quantity of its unit and lets the
 * coordinate system decide whether Y is a length or an angle. Scale expressions are recognised by
 * ScaleExpression, and the result is written back as the Scale?Valid and Scale?ToolTip properties
 * through commands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.Commands.Standard;
using Melmedex.Core.DataModel;
using Melmedex.Core.FileManagement.Queries;
using Melmedex.Core.Locale;
using Melmedex.Core.Units;
using Melmedex.ExternalLoad.Common;
using Melmedex.ExternalLoad.Common.DataModel;
using Melmedex.ExternalLoad.Core.DataModel;

namespace Melmedex.ExternalLoad.Core
{
    /// <summary>Checks and lookups on External Data files for the outline, properties and data specification.</summary>
    public static class ExternalDataHelper
    {
        /// <summary>The load quantities a column can hold (when the file is not material field data).</summary>
        internal static readonly string[] LoadDataTypes =
        {
            "Temperature", "Pressure", "Heat Transfer Coefficient", "Heat Flux", "Heat Generation", "Heat Rate",
            "Thickness", "Displacement", "Force", "Velocity", "Stress", "Strain", "Body Force Density"
        };

        /// <summary>The other data types a column can hold.</summary>
        internal static readonly string[] GeometryDataTypes = { "Not Used", "X Coordinate", "Y Coordinate", "Z Coordinate", "Node ID", "Element ID" };

        /// <summary>
        /// The quantity whose units a column of the data type takes; null for types without a unit.
        /// Y Coordinate has a unit of its own only in a cylindrical system, where it is an angle.
        /// </summary>
        public static string GetQuantityType(string dataType)
        {
            // Y Coordinate always maps to Angle here, so callers that must treat Cartesian Y as a
            // length go through ColumnQuantity instead; "Strain", "Node ID" and "Not Used" reach
            // the default and give null.
            switch (dataType)
            {
                case "X Coordinate":
                case "Z Coordinate":
                case "Displacement":
                case "Thickness":
                    return "Length";
                case "Y Coordinate":
                    return "Angle";
                case "Body Force Density":
                    return "Specific Weight";
                case "Temperature":
                case "Pressure":
                case "Heat Transfer Coefficient":
                case "Heat Flux":
                case "Heat Generation":
                case "Heat Rate":
                case "Force":
                case "Velocity":
                case "Stress":
                    return dataType;
                default:
                    // Temperature is matched by the case above before this lookup; "Shear Angle"
                    // gives "Angle" here, and a null data type also lands here and gives null
                    // because the field variable check guards null.
                    return FieldVariableDataHelper.IsFieldVariableDataType(dataType) ? FieldVariableDataHelper.GetFieldVariableQuantityType(dataType) : null;
            }
        }

        /// <summary>The title of the data specification for one file: its location (and AXDT section).</summary>
        public static string GetTitle(DataReference fileData, DataReference fileDataProperty)
        {
            ExternalLoadFileDataProperty property = Bind<ExternalLoadFileDataProperty>(fileDataProperty);
            string title = Message.Format("File - {0}", GetLocation(fileData));
            if (property != null && property.FormatType == FormatType.AXDT)
            {
                // An empty SectionName is shown as the data section, the same default
                // ColumnsDataHelper applies when picking columns.
                title += " : " + Message.Format("Section Name") + " - " + (string.IsNullOrEmpty(property.SectionName) ? FileParsing.DataSectionName : property.SectionName);
            }
            return title;
        }

        public static bool IsMaterialFieldData(DataReference fileDataProperty) =>
            Bind<ExternalLoadFileDataProperty>(fileDataProperty)?.MaterialFieldData == true;

        /// <summary>True when the only supporting file is an .info file that exists.</summary>
        public static bool HasValidInfoSupportFile(DataReference fileData)
        {
            ExternalLoadFileDataProperty property = GetProperty(fileData);
            // Exactly one supporting file is required: with none, or with an .info file plus
            // another, the answer is false.
            if (property == null || property.SupportingFiles.Count != 1)
            {
                return false;
            }
            // If the support entity or its File does not bind, the location is null,
            // Path.GetExtension gives null and the check below is false.
            string location = GetFileLocation(Bind<ExternalLoadSupportFileData>(property.SupportingFiles[0])?.File);
            // The extension is compared ignoring case, so "trace.INFO" passes; File.Exists checks
            // the disk at the time of the call.
            return string.Equals(Path.GetExtension(location), ".info", StringComparison.OrdinalIgnoreCase) && File.Exists(location);
        }

        public static bool IsFileDataFromRepository(DataReference fileData)
        {
            DataReference file = Bind<ExternalLoadFileData>(fileData)?.File;
            // The file management query returns a property bag; the repository flag is read by its
            // property name and cast to bool.
            return file != null && (bool)GetFileEntityPropertiesQuery.InvokeAndWait(CurrentContext.AsQueryContext, file)[nameof(GetFileEntityPropertiesResult.IsRepositoryFile)];
        }

        public static bool IsCdbFormatType(DataReference fileData) => GetProperty(fileData)?.FormatType == FormatType.CDB;

        public static bool IsMaster(DataReference fileData) => Bind<ExternalLoadFileData>(fileData)?.Master == true;

        /// <summary>False when a unit stored for the file or one of its columns is not a unit of its quantity.</summary>
        public static bool EnsureUnitsAreWB2Valid(DataReference fileData)
        {
            ExternalLoadFileDataProperty property = GetProperty(fileData);
            if (property == null)
            {
                return true;
            }
            // File-level units: the length unit and origin offsets are lengths, the three rotation
            // units are angles.
            List<(string Quantity, string Unit)> units = new List<(string, string)>
            {
                ("Length", property.LengthUnit), ("Length", property.OriginXUnit), ("Length", property.OriginYUnit), ("Length", property.OriginZUnit),
                ("Angle", property.ThetaXYUnit), ("Angle", property.ThetaYZUnit), ("Angle", property.ThetaZXUnit)
            };
            // Columns go through ColumnQuantity, so in a Cartesian system a Y Coordinate unit is
            // checked against Length, not Angle.
            units.AddRange(Columns(property).Select(c => (ColumnQuantity(c.DataType, property.CoordinateSystemType), c.Unit)));
            // An empty unit or a null quantity passes. Example: a "Strain" column with any unit
            // passes (quantity null); a cylindrical Y column with a length unit fails, as that
            // unit is not among the Angle units.
            return units.All(u => string.IsNullOrEmpty(u.Unit) || u.Quantity == null || UnitsManager.GetQuantityUnits(u.Quantity).Contains(u.Unit));
        }

        /// <summary>Coord and Surface trace files need a supporting .info file.</summary>
        public static bool IsTraceFileFormatWithSupportFile(DataReference fileData)
        {
            FormatType? format = GetProperty(fileData)?.FormatType;
            // A file that does not bind gives a null format, which equals neither value, so the
            // answer is false.
            return format == FormatType.Coord || format == FormatType.Surface;
        }

        public static bool HasSupportFile(DataReference fileData) => CommonHelper.HasSupportFile(fileData);

        public static bool IsTraceFileFormatType(DataReference fileData)
        {
            ExternalLoadFileDataProperty property = GetProperty(fileData);
            return property != null && OutputFormatTypeLists.TraceFileDataTypes.Contains(property.FormatType);
        }

        public static void UpdateScaleXExpressionStatus(DataReference fileDataProperty) => UpdateScaleExpressionStatus(fileDataProperty, "ScaleX");

        public static void UpdateScaleYExpressionStatus(DataReference fileDataProperty) => UpdateScaleExpressionStatus(fileDataProperty, "ScaleY");

        public static void UpdateScaleZExpressionStatus(DataReference fileDataProperty) => UpdateScaleExpressionStatus(fileDataProperty, "ScaleZ");

        /// <summary>
        /// Writes Scale?Valid and Scale?ToolTip for the stored expression: valid when it is a constant or
        /// a function of X, Y and Z.
        /// </summary>
        private static void UpdateScaleExpressionStatus(DataReference fileDataProperty, string scaleProperty)
        {
            ICommandContext context = CurrentContext.AsCommandContext;
            // The expression is read by reflection, so scaleProperty must be a property name of
            // ExternalLoadFileDataProperty, and the "Valid" and "ToolTip" suffixes below must name
            // its sibling properties (ScaleX → ScaleXValid, ScaleXToolTip).
            string expression = (string)typeof(ExternalLoadFileDataProperty).GetProperty(scaleProperty).GetValue(context.Project.Bind<ExternalLoadFileDataProperty>(fileDataProperty));
            bool valid = ScaleExpression.IsValid(expression);
            // A valid expression clears any earlier tooltip by writing an empty string.
            string toolTip = valid ? string.Empty : Message.Format("'{0}' is not a valid expression. Enter a constant value or a function of the spatial coordinates (X, Y, Z).", expression);
            SetEntityPropertyCommand.InvokeAndWait(context, fileDataProperty, scaleProperty + "Valid", valid);
            SetEntityPropertyCommand.InvokeAndWait(context, fileDataProperty, scaleProperty + "ToolTip", toolTip);
        }

        /// <summary>The quantity of a column's unit in the file's coordinate system (Y is a length unless cylindrical).</summary>
        internal static string ColumnQuantity(string dataType, CoordinateSystemType coordinateSystem) =>
            dataType == "Y Coordinate" && coordinateSystem == CoordinateSystemType.Cartesian ? "Length" : GetQuantityType(dataType);

        /// <summary>
        /// References that do not bind are dropped, so the list keeps column order but can be
        /// shorter than ColumnsData.
        /// </summary>
        internal static List<ExternalLoadColumnData> Columns(ExternalLoadFileDataProperty property) =>
            property.ColumnsData.Select(Bind<ExternalLoadColumnData>).Where(c => c != null).ToList();

        internal static string GetLocation(DataReference fileData) => GetFileLocation(Bind<ExternalLoadFileData>(fileData)?.File);

        /// <summary>
        /// The path is the host file entity's "Location" property.
        /// </summary>
        internal static string GetFileLocation(DataReference file) =>
            file == null ? null : Melmedex.Addins.Infrastructure.StaticHelpers.DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, file, "Location");

        /// <summary>
        /// Two binds in turn: the file entity to its data, then its FileDataProperty reference; a
        /// null at either step gives null.
        /// </summary>
        internal static ExternalLoadFileDataProperty GetProperty(DataReference fileData) =>
            Bind<ExternalLoadFileDataProperty>(Bind<ExternalLoadFileData>(fileData)?.FileDataProperty);

        internal static T Bind<T>(DataReference reference) where T : class => CurrentContext.AsQueryContext.Project.Bind<T>(reference);
    }

    /// <summary>Checks on AXDT files, whose columns name their quantity and unit.</summary>
    public static class AXDTFormatHelper
    {
        public static bool IsUnitValidForQuantityType(string quantityType, string unit) =>
            UnitsManager.GetQuantityUnits(quantityType).Contains(unit);

        public static bool IsAXDTFormatType(DataReference fileData) => ExternalDataHelper.GetProperty(fileData)?.FormatType == FormatType.AXDT;

        /// <summary>True when every column has a known data type and, where it takes one, a unit of its quantity.</summary>
        public static bool IsAXDTValid(DataReference fileData)
        {
            ExternalLoadFileDataProperty property = ExternalDataHelper.GetProperty(fileData);
            // An empty column list passes All, so a file with no columns counts as valid; a column
            // still typed "Unknown" fails.
            return property != null && ExternalDataHelper.Columns(property).All(c =>
            {
                string quantity = ExternalDataHelper.ColumnQuantity(c.DataType, property.CoordinateSystemType);
                // Unlike EnsureUnitsAreWB2Valid, an empty unit fails here when the data type takes
                // a quantity.
                return c.DataType != "Unknown" && (quantity == null || IsUnitValidForQuantityType(quantity, c.Unit));
            });
        }

        /// <summary>True when the coordinate columns that are lengths all have the same unit.</summary>
        public static bool AXDTUnitsHaveSameCoordinates(DataReference fileData)
        {
            ExternalLoadFileDataProperty property = ExternalDataHelper.GetProperty(fileData);
            // Only coordinate columns whose quantity is Length count, so a cylindrical Y angle is
            // left out. Example: cylindrical X "m", Y "deg", Z "m" gives one distinct unit → true;
            // Cartesian X "m", Y "mm" gives two → false; no coordinate columns gives zero → true.
            return property == null || ExternalDataHelper.Columns(property)
                .Where(c => c.DataType.EndsWith(" Coordinate", StringComparison.Ordinal) && ExternalDataHelper.ColumnQuantity(c.DataType, property.CoordinateSystemType) == "Length")
                .Select(c => c.Unit).Distinct().Count() <= 1;
        }
    }

    /// <summary>The columns of one AXDT section.</summary>
    public static class ColumnsDataHelper
    {
        /// <summary>The columns of the section ("Face Data"; any other name means "Data"), in column order.</summary>
        public static List<DataReference> GetColumnsData(List<DataReference> columnsData, string sectionName)
        {
            // Any name other than the face data name, including empty, selects the data section;
            // columns that do not bind are dropped by the null-conditional.
            string section = sectionName == FileParsing.FaceDataSectionName ? FileParsing.FaceDataSectionName : FileParsing.DataSectionName;
            return columnsData.Where(c => ExternalDataHelper.Bind<ExternalLoadColumnData>(c)?.SectionName == section).ToList();
        }

        public static int GetColumnsDataCount(List<DataReference> columnsData, string sectionName) => GetColumnsData(columnsData, sectionName).Count;
    }

    /// <summary>The field variables of material field data: data type → quantity of its unit.</summary>
    public static class FieldVariableDataHelper
    {
        public static readonly IReadOnlyDictionary<string, string> FieldVariableColl = new Dictionary<string, string>
        {
            { "Temperature", "Temperature" },
            { "Shear Angle", "Angle" }
        };

        public static bool IsFieldVariableDataType(string dataType) => dataType != null && FieldVariableColl.ContainsKey(dataType);

        /// <summary>
        /// The indexer throws for a type not in the table, so callers check IsFieldVariableDataType
        /// first, as GetQuantityType does.
        /// </summary>
        public static string GetFieldVariableQuantityType(string dataType) => FieldVariableColl[dataType];
    }

    /// <summary>
    /// Checks scale expressions: numbers, X, Y and Z, + - * / ^, parentheses and the functions sin,
    /// cos, tan, asin, acos, atan, exp, ln, log, sqrt and abs.
    /// </summary>
    internal class ScaleExpression
    {
        /// <summary>
        /// Names are lowercased before lookup, so "SIN(x)" and "Sqrt(X)" are accepted.
        /// </summary>
        private static readonly string[] Functions = { "sin", "cos", "tan", "asin", "acos", "atan", "exp", "ln", "log", "sqrt", "abs" };
        private readonly string text;
        /// <summary>
        /// Cursor into text shared by all rule methods; each advances it past what it accepts, and
        /// there is no backtracking.
        /// </summary>
        private int position;

        private ScaleExpression(string text) { this.text = text; }

        internal static bool IsValid(string expression)
        {
            // A blank or null expression is invalid, so clearing a scale field marks it invalid.
            if (string.IsNullOrWhiteSpace(expression))
            {
                return false;
            }
            ScaleExpression parser = new ScaleExpression(expression);
            // The whole text must be consumed: "2*x )" parses "2*x", then Next returns ')' and the
            // result is false; "2x" fails the same way.
            return parser.Sum() && parser.Next() == '\0';
        }

        private char Next()
        {
            // Next only skips whitespace and peeks; callers advance past the returned character
            // themselves, so calling it twice in a loop test is harmless.
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
            return position < text.Length ? text[position] : '\0';
        }

        private bool Sum()
        {
            // A sum is one or more products joined by + or -.
            if (!Product())
            {
                return false;
            }
            while (Next() == '+' || Next() == '-')
            {
                position++;
                if (!Product())
                {
                    return false;
                }
            }
            return true;
        }

        private bool Product()
        {
            if (!Power())
            {
                return false;
            }
            while (Next() == '*' || Next() == '/')
            {
                position++;
                if (!Power())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Right recursion after ^ accepts chains of any length, such as "x^2^3"; only validity is
        /// decided, nothing is evaluated.
        /// </summary>
        private bool Power()
        {
            if (!Unary())
            {
                return false;
            }
            // Signs are taken in Unary before ^ is seen, so "-x^2" is accepted as the sign applied
            // to x followed by ^2.
            if (Next() == '^')
            {
                position++;
                return Power();
            }
            return true;
        }

        private bool Unary()
        {
            char c = Next();
            // Signs may repeat: "--3" and "+-x" are accepted.
            if (c == '+' || c == '-')
            {
                position++;
                return Unary();
            }
            if (c == '(')
            {
                position++;
                // A parenthesised sum needs its closing bracket: "(x+1" fails at Expect.
                return Sum() && Expect(')');
            }
            // Digits and dots are taken greedily and the slice is then parsed, so "1.2.3" is
            // scanned whole and rejected by TryParse, while ".5" is accepted.
            if (char.IsDigit(c) || c == '.')
            {
                int start = position;
                while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.'))
                {
                    position++;
                }
                // An e or E right after the digits is taken as an exponent with optional sign:
                // "1e-3" parses, "3e" leaves the slice "3e" and fails.
                if (position < text.Length && char.ToUpperInvariant(text[position]) == 'E')
                {
                    position++;
                    if (position < text.Length && (text[position] == '+' || text[position] == '-'))
                    {
                        position++;
                    }
                    while (position < text.Length && char.IsDigit(text[position]))
                    {
                        position++;
                    }
                }
                // Invariant culture makes '.' the only decimal mark; "1,5" parses "1" and then
                // fails on the leftover ','.
                return double.TryParse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out _);
            }
            if (char.IsLetter(c))
            {
                int start = position;
                // Only letters are taken, so a name ends at the first digit or bracket.
                while (position < text.Length && char.IsLetter(text[position]))
                {
                    position++;
                }
                string name = text.Substring(start, position - start).ToLowerInvariant();
                if (name == "x" || name == "y" || name == "z")
                {
                    return true;
                }
                // A function needs brackets around a full sum: "sin x" and unknown names such as
                // "pi" fail.
                return Functions.Contains(name) && Expect('(') && Sum() && Expect(')');
            }
            // Anything else here, such as an operator with no operand or the end of the text,
            // makes the expression invalid.
            return false;
        }

        private bool Expect(char c)
        {
            // The position moves only on a match, so a failed Expect leaves the cursor at the
            // character it did not expect.
            if (Next() != c)
            {
                return false;
            }
            position++;
            return true;
        }
    }
}
