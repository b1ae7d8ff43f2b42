/*
 * Three preview readers turn the first lines of a file into value lists, splitting with the same
 * FileParsing rules the column readers use. Each starts with an empty row list and fills it only
 * when UpdatePreviewRows is called, replacing the list whole. The delimited and fixed-width
 * readers take lineCount lines from the property's StartImportAtLine. The AXDT reader parses the
 * whole file again and takes the data lines of one section.
 */
using System.Collections.Generic;
using System.Linq;
using Melmedex.ExternalLoad.Core.DataModel;

namespace Melmedex.ExternalLoad.Common.DataModel
{
    /// <summary>The first lines of a file, split into values, for the preview.</summary>
    public interface IPreviewFileData
    {
        /// <summary>
        /// Each update assigns a new list, so a list held from before an update keeps the old rows.
        /// </summary>
        List<PreviewRowData> PreviewRows { get; }

        /// <summary>Reads the file again.</summary>
        void UpdatePreviewRows();
    }

    /// <summary>The values of one previewed line.</summary>
    public class PreviewRowData
    {
        public PreviewRowData(List<string> rowData) { RowData = rowData; }

        public List<string> RowData { get; }
    }

    /// <summary>Previews a delimited file from its start line, with the file's delimiter.</summary>
    public class PreviewFileDataForDelimited : IPreviewFileData
    {
        /// <summary>
        /// Caps the values per line. With 3 columns, "1,2,3,4" previews as "1", "2", "3,4", and the
        /// last value keeps the rest of the line.
        /// </summary>
        private readonly int columnCount;
        private readonly string filePath;
        /// <summary>
        /// The property is read at each update, so a later change of delimiter or start line shows
        /// without a new preview object.
        /// </summary>
        private readonly ExternalLoadFileDataProperty fileDataProperty;
        private readonly int lineCount;

        /// <summary>Each line gives at most columnCount values.</summary>
        public PreviewFileDataForDelimited(int columnCount, string filePath, ExternalLoadFileDataProperty fileDataProperty, int lineCount)
        {
            this.columnCount = columnCount;
            this.filePath = filePath;
            this.fileDataProperty = fileDataProperty;
            this.lineCount = lineCount;
        }

        public List<PreviewRowData> PreviewRows { get; private set; } = new List<PreviewRowData>();

        public void UpdatePreviewRows()
        {
            string delimiter = FileParsing.GetDelimiter(fileDataProperty.DelimiterType, fileDataProperty.DelimiterCharacter);
            // A user-defined delimiter with no character gives null, and that or zero columns
            // yields an empty preview without opening the file.
            PreviewRows = delimiter == null || columnCount == 0
                ? new List<PreviewRowData>()
                : FileParsing.ReadLines(filePath, fileDataProperty.StartImportAtLine, lineCount)
                    .Select(line => new PreviewRowData(FileParsing.SplitDelimited(line, delimiter, columnCount))).ToList();
        }
    }

    /// <summary>Previews a fixed-width file from its start line, cut by its format string.</summary>
    public class PreviewFileDataForUserDefined : IPreviewFileData
    {
        private readonly List<DataFormat> formats;
        private readonly string filePath;
        private readonly ExternalLoadFileDataProperty fileDataProperty;
        private readonly int lineCount;

        public PreviewFileDataForUserDefined(List<DataFormat> formats, string filePath, ExternalLoadFileDataProperty fileDataProperty, int lineCount)
        {
            this.formats = formats;
            this.filePath = filePath;
            this.fileDataProperty = fileDataProperty;
            this.lineCount = lineCount;
        }

        public List<PreviewRowData> PreviewRows { get; private set; } = new List<PreviewRowData>();

        public void UpdatePreviewRows()
        {
            PreviewRows = FileParsing.ReadLines(filePath, fileDataProperty.StartImportAtLine, lineCount)
                .Select(line => new PreviewRowData(FileParsing.SplitFixed(line, formats))).ToList();
        }
    }

    /// <summary>Previews the data lines of one section of an AXDT file.</summary>
    public class PreviewFileDataAXDT : IPreviewFileData
    {
        private readonly string filePath;
        private readonly int lineCount;
        private readonly int columnCount;
        private readonly AXDTSection section;
        private readonly int sectionLine;

        /// <summary>sectionLine is the 1-based line of the section's name in the file.</summary>
        public PreviewFileDataAXDT(string filePath, int lineCount, int columnCount, AXDTSection section, int sectionLine)
        {
            this.filePath = filePath;
            this.lineCount = lineCount;
            this.columnCount = columnCount;
            this.section = section;
            this.sectionLine = sectionLine;
        }

        public List<PreviewRowData> PreviewRows { get; private set; } = new List<PreviewRowData>();

        public void UpdatePreviewRows()
        {
            // Matching both the section kind and its header line picks one section among several
            // of the same kind. If the file changed so that no such section starts at sectionLine,
            // the preview is empty.
            AxdtSectionContent content = FileParsing.ReadAxdt(filePath).FirstOrDefault(s => s.Section == section && s.HeaderLine == sectionLine);
            // ReadAxdt has already dropped blank lines, lines starting with # and the column
            // heading, so lineCount counts data lines rather than file lines.
            PreviewRows = content == null
                ? new List<PreviewRowData>()
                : content.Rows.Take(lineCount).Select(line => new PreviewRowData(FileParsing.SplitDelimited(line, ",", columnCount))).ToList();
        }
    }
}
