// Stand-in for the host framework's views and table views (not this product's code): a table view
// shows the rows and cells its model gives, redraws when the model notifies, and offers the host
// (the example program) plain driving members: select, type into a cell, click an edit button,
// open a context menu, sort, render as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataSpecs;
using Melmedex.ProjectSchematic.Queries;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Toolkit.Drawing;
using Melmedex.UI.Toolkit.PropertyGrid;
using Melmedex.UI.Widgets;
using Melmedex.UI.Workspaces;
using Melmedex.Utilities.Table;

namespace Melmedex.UI.Views
{
    public enum ViewCategory
    {
        Table
    }

    /// <summary>A view of a workspace: its selection and its coordinate map.</summary>
    public partial class View
    {
        private List<object> selection = new List<object>();

        public View(string viewName) { Name = viewName; }

        public string Name { get; }
        public Workspace Workspace { get; internal set; }
        public IReadDataModel Project => CurrentContext.AsQueryContext.Project;

        /// <summary>Where the view shows each item (keyed by container or entity reference).</summary>
        public Dictionary<object, List<Coordinate>> CoordinateMap { get; } = new Dictionary<object, List<Coordinate>>();

        public virtual string ViewMenuText => Name;
        protected virtual string DefaultTabText => Name;

        public UISelection<T> GetSelection<T>() => new UISelection<T>(selection.OfType<T>().ToList());

        /// <summary>The selected item when exactly one is selected and it is a T; otherwise default.</summary>
        public T GetSingleUISelection<T>() => selection.Count == 1 && selection[0] is T item ? item : default(T);

        /// <summary>The selected items.</summary>
        internal List<object> Selection => selection.ToList();

        /// <summary>Selects items (what the user picked) and raises UISelectionEvent.</summary>
        public void SetSelection(IEnumerable<object> items)
        {
            if (Workspace != null)
                Workspace.ActiveView = this;
            RestoreSelection(items);
        }

        /// <summary>Selects items without the user (the host restoring a tab) and raises UISelectionEvent.</summary>
        internal void RestoreSelection(IEnumerable<object> items)
        {
            selection = items.ToList();
            UIManager.Instance.EventManager.Publish(new UISelectionEvent(this, selection.ToList()));
        }

        /// <summary>Opens the view's context menu on the current selection.</summary>
        public ContextMenu OpenContextMenu() => ContextMenu.Show(this, null, null);
    }

    /// <summary>
    /// A grid showing a TableModel. Rows and cells are read from the model when it is hooked and each
    /// time it notifies. Driving members number rows and columns as the view shows them; for a tree
    /// model, column -1 is the tree column and 0.. the node's cells.
    /// </summary>
    public partial class TableView : View
    {
        public static readonly Color UnderdefinedColor = new Color("Underdefined");
        public static readonly Color ReadOnlyCellColor = new Color("ReadOnly");
        public static readonly Color ReadWriteCellColor = new Color("ReadWrite");

        private TableModel tableModel;
        private List<Column> columns = new List<Column>();
        private List<Line> lines = new List<Line>();
        private int sortColumn = -1;
        private bool sortDescending;
        private ContextMenu shownMenu;
        private bool drawing;
        private bool redrawPending;

        public TableView(string viewName) : base(viewName) { }

        /// <summary>Setting a model hooks the view to it (the model adjusts its saved UI state) and draws it.</summary>
        public TableModel TableModel
        {
            get => tableModel;
            set
            {
                if (tableModel == value)
                    return;
                if (tableModel != null)
                    UnhookViewModel(tableModel);
                tableModel = value;
                if (value == null)
                    return;
                value.Views.Add(this);
                value.Hooked(this);
                Redraw();
            }
        }

        public bool ProcessGroups { get; set; }
        public GridView GridView { get; } = new GridView();
        public object Control => GridView;

        /// <summary>Unhooks the view from the model if it shows it.</summary>
        public void UnhookViewModel(TableModel model)
        {
            if (model == null || tableModel != model)
                return;
            model.Views.Remove(this);
            tableModel = null;
            columns = new List<Column>();
            lines = new List<Line>();
        }

        /// <summary>
        /// Reads the rows, columns and cells from the model again. A notification while the view draws
        /// (the model changing data as it is read) draws it once more afterwards.
        /// </summary>
        internal void Redraw()
        {
            if (drawing)
            {
                redrawPending = true;
                return;
            }
            drawing = true;
            try
            {
                do
                {
                    redrawPending = false;
                    Draw();
                }
                while (redrawPending && tableModel != null);
            }
            finally
            {
                drawing = false;
            }
        }

        private void Draw()
        {
            List<Row> modelRows = tableModel.GetRows();
            columns = tableModel.GetColumns();
            TreeTableModel tree = tableModel as TreeTableModel;
            List<Line> drawn = modelRows.Select(row => new Line
            {
                Row = row,
                Cells = columns.Select(column => tableModel.GetCellData(row, column)).ToList(),
                Depth = tree?.GetDepth(row.Index) ?? 0
            }).ToList();
            lines = sortColumn >= 0 ? SortTopLevel(drawn) : drawn;
        }

        /// <summary>Sorts the top-level rows (children stay under their parent) by the model's Compare.</summary>
        private List<Line> SortTopLevel(List<Line> drawn)
        {
            List<List<Line>> groups = new List<List<Line>>();
            foreach (Line line in drawn)
            {
                if (line.Depth == 0 || groups.Count == 0)
                    groups.Add(new List<Line>());
                groups[groups.Count - 1].Add(line);
            }
            // The grid passes the top-level rows' indexes, from 0, in the order the model gave them.
            Comparison<int> compare = (a, b) =>
            {
                int result = tableModel.CompareRows(a, b, columns[sortColumn].Index,
                    groups[a][0].Cells[sortColumn]?.DisplayText, groups[b][0].Cells[sortColumn]?.DisplayText);
                return sortDescending ? -result : result;
            };
            return Enumerable.Range(0, groups.Count).OrderBy(i => i, Comparer<int>.Create(compare)).SelectMany(i => groups[i]).ToList();
        }

        public object GetGridCellByModelCoord(int row, int column)
        {
            int position = lines.FindIndex(l => l.Row.Index == row);
            int gridColumn = columns.FindIndex(c => c.Index == column);
            RectangleF bounds = GridView.GetCellBounds(position, gridColumn);
            return lines[position].Cells[gridColumn]?.ShowEditButton == true ? new GridViewButtonCell(bounds) : new GridViewCell(bounds);
        }

        /// <summary>Shows a named menu (e.g. "EditButton") built from the operations registered for it.</summary>
        public void ShowContextMenu(string menuName, object data, object control, Point location)
        {
            shownMenu = ContextMenu.Show(this, menuName, data);
        }

        private int GridColumn(int column) => tableModel is TreeTableModel ? column + 1 : column;

        private TableCellInfo CellAt(int row, int column) => lines[row].Cells[GridColumn(column)];

        /// <summary>Selects whole rows: a tree row gives its node's tag, another row its cells' tags.</summary>
        public void SelectRows(params int[] rowIndexes)
        {
            List<object> items = new List<object>();
            foreach (int row in rowIndexes)
            {
                if (tableModel is TreeTableModel)
                    items.Add(lines[row].Cells[0].Tag);
                else
                    items.AddRange(lines[row].Cells.Select(c => c?.Tag));
            }
            SetSelection(items.Where(i => i != null));
        }

        /// <summary>Selects cells; their tags are the selection.</summary>
        public void SelectCells(IEnumerable<(int row, int col)> cellIndexes)
        {
            SetSelection(cellIndexes.Select(c => CellAt(c.row, c.col)?.Tag).Where(t => t != null).ToList());
        }

        /// <summary>
        /// Types a value into a cell, as the grid would: the model's SetCellValue (SetCellData for a tree
        /// model) gets it; an option cell takes an option or its label. Read-only cells refuse it. The
        /// grid is drawn again afterwards, also when the model throws.
        /// </summary>
        public bool SetCell(int row, int col, string value)
        {
            TableCellInfo cell = CellAt(row, col);
            if (cell == null || cell.IsReadOnly)
                throw new InvalidOperationException($"The cell {row}:{col} of {Name} is read-only");
            if (cell.Spec is OptionSpec options && options.OptionLabels != null && !options.Options.Contains(value))
            {
                int labelIndex = Array.IndexOf(options.OptionLabels, value);
                if (labelIndex >= 0)
                    value = options.Options[labelIndex];
            }
            try
            {
                return tableModel.SetCellValue(lines[row].Row, columns[GridColumn(col)], value);
            }
            finally
            {
                if (tableModel != null)
                    Redraw();
            }
        }

        /// <summary>Clicks a cell's edit button; returns the menu the model opened, if any.</summary>
        public ContextMenu ClickEditButton(int row, int col)
        {
            TableCellInfo cell = CellAt(row, col);
            if (cell == null || !cell.ShowEditButton)
                throw new InvalidOperationException($"The cell {row}:{col} of {Name} has no edit button");
            shownMenu = null;
            tableModel.OnEditButtonClick(lines[row].Row, columns[GridColumn(col)], cell.EditText);
            return shownMenu;
        }

        /// <summary>The clipboard operation the model allows on the current selection.</summary>
        public ClipboardOption GetCopyOption()
        {
            ClipboardOperationArgs args = new ClipboardOperationArgs(this);
            tableModel.GetCopyOption(args);
            return args.AllowedOperation;
        }

        /// <summary>Sorts the rows by a column (kept on later redraws).</summary>
        public void Sort(int col, bool descending)
        {
            sortColumn = GridColumn(col);
            sortDescending = descending;
            Redraw();
        }

        /// <summary>
        /// The view as text: its title and label, then one line per row. Cell marks: '*' read-only,
        /// "(underdefined)" (the row ends with "! tooltip"), "(red)" text, "[...]" edit button.
        /// </summary>
        public string Render()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine($"{DefaultTabText}: {tableModel?.Label}");
            if (tableModel is TreeTableModel tree)
                text.AppendLine("    " + string.Join(" | ", new[] { tree.TreeColumnTitle.DisplayText }.Concat(tree.ColumnLabels)));
            string group = null;
            for (int i = 0; i < lines.Count; i++)
            {
                if (ProcessGroups && PropertyGroups.GroupOf(lines[i].Cells) is string rowGroup && rowGroup != group)
                    text.AppendLine($"  [{group = rowGroup}]");
                text.Append($"  {i}: ").Append(new string(' ', 2 * lines[i].Depth));
                text.Append(string.Join(" | ", lines[i].Cells.Select(Format)));
                foreach (string toolTip in lines[i].Cells.Where(c => c?.BackColor == UnderdefinedColor && !string.IsNullOrEmpty(c.ToolTipText)).Select(c => c.ToolTipText).Distinct())
                    text.Append("  ! ").Append(toolTip);
                text.AppendLine();
            }
            return text.ToString();
        }

        private sealed class Line
        {
            public Row Row;
            public List<TableCellInfo> Cells;
            public int Depth;
        }

        private static string Format(TableCellInfo cell)
        {
            if (cell == null)
                return string.Empty;
            string text = cell.DisplayText;
            if (cell.Spec is OptionSpec options && options.Options != null && options.OptionLabels != null)
            {
                int index = Array.IndexOf(options.Options, text);
                if (index >= 0 && index < options.OptionLabels.Length)
                    text = options.OptionLabels[index];
            }
            if (cell.IsReadOnly)
                text += "*";
            if (cell.BackColor == UnderdefinedColor)
                text += " (underdefined)";
            if (cell.ForeColor == Palette.Red)
                text += " (red)";
            if (cell.ShowEditButton)
                text += " [...]";
            return text;
        }
    }

    public partial class DataView : TableView
    {
        public DataView(string viewName) : base(viewName) { }
    }

    public partial class PropertyView : TableView
    {
        public PropertyView(string viewName) : base(viewName) { }
    }

    public partial class TabularView : TableView
    {
        public TabularView(string viewName) : base(viewName) { }
    }

    /// <summary>The tabs of the workspace.</summary>
    public partial class TabContextView : View
    {
        public TabContextView(string viewName) : base(viewName) { }

        public IEnumerable<TabContext> Tabs => Workspace.Tabs.ToList();

        public void UpdateTab(TabContext tab, string title, string toolTip, Image image)
        {
            tab.Title = title;
            tab.Image = image;
        }

        /// <summary>The tab titles, '>' marking the current tab.</summary>
        public string Render() =>
            string.Concat(Workspace.Tabs.Select(t => $"{(t == Workspace.CurrentTab ? ">" : " ")} {t.Title} ({t.AssociatedLayout})" + Environment.NewLine));
    }

    public enum ViewModelEvent
    {
        UPDATE
    }

    /// <summary>The saved look of a table view: column widths and auto-size modes, the focused cell.</summary>
    public class TableViewUIState
    {
        public List<float> ColumnWidth { get; } = new List<float>();
        public List<GridViewAutoSizeMode> ColumnAutoSizeMode { get; } = new List<GridViewAutoSizeMode>();
        public int FocusedRow { get; private set; }
        public int FocusedColumn { get; private set; }

        public void SetFocusedCell(int row, int column, object rowData, object columnData)
        {
            FocusedRow = row;
            FocusedColumn = column;
        }
    }

    /// <summary>What a table view shows: rows, columns and cells. NotifyObservers redraws the hooked views.</summary>
    public abstract class TableModel
    {
        internal List<TableView> Views { get; } = new List<TableView>();

        /// <summary>The title the view shows above the table.</summary>
        public string Label { get; set; }

        public TableViewUIState UIState { get; } = new TableViewUIState();

        public virtual List<Row> GetRows() => new List<Row>();
        public virtual List<Column> GetColumns() => new List<Column>();
        public virtual TableCellInfo GetCellData(Row row, Column column) => null;
        public virtual bool SetCellValue(Row row, Column column, string value) => false;
        public virtual Column.ColumnFilter FilterOption(int columnIndex) => Column.ColumnFilter.None;
        public virtual string OnEditButtonClick(Row row, Column column, string value) => string.Empty;

        /// <summary>Cells may be copied unless the model says otherwise.</summary>
        public virtual void GetCopyOption(ClipboardOperationArgs args)
        {
            args.AllowedOperation = ClipboardOption.CopyCell;
        }

        /// <summary>Called when a view is hooked (forModelHook) to adjust the saved UI state.</summary>
        protected virtual void AdjustSavedUIState(View view, bool forModelHook)
        {
        }

        protected virtual void SaveForContext(View view, IDictionary<string, object> dict)
        {
        }

        protected virtual void RestoreContext(View view, IDictionary<string, object> dict)
        {
        }

        internal void Hooked(View view) => AdjustSavedUIState(view, true);

        internal void SaveContext(View view, IDictionary<string, object> dict) => SaveForContext(view, dict);

        internal void RestoreSavedContext(View view, IDictionary<string, object> dict) => RestoreContext(view, dict);

        internal int CompareRows(int rowIndex1, int rowIndex2, int column, object data1, object data2) =>
            Compare(rowIndex1, rowIndex2, column, data1, data2);

        /// <summary>Orders two rows by a column: by default their texts, ignoring case.</summary>
        protected virtual int Compare(int rowIndex1, int rowIndex2, int column, object data1, object data2) =>
            string.Compare(data1?.ToString(), data2?.ToString(), StringComparison.OrdinalIgnoreCase);

        public void NotifyObservers(ViewModelEvent modelEvent)
        {
            foreach (TableView view in Views.ToList())
                view.Redraw();
        }

        /// <summary>
        /// An option cell listing the quantity's units (and the extra ones), showing unit, or the project
        /// unit system's unit when values are shown in the project's units and the setting is not ignored.
        /// </summary>
        public static TableCellInfo CreateUnitCell(string quantityType, string unit, bool isReadOnly, bool ignoreUnitDisplaySetting,
            List<string> extraUnits = null)
        {
            if (!ignoreUnitDisplaySetting && Melmedex.Core.Units.OptionsHelper.UseProjectUnit)
            {
                IQueryContext context = CurrentContext.AsQueryContext;
                string unitSystem = context.Project.Bind<Melmedex.Units.DataModel.UnitSystemEntity>(
                    Melmedex.Units.Queries.GetProjectUnitSystemQuery.InvokeAndWait(context))?.UnitSystemName;
                unit = Melmedex.Core.Units.UnitsManager.GetQuantityUnitForUnitSystem(unitSystem, quantityType) ?? unit;
            }
            List<string> units = Melmedex.Core.Units.UnitsManager.GetQuantityUnits(quantityType).ToList();
            if (extraUnits != null)
                units.AddRange(extraUnits.Where(u => !units.Contains(u)));
            OptionSpec spec = new OptionSpec
            {
                Options = units.ToArray(),
                OptionLabels = units.ToArray(),
                IsMultiSelect = false,
                Access = isReadOnly ? SpecAccess.ReadOnly : SpecAccess.ReadWrite,
                Default = unit
            };
            return new TableCellInfo(spec, unit);
        }
    }

    /// <summary>
    /// A table of tree nodes: the rows are the nodes from GetChildren, all expanded; column 0 is the
    /// tree column (the node), column n the node's cell n - 1.
    /// </summary>
    public abstract class TreeTableModel : TableModel
    {
        private List<TreeNodeInfo> nodes = new List<TreeNodeInfo>();
        private List<int> depths = new List<int>();

        public virtual TableCellInfo TreeColumnTitle => new TableCellInfo(string.Empty);
        public virtual List<string> ColumnLabels => new List<string>();
        public virtual IEnumerable<TreeNodeInfo> GetChildren(TreeNodeInfo parent) => Enumerable.Empty<TreeNodeInfo>();

        /// <summary>Stores a typed value: index is the cell index, -1 the tree column.</summary>
        public virtual bool SetCellData(TreeNodeInfo node, int index, string value) => false;

        public override List<Row> GetRows()
        {
            List<TreeNodeInfo> expanded = new List<TreeNodeInfo>();
            List<int> expandedDepths = new List<int>();
            Expand(null, 0, expanded, expandedDepths);
            nodes = expanded;
            depths = expandedDepths;
            return nodes.Select((node, index) => new Row(node.DisplayText, index)).ToList();
        }

        private void Expand(TreeNodeInfo parent, int depth, List<TreeNodeInfo> expanded, List<int> expandedDepths)
        {
            foreach (TreeNodeInfo child in GetChildren(parent).ToList())
            {
                expanded.Add(child);
                expandedDepths.Add(depth);
                Expand(child, depth + 1, expanded, expandedDepths);
            }
        }

        internal int GetDepth(int rowIndex) => depths[rowIndex];

        public override TableCellInfo GetCellData(Row row, Column column)
        {
            TreeNodeInfo node = nodes[row.Index];
            if (column.Index == 0)
                return node;
            return column.Index - 1 < node.Cells.Count ? node.Cells[column.Index - 1] : null;
        }

        public override bool SetCellValue(Row row, Column column, string value) => SetCellData(nodes[row.Index], column.Index - 1, value);
    }

    /// <summary>One cell: its spec (editable or not, options), texts, colours, tag and edit button.</summary>
    public class TableCellInfo
    {
        public TableCellInfo(object value, bool readOnly = false, int rowSpan = 1, int columnSpan = 1)
            : this(new StringSpec { Access = readOnly ? SpecAccess.ReadOnly : SpecAccess.ReadWrite },
                  Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture))
        {
        }

        public TableCellInfo(DataSpec spec, string value)
        {
            Spec = spec;
            DisplayText = value;
            EditText = value;
        }

        public DataSpec Spec { get; }
        public string DisplayText { get; set; }
        public string EditText { get; set; }
        public object Tag { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public string ToolTipText { get; set; }
        public bool ShowEditButton { get; set; }
        public Image ButtonImage { get; set; }
        public string ButtonToolTip { get; set; }
        public bool IsReadOnly => Spec.Access == SpecAccess.ReadOnly;
    }

    /// <summary>A row of a tree table: the tree-column cell with its tag, image and the row's cells.</summary>
    public class TreeNodeInfo : TableCellInfo
    {
        public TreeNodeInfo(object tag, TreeNodeInfo parent = null) : base(string.Empty) { Tag = tag; }
        public List<TableCellInfo> Cells { get; set; } = new List<TableCellInfo>();
        public Image Image { get; set; }
    }
}

namespace Melmedex.UI.Toolkit.PropertyGrid
{
    using Melmedex.UI.Views;

    /// <summary>The property grid's row groups (DataSpec.Group of a row's cells).</summary>
    public static class PropertyGroups
    {
        /// <summary>The group of the first cell of the row that names one, or null.</summary>
        public static string GroupOf(IEnumerable<TableCellInfo> row) =>
            row.Where(c => c != null).Select(c => c.Spec?.Group).FirstOrDefault(g => !string.IsNullOrEmpty(g));
    }
}
