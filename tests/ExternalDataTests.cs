using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Services;
using Melmedex.ExternalLoad.Common;
using Melmedex.ExternalLoad.Core;
using Melmedex.ExternalLoad.Core.Commands;
using Melmedex.ExternalLoad.Core.DataModel;
using Melmedex.ExternalLoad.Example;
using Melmedex.ProjectSchematic;
using Xunit;

namespace Melmedex.ExternalLoad.Tests
{
    /// <summary>The example's host session with an External Data system "Loads" open, and a temp folder for files.</summary>
    internal sealed class LoadSession : IDisposable
    {
        /// <summary>
        /// The host session lives as long as this object; every Run goes through it, and Dispose
        /// disposes it.
        /// </summary>
        private readonly HostSession host = new HostSession();

        /// <summary>
        /// The system must be loaded before "edit A" runs, because Container later looks up the
        /// container by that same name "A".
        /// </summary>
        public LoadSession()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each session gets its own
            // folder such as el- followed by those digits.
            Folder = Path.Combine(Path.GetTempPath(), "el-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            host.Run("system load Loads");
            host.Run("edit A");
        }

        /// <summary>
        /// Everything written here, including design point subfolders, is deleted recursively in
        /// Dispose.
        /// </summary>
        public string Folder { get; }

        /// <summary>
        /// Returns the host's shown text: an empty string means a command was accepted, and
        /// "refused\n" or an "error: ..." line means it was not.
        /// </summary>
        public string Run(string line) => host.Run(line);

        /// <summary>
        /// The name may include a subfolder, such as dp0/old.csv, but that subfolder must already
        /// exist, because File.WriteAllText does not create directories.
        /// </summary>
        public string Write(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Writes a file and types its path into the outline's new row.</summary>
        public string AddFile(string name, string text)
        {
            string path = Write(name, text);
            // The add row is found by its prompt text rather than by a fixed index, because it
            // moves down as files are added; an empty reply confirms the path was accepted.
            Assert.Equal(string.Empty, Run($"set Data {Row(Run("show Data"), "Click here to add a file")} -1 {path}"));
            return path;
        }

        /// <summary>
        /// This is read from the static current context on every use, so it follows whatever the
        /// host has made current.
        /// </summary>
        public ICommandContext Context => CurrentContext.AsCommandContext;
        public Project Project => Context.Project;
        /// <summary>
        /// The container is looked up by name on each access rather than cached.
        /// </summary>
        public DataContainerReference Container => SchematicHost.FindContainer("A");

        /// <summary>Writes a file and adds it with the core command.</summary>
        public DataReference Add(string name, string text) => AddDataFile.InvokeAndWait(Context, Container, Write(name, text));

        /// <summary>
        /// The file's settings sit in a separate property object reached through FileDataProperty;
        /// Property and Columns both bind from this reference, and Columns keeps the order of
        /// ColumnsData.
        /// </summary>
        public DataReference PropertyRef(DataReference fileData) => Project.Bind<ExternalLoadFileData>(fileData).FileDataProperty;
        public ExternalLoadFileDataProperty Property(DataReference fileData) => Project.Bind<ExternalLoadFileDataProperty>(PropertyRef(fileData));
        public List<ExternalLoadColumnData> Columns(DataReference fileData) =>
            Property(fileData).ColumnsData.Select(c => Project.Bind<ExternalLoadColumnData>(c)).ToList();

        /// <summary>Types a value into the value cell of a Property view row found by its label.</summary>
        public string SetProperty(string label, string value, int column = 1) =>
            Run($"set Property {Row(Run("show Property"), label + "*")} {column} {value}");

        /// <summary>The index of the first shown row containing the text.</summary>
        public static int Row(string shown, string text) => Index(shown, @"^\s+(\d+): (.*)$", text);

        /// <summary>The number of the first menu entry containing the text.</summary>
        public static int Entry(string menu, string text) => Index(menu, @"^\s*(\d+)\. (.*)$", text);

        /// <summary>The shown line of a row.</summary>
        public static string Line(string shown, int row) => shown.Split('\n').First(l => l.TrimStart().StartsWith(row + ": "));

        private static int Index(string shown, string pattern, string text)
        {
            // Only the text after the number is searched, so a number can never match the search
            // text.
            foreach (string line in shown.Split('\n'))
            {
                Match match = Regex.Match(line, pattern);
                if (match.Success && match.Groups[2].Value.Contains(text))
                {
                    return int.Parse(match.Groups[1].Value);
                }
            }
            // The failure message carries the whole shown text, so a failed lookup shows what was
            // on screen.
            throw new Xunit.Sdk.XunitException($"no '{text}' in\n{shown}");
        }

        /// <summary>
        /// The host is disposed before its folder is deleted.
        /// </summary>
        public void Dispose()
        {
            host.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>The jobs of the External Data screens, from the example, then the rules the core rests on.</summary>
    public class ExternalDataTests
    {
        [Fact]
        public void TypedPathsAddFilesWithUniqueIdentifiersAndAMissingFileTurnsRed()
        {
            using LoadSession session = new LoadSession();
            // Each file added through the outline gets the next free identifier: File1 here, then
            // File2.
            string a = session.AddFile("a.csv", "1,2\n");
            string b = session.AddFile("b.csv", "3,4\n");
            // Typing the path of a file that does not exist into the add row is refused, and the
            // outline stays as it was.
            Assert.Equal("refused\n", session.Run($"set Data 2 -1 {Path.Combine(session.Folder, "none.csv")}"));
            string shown = session.Run("show Data");
            // The trailing space after the path and the bars around the identifier tie each check
            // to the right cell.
            Assert.Contains($"{a} ", LoadSession.Line(shown, 0));
            Assert.Contains("| File1 |", LoadSession.Line(shown, 0));
            Assert.Contains($"{b} ", LoadSession.Line(shown, 1));
            Assert.Contains("| File2 |", LoadSession.Line(shown, 1));
            Assert.Contains("Click here to add a file", LoadSession.Line(shown, 2));

            // A file of another design point's folder is refused, as a new file or over a file.
            DesignPointService.ProjectDirectory = session.Folder;
            session.Run("designpoint");
            Directory.CreateDirectory(DesignPointService.GetDesignPointDirectory("dp0"));
            // This write into dp0 under the session folder only succeeds because that directory
            // was just created, so the test relies on the dp0 design point directory resolving
            // there.
            string old = session.Write(Path.Combine("dp0", "old.csv"), "5,6\n");
            // A file from another design point is refused both in the add row and when typed over
            // the existing file in row 0.
            Assert.StartsWith("error: Files from non-current design point locations", session.Run($"set Data 2 -1 {old}"));
            Assert.StartsWith("error: Files from non-current design point locations", session.Run($"set Data 0 -1 {old}"));
            // The refused attempts leave the shown outline exactly as it was before them.
            Assert.Equal(shown, session.Run("show Data"));

            // After b.csv is deleted, editing row 0's description makes the host redraw, and the
            // row for the missing file is then shown in red.
            File.Delete(b);
            session.Run("set Data 0 3 redraw");
            Assert.Contains("(red)", LoadSession.Line(session.Run("show Data"), 1));
            // A missing file also puts the schematic cell into AttentionRequired.
            Assert.Contains("AttentionRequired", session.Run("show schematic"));
        }

        [Fact]
        public void OutlineEditsIdentifierMasterAndDescriptionAndRefusesADuplicateIdentifier()
        {
            using LoadSession session = new LoadSession();
            session.AddFile("a.csv", "1,2\n");
            session.AddFile("b.csv", "3,4\n");
            // Row 1 cannot take File1 because row 0 already has it; in this outline, column 1 is
            // the identifier, 2 the master flag and 3 the description.
            Assert.Equal("refused\n", session.Run("set Data 1 1 File1"));
            session.Run("set Data 1 1 Second");
            session.Run("set Data 1 2 True");
            session.Run("set Data 1 3 the second file");
            Assert.Contains("| Second | True | the second file", LoadSession.Line(session.Run("show Data"), 1));

            // Sorting by the Master column puts the master file first.
            ((Melmedex.UI.Views.TableView)Melmedex.UI.UIManager.Instance.GetActiveWorkspace().GetView("Data")).Sort(2, true);
            Assert.Contains("| Second | True |", LoadSession.Line(session.Run("show Data"), 0));
        }

        [Fact]
        public void TraceFileGetsTheInfoFileBesideItOrAsksForOne()
        {
            using LoadSession session = new LoadSession();
            // The info file is written before the trace file is added, so it is found beside
            // t.coord when that file is added.
            string info = session.Write("t.info", "info");
            session.AddFile("t.coord", "1 2 3\n");
            session.AddFile("u.surface", "1 2 3\n");
            string shown = session.Run("show Data");
            // The found info file is shown as its own row, directly under its trace file, with the
            // next identifier File2.
            Assert.Contains($"{info} ", LoadSession.Line(shown, 1));
            Assert.Contains("| File2 |", LoadSession.Line(shown, 1));
            // u.surface has no u.info beside it, so a prompt row asking for a supporting file
            // follows it.
            Assert.Contains("Click here to add a supporting file", LoadSession.Line(shown, 3));
            Assert.Contains("Geometry Trace files require a supporting file", LoadSession.Line(shown, 3));
        }

        [Fact]
        public void PropertiesOfTwoSelectedFilesAreShownTogetherAndWrittenToBoth()
        {
            using LoadSession session = new LoadSession();
            // The first line of a.csv holds semicolons and the second holds commas, so the
            // delimiter and start line together decide its columns.
            session.AddFile("a.csv", "x;y;z\n1,2,3\n");
            session.AddFile("b.csv", "1;2\n3,4\n");
            session.Run("select Data 0");
            // Start line and material field are changed on the first file only, so the two files
            // differ on these settings.
            session.SetProperty("Start Import At Line", "2");
            session.SetProperty("Material Field Data", "True");
            session.Run("select Data 0,1");
            string mixed = session.Run("show Property");
            // With both files selected, a setting they disagree on is shown with an empty value
            // cell.
            Assert.Contains("Start Import At Line* |  |", mixed);
            Assert.Contains("Material Field Data* |  |", mixed);

            foreach ((string label, string value) in new[] { ("Delimiter Type", "Semicolon"), ("Start Import At Line", "1"), ("Dimension", "2D"),
                ("Length Unit", "mm"), ("Coordinate System Type", "Cylindrical"), ("Origin X", "5"), ("Theta XY", "180") })
            {
                // With both files selected, each typed value is accepted with no output and
                // written to both files.
                Assert.Equal(string.Empty, session.SetProperty(label, value));
            }
            // Changing the unit cell converts the value: 180 degrees becomes π radians, shown as
            // 3.14159265358979.
            session.SetProperty("Theta XY", "radian", 2);
            session.SetProperty("X Coordinate", "2*");
            string shown = session.Run("show Property");
            foreach (string row in new[] { "Delimiter Type* | Semicolon", "Start Import At Line* | 1 |", "Dimension* | 2D", "Length Unit* | mm",
                "Coordinate System Type* | Cylindrical", "Origin X* | 5 | m", "Theta XY* | 3.14159265358979 | radian" })
            {
                Assert.Contains(row, shown);
            }
            // An invalid expression is kept in its row together with a message, rather than being
            // refused.
            Assert.Contains("'2*' is not a valid expression", LoadSession.Line(shown, LoadSession.Row(shown, "X Coordinate*")));
            session.Run("units MetricMM");
            session.Run("units display");
            // Under MetricMM with display units on, the 5 m origin is shown as 5000 mm.
            Assert.Contains("Origin X* | 5000 | mm", session.Run("show Property"));

            session.Run("select Data 0");
            string columns = session.Run("show TabularDataView");
            Assert.Contains("3: C*", columns);
            session.Run("set TabularDataView 2 1 Y Coordinate");
            // In the cylindrical system a Y coordinate is an angle, so the column gets the unit
            // degree.
            Assert.Contains("2: B* | Y Coordinate | degree |", session.Run("show TabularDataView"));

            // An AXDT file selected with a file of another format shows no columns.
            session.AddFile("p.axdt", "Data\nTemperature [C]\n1\n");
            session.Run("select Data 0,2");
            // Mixing an AXDT file with a file of another format replaces the column table with
            // this single message line.
            Assert.Equal("TabularDataView: File - AXDT Format Type with other Format Type(s) - Data will not be shown\n", session.Run("show TabularDataView"));
        }

        [Fact]
        public void DataSpecificationSetsDataTypeUnitAndIdentifierAndRefusesEmptyOrDuplicateIdentifiers()
        {
            using LoadSession session = new LoadSession();
            session.AddFile("a.csv", "1,2\n");
            session.Run("select Data 0");
            // A new column starts with the data type Unknown.
            Assert.Contains("2: B* | Unknown", session.Run("show TabularDataView"));
            session.Run("set TabularDataView 1 1 Temperature");
            session.Run("set TabularDataView 1 2 K");
            session.Run("set TabularDataView 2 1 Pressure");
            // "temperature1" differs from column 1's Temperature1 only in case and is still
            // refused, so identifiers are compared without regard to case.
            Assert.Equal("refused\n", session.Run("set TabularDataView 2 3 temperature1"));
            // An empty identifier is refused too.
            Assert.Equal("refused\n", session.Run("set TabularDataView 2 3"));
            session.Run("set TabularDataView 2 3 P");
            string shown = session.Run("show TabularDataView");
            // Each row shows the column's name, data type, unit, identifier and the file-qualified
            // identifier; Pressure gets its default unit Pa with no unit typed.
            Assert.Contains("1: A* | Temperature | K | Temperature1 | File1:Temperature1*", shown);
            Assert.Contains("2: B* | Pressure | Pa | P | File1:P*", shown);
        }

        [Fact]
        public void DataSpecificationMenuSetsTheDataTypeOrUnitOfEverySelectedColumn()
        {
            using LoadSession session = new LoadSession();
            session.AddFile("a.csv", "1,2,3\n");
            session.Run("select Data 0");
            session.Run("select TabularDataView 1,2");
            string menu = session.Run("menu TabularDataView");
            // With the default settings the data type menu offers Z Coordinate but not Velocity,
            // and offers no unit entries while the data type is Unknown.
            Assert.Contains("Z Coordinate", menu);
            Assert.DoesNotContain("Velocity", menu);
            Assert.DoesNotContain("Set Unit To", menu);

            // After the file is switched to 2D and beta options are turned on, the selection is
            // made again before the menu is read.
            session.SetProperty("Dimension", "2D");
            session.Run("pref ShowBetaOptions true");
            session.Run("select TabularDataView 1,2");
            menu = session.Run("menu TabularDataView");
            Assert.DoesNotContain("Z Coordinate", menu);
            Assert.Contains("Velocity", menu);
            session.Run($"click {LoadSession.Entry(menu, "Temperature")}");

            session.Run("select TabularDataView 1,2");
            menu = session.Run("menu TabularDataView");
            // The menu is cut at "Set Unit To", so the search finds the unit entry K and not an
            // earlier entry that contains that letter.
            session.Run($"click {LoadSession.Entry(menu.Substring(menu.IndexOf("Set Unit To")), "K")}");
            string shown = session.Run("show TabularDataView");
            Assert.Contains("1: A* | Temperature | K |", shown);
            Assert.Contains("2: B* | Temperature | K |", shown);
            // The unselected third column keeps its Unknown data type.
            Assert.Contains("3: C* | Unknown |", shown);
        }

        [Fact]
        public void NewSetupGetsItsDataWithAnEmptyFileList()
        {
            using LoadSession setup = new LoadSession();
            DataReference data = Melmedex.ExternalLoad.Core.Addin.GetExternalLoadDataReferenceFromContainerByType("ExternalLoadData", setup.Context, setup.Container);
            // A freshly set up system already has its ExternalLoadData, with no files in it.
            Assert.Empty(setup.Project.Bind<ExternalLoadData>(data).FilesData);
            DataContainerReference model = setup.Project.CreateContainer(Melmedex.ExternalLoad.Core.Addin.ExternalModelSetup);
            // Creating an external model setup container creates exactly one ExternalModelData
            // inside it.
            Assert.Single(setup.Project.GetDataReferencesByType(model, "ExternalModelData"));
        }

        [Theory]
        [InlineData("part.axdt", FormatType.AXDT)]
        [InlineData("part.CDB", FormatType.MAPDLCDB)]
        [InlineData("trace.coord", FormatType.Coord)]
        [InlineData("loads.txt", FormatType.Delimited)]
        public void FormatComesFromTheExtension(string name, FormatType expected)
        {
            using LoadSession setup = new LoadSession();
            // The file contents are the same in every case, so only the extension decides the
            // format; ".CDB" shows the match ignores case.
            Assert.Equal(expected, setup.Property(setup.Add(name, "1,2\n")).FormatType);
        }

        [Fact]
        public void IdentifiersStayUniqueOverFilesAndSupportingFiles()
        {
            using LoadSession setup = new LoadSession();
            DataReference first = setup.Add("a.csv", "1,2\n");
            // A supporting file takes identifiers from the same sequence as files, so it gets
            // File2.
            DataReference support = InsertSupportFile.InvokeAndWait(setup.Context, setup.Container, first, setup.Write("a.info", "info"));
            Assert.Equal("File2", setup.Project.Bind<ExternalLoadSupportFileData>(support).FileIdentifier);
            // Set directly, the lower-case "file2" still holds File2, so the next file gets File3.
            SetEntityProperty(support, "FileIdentifier", "file2");
            DataReference second = setup.Add("b.csv", "1,2\n");
            Assert.Equal("File3", setup.Property(second).FileIdentifier);
        }

        [Fact]
        public void DelimitedColumnsAreTheValuesOfTheStartLineAndKeepTheirSettingsWhenReadAgain()
        {
            using LoadSession setup = new LoadSession();
            DataReference file = setup.Add("a.csv", "x;y;z\n1,2,3,4\n");
            Assert.Single(setup.Columns(file));
            SetColumnDataType.InvokeAndWait(setup.Context, setup.PropertyRef(file), setup.Property(file).ColumnsData[0], "Temperature");

            SetStartImportAtLine.InvokeAndWait(setup.Context, file, setup.PropertyRef(file), 2);
            List<ExternalLoadColumnData> columns = setup.Columns(file);
            Assert.Equal(4, columns.Count);
            Assert.Equal("Temperature", columns[0].DataType);
            Assert.Equal("Unknown", columns[3].DataType);

            // A user-defined delimiter left empty gives no columns at all.
            SetDelimiterType.InvokeAndWait(setup.Context, file, setup.PropertyRef(file), DelimiterType.UserDefined, string.Empty);
            Assert.Empty(setup.Columns(file));
            // Splitting "1,2,3,4" on the character 3 gives "1,2," and ",4", so two columns.
            SetDelimiterCharacter.InvokeAndWait(setup.Context, file, setup.PropertyRef(file), "3");
            Assert.Equal(2, setup.Columns(file).Count);
        }

        [Fact]
        public void UserDefinedColumnsAreTheFieldsOfTheFormatString()
        {
            using LoadSession setup = new LoadSession();
            DataReference file = setup.Add("a.dat", "   1  2.50  3.75\n");
            // Switching to a user-defined format with no format string yet gives no columns.
            SetFormatType.InvokeAndWait(setup.Context, file, setup.PropertyRef(file), FormatType.UserDefinedFormat);
            Assert.Empty(setup.Columns(file));
            // In Fortran-style notation, I4 is one field, 2X skips two characters and 2F5.2 is two
            // fields, so three columns; "F5" yields none.
            SetFormatString.InvokeAndWait(setup.Context, setup.PropertyRef(file), "I4,2X,2F5.2");
            Assert.Equal(3, setup.Columns(file).Count);
            SetFormatString.InvokeAndWait(setup.Context, setup.PropertyRef(file), "F5");
            Assert.Empty(setup.Columns(file));
        }

        [Fact]
        public void AxdtColumnsComeFromEachSectionWithTheirDataTypeAndUnit()
        {
            using LoadSession setup = new LoadSession();
            DataReference file = setup.Add("p.axdt",
                "# sample\nData\nX Coordinate [mm], Y Coordinate [mm], Temperature [C], Colour [K]\n0, 0, 20, 1\n\nFace Data\nX Coordinate [mm], Pressure [bar]\n1, 2\n");
            ExternalLoadFileDataProperty property = setup.Property(file);
            Assert.Equal(2, property.AxdtDataSection);
            Assert.Equal(6, property.AxdtFaceDataSection);

            // An empty section name selects the Data section's columns; "Face Data" selects that
            // section's columns.
            List<DataReference> data = ColumnsDataHelper.GetColumnsData(property.ColumnsData, string.Empty);
            List<DataReference> face = ColumnsDataHelper.GetColumnsData(property.ColumnsData, "Face Data");
            Assert.Equal(4, data.Count);
            Assert.Equal(2, ColumnsDataHelper.GetColumnsDataCount(property.ColumnsData, "Face Data"));
            ExternalLoadColumnData temperature = setup.Project.Bind<ExternalLoadColumnData>(data[2]);
            // The data type and unit come from each header cell, such as "Temperature [C]", and
            // the identifier is derived from the data type.
            Assert.Equal(("Temperature", "C", "Temperature1"), (temperature.DataType, temperature.Unit, temperature.Identifier));
            // A header name that is not a known quantity, such as Colour, becomes Unknown.
            Assert.Equal("Unknown", setup.Project.Bind<ExternalLoadColumnData>(data[3]).DataType);
            ExternalLoadColumnData pressure = setup.Project.Bind<ExternalLoadColumnData>(face[1]);
            // A unit that does not belong to the column's quantity is kept in UnknownFileUnit and
            // leaves Unit empty.
            Assert.Equal((string.Empty, "bar"), (pressure.Unit, pressure.UnknownFileUnit));

            // An unknown data type or a unit that is not one of the quantity's makes the file invalid.
            Assert.False(AXDTFormatHelper.IsAXDTValid(file));
            // Both coordinate columns of this file use mm, so the coordinate check passes even
            // though the file is invalid.
            Assert.True(AXDTFormatHelper.AXDTUnitsHaveSameCoordinates(file));
        }

        [Fact]
        public void AxdtCoordinatesWithDifferentUnitsAreFlagged()
        {
            using LoadSession setup = new LoadSession();
            DataReference file = setup.Add("p.axdt", "Data\nX Coordinate [mm], Y Coordinate [m], Temperature [C]\n0, 0, 20\n");
            // Every quantity is known and every unit fits its quantity, so the file is valid even
            // though X and Y use different units.
            Assert.True(AXDTFormatHelper.IsAXDTValid(file));
            Assert.False(AXDTFormatHelper.AXDTUnitsHaveSameCoordinates(file));
            // In a cylindrical system Y is an angle, so only X counts (and "m" is no angle).
            SetCoordinateSystemType.InvokeAndWait(setup.Context, setup.PropertyRef(file), CoordinateSystemType.Polar);
            Assert.True(AXDTFormatHelper.AXDTUnitsHaveSameCoordinates(file));
            Assert.False(AXDTFormatHelper.IsAXDTValid(file));
        }

        [Fact]
        public void ColumnDataTypeKeepsAFittingUnitAndGetsAnIdentifier()
        {
            using LoadSession setup = new LoadSession();
            DataReference file = setup.Add("a.csv", "1,2\n");
            DataReference column = setup.Property(file).ColumnsData[0];
            SetColumnDataType.InvokeAndWait(setup.Context, setup.PropertyRef(file), column, "Displacement");
            // The unit is set with the generic property command, not through the outline.
            SetEntityProperty(column, "Unit", "mm");
            SetColumnDataType.InvokeAndWait(setup.Context, setup.PropertyRef(file), column, "Thickness");
            ExternalLoadColumnData data = setup.Project.Bind<ExternalLoadColumnData>(column);
            // Switching to Thickness keeps mm, which also fits the new type, and keeps the
            // identifier made from the first data type.
            Assert.Equal(("mm", "Displacement1"), (data.Unit, data.Identifier));
            SetColumnDataType.InvokeAndWait(setup.Context, setup.PropertyRef(file), column, "Pressure");
            // Pressure cannot use mm, so the unit is cleared.
            Assert.Equal(string.Empty, data.Unit);
        }

        [Fact]
        public void MaterialFieldDataDropsDataTypesItDoesNotOffer()
        {
            using LoadSession setup = new LoadSession();
            DataReference file = setup.Add("a.csv", "1,2,3\n");
            List<DataReference> columns = setup.Property(file).ColumnsData;
            SetColumnDataType.InvokeAndWait(setup.Context, setup.PropertyRef(file), columns[0], "Pressure");
            SetColumnDataType.InvokeAndWait(setup.Context, setup.PropertyRef(file), columns[1], "Temperature");
            SetColumnDataType.InvokeAndWait(setup.Context, setup.PropertyRef(file), columns[2], "X Coordinate");
            SetMaterialFieldData.InvokeAndWait(setup.Context, setup.PropertyRef(file), true);
            // Turning material field data on resets Pressure to Unknown but keeps Temperature and
            // X Coordinate.
            Assert.Equal(new[] { "Unknown", "Temperature", "X Coordinate" }, setup.Columns(file).Select(c => c.DataType));
            Assert.True(ExternalDataHelper.IsMaterialFieldData(setup.PropertyRef(file)));
        }

        [Fact]
        public void ScaleExpressionsAreConstantsOrFunctionsOfTheCoordinates()
        {
            using LoadSession setup = new LoadSession();
            DataReference property = setup.PropertyRef(setup.Add("a.csv", "1\n"));
            // X, Y and Z in either case, numbers, operators, parentheses and functions are
            // accepted; "Q" is not a coordinate and "sqrt(X" is not closed.
            foreach ((string expression, bool valid) in new[] { ("2.5e-1*X + sin(Y)^2 - (Z/3)", true), ("-x", true), ("2*", false), ("Q+1", false), ("sqrt(X", false) })
            {
                SetEntityProperty(property, "ScaleX", expression);
                // The expression is written with the generic property command, so its status is
                // recomputed here before it is read.
                ExternalDataHelper.UpdateScaleXExpressionStatus(property);
                // The property is bound again on each pass so the checks read the status just
                // computed.
                ExternalLoadFileDataProperty data = setup.Project.Bind<ExternalLoadFileDataProperty>(property);
                Assert.Equal(valid, data.ScaleXValid);
                // A valid expression has an empty tooltip, and an invalid one carries a message.
                Assert.Equal(valid, data.ScaleXToolTip.Length == 0);
            }
        }

        [Fact]
        public void UnitsThatAreNotUnitsOfTheirQuantityAreInvalid()
        {
            using LoadSession setup = new LoadSession();
            DataReference file = setup.Add("a.csv", "1\n");
            // A new file's default units pass the check, while a length given in degrees does not.
            Assert.True(ExternalDataHelper.EnsureUnitsAreWB2Valid(file));
            SetLengthUnit.InvokeAndWait(setup.Context, setup.PropertyRef(file), "degree");
            Assert.False(ExternalDataHelper.EnsureUnitsAreWB2Valid(file));
        }

        [Fact]
        public void FilesOfAnotherDesignPointCannotBeImported()
        {
            using LoadSession setup = new LoadSession();
            // Once dp1 is the base design point, dp0's folder is refused, dp1's is accepted, and a
            // path outside any design point folder is accepted.
            DesignPointService.ChangeBaseDesignPoint("dp1");
            Assert.False(CommonHelper.IsPathValidDesignPointLocation(Path.Combine(DesignPointService.GetDesignPointDirectory("dp0"), "a.csv")));
            Assert.True(CommonHelper.IsPathValidDesignPointLocation(Path.Combine(DesignPointService.GetDesignPointDirectory("dp1"), "a.csv")));
            Assert.True(CommonHelper.IsPathValidDesignPointLocation(Path.Combine(setup.Folder, "a.csv")));
        }

        [Fact]
        public void ReplacingAFileOfAnotherKindTakesItsFormat()
        {
            using LoadSession setup = new LoadSession();
            DataReference file = setup.Add("a.csv", "1,2\n");
            SetFormatType.InvokeAndWait(setup.Context, file, setup.PropertyRef(file), FormatType.UserDefined);
            // Replacing the file with a .txt keeps the user-defined format already set.
            ModifyFileData.InvokeAndWait(setup.Context, file, setup.Write("b.txt", "1\n"));
            Assert.Equal(FormatType.UserDefined, setup.Property(file).FormatType);
            // Replacing it with an .axdt file switches to AXDT and reads its columns again, here
            // the single Temperature column.
            ModifyFileData.InvokeAndWait(setup.Context, file, setup.Write("c.axdt", "Data\nTemperature [C]\n1\n"));
            Assert.Equal(FormatType.AXDT, setup.Property(file).FormatType);
            Assert.Single(setup.Columns(file));
        }

        /// <summary>
        /// Writes a property through the generic set-entity-property command on the current
        /// context, not through the dedicated commands the other tests use.
        /// </summary>
        private static void SetEntityProperty(DataReference entity, string property, object value) =>
            Melmedex.Core.Commands.Standard.SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, entity, property, value);
    }
}
