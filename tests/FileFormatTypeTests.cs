/*
 * Checks which property rows `DelimitedFormat` lists for a given dimension count and given master
 * flags. The file data is a plain dictionary holding only "Dimensions". Rows whose display check
 * needs a real data reference therefore drop out.
 */
using System.Collections.Generic;
using Melmedex.ExternalLoad.Core.DataModel;
using Melmedex.ExternalLoad.GUI;
using Xunit;
using Row = Melmedex.ExternalLoad.GUI.FilePropertiesModel.FilePropertyRow;

namespace Melmedex.ExternalLoad.Tests
{
    /// <summary>The row filter of FileFormatType, fed with a plain dictionary as the file data property.</summary>
    public class FileFormatTypeTests
    {
        /// <summary>
        /// The two flags go to the constructor in this order: whether the import has a master file,
        /// then whether this file is that master.
        /// </summary>
        private static List<Row> Rows(DimensionsType dimensions, bool master, bool masterSelected) =>
            new DelimitedFormat(new Dictionary<string, object> { { "Dimensions", dimensions } }, master, masterSelected)
                .GetFilePropertyRowForType;

        [Fact]
        public void WithoutMasterEveryRowShowsButDependentAndUndisplayableOnes()
        {
            List<Row> rows = Rows(DimensionsType.Two, false, false);
            Assert.Contains(Row.LengthUnit, rows);
            // Two-dimensional data has no Z, so ScaleZ is left out.
            Assert.DoesNotContain(Row.ScaleZ, rows);
            // VariableConversion's AllowDisplay check needs a DataReference: a dictionary hides it.
            Assert.DoesNotContain(Row.VariableConversion, rows);
        }

        [Fact]
        public void ScaleZDependsOnThreeDimensions()
        {
            Assert.Contains(Row.ScaleZ, Rows(DimensionsType._3D, false, false));
            // Both spellings of three dimensions bring ScaleZ back, including for the selected
            // master of a master import.
            Assert.Contains(Row.ScaleZ, Rows(DimensionsType.ThreeD, true, true));
        }

        [Fact]
        public void NonMasterFileOfAMasterImportShowsOnlyRowsMarkedForIt()
        {
            List<Row> rows = Rows(DimensionsType._3D, true, false);
            // `Assert.Equal` compares the sequences, so both the set of rows and their order are
            // fixed here.
            Assert.Equal(new[] { Row.Title, Row.StartImportAtLine, Row.FormatType, Row.DelimiterType, Row.DelimiterChar }, rows);
        }
    }
}
