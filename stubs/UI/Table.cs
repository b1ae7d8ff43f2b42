// Stand-in for the host framework's table rows and columns (not this product's code).
namespace Melmedex.Utilities.Table
{
    /// <summary>One row of a table model: a text and its model index.</summary>
    public class Row
    {
        public enum RowStyle
        {
            Normal,
            Header
        }

        public Row(string text, int index)
        {
            Text = text;
            Index = index;
        }

        public string Text { get; }
        public int Index { get; }
        public RowStyle Style { get; set; }
    }

    /// <summary>One column of a table model: a text, its model index and how the grid treats it.</summary>
    public class Column
    {
        public enum ColumnStyle
        {
            TextBox,
            Fixed,
            Path
        }

        public enum ColumnSortingMethod
        {
            Automatic,
            CaseInsensitiveTextSort,
            PriotizeBoolTrue,
            StringLength
        }

        public enum ColumnFilter
        {
            None,
            EqualToString,
            ContainsIgonoreCase,
            Everywhere
        }

        public Column(string text, int index)
        {
            Text = text;
            Index = index;
        }

        public string Text { get; }
        public int Index { get; }
        public ColumnStyle Style { get; set; }
        public bool IsSortable { get; set; }
        public ColumnSortingMethod SortingMethod { get; set; }
        public ColumnFilter Filter { get; set; }
    }
}
