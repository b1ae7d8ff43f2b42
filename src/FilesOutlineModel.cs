/*
 * Supplies a tree table of the data files held by one setup container. Each file becomes a
 * top-level row with Location, Identifier, Master and Description cells. Coordinate and surface
 * files also get one supporting-file child row, and a final row lets the user add a file. Rows are
 * rebuilt from the data model on every GetChildren call, and every tagged cell carries a
 * LoadTreeTag so that SetCellData and the edit-button menu can route an edit back to its file and
 * column. The setup container reference is the shared state that GetFilesData, the edit handlers
 * and the framework event handlers all key off, so it must be set, directly or through
 * RestoreContext, before any file rows appear. StartEventListening must run before entity changes
 * can refresh the view.
 */
namespace Melmedex.ExternalLoad.GUI
{
	using Melmedex.Addins.Infrastructure.Events;
	using Melmedex.Addins.Infrastructure.ExehelpSearch;
	using Melmedex.Addins.Infrastructure.StaticHelpers;
	using Melmedex.Core.Commands;
	using Melmedex.Core.DataModel;
	using Melmedex.Core.DataModel.ProjectSystem;
	using Melmedex.ExternalLoad.Common;
	using Melmedex.ExternalLoad.Core;
	using Melmedex.ExternalLoad.Core.Commands;
	using Melmedex.ExternalLoad.Core.DataModel;
	using Melmedex.ExternalLoad.Core.DataSpecs;
	using Melmedex.Core.DataSpecs;
	using Melmedex.UI;
	using Melmedex.UI.Interfaces;
	using Melmedex.UI.Toolkit;
	using Melmedex.UI.Views;
	using Melmedex.Utilities;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using Melmedex.Utilities.Table;
	using StandardCommands = Melmedex.Core.Commands.Standard;
	using Point = UI.Toolkit.Drawing.Point;
	using Locale = Melmedex.Core.Locale.Message;
	using System.IO;
	using Melmedex.Core.Events;
	using Melmedex.Core.FileManagement.Queries;
	using Melmedex.ExternalLoad.ProjectSchematic;

	/// <summary>
	/// FilesOutlineModel contains the methods and properties.
	/// Gives the value of the source files data and invokes
	/// all the UI components.
	/// Modifies the property values of the fileData object.
	/// </summary>
	internal class FilesOutlineModel : TreeTableModel, IEventObserver
	{
		/// <summary>
		/// Set by HandleNewFileData after a file is added. AdjustSavedUIState reads and clears it,
		/// filling in default column widths and auto-size modes only on that pass.
		/// </summary>
		internal bool NewFileAdded;

		/// <summary>
		/// Static, so every instance shares one label list. It is built on the first ColumnLabels
		/// read, and the labels formatted then are reused afterwards.
		/// </summary>
		protected static List<string> columns;

		/// <summary>
		/// Key under which SaveForContext stores the container reference and RestoreContext reads
		/// it back.
		/// </summary>
		private const string DataContainerContextKey = "ExternalLoad.FilesOultineModel.DataContainer";

		/// <summary>
		/// Type name passed to GUIFilters and ProjectSchematicHelper to find the load data entity
		/// whose FilesData list feeds the top-level rows.
		/// </summary>
		private const string ExternalLoadDataTypeName = "ExternalLoadData";

		/// <summary>
		/// Entity type the created, modified and deleted handlers compare against entity.Type to
		/// decide whether the table must refresh.
		/// </summary>
		private const string ExternalLoadFileDataTypeName = "ExternalLoadFileData";

		private const string ExternalLoadFileDataPropertyTypeName = "ExternalLoadFileDataProperty";

		private const string ExternalLoadColumnDataTypeName = "ExternalLoadColumnData";

		/// <summary>
		/// Container whose files are shown. While it is null, GetFilesData returns null, so only
		/// the add-file row appears, and new-file and location edits are refused.
		/// </summary>
		private DataContainerReference setupContainerReference;

		/// <summary>
		/// Initializes a new instance of the FilesOutlineModel.
		/// </summary>
		public FilesOutlineModel()
			: base()
		{
		}

		/// <summary>
		/// Override for ColumnTitle.
		/// </summary>
		public override TableCellInfo TreeColumnTitle
		{
			get
			{
				return new TableCellInfo(Locale.Format("Data Source"));
			}
		}

		/// <summary>
		/// Gets or sets the DataContainerReference.
		/// </summary>
		public DataContainerReference SetupContainerReference
		{
			get
			{
				return this.setupContainerReference;
			}

			set
			{
				// Only a change notifies observers, so assigning the same container again causes
				// no rebuild.
				if (this.setupContainerReference != value)
				{
					this.setupContainerReference = value;
					this.NotifyObservers(ViewModelEvent.UPDATE);
				}
			}
		}

		/// <summary>
		/// Gets the column label headers of the table.
		/// </summary>
		public override List<string> ColumnLabels
		{
			get
			{
				// Built once on the first read. The four labels follow the tree column's "Data
				// Source" title.
				if (columns == null)
				{
					columns = new List<string>();
					columns.Add(Locale.Format("Location"));
					columns.Add(Locale.Format("Identifier"));
					columns.Add(Locale.Format("Master"));
					columns.Add(Locale.Format("Description"));
				}

				return columns;
			}
		}

		/// <summary>
		/// Populates a Supporting File data row.
		/// TableCellInfo specifies the properties of a single cell within a table,
		/// including information that describes how the cell should appear in the user interface。
		/// </summary>
		/// <param name="fileData">file data</param>
		/// <param name="formatType">format type of the input file</param>
		/// <returns>Returns TreeNodeInfo</returns>
		public static TreeNodeInfo PopulateSupportFileRow(DataReference fileData, Melmedex.ExternalLoad.Core.DataModel.FormatType formatType)
		{
			// These defaults form the placeholder row. Unless exactly one supporting file exists,
			// the row shows the add prompt with an empty identifier and description, and valid
			// stays false, so every cell gets the undefined color and the .info tooltip.
			bool valid = false;
			string location = Locale.Format("Click here to add a supporting file");
			string fileIdentifier = string.Empty;
			string description = string.Empty;
			bool repositoryFile = false;
			DataReference fileDataProperty = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, fileData, nameof(FileDataProperties.FileDataProperty));
			ExternalLoadFileDataProperty externalLoadFileData = DataModelHelper.TryBind<ExternalLoadFileDataProperty>(Melmedex.Core.Commands.CurrentContext.AsQueryContext, fileDataProperty);

			// A count of zero or of two or more leaves the placeholder values in place; only a
			// single supporting file fills the row.
			if (externalLoadFileData.SupportingFiles.Count == 1)
			{
				DataReference supportFileDataReference = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, externalLoadFileData.SupportingFiles[0], nameof(ExternalLoadSupportFileDataProperties.File));
				Dictionary<string, object> properties = GetFileEntityPropertiesQuery.InvokeAndWait(CurrentContext.AsQueryContext, supportFileDataReference);
				// A repository file shows the display location returned by the file query and
				// later gets the repository image. A local file shows its stored Location path.
				if ((bool)properties[nameof(GetFileEntityPropertiesResult.IsRepositoryFile)])
				{
					repositoryFile = true;
					location = (string)properties[nameof(GetFileEntityPropertiesResult.DisplayLocation)];
				}
				else
				{
					location = DataModelHelper.GetProperty<string>(Melmedex.Core.Commands.CurrentContext.AsQueryContext, supportFileDataReference, nameof(InputDataProperties.Location));
				}

				fileIdentifier = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, externalLoadFileData.SupportingFiles[0], nameof(ExternalLoadSupportFileDataProperties.FileIdentifier));
				description = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, externalLoadFileData.SupportingFiles[0], nameof(ExternalLoadSupportFileDataProperties.Description));
				valid = ExternalDataHelper.HasValidInfoSupportFile(fileData);
				// The existence check uses the stored Location even for repository files. When
				// that path is missing, SetState runs on the file data's container, so building
				// the row can itself issue a command.
				if (!File.Exists(DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, supportFileDataReference, nameof(InputDataProperties.Location))))
				{
					SetState.InvokeAndWait(fileData.Container);
				}
			}

			// The row tag uses DataSourceColumn because SetCellData reads the node's own tag when
			// the index is -1. Each cell below gets its own tag naming its column, so an edit
			// routes by cell.
			TreeNodeInfo row = new TreeNodeInfo(new LoadTreeTag(TreeTagType.SupportingFile, formatType, fileData, FilesOutlineColumns.DataSourceColumn, fileIdentifier, true));
			row.Cells = new List<TableCellInfo>();
			row.DisplayText = location;
			row.EditText = string.Empty;

			if (repositoryFile)
			{
				row.Image = Addin.Images["BrowseEKM"];
			}

			// The tree cell is colored as well, so an invalid supporting file marks the whole row.
			SetSupportFileBackgroundColor(row, valid);

			TableCellInfo dataSourceCell = new TableCellInfo(string.Empty);
			dataSourceCell.ShowEditButton = true;
			dataSourceCell.ButtonImage = Addin.Images["Browse12x12"];
			dataSourceCell.ButtonToolTip = Locale.Format("Add an exisiting Data Source from a file");
			dataSourceCell.BackColor = TableView.ReadWriteCellColor;
			dataSourceCell.Tag = new LoadTreeTag(TreeTagType.SupportingFile, formatType, fileData, FilesOutlineColumns.LocationColumn, fileIdentifier, true);
			SetSupportFileBackgroundColor(dataSourceCell, valid);
			row.Cells.Add(dataSourceCell);

			// The second argument is the negation of valid, the same flag that drives the
			// background color.
			TableCellInfo identifierCell = new TableCellInfo(fileIdentifier, !valid);
			identifierCell.Tag = new LoadTreeTag(TreeTagType.SupportingFile, formatType, fileData, FilesOutlineColumns.IdentifierColumn, fileIdentifier, true);
			SetSupportFileBackgroundColor(identifierCell, valid);
			row.Cells.Add(identifierCell);

			// The Master cell is always empty and read-only for supporting files.
			// HandleSupportFileDataModification only refreshes when this column is edited.
			TableCellInfo masterCell = new TableCellInfo(string.Empty);
			masterCell.BackColor = TableView.ReadOnlyCellColor;
			masterCell.Tag = new LoadTreeTag(TreeTagType.SupportingFile, formatType, fileData, FilesOutlineColumns.MasterColumn, fileIdentifier, true);
			SetSupportFileBackgroundColor(masterCell, valid);
			row.Cells.Add(masterCell);

			TableCellInfo descriptionCell = new TableCellInfo(description, !valid);
			descriptionCell.Tag = new LoadTreeTag(TreeTagType.SupportingFile, formatType, fileData, FilesOutlineColumns.DescriptionColumn, fileIdentifier, true);
			SetSupportFileBackgroundColor(descriptionCell, valid);
			row.Cells.Add(descriptionCell);

			return row;
		}

		/// <summary>
		/// Allows copying cell contents unless the selection holds no copyable cell.
		/// Overrides TreeTableModel::GetCopyOption().
		/// </summary>
		/// <param name="args">ClipboardOperationArgs</param>
		public override void GetCopyOption(ClipboardOperationArgs args)
		{
			// Copying cells is allowed by default. It is withdrawn only when a non-empty selection
			// holds no copyable item.
			base.GetCopyOption(args);
			UISelection<LoadTreeTag> selection = args.View.GetSelection<LoadTreeTag>();
			args.AllowedOperation = ClipboardOption.CopyCell;
			if (selection != null)
			{
				List<LoadTreeTag> selectionList = selection.Items;

				if (selectionList.Count > 0)
				{
					// An item is copyable when its tag has no FileData, as on add-row cells, or
					// when it is the data-source cell of a repository file. For example, a
					// selection made up only of a local file's identifier cell yields no copyable
					// items, and copying is turned off.
					var copyableItems = selectionList.Where(item => item.FileData == null || (item.Column == FilesOutlineColumns.DataSourceColumn && ExternalDataHelper.IsFileDataFromRepository(item.FileData)));

					if (!copyableItems.Any())
					{
						args.AllowedOperation = ClipboardOption.None;
					}
				}
			}
		}

		/// <summary>
		/// Gets the child rows of a given row.
		/// </summary>
		/// <param name="parent">parent row</param>
		/// <returns>TreeNodeInfo</returns>
		public override IEnumerable<TreeNodeInfo> GetChildren(TreeNodeInfo parent)
		{
			// A null parent asks for the top level, which is one row per FilesData entry in list
			// order followed by the add-file row. GetFileData relies on this order when mapping
			// row indices.
			List<TreeNodeInfo> rows = new List<TreeNodeInfo>();
			if (parent == null)
			{
				List<DataReference> filesData = this.GetFilesData();

				if (filesData != null)
				{
					foreach (DataReference fileData in filesData)
					{
						TreeNodeInfo row = PopulateFileDataRow(fileData);
						rows.Add(row);
					}
				}

				// Add the New File Selector
				rows.Add(PopulateNewFileRow());
			}
			else
			{
				// Every row built here carries a LoadTreeTag, so the cast holds for rows this
				// model produced.
				LoadTreeTag tag = (LoadTreeTag)parent.Tag;
				if (tag.TagType == TreeTagType.SingleFile)
				{

					// Only Coord and Surface single-file rows have a child. Supporting-file rows,
					// add rows and other formats return an empty list.
					if (tag.FormatType == Melmedex.ExternalLoad.Core.DataModel.FormatType.Coord || tag.FormatType == Melmedex.ExternalLoad.Core.DataModel.FormatType.Surface)
					{
						// Runs before the child row is built, so a matching .info file inserted
						// here already appears in that row. Expanding the tree can therefore issue
						// commands.
						AutoAddMatchingSupportFile(tag.FileData);

						TreeNodeInfo row = PopulateSupportFileRow(tag.FileData, tag.FormatType);
						rows.Add(row);
					}
				}
			}

			return rows;
		}

		/// <summary>
		/// Creates columns for the filesource table.
		/// </summary>
		/// <returns>Column info</returns>
		public override List<Column> GetColumns()
		{
			// Five columns with indexes 0 to 4, in the order given by the comments below. The
			// Location column keeps the default settings, so it is neither sortable nor
			// filterable.
			List<Column> columns = new List<Column>();
			int index = 0;
			// Column for Data Source
			columns.Add(new Column(string.Empty, index) { Style = Column.ColumnStyle.TextBox, IsSortable = true, SortingMethod = Column.ColumnSortingMethod.CaseInsensitiveTextSort, Filter = Column.ColumnFilter.ContainsIgonoreCase });
			index++;

			// Column for Location
			columns.Add(new Column(string.Empty, index));
			index++;

			// Column for Identifier
			columns.Add(new Column(string.Empty, index) { Style = Column.ColumnStyle.TextBox, IsSortable = true, SortingMethod = Column.ColumnSortingMethod.CaseInsensitiveTextSort, Filter = Column.ColumnFilter.ContainsIgonoreCase });
			index++;

			// Column for Master
			columns.Add(new Column(string.Empty, index) { Style = Column.ColumnStyle.TextBox, IsSortable = true, SortingMethod = Column.ColumnSortingMethod.PriotizeBoolTrue, Filter = Column.ColumnFilter.None });
			index++;

			// Column for Description
			columns.Add(new Column(string.Empty, index) { Style = Column.ColumnStyle.TextBox, IsSortable = true, SortingMethod = Column.ColumnSortingMethod.CaseInsensitiveTextSort, Filter = Column.ColumnFilter.ContainsIgonoreCase });

			return columns;
		}

		/// <summary>
		/// Indicates the column filter option.
		/// </summary>
		/// <param name="columnIndex">column index</param>
		/// <returns>column filter</returns>
		public override Column.ColumnFilter FilterOption(int columnIndex)
		{
			// Data source, identifier and description get a case-insensitive contains filter.
			// Location, Master and any other index get none, as in GetColumns.
			switch (columnIndex)
			{
				case (int)FilesOutlineColumns.DataSourceColumn:
				case (int)FilesOutlineColumns.IdentifierColumn:
				case (int)FilesOutlineColumns.DescriptionColumn:
					return Column.ColumnFilter.ContainsIgonoreCase;
			}

			return Column.ColumnFilter.None;
		}

		/// <summary>
		/// Sets the cell data.
		/// </summary>
		/// <param name="node">node value</param>
		/// <param name="index">index value</param>
		/// <param name="value">Value to set</param>
		/// <returns>
		/// Returns true when succeeded.
		/// </returns>
		public override bool SetCellData(TreeNodeInfo node, int index, string value)
		{
			bool ret = false;
			LoadTreeTag tag;
			// An index of -1 addresses the row's own tree cell, so the tag comes from the node.
			// Any other index takes the tag of that entry in the Cells list.
			if (index == -1)
			{
				tag = (LoadTreeTag)node.Tag;
			}
			else
			{
				var cell = node.Cells[index];
				tag = (LoadTreeTag)cell.Tag;
			}

			// Cells built without a tag, such as the Master cell of a trace-format file, reject
			// the edit.
			if (tag == null)
			{
				return false;
			}

			// The add-file row is checked first, then supporting files. Everything else is treated
			// as an edit to a top-level file.
			if (tag.IsNewRow)
			{
				ret = this.HandleNewFileData(value);
			}
			else if (tag.IsSupportFile)
			{
				ret = this.HandleSupportFileDataModification(tag, value);
			}
			else
			{
				ret = this.HandleFileDataModification(tag, value);
			}

			return ret;
		}

		/// <summary>
		/// Shows the edit button context menu for the clicked cell.
		/// </summary>
		/// <param name="row">table row</param>
		/// <param name="column">table column</param>
		/// <param name="value">value to set</param>
		/// <returns>
		/// returns an empty string.
		/// </returns>
		public override string OnEditButtonClick(Row row, Column column, string value)
		{

			TableCellInfo cell = this.GetCellData(row, column);
			EditButtonArgs eventData = new EditButtonArgs();
			// A cell without a tag is reported to the menu as the new row. Otherwise its
			// LoadTreeTag is passed along so the menu knows the file and column.
			if (cell.Tag == null)
			{
				eventData.IsNewRow = true;
			}
			else
			{
				eventData.Tag = (LoadTreeTag)cell.Tag;
			}

			eventData.ExternalLoadTable = this;
			eventData.RowIndex = row.Index;
			eventData.ColumnIndex = column.Index;

			// The active workspace must hold a TableView named "Data", and the clicked cell must
			// be a GridViewButtonCell, because neither as-cast result is checked for null.
			TableView view = UIManager.Instance.GetActiveWorkspace().GetView("Data") as TableView;
			var gridCell = view.GetGridCellByModelCoord(row.Index, column.Index) as GridViewButtonCell;
			var gridCellBound = gridCell.Bounds;
			// The menu is anchored 22 world units left of the cell's right edge at its bottom,
			// near the edit button, and the point is then converted to global coordinates.
			var gridCellButtonPoint = view.GridView.PointFromWorld(new UI.Toolkit.Drawing.PointF(gridCellBound.Right - 22, gridCellBound.Bottom));
			var gridCellButtonPointGlobal = view.GridView.PointToGlobal(UI.Toolkit.Drawing.Point.Truncate(gridCellButtonPoint));

			view.ShowContextMenu("EditButton", eventData, view.Control, gridCellButtonPointGlobal);
			// The value is ignored. Any change is made later through the context menu, so an empty
			// string is returned.
			return string.Empty;
		}

		void IEventObserver.Receive(IEvent eventInfo)
		{
			// From the "Units" source only the two listed topics force a rebuild, and its other
			// topics are ignored. Events from any other source go to UpdateExternalLoadFileData.
			if (eventInfo.Source == "Units")
			{
				if (eventInfo.Topic == "UnitsDisplaySettingsChanged" || eventInfo.Topic == "ProjectUnitSystemChanged")
				{
					this.TriggerUpdate();
				}
			}
			else
			{
				UpdateExternalLoadFileData(eventInfo);
			}
		}

		/// <summary>
		/// Changes the file data.
		/// </summary>
		/// <param name="fileData">file to set</param>
		/// <param name="file"> file</param>
		internal static void ChangeFileData(DataReference fileData, string file)
		{
			//check for proper path before exporting
			if (CommonHelper.IsPathValidDesignPointLocation(file))
				ModifyFileData.InvokeAndWait(CurrentContext.AsCommandContext, fileData, file);
			else
			{
				// A path outside a valid design point location raises a user-readable failure
				// instead of modifying the file. The exception leaves through
				// HandleFileDataModification before TriggerUpdate runs.
				throw new UserReadableFailureException(Locale.Format("Files from non-current design point locations cannot be imported.  Please copy the file to an alternate location and import from there."));
			}

		}

		/// <summary>
		/// Used to start listening to the events.
		/// </summary>
		internal void StartEventListening()
		{
			// The subscribe check keeps the observer and the framework event handlers from being
			// registered twice, so one Stop removes them all.
			if (!UIManager.Instance.EventManager.IsObserverSubscribed(this))
			{
				UIManager.Instance.EventManager.Subscribe(this);

				// The three framework handlers refresh the table when entities in this container
				// are created, modified or deleted.
				FrameworkEvents.Instance.EntitiesCreated += this.InstanceOnEntitiesCreated;
				FrameworkEvents.Instance.EntityModified += this.InstanceEntityModified;
				FrameworkEvents.Instance.EntitiesDeleted += this.InstanceEntitiesDeleted;
			}
		}

		/// <summary>
		/// Used to stop listening to the events.
		/// </summary>
		internal void StopEventListening()
		{
			if (UIManager.Instance.EventManager.IsObserverSubscribed(this))
			{
				UIManager.Instance.EventManager.Unsubscribe(this);
			}

			// The handlers are detached whether or not the observer was still subscribed.
			FrameworkEvents.Instance.EntitiesCreated -= this.InstanceOnEntitiesCreated;
			FrameworkEvents.Instance.EntityModified -= this.InstanceEntityModified;
			FrameworkEvents.Instance.EntitiesDeleted -= this.InstanceEntitiesDeleted;
		}
		/// <summary>
		/// Triggers the update for the given event.
		/// </summary>
		internal void TriggerUpdate()
		{
			this.NotifyObservers(ViewModelEvent.UPDATE);
		}

		/// <summary>
		/// Used to Add Data files.
		/// </summary>
		/// <param name="files"> add file data</param>
		internal void AddDataFiles(IEnumerable<string> files)
		{
			// Paths that do not exist are skipped silently. The first existing path at an invalid
			// location throws, so files before it stay added and files after it are never tried.
			// For example, with [a valid, b invalid, c valid], a is added, b throws, and c is not
			// processed.
			foreach (var file in files.Where(file => File.Exists(file)))
			{
				//check for proper path before exporting
				if (CommonHelper.IsPathValidDesignPointLocation(file))
					AddDataFile.InvokeAndWait(CurrentContext.AsCommandContext, this.setupContainerReference, file);
				else
				{
					throw new UserReadableFailureException(Locale.Format("Files from non-current design point locations cannot be imported.  Please copy the file to an alternate location and import from there."));
				}
			}
		}

		/// <summary>
		/// Used to Add or modify support file.
		/// </summary>
		/// <param name="fileData">file data</param>
		/// <param name="repoFile">repo file</param>
		internal void AddOrModifySupportFile(DataReference fileData, DataReference repoFile)
		{
			// OK to access query context here as this is a manual user modification
			if (CommonHelper.HasSupportFile(fileData))
			{
				// Replaces the existing supporting file when there is one, otherwise inserts one.
				// No design point path check applies to a repository reference.
				ModifyRespositorySupportFile.InvokeAndWait(CurrentContext.AsCommandContext, this.setupContainerReference, fileData, repoFile);
			}
			else
			{
				InsertRepositorySupportFile.InvokeAndWait(CurrentContext.AsCommandContext, this.setupContainerReference, fileData, repoFile);
			}
		}

		/// <summary>
		/// Used to Add or modify support file.
		/// </summary>
		/// <param name="fileData">file data</param>
		/// <param name="file">file</param>
		internal void AddOrModifySupportFile(DataReference fileData, string file)
		{
			// OK to access query context here as this is a manual user modification
			//check for proper path before exporting
			if (CommonHelper.IsPathValidDesignPointLocation(file))
			{
				// The path is checked first. An accepted path then replaces an existing supporting
				// file or inserts the first one, and a rejected path throws a user-readable
				// failure.
				if (CommonHelper.HasSupportFile(fileData))
				{
					ModifySupportFile.InvokeAndWait(CurrentContext.AsCommandContext, this.setupContainerReference, fileData, file);
				}
				else
				{
					InsertSupportFile.InvokeAndWait(CurrentContext.AsCommandContext, this.setupContainerReference, fileData, file);
				}
			}
			else
			{
				throw new UserReadableFailureException(Locale.Format("Files from non-current design point locations cannot be imported.  Please copy the file to an alternate location and import from there."));
			}
		}

		/// <summary>
		/// Used to save context.
		/// </summary>
		/// <param name="view">view</param>
		/// <param name="dict">dictionary</param>
		protected override void SaveForContext(View view, IDictionary<string, object> dict)
		{
			// The container is saved so RestoreContext can attach the same setup again.
			dict[DataContainerContextKey] = this.setupContainerReference;
			base.SaveForContext(view, dict);
		}

		/// <summary>
		/// Used to restore context.
		/// </summary>
		/// <param name="view">view</param>
		/// <param name="dict">dictionary</param>
		protected override void RestoreContext(View view, IDictionary<string, object> dict)
		{
			DataContainerReference containerRef = null;
			if (dict.ContainsKey(DataContainerContextKey))
			{
				containerRef = dict[DataContainerContextKey] as DataContainerReference;
			}

			// A missing or no longer alive reference resets the container to null. Assigning
			// through the property notifies observers whenever the value changes.
			if (containerRef != null && containerRef.IsAlive)
			{
				this.SetupContainerReference = containerRef;
			}
			else
			{
				this.SetupContainerReference = null;
			}

			base.RestoreContext(view, dict);
		}

		/// <summary>
		/// Adjust UI state.
		/// </summary>
		/// <param name="viewPassed">view value</param>
		/// <param name="forModelHook">value for model hook</param>
		protected override void AdjustSavedUIState(View viewPassed, bool forModelHook)
		{
			base.AdjustSavedUIState(viewPassed, forModelHook);

			// Return if a new file was not added
			if (!this.NewFileAdded)
			{
				return;
			}

			// Assumes the saved UI state is a TableViewUIState; the result of the cast is not
			// checked.
			TableViewUIState uistate = this.UIState as TableViewUIState;
			// The flag is cleared before the defaults are applied, so they are considered once per
			// add.
			this.NewFileAdded = false;

			List<float> columnWidth = uistate.ColumnWidth;
			// An empty width list gets five widths of 100, one per column from GetColumns.
			// Existing widths are left as saved.
			if (columnWidth.Count == 0)
			{
				columnWidth.Add(100f);
				columnWidth.Add(100f);
				columnWidth.Add(100f);
				columnWidth.Add(100f);
				columnWidth.Add(100f);
			}

			List<GridViewAutoSizeMode> colAutoSizeMode = uistate.ColumnAutoSizeMode;
			// As with widths, only an empty list is filled, here with Column auto-size for each of
			// the five columns.
			if (colAutoSizeMode.Count == 0)
			{
				colAutoSizeMode.Add(GridViewAutoSizeMode.Column);
				colAutoSizeMode.Add(GridViewAutoSizeMode.Column);
				colAutoSizeMode.Add(GridViewAutoSizeMode.Column);
				colAutoSizeMode.Add(GridViewAutoSizeMode.Column);
				colAutoSizeMode.Add(GridViewAutoSizeMode.Column);
			}
		}

		/// <summary>
		/// Used to compare rows.
		/// </summary>
		/// <param name="rowIndex1">row1</param>
		/// <param name="rowIndex2">row2</param>
		/// <param name="column">column</param>
		/// <param name="data1">data1</param>
		/// <param name="data2">data2</param>
		/// <returns>
		/// return zero, if the rows matches. else,return one or -1
		/// </returns>
		protected override int Compare(int rowIndex1, int rowIndex2, int column, object data1, object data2)
		{
			// Keep the master files in starting rowIndex
			if (column == (int)FilesOutlineColumns.MasterColumn)
			{
				// Only the Master column orders rows; every other column returns 0. Row indices
				// map to files through GetFileData.
				DataReference fileData1 = this.GetFileData(rowIndex1);
				DataReference fileData2 = this.GetFileData(rowIndex2);

				// A row without file data, such as the add-file row, counts as not master.
				bool isMaster1 = fileData1 != null ? DataModelHelper.GetProperty<bool>(CurrentContext.AsQueryContext, fileData1, nameof(FileDataProperties.Master)) : false;

				bool isMaster2 = fileData2 != null ? DataModelHelper.GetProperty<bool>(CurrentContext.AsQueryContext, fileData2, nameof(FileDataProperties.Master)) : false;
				// A master compared with a non-master gives 1, a non-master compared with a master
				// gives -1, and two masters or two non-masters give 0.
				if (isMaster1 && !isMaster2)
				{
					return 1;
				}
				else if (!isMaster1)
				{
					if (isMaster2)
					{
						return -1;
					}
				}
			}

			return 0;
		}

		private static void SetSupportFileBackgroundColor(TableCellInfo cell, bool valid)
		{
			// A valid cell keeps whatever color and tooltip it already had.
			if (!valid)
			{
				cell.BackColor = TableView.UnderdefinedColor;
				cell.ToolTipText = Locale.Format("Geometry Trace files require a supporting file.  Please attach an .info file.");
			}
		}

		private static TreeNodeInfo PopulateNewFileRow()
		{
			// New row indicates whether we want to create a new file or not 
			// ("Click here to add a new file" row in GUI). Hence New row = true
			TreeNodeInfo row = new TreeNodeInfo(new LoadTreeTag(FilesOutlineColumns.DataSourceColumn));
			//TableCellInfo represents contents of a single cell
			row.Cells = new List<TableCellInfo>();
			row.DisplayText = Locale.Format("Click here to add a file");
			row.EditText = string.Empty;

			TableCellInfo dataSourceCell = new TableCellInfo(string.Empty);
			dataSourceCell.ShowEditButton = true;
			dataSourceCell.ButtonImage = Addin.Images["Browse12x12"];
			dataSourceCell.ButtonToolTip = Locale.Format("Add an exisiting Data Source from a file");
			dataSourceCell.BackColor = TableView.ReadWriteCellColor;
			dataSourceCell.Tag = new LoadTreeTag(FilesOutlineColumns.LocationColumn);

			row.Cells.Add(dataSourceCell);

			TableCellInfo identifierCell = new TableCellInfo(string.Empty);
			// Identifier, Master and Description are read-only on the add row; only the
			// data-source cell offers the browse button.
			identifierCell.BackColor = TableView.ReadOnlyCellColor;
			identifierCell.Tag = new LoadTreeTag(FilesOutlineColumns.IdentifierColumn);
			//Cells is a list of all column entries to be filled for the particular row (Data Source, Location, Identifier, Description)
			row.Cells.Add(identifierCell);

			TableCellInfo masterCell = new TableCellInfo(string.Empty);
			masterCell.BackColor = TableView.ReadOnlyCellColor;
			masterCell.Tag = new LoadTreeTag(FilesOutlineColumns.MasterColumn);
			row.Cells.Add(masterCell);

			TableCellInfo descriptionCell = new TableCellInfo(string.Empty);
			descriptionCell.BackColor = TableView.ReadOnlyCellColor;
			descriptionCell.Tag = new LoadTreeTag(FilesOutlineColumns.DescriptionColumn);
			row.Cells.Add(descriptionCell);

			return row;
		}

		private static void SetCellForegroundColor(TableCellInfo cell, DataReference fileData)
		{
			DataReference fileReference = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, fileData, nameof(FileDataProperties.File));

			// A file data without a File reference leaves the text color unchanged.
			if (fileReference == null)
			{
				return;
			}

			string filePath = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileReference, nameof(InputDataProperties.Location));
			// Black when the stored Location exists on disk and red when it does not, so missing
			// local files stand out.
			cell.ForeColor = File.Exists(filePath) ? Palette.Black : Palette.Red;
		}

		/// <summary>
		/// Update external load File data.
		/// </summary>
		/// <param name="eventInfo">event Info</param>
		private static void UpdateExternalLoadFileData(IEvent eventInfo)
		{
			// Returns early for anything that is not a selection event on a DataView, and for
			// selection resets.
			UISelectionEvent args = eventInfo as UISelectionEvent;
			if (args == null) // not a selection event.
			{
				return;
			}

			// only handle project view selection.
			if (!(args.View is DataView))
			{
				return;
			}

			if (args.GetChange<DataReference>() == UISelectionChange.Reset)
			{
				return;
			}

			int count = args.GetSelection<DataReference>().Count;
		}

		/// <summary>
		/// Used to set cell background color.
		/// </summary>
		/// <param name="cell">cell</param>
		/// <param name="fileData">file data</param>
		private static void SetCellBackgroundColor(TableCellInfo cell, DataReference fileData)
		{

			// The checks run in order and the first failing rule wins, so a cell shows at most one
			// tooltip. A file that passes every rule keeps its current background.
			if (ExternalDataHelper.IsCdbFormatType(fileData) && !ExternalDataHelper.IsMaster(fileData))
			{
				cell.BackColor = TableView.UnderdefinedColor;
				cell.ToolTipText = Locale.Format("In the outline view, please add only one file of MAPDL CDB format type and make that as a Master");
			}
			else if (AXDTFormatHelper.IsAXDTFormatType(fileData) && !AXDTFormatHelper.IsAXDTValid(fileData))
			{
				cell.BackColor = TableView.UnderdefinedColor;
				cell.ToolTipText = Locale.Format("Please ensure that that all columns are set to a proper Quantity type with a valid Unit.");
			}
			else if (AXDTFormatHelper.IsAXDTFormatType(fileData) && !AXDTFormatHelper.AXDTUnitsHaveSameCoordinates(fileData))
			{
				cell.BackColor = TableView.UnderdefinedColor;
				cell.ToolTipText = Locale.Format("All coordinates must have the same unit.  AXDT source file must be updated and re-read to reflect updates.");
			}
			else if (!ExternalDataHelper.EnsureUnitsAreWB2Valid(fileData))
			{
				cell.BackColor = TableView.UnderdefinedColor;
				cell.ToolTipText = Locale.Format("One or more units selected do not map to valid WorkBench 2 units.  Please ensure all file property units are valid.");
			}
			else if (ExternalDataHelper.IsTraceFileFormatWithSupportFile(fileData) && !ExternalDataHelper.HasSupportFile(fileData))
			{
				cell.BackColor = TableView.UnderdefinedColor;
				cell.ToolTipText = Locale.Format("Geometry Trace files require a supporting file.  Please attach an .info file.");
			}
		}

		/// <summary>
		/// Used to populate the fileData rows
		/// </summary>
		/// <param name="fileData">fileData</param>
		/// <returns> returns a row of tree view</returns>
		private static TreeNodeInfo PopulateFileDataRow(DataReference fileData)
		{
			// Get ExternalLoadFileDataProperty reference
			DataReference fileDataProperty = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, fileData, nameof(FileDataProperties.FileDataProperty));

			// Get the file identifier
			string fileIdentifier = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileDataProperty, nameof(ExternalLoadFileDataProperties.FileIdentifier));

			// Get the file format type
			DataReference fileDataPropertyForFormat = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, fileData, nameof(FileDataProperties.FileDataProperty));
			// The format type is read from the FileDataProperty entity. It selects which rows get
			// a supporting-file child and goes into every tag of this row.
			ExternalLoad.Core.DataModel.FormatType formatType = DataModelHelper.GetProperty<ExternalLoad.Core.DataModel.FormatType>(CurrentContext.AsQueryContext, fileDataPropertyForFormat, nameof(ExternalLoadFileDataProperties.FormatType));

			//
			// initialize new row data
			//
			TreeNodeInfo row = new TreeNodeInfo(new LoadTreeTag(TreeTagType.SingleFile, formatType, fileData, FilesOutlineColumns.DataSourceColumn, fileIdentifier, true));
			row.Cells = new List<TableCellInfo>();

			// File Location
			DataReference fileForLocation = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, fileData, nameof(FileDataProperties.File));
			Dictionary<string, object> properties = GetFileEntityPropertiesQuery.InvokeAndWait(CurrentContext.AsQueryContext, fileForLocation);
			// Repository files show the display location from the file query, and local files show
			// their stored path.
			string location = ((bool)properties[nameof(GetFileEntityPropertiesResult.IsRepositoryFile)]) ? (string)properties[nameof(GetFileEntityPropertiesResult.DisplayLocation)] : DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileForLocation, nameof(InputDataProperties.Location));

			row.DisplayText = location;
			row.EditText = location;
			// The row is passed where a cell is expected, so the tree cell gets the same text and
			// background coloring as the other cells.
			SetCellForegroundColor(row, fileData);
			SetCellBackgroundColor(row, fileData);

			if ((bool)properties[nameof(GetFileEntityPropertiesResult.IsRepositoryFile)])
			{
				row.Image = Addin.Images["BrowseEKM"];
			}

			// As with supporting files, a missing stored path runs SetState on the container while
			// the row is being built.
			if (!File.Exists(DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileForLocation, nameof(InputDataProperties.Location))))
			{
				SetState.InvokeAndWait(fileData.Container);
			}

			TableCellInfo dataSourceCell = new TableCellInfo(string.Empty);
			dataSourceCell.ShowEditButton = true;
			dataSourceCell.ButtonImage = Addin.Images["Browse12x12"];
			dataSourceCell.ButtonToolTip = Locale.Format("Add an exisiting Data Source from a file");

			dataSourceCell.BackColor = TableView.ReadWriteCellColor;
			dataSourceCell.Tag = new LoadTreeTag(TreeTagType.SingleFile, formatType, fileData, FilesOutlineColumns.LocationColumn, fileIdentifier, true);
			SetCellBackgroundColor(dataSourceCell, fileData);
			row.Cells.Add(dataSourceCell);

			// File identifier
			TableCellInfo identifierCell = new TableCellInfo(fileIdentifier, false);
			identifierCell.EditText = fileIdentifier;
			identifierCell.Tag = new LoadTreeTag(TreeTagType.SingleFile, formatType, fileData, FilesOutlineColumns.IdentifierColumn, fileIdentifier, true);

			SetCellForegroundColor(identifierCell, fileData);
			SetCellBackgroundColor(identifierCell, fileData);
			row.Cells.Add(identifierCell);

			// Trace-format files never offer a Master checkbox, whatever their stored Master
			// value.
			bool isMaster = DataModelHelper.GetProperty<bool>(CurrentContext.AsQueryContext, fileData, nameof(FileDataProperties.Master));
			bool isTraceFileFormatType = ExternalDataHelper.IsTraceFileFormatType(fileData);
			TableCellInfo masterCell;
			// Trace format files get a plain empty Master cell with no tag. SetCellData refuses
			// an edit there, since it has no LoadTreeTag to route.
			if (isTraceFileFormatType)
			{
				masterCell = new TableCellInfo(string.Empty);
			}
			else
			{
				BooleanSpec masterSpec = new BooleanSpec();
				masterSpec.Access = default(SpecAccess);
				// The boolean cell's text is isMaster.ToString(), "True" or "False".
				// HandleFileDataModification compares the edited value against "True" exactly.
				masterCell = new TableCellInfo(masterSpec, isMaster.ToString());
				masterCell.ToolTipText = Locale.Format(isMaster ? "Master" : "Not a Master");
				masterCell.BackColor = TableView.ReadWriteCellColor;
				masterCell.Tag = new LoadTreeTag(TreeTagType.SingleFile, formatType, fileData, FilesOutlineColumns.MasterColumn, fileIdentifier, true);
			}

			SetCellForegroundColor(masterCell, fileData);
			SetCellBackgroundColor(masterCell, fileData);
			row.Cells.Add(masterCell);

			string description = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileData, nameof(FileDataProperties.Description));
			TableCellInfo descriptionCell = new TableCellInfo(description, false);
			descriptionCell.EditText = description;
			descriptionCell.Tag = new LoadTreeTag(TreeTagType.SingleFile, formatType, fileData, FilesOutlineColumns.DescriptionColumn, fileIdentifier, true);
			SetCellForegroundColor(descriptionCell, fileData);
			SetCellBackgroundColor(descriptionCell, fileData);
			row.Cells.Add(descriptionCell);
			return row;
		}

		private void AutoAddMatchingSupportFile(DataReference fileData)
		{
			// if there is a support file (.info for Ice), ensure its in the supporting file list
			if (CommonHelper.HasSupportFile(fileData))
			{
				return;
			}

			string infoFile = string.Empty;
			DataReference fileRef = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, fileData, nameof(FileDataProperties.File));
			string fileName = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileRef, nameof(InputDataProperties.Location));
			Dictionary<string, object> properties = GetFileEntityPropertiesQuery.InvokeAndWait(Melmedex.Core.Commands.CurrentContext.AsQueryContext, fileRef);
			// Repository files are never auto-matched; only local paths are searched for a sibling
			// .info file.
			if ((bool)properties[nameof(GetFileEntityPropertiesResult.IsRepositoryFile)])
			{
				return;
			}

			// The candidate sits beside the data file with the extension replaced. For example,
			// data\load.csv gives data\load.info. It is added only if it exists.
			if (!string.IsNullOrEmpty(fileName))
			{
				//info for the file
				string fileDir = Path.GetDirectoryName(fileName);
				infoFile = Path.Combine(fileDir, Path.GetFileNameWithoutExtension(fileName) + ".info");
				if (File.Exists(infoFile))
				{
					// Goes through the path-checked overload, so a file at an invalid design point
					// location throws here during tree expansion.
					this.AddOrModifySupportFile(fileData, infoFile);
				}
			}
		}

		private bool HandleNewFileData(string value)
		{
			// Empty text, a path that does not exist, or no container rejects the edit without
			// change.
			if (string.IsNullOrEmpty(value) || !File.Exists(value) || this.setupContainerReference == null)
			{
				return false;
			}
			// AddDataFiles may throw for an invalid location, in which case the flag and refresh
			// below are skipped.
			this.AddDataFiles(new[] { value });

			// The flag is set before the update so that AdjustSavedUIState sees it when the view
			// rebuilds.
			this.NewFileAdded = true;
			this.TriggerUpdate();

			return true;
		}

		private bool HandleSupportFileDataModification(TreeTag tag, string value)
		{
			DataReference fileData = tag.FileData;
			// Location edits add or replace the supporting file. Other columns act on the first
			// supporting file of this file data.
			switch (tag.Column)
			{
				case FilesOutlineColumns.DataSourceColumn:
				case FilesOutlineColumns.LocationColumn:
					if (string.IsNullOrEmpty(value) || !File.Exists(value) || this.setupContainerReference == null)
					{
						return false;
					}
					this.AddOrModifySupportFile(fileData, value);
					this.TriggerUpdate();
					return true;
				default:
					DataReference fileDataProperty = CommonHelper.GetFileDataProperty(fileData);
					DataReference supportFileDataReference = CommonHelper.GetSupportingFiles(fileDataProperty)[0];
					switch (tag.Column)
					{
						case FilesOutlineColumns.IdentifierColumn:
							//identifiers must be unique throughout setup modules
							DataReference externalLoadDataRef = GUIFilters.GetExternalLoadDataReference(ExternalLoadDataTypeName, CurrentContext.AsQueryContext, setupContainerReference);

							// Identifiers must be unique across the container's load data. A
							// duplicate returns false and leaves the stored value unchanged.
							if (Addin.HasFileIdentifier(externalLoadDataRef, value))
							{
								return false;
							}
							StandardCommands.SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, supportFileDataReference, "FileIdentifier", value);
							this.TriggerUpdate();
							return true;
						// Master is read-only for supporting files, so the edit only refreshes the
						// table.
						case FilesOutlineColumns.MasterColumn:
							this.TriggerUpdate();
							return true;
						case FilesOutlineColumns.DescriptionColumn:
							StandardCommands.SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, supportFileDataReference, "Description", value);
							this.TriggerUpdate();
							return true;
					}
					// A column not matched above falls through to false.
					break;
			}

			return false;
		}

		private bool HandleFileDataModification(LoadTreeTag tag, string value)
		{
			switch (tag.Column)
			{
				case FilesOutlineColumns.DataSourceColumn:
				case FilesOutlineColumns.LocationColumn:
					if (string.IsNullOrEmpty(value) || !File.Exists(value) || this.setupContainerReference == null)
					{
						return false;
					}

					// ChangeFileData throws for an invalid design point location, so no refresh
					// follows a rejected path.
					ChangeFileData(tag.FileData, value);

					this.TriggerUpdate();
					return true;
				case FilesOutlineColumns.IdentifierColumn:
					//identifier must be unique throughout setup module
					DataReference externalLoadDataReference = GUIFilters.GetExternalLoadDataReference(ExternalLoadDataTypeName, CurrentContext.AsQueryContext, setupContainerReference);

					// Same uniqueness rule as for supporting files. A value already used by any
					// file in the container is refused.
					if (Addin.HasFileIdentifier(externalLoadDataReference, value))
					{
						return false;
					}
					DataReference fileDataProperty = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, tag.FileData, nameof(FileDataProperties.FileDataProperty));
					StandardCommands.SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, fileDataProperty, nameof(ExternalLoadFileDataProperties.FileIdentifier), value);
					this.TriggerUpdate();
					return true;
				case FilesOutlineColumns.MasterColumn:
					// Only the exact text "True" sets master; any other value, including "true",
					// clears it.
					bool isMaster = value == "True";
					// Unlike the other columns, no explicit update is raised after this command.
					SetAsMaster.InvokeAndWait(CurrentContext.AsCommandContext, tag.FileData, isMaster);
					return true;
				case FilesOutlineColumns.DescriptionColumn:
					StandardCommands.SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, tag.FileData, nameof(FileDataProperties.Description), value);
					this.TriggerUpdate();
					return true;
			}

			return false;
		}

		private DataReference GetFileData(int row)
		{
			List<DataReference> filesData = this.GetFilesData();
			if (filesData != null)
			{
				// The file rows come first, in FilesData order, so row 0 maps to FilesData[0].
				// ElementAtOrDefault returns null for the add-file row past the end, and Compare
				// treats null as not a master.
				return filesData.ElementAtOrDefault(row);
			}

			return null;
		}

		private List<DataReference> GetFilesData()
		{
			// Returns null when no container is set or the container holds no load data entity.
			// Callers then show no file rows.
			if (this.setupContainerReference != null)
			{
				DataReference externalLoadDataReference = GUIFilters.GetExternalLoadDataReference(ExternalLoadDataTypeName, CurrentContext.AsQueryContext, this.setupContainerReference);

				if (externalLoadDataReference != null)
				{
					return DataModelHelper.GetProperty<List<DataReference>>(CurrentContext.AsQueryContext, externalLoadDataReference, nameof(ExternalLoadDataProperties.FilesData));
				}
			}

			return null;
		}

		private void InstanceOnEntitiesCreated(object sender,
		   FrameworkEventArgs frameworkEventArgs)
		{
			// return if this is not  for the current setup component
			DataReference entity = 
				frameworkEventArgs.EventInformation.GetData("Entity") as DataReference;
			if (entity != null)
			{
				if (entity.Type != ExternalLoadFileDataTypeName && entity.Container != this.setupContainerReference)
				{
					return;
				}
			}
			// An event that carries no entity also refreshes the table.
			this.NotifyObservers(ViewModelEvent.UPDATE);
		}

		private void InstanceEntityModified(object sender,
		   FrameworkEventArgs frameworkEventArgs)
		{
			// Only changes to these three entity types in this container can refresh the table.
			string[] validTypes = { ExternalLoadFileDataTypeName, ExternalLoadFileDataPropertyTypeName, ExternalLoadColumnDataTypeName };

			DataReference entity =
			  frameworkEventArgs.EventInformation.GetData("Entity") as DataReference;

			if (entity == null)
				return;

			// Entities of other containers are ignored, so other setups' edits do not rebuild this
			// table.
			if(entity.Container!=this.setupContainerReference) 
			{
				return;
			}

			if (!validTypes.Contains(entity.Type))
			{
				return;
			}

			bool trigger = false;
			ReadOnlyCollection<string> modifiedProperties;
			modifiedProperties = (ReadOnlyCollection<string>)frameworkEventArgs.EventInformation.GetData("Properties");
			if (modifiedProperties != null)
			{
				// Any change to file data refreshes the table. A file property entity refreshes
				// only when its format type or identifier changed, and column data only when its
				// DataType changed.
				switch (entity.Type)
				{
					case ExternalLoadFileDataTypeName:
						trigger = true;
						break;
					case ExternalLoadFileDataPropertyTypeName:
						if (modifiedProperties.Contains(nameof(ExternalLoadFileDataProperties.FormatType)) ||
						   modifiedProperties.Contains(nameof(ExternalLoadFileDataProperties.FileIdentifier)))
						{
							trigger = true;
						}
						break;
					case ExternalLoadColumnDataTypeName:
						if (modifiedProperties.Contains(nameof(ExternalLoadColumnDataProperties.DataType))) // Quantity
						{
							trigger = true;
						}
						break;
				}
			}

			if (!trigger)
			{
				// Fallback for changes not listed above: the table still refreshes if any
				// AXDT-format file in the container passes IsAXDTValid. An AXDT-format file that
				// fails validation does not trigger it, and neither do files of other formats.
				IEnumerable<DataReference> query = ProjectSchematicHelper.GetDataReferencesByType
							(CurrentContext.AsQueryContext, entity.Container, ExternalLoadDataTypeName);

				if (query != null && query.Any())
				{
					// Only the first load data entity of the container is scanned.
					var files = DataModelHelper.GetProperty<List<DataReference>>(CurrentContext.AsQueryContext, ListOperations.First(query), nameof(ExternalLoadDataProperties.FilesData));

					foreach (var fileData in files)
					{
						if (AXDTFormatHelper.IsAXDTFormatType(fileData))
						{
							if (AXDTFormatHelper.IsAXDTValid(fileData))
							{
								trigger = true;
								break;
							}
						}
					}
				}
			}

			if (!trigger)
			{
				return;
			}

			this.TriggerUpdate();
		}

		private void InstanceEntitiesDeleted(object sender,
		   FrameworkEventArgs frameworkEventArgs)
		{
			//make sure we are dealing with the correct entity and that the files are the ones we are looking for
			DataReferenceSet deletedEntities = frameworkEventArgs.EventInformation.GetData("Entities") as DataReferenceSet;
			if (deletedEntities == null || !deletedEntities.Any())
			{
				return;
			}

			// Only the first deleted entity is checked, so this entity alone decides whether the
			// batch refreshes the table. For example, a batch starting with another container's
			// entity is ignored even if it also removes file data from this container.
			DataReference entity = deletedEntities.First();

			if (entity.Container != this.setupContainerReference)
			{
				return;
			}
			if (entity.Type != ExternalLoadFileDataTypeName)
			{
				return;
			}

			this.TriggerUpdate();
		}
	}
}
