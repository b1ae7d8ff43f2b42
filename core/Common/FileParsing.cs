using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Melmedex.ExternalLoad.Core.DataModel;

namespace Melmedex.ExternalLoad.Common.DataModel
{
    /// <summary>
    /// One fixed-width field of a user-defined format string: I (integer), F and E (real, with
    /// decimals) read a value of Width characters; X skips Width characters.
    /// </summary>
    public class DataFormat
    {
        private static readonly Regex Descriptor = new Regex(@"^(?:(\d*)([IFE])(\d+)(?:\.(\d+))?|(\d+)X)$", RegexOptions.IgnoreCase);

        public DataFormat(char kind, int width)
        {
            Kind = kind;
            Width = width;
        }

        public char Kind { get; }
        public int Width { get; }

        /// <summary>True for a field that is skipped rather than read.</summary>
        public bool IsSkip => Kind == 'X';

        /// <summary>
        /// Checks a comma-separated list of descriptors (I6, F12.4, E14.6, 3F10.2, 2X) and fills the
        /// list with one entry per field, repeats expanded. I takes no decimals, F and E need them.
        /// </summary>
        public static bool IsValidFormatString(string formatString, ref List<DataFormat> formatAttributes)
        {
            List<DataFormat> fields = new List<DataFormat>();
            if (string.IsNullOrWhiteSpace(formatString))
            {
                return false;
            }
            foreach (string part in formatString.Split(','))
            {
                Match match = Descriptor.Match(part.Trim());
                if (!match.Success)
                {
                    return false;
                }
                if (match.Groups[5].Success)
                {
                    int skip = int.Parse(match.Groups[5].Value);
                    if (skip == 0)
                    {
                        return false;
                    }
                    fields.Add(new DataFormat('X', skip));
                    continue;
                }
                char kind = char.ToUpperInvariant(match.Groups[2].Value[0]);
                int repeat = match.Groups[1].Value.Length == 0 ? 1 : int.Parse(match.Groups[1].Value);
                int width = int.Parse(match.Groups[3].Value);
                bool hasDecimals = match.Groups[4].Success;
                int decimals = hasDecimals ? int.Parse(match.Groups[4].Value) : 0;
                if (repeat == 0 || width == 0 || hasDecimals == (kind == 'I') || decimals >= width)
                {
                    return false;
                }
                fields.AddRange(Enumerable.Repeat(new DataFormat(kind, width), repeat));
            }
            formatAttributes = fields;
            return true;
        }
    }

    /// <summary>The sections of an AXDT file.</summary>
    public enum AXDTSection
    {
        Data,
        FaceData
    }

    /// <summary>
    /// The splitting rules shared by the column readers and the preview, so a file splits the same
    /// way in both.
    /// </summary>
    public static class FileParsing
    {
        public const string DataSectionName = "Data";
        public const string FaceDataSectionName = "Face Data";

        /// <summary>The separator of a delimited file; null when a user-defined one is not set.</summary>
        public static string GetDelimiter(DelimiterType delimiterType, string delimiterCharacter)
        {
            switch (delimiterType)
            {
                case DelimiterType.Comma:
                    return ",";
                case DelimiterType.Semicolon:
                    return ";";
                case DelimiterType.Space:
                    return " ";
                case DelimiterType.Tab:
                    return "\t";
                default:
                    if (string.IsNullOrEmpty(delimiterCharacter))
                    {
                        return null;
                    }
                    return delimiterCharacter == "\\t" ? "\t" : delimiterCharacter.Substring(0, 1);
            }
        }

        /// <summary>
        /// Splits a line at the delimiter into trimmed values (runs of spaces count as one space
        /// delimiter). With maxValues above 0 the line gives at most that many values, the last one
        /// keeping the rest of the line.
        /// </summary>
        public static List<string> SplitDelimited(string line, string delimiter, int maxValues = 0)
        {
            List<string> values = delimiter == " "
                ? line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                : line.Split(delimiter[0]).Select(v => v.Trim()).ToList();
            if (maxValues > 0 && values.Count > maxValues)
            {
                string rest = string.Join(delimiter, values.Skip(maxValues - 1));
                values = values.Take(maxValues - 1).Concat(new[] { rest }).ToList();
            }
            return values;
        }

        /// <summary>Cuts a line into the fields of a format: one trimmed value per non-skip field.</summary>
        public static List<string> SplitFixed(string line, List<DataFormat> formats)
        {
            List<string> values = new List<string>();
            int position = 0;
            foreach (DataFormat format in formats)
            {
                if (!format.IsSkip)
                {
                    values.Add(position < line.Length ? line.Substring(position, Math.Min(format.Width, line.Length - position)).Trim() : string.Empty);
                }
                position += format.Width;
            }
            return values;
        }

        /// <summary>Up to count lines of a file from a 1-based line on.</summary>
        public static List<string> ReadLines(string path, int startLine, int count) =>
            File.ReadLines(path).Skip(Math.Max(startLine, 1) - 1).Take(count).ToList();

        /// <summary>Reads an AXDT file (layout: see AXDT.md).</summary>
        public static List<AxdtSectionContent> ReadAxdt(string path)
        {
            List<AxdtSectionContent> sections = new List<AxdtSectionContent>();
            AxdtSectionContent current = null;
            int lineNumber = 0;
            foreach (string rawLine in File.ReadLines(path))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (line.Equals(DataSectionName, StringComparison.OrdinalIgnoreCase) || line.Equals(FaceDataSectionName, StringComparison.OrdinalIgnoreCase))
                {
                    current = new AxdtSectionContent(line.Equals(DataSectionName, StringComparison.OrdinalIgnoreCase) ? AXDTSection.Data : AXDTSection.FaceData, lineNumber);
                    sections.Add(current);
                }
                else if (current != null && current.Columns == null)
                {
                    current.Columns = SplitDelimited(line, ",").Select(AxdtColumn.Parse).ToList();
                }
                else if (current != null)
                {
                    current.Rows.Add(line);
                }
            }
            return sections;
        }
    }

    /// <summary>One section of an AXDT file: where it starts, its columns and its data lines.</summary>
    public class AxdtSectionContent
    {
        public AxdtSectionContent(AXDTSection section, int headerLine)
        {
            Section = section;
            HeaderLine = headerLine;
        }

        public AXDTSection Section { get; }

        /// <summary>1-based line of the section's name.</summary>
        public int HeaderLine { get; }

        /// <summary>The columns named by the section's first line; null until read.</summary>
        public List<AxdtColumn> Columns { get; set; }

        public List<string> Rows { get; } = new List<string>();

        public string Name => Section == AXDTSection.FaceData ? FileParsing.FaceDataSectionName : FileParsing.DataSectionName;
    }

    /// <summary>An AXDT column heading "Quantity [unit]": the data type and the unit the file names.</summary>
    public class AxdtColumn
    {
        public string DataType { get; private set; }
        public string Unit { get; private set; }

        public static AxdtColumn Parse(string heading)
        {
            int open = heading.IndexOf('[');
            int close = heading.LastIndexOf(']');
            if (open < 0 || close < open)
            {
                return new AxdtColumn { DataType = heading.Trim(), Unit = string.Empty };
            }
            return new AxdtColumn { DataType = heading.Substring(0, open).Trim(), Unit = heading.Substring(open + 1, close - open - 1).Trim() };
        }
    }
}
