using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.FileManagement;
using Melmedex.ExternalLoad.Common.DataModel;
using Melmedex.ExternalLoad.Core.DataModel;

namespace Melmedex.ExternalLoad.Core.Commands
{
    /// <summary>
    /// Reads the columns of a file with the same splitting as the preview, and keeps a file's column
    /// entities in step with them.
    /// </summary>
    internal static class ColumnReader
    {
        /// <summary>The format a file's extension names; any other file is delimited.</summary>
        internal static FormatType FormatFromExtension(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".axdt": return FormatType.AXDT;
                case ".cdb": return FormatType.CDB;
                case ".tgz": return FormatType.Tgz;
                case ".brd": return FormatType.Brd;
                case ".mcm": return FormatType.Mcm;
                case ".sip": return FormatType.Sip;
                case ".anf": return FormatType.Anf;
                case ".bool": return FormatType.Bool;
                case ".cond": return FormatType.Cond;
                case ".coord": return FormatType.Coord;
                case ".surface": return FormatType.Surface;
                default: return FormatType.Delimited;
            }
        }

        /// <summary>
        /// Reads the columns of the file at path as its settings say: delimited, the values of the
        /// start line; user defined, the fields of the format string; AXDT, the columns of each section
        /// (also recording where the sections start). Replaces the file's columns: delimited and user
        /// defined columns keep their settings by position, AXDT columns take those the file names.
        /// </summary>
        internal static void ReadColumns(ICommandContext context, DataReference fileDataProperty, string path)
        {
            Project project = context.Project;
            ExternalLoadFileDataProperty property = project.Bind<ExternalLoadFileDataProperty>(fileDataProperty);
            List<ExternalLoadColumnData> read = Read(property, path);
            bool keep = property.FormatType != FormatType.AXDT;
            List<DataReference> old = property.ColumnsData;
            List<DataReference> columns = new List<DataReference>();
            for (int i = 0; i < read.Count; i++)
            {
                columns.Add(keep && i < old.Count ? old[i] : project.Create(fileDataProperty.Container, read[i]));
            }
            property.ColumnsData = columns;
            project.Delete(old.Except(columns));
        }

        /// <summary>The column identifier "DataTypeN" (spaces dropped) that is not among the used ones (any case).</summary>
        internal static string NewIdentifier(string dataType, IEnumerable<string> used)
        {
            HashSet<string> taken = new HashSet<string>(used.Where(i => i != null), StringComparer.OrdinalIgnoreCase);
            string stem = dataType.Replace(" ", string.Empty);
            int index = 1;
            while (taken.Contains(stem + index))
            {
                index++;
            }
            return stem + index;
        }

        /// <summary>Registers a path with the host's file management; returns the file entity.</summary>
        internal static DataReference RegisterFile(ICommandContext context, DataContainerReference container, string path) =>
            RegisterFileCommand.InvokeAndWait(context, container, path);

        /// <summary>Last write time of the file at the path, or the default when it does not exist.</summary>
        internal static DateTime TimeStamp(string path) => File.Exists(path) ? File.GetLastWriteTimeUtc(path) : default(DateTime);

        private static List<ExternalLoadColumnData> Read(ExternalLoadFileDataProperty property, string path)
        {
            List<ExternalLoadColumnData> columns = new List<ExternalLoadColumnData>();
            switch (property.FormatType)
            {
                case FormatType.Delimited:
                    string delimiter = FileParsing.GetDelimiter(property.DelimiterType, property.DelimiterCharacter);
                    string line = delimiter == null || !File.Exists(path) ? null : FileParsing.ReadLines(path, property.StartImportAtLine, 1).FirstOrDefault();
                    if (line != null)
                    {
                        columns.AddRange(FileParsing.SplitDelimited(line, delimiter).Select(v => new ExternalLoadColumnData()));
                    }
                    break;
                case FormatType.UserDefined:
                    List<DataFormat> formats = new List<DataFormat>();
                    if (DataFormat.IsValidFormatString(property.FormatString, ref formats))
                    {
                        columns.AddRange(formats.Where(f => !f.IsSkip).Select(f => new ExternalLoadColumnData()));
                    }
                    break;
                case FormatType.AXDT:
                    List<AxdtSectionContent> sections = File.Exists(path) ? FileParsing.ReadAxdt(path) : new List<AxdtSectionContent>();
                    property.AxdtDataSection = sections.FirstOrDefault(s => s.Section == AXDTSection.Data)?.HeaderLine ?? 0;
                    property.AxdtFaceDataSection = sections.FirstOrDefault(s => s.Section == AXDTSection.FaceData)?.HeaderLine ?? 0;
                    // Only the first section of each kind is read.
                    foreach (AxdtSectionContent section in sections.Where(s => s.Columns != null && s.HeaderLine == (s.Section == AXDTSection.Data ? property.AxdtDataSection : property.AxdtFaceDataSection)))
                    {
                        foreach (AxdtColumn heading in section.Columns)
                        {
                            columns.Add(ReadAxdtColumn(property, heading, section.Name, columns));
                        }
                    }
                    break;
            }
            return columns;
        }

        private static ExternalLoadColumnData ReadAxdtColumn(ExternalLoadFileDataProperty property, AxdtColumn heading, string sectionName, List<ExternalLoadColumnData> readSoFar)
        {
            bool known = ExternalDataHelper.LoadDataTypes.Contains(heading.DataType) || ExternalDataHelper.GeometryDataTypes.Contains(heading.DataType);
            ExternalLoadColumnData column = new ExternalLoadColumnData
            {
                DataType = known ? heading.DataType : "Unknown",
                UnknownFileUnit = heading.Unit,
                SectionName = sectionName
            };
            string quantity = ExternalDataHelper.ColumnQuantity(column.DataType, property.CoordinateSystemType);
            if (quantity != null && AXDTFormatHelper.IsUnitValidForQuantityType(quantity, heading.Unit))
            {
                column.Unit = heading.Unit;
            }
            if (ExternalDataHelper.LoadDataTypes.Contains(column.DataType))
            {
                column.Identifier = NewIdentifier(column.DataType, readSoFar.Select(c => c.Identifier));
            }
            return column;
        }
    }
}
