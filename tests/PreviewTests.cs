/*
 * Checks the preview view through `LoadSession` commands, and the shared parsing helpers
 * `DataFormat.IsValidFormatString` and `FileParsing` directly. In the rendered preview, row 0
 * holds column headers ("Unknown*" when none are known) and the later rows hold values.
 * `LoadSession.AddFile` writes a file, types it in and returns its path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmedex.ExternalLoad.Common.DataModel;
using Melmedex.ExternalLoad.Core.DataModel;
using Xunit;

namespace Melmedex.ExternalLoad.Tests
{
    /// <summary>The preview readers and the parsing rules they share with the column readers.</summary>
    public class PreviewTests
    {
        [Fact]
        public void PreviewSplitsTheFirstLinesAndFollowsDelimiterAndStartLine()
        {
            using LoadSession session = new LoadSession();
            string path = session.AddFile("a{1}.csv", "1,2;3\n4,5;6\n");
            session.Run("select Data 0");
            string shown = session.Run("show PreviewView");
            Assert.Contains($"File - {path}", shown);
            // With no header line, both column headers show as Unknown.
            Assert.Contains("0: Unknown* | Unknown*", shown);
            // The default delimiter splits "1,2;3" at the comma only, giving "1" and "2;3".
            Assert.Contains("1: 1* | 2;3*", shown);

            session.SetProperty("Delimiter Type", "Semicolon");
            // With Semicolon, the same line gives "1,2" and "3".
            Assert.Contains("1: 1,2* | 3*", session.Run("show PreviewView"));
            session.SetProperty("Delimiter Type", "User Defined");
            session.SetProperty("Delimiter Character", "2");
            session.SetProperty("Start Import At Line", "2");
            Assert.Contains("1: 4,5;6*", session.Run("show PreviewView"));
        }

        [Fact]
        public void UserDefinedFormatStringCutsFixedWidthFieldsAndABadOneGivesNoRows()
        {
            using LoadSession session = new LoadSession();
            session.AddFile("f.dat", "  12    2.50    3.75\n");
            session.Run("select Data 0");
            session.SetProperty("Format Type", "User Defined");
            session.SetProperty("Format String", "I4,2F8.2");
            // I4,2F8.2 cuts widths 4, 8 and 8: "  12" gives 12, "    2.50" gives 2.50 and "
            // 3.75" gives 3.75.
            Assert.Contains("1: 12* | 2.50* | 3.75*", session.Run("show PreviewView"));
            session.SetProperty("Format String", "I4,2F8");
            // F8 without decimals is an invalid string, so the preview shows no value rows.
            Assert.DoesNotContain("1: ", session.Run("show PreviewView"));
        }

        [Fact]
        public void AxdtPreviewShowsTheSectionChosenInThePropertyView()
        {
            using LoadSession session = new LoadSession();
            session.AddFile("p.axdt", "Data\nX Coordinate [mm], Temperature [C]\n0, 20\nFace Data\nX Coordinate [mm], Pressure [MPa]\n5, 0.2\n");
            session.Run("select Data 0");
            // By default, the first section, "Data", is shown.
            Assert.Contains("1: 0* | 20*", session.Run("show PreviewView"));
            session.SetProperty("Edit Table For The Section", "Face Data");
            string shown = session.Run("show PreviewView");
            Assert.Contains("Section Name - Face Data", shown);
            Assert.Contains("0: X Coordinate* | Pressure*", shown);
            Assert.Contains("1: 5* | 0.2*", shown);
        }

        [Fact]
        public void MissingMultipleTraceAndCdbFilesHaveNoPreview()
        {
            using LoadSession session = new LoadSession();
            string gone = session.AddFile("gone.csv", "1,2\n");
            session.AddFile("b.csv", "1,2\n");
            session.AddFile("t.coord", "1 2 3\n");
            File.Delete(gone);
            session.Run("select Data 0");
            // A deleted file's preview names the missing path.
            Assert.Contains($"Preview is not available. '{gone}' does not exist.", session.Run("show PreviewView"));
            session.Run("select Data 0,1");
            Assert.Contains("Multiple files - No Preview", session.Run("show PreviewView"));
            // Selecting the trace file prints nothing, and its preview has no rows.
            Assert.Equal(string.Empty, session.Run("select Data 2"));
            Assert.DoesNotContain("0: ", session.Run("show PreviewView"));
            string cdb = session.AddFile("m.cdb", "/PREP7\n");
            session.Run("select Data 1");
            Assert.Contains("1: 1* | 2*", session.Run("show PreviewView"));
            // The .cdb file's row is looked up by path, because adding it shifts the rows.
            Assert.Equal(string.Empty, session.Run($"select Data {LoadSession.Row(session.Run("show Data"), cdb)}"));
            Assert.DoesNotContain("0: ", session.Run("show PreviewView"));
        }

        [Fact]
        public void ScanForFileChangesReadsAChangedFileAgain()
        {
            using LoadSession session = new LoadSession();
            string path = session.AddFile("a.csv", "1,2\n");
            session.Run("select Data 0");
            File.WriteAllText(path, "1,2,3\n");
            // The file is rewritten and its write time moved a minute ahead before the scan is
            // clicked from the schematic menu.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));
            string menu = session.Run("menu ProjectSchematic");
            session.Run($"click {LoadSession.Entry(menu, "Scan for File Changes")}");
            // The rescan finds a third column, C, whose header is Unknown.
            Assert.Contains("3: C* | Unknown", session.Run("show TabularDataView"));
            Assert.Contains("1: 1* | 2* | 3*", session.Run("show PreviewView"));
        }

        [Fact]
        public void FormatStringDescriptorsExpandToOneFieldEach()
        {
            List<DataFormat> formats = new List<DataFormat>();
            // "I6, f12.4,E14.6,3F10.2,2X" gives I, F, E, then three F from the repeat count, then
            // X, so seven fields. A lowercase letter and the spaces after commas are accepted.
            Assert.True(DataFormat.IsValidFormatString("I6, f12.4,E14.6,3F10.2,2X", ref formats));
            Assert.Equal("IFEFFFX", new string(formats.Select(f => f.Kind).ToArray()));
            Assert.Equal(12, formats[1].Width);
            // formats[1] is f12.4 with width 12, and formats[6] is 2X with width 2.
            Assert.Equal(2, formats[6].Width);
        }

        [Theory]
        [InlineData("")]
        [InlineData("I6,Q3")]
        [InlineData("I6.2")]
        [InlineData("F10")]
        [InlineData("F4.4")]
        [InlineData("0X")]
        public void FormatStringsOutsideTheClassicFormAreRejected(string formatString)
        {
            List<DataFormat> formats = new List<DataFormat>();
            // A rejected string also leaves the list empty.
            Assert.False(DataFormat.IsValidFormatString(formatString, ref formats));
            Assert.Empty(formats);
        }

        [Fact]
        public void FixedWidthFieldsAreCutTrimmedAndSkipped()
        {
            List<DataFormat> formats = new List<DataFormat>();
            DataFormat.IsValidFormatString("I4,2X,2F5.2", ref formats);
            // In "  12xx 2.50  3", I4 takes "  12", giving 12. 2X skips "xx". F5 takes " 2.50",
            // giving 2.50. The second F5 gets only "  3", which is trimmed to 3.
            Assert.Equal(new[] { "12", "2.50", "3" }, FileParsing.SplitFixed("  12xx 2.50  3", formats));
        }

        [Fact]
        public void DelimitedLinesGiveAtMostTheDefinedNumberOfValues()
        {
            // With at most three values, the third keeps the remainder "3 ,4", returned as "3,4";
            // the blank second value becomes empty.
            Assert.Equal(new[] { "1", "", "3,4" }, FileParsing.SplitDelimited("1, ,3 ,4", ",", 3));
            // Runs of spaces count as a single delimiter, and leading and trailing spaces give no
            // empty values.
            Assert.Equal(new[] { "1", "2", "3" }, FileParsing.SplitDelimited("  1   2 3 ", " "));
            // For Other, the escape text "\t" is turned into a real tab.
            Assert.Equal("\t", FileParsing.GetDelimiter(DelimiterType.Other, "\\t"));
            Assert.Null(FileParsing.GetDelimiter(DelimiterType.UserDefined, string.Empty));
        }
    }
}
