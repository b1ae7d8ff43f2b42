/*
 * Drives a tree-table view that lists the external data files of one setup container. Each file
 * gets a row. When a file's ApplicationSource equals
 * ExternalLoadConstants.ApplicationSourceAbaqus, its supporting files are shown as child rows.
 * "Click here to add" rows close both the file list and each supporting-file list. GetChildren
 * builds rows on demand from the data model reached through SetupContainerReference, and every row
 * and cell carries a ModelTreeTag that records its file data, column and identifier. Edits come
 * back through SetCellData, which picks a handler from that tag; each handler runs a data-model
 * command and then calls TriggerUpdate so the view asks for its rows again. Units events and,
 * between StartEventListening and StopEventListening, framework entity events also lead to
 * TriggerUpdate.
 */
namespace Melmedex.ExternalModel.GUI
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using Melmedex.Addins.Infrastructure.Events;
    using Melmedex.Addins.Infrastructure.StaticHelpers;
    using Melmedex.Core.Commands;
    using Melmedex.Core.Commands.Standard;
    using Melmedex.Core.DataModel;
    using Melmedex.Core.DataModel.ProjectSystem;
    using Melmedex.Core.Events;
    using Melmedex.Core.FileManagement.Queries;
    using Melmedex.Core.Locale;

    using Melmedex.ExternaModel.GUI;

    using Melmedex.ExternalLoad.Common;
    using Melmedex.ExternalLoad.Common.DataModel;
    using Melmedex.ExternalLoad.GUI;
    using Melmedex.ExternalLoad.GUI.Common;

    using Melmedex.ExternalModel.Core;
    using Melmedex.ExternalModel.Core.Commands;
    using Melmedex.ExternalModel.Core.DataModel;

    using Melmedex.UI;
    using Melmedex.UI.Toolkit;
    using Melmedex.UI.Toolkit.Drawing;
    using Melmedex.UI.Views;

    using Melmedex.Utilities;
    using Melmedex.Utilities.Table;

    using Entity = Melmedex.Core.DataModel.DataReference;


    /// <summary>
    /// Supplies rows, cells, column layout and edit handling for the files outline table. It also
    /// reacts to data-model and units events by asking its observers to refresh. All data-model
    /// reads go through CurrentContext.AsQueryContext, and all writes go through command
    /// InvokeAndWait calls on CurrentContext.AsCommandContext.
    /// </summary>
    internal class FilesOutlineModel : TreeTableModel, IEventObserver
    {
        #region Public Properties

        /// <summary>
        /// This supplies the tree label. 
        /// </summary>
        public override TableCellInfo TreeColumnTitle
        {
            get
            {
                // A new cell is built on each read, so the title text is formatted again every
                // time the view asks for it.
                return new TableCellInfo(Message.Format("Data Source"), true);
            }      
        }

        /// <summary>
        /// Gets or sets the setup container reference.
        /// </summary>
        public DataContainerReference SetupContainerReference
        {
            get
            {
                // When no container is set, GetFilesData returns null, and the top level then
                // holds only the "add a file" row.
                return this.setupContainerReference;
            }
            set
            {
                // Assigning only stores the reference and raises no update. Rows reflect the new
                // container the next time GetChildren runs, for example after TriggerUpdate.
                this.setupContainerReference = value;
            }
        }

        /// <summary>
        ///  The list of column labels (excluding tree column)
        /// </summary>
        public override List<string> ColumnLabels
        {
            get
            {
                // The list is static and built on first use, so every instance shares the same
                // three labels, formatted when the first instance asked for them.
                if (columns == null)
                {
                    columns = new List<string>();
                    columns.Add(Message.Format("Location"));
                    columns.Add(Message.Format("Identifier"));
                    columns.Add(Message.Format("Description"));
                }

                return columns;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Provides children for the specified tree node.
        /// </summary>
        /// <param name="parent">The parent tree node.</param>
        /// <returns>An enumerable containing the child nodes.</returns>
        public override IEnumerable<TreeNodeInfo> GetChildren(TreeNodeInfo parent)
        {
            // Called with null for the top level and with a node for its children; the same list
            // type is returned in both cases, and an empty list means the node has no children.
            var items = new List<TreeNodeInfo>();
            
            if(parent == null)
            {
                // Top-level nodes
                List<Entity> filesData = GetFilesData();
                // A null list (no container, or no external model found for it) skips straight to
                // the add row, so the top level always has at least that row.
                if (filesData != null)
                {
                    foreach (Entity fileData in filesData)
                    {
                        TreeNodeInfo row = PopulateFileDataRow(fileData);
                        items.Add(row);
                    }
                }

                // The add row is appended after all file rows, which is why HandleNewFileData can
                // take the current row count as the position the new file will take.
                items.Add(PopulateNewFileRow());
            }
            else
            {
                // Every node this model creates carries a ModelTreeTag, so the cast holds for
                // nodes built here; only whole-file rows with file data can have children.
                ModelTreeTag tag = (ModelTreeTag) parent.Tag;
                if (tag.TagType == TreeTagType.SingleFile && tag.FileData != null)
                {
                    Entity fileDataProperty = DataModelHelper.GetProperty<Entity>(CurrentContext.AsQueryContext, tag.FileData, "FileDataProperty");
                    // The supporting-file list lives on the bound FileDataProperty, not on the
                    // file data itself; the file's own FileIdentifier is read from the same
                    // property in PopulateFileDataRow.
                    ExternalModelFileDataProperty fileDataPropBound = DataModelHelper.TryBind<ExternalModelFileDataProperty>(CurrentContext.AsQueryContext, fileDataProperty);
                    // Files of any other application source return an empty list here, so their
                    // rows show no supporting-file children and no add row beneath them.
                    if (fileDataPropBound.ApplicationSource == ExternalLoadConstants.ApplicationSourceAbaqus)
                    {
                        foreach (Entity supportingFile in fileDataPropBound.SupportingFiles)
                        {
                            // Supporting-file rows keep the order of SupportingFiles, and the
                            // add-supporting-file row follows them as the last child.
                            items.Add(PopulateSupportFileRow(tag.FileData, supportingFile));
                        }

                        TreeNodeInfo newSupportFileNode = PopulateNewSupportFileRow(tag.FileData);
                        items.Add(newSupportFileNode);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Populates "New Supporting File" row.
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        public static TreeNodeInfo PopulateNewSupportFileRow(Entity fileData)
        {
            // The node tag holds the parent file data and no identifier, unlike
            // PopulateSupportFileRow, whose tags carry the supporting file's identifier.
            TreeNodeInfo newNode = new TreeNodeInfo(
            new ModelTreeTag(TreeTagType.SupportingFile, fileData, FilesOutlineColumns.DataSourceColumn, true), null);

            newNode.Cells = new List<TableCellInfo>();
            string sLocation = Message.Format("Click here to add a supporting file");
            string sIdentifier = string.Empty;
            string sDescription = string.Empty;
            bool isRepositoryFile = false;

            newNode.DisplayText = sLocation;
            newNode.EditText = string.Empty;
            if (isRepositoryFile)
            {
                newNode.Image = Addin.Images["BrowseEKM"];
            }

            // Passing true leaves the colour and tooltip as they are, because
            // SetSupportFileBackgroundColor only changes cells of invalid files.
            SetSupportFileBackgroundColor(newNode, true);

            // The location cell is where the browse button sits; OnEditButtonClick reads this
            // cell's tag to build the context menu arguments.
            TableCellInfo locationCell = new TableCellInfo(string.Empty, true)
            {
                ShowEditButton = true, 
                ButtonImage = Addin.Images["Browse12x12"], 
                ButtonToolTip = Message.Format("Add an exisiting Data Source from a file"),
                BackColor = TableView.ReadWriteCellColor,
                Tag = new ModelTreeTag(TreeTagType.SupportingFile, fileData, FilesOutlineColumns.LocationColumn, true)
            };

            SetSupportFileBackgroundColor(locationCell, true);
            newNode.Cells.Add(locationCell);

            TableCellInfo identifierCell = new TableCellInfo(
                sIdentifier, 
                true)
            {
                Tag = new ModelTreeTag(TreeTagType.SupportingFile, fileData, FilesOutlineColumns.IdentifierColumn, true)
            };
            SetSupportFileBackgroundColor(identifierCell, true);
            newNode.Cells.Add(identifierCell);

            TableCellInfo descriptionCell = new TableCellInfo(
                sDescription, 
                true)
            {
                Tag = new ModelTreeTag(TreeTagType.SupportingFile, fileData, FilesOutlineColumns.DescriptionColumn, true)
            };
            SetSupportFileBackgroundColor(descriptionCell, true);
            newNode.Cells.Add(descriptionCell);

            return newNode;
        }

        /// <summary>
        /// Populates a supporting file row.
        /// </summary>
        /// <param name="fileData">The containing file data</param>
        /// <param name="supportingFile">The supporting file object</param>
        /// <returns>A populated row for the supporting file.</returns>
        public static TreeNodeInfo PopulateSupportFileRow(Entity fileData, Entity supportingFile)
        {
            bool isValid = true;
            // This default is replaced in both branches below, so a shown supporting-file row
            // never displays the add prompt.
            string sLocation = Message.Format("Click here to add a supporting file");
            string sIdentifier = string.Empty;
            string sDescription = string.Empty;
            bool isRepositoryFile = false;
            Entity fileProp = DataModelHelper.GetProperty<Entity>(CurrentContext.AsQueryContext, supportingFile, "File");
            // The returned dictionary is indexed by "IsRepositoryFile" and "DisplayLocation" and
            // cast directly, so both entries are expected to be present for any file entity passed
            // in.
            var filePropDict = GetFileEntityPropertiesQuery.InvokeAndWait(CurrentContext.AsQueryContext, fileProp);

            // For repository files the row shows DisplayLocation; otherwise it shows the data
            // model Location, which is also the path checked on disk below.
            if ((bool)filePropDict["IsRepositoryFile"])
            {
                isRepositoryFile = true;
                sLocation = (string)filePropDict["DisplayLocation"];
            }
            else
            {
                sLocation = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileProp, "Location");
            }

            // Identifier and description are read from the supporting-file entity itself, while
            // location comes from its File property.
            sIdentifier = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, supportingFile, "FileIdentifier");
            sDescription = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, supportingFile, "Description");
            // The existence check always uses the data model Location, even for repository files
            // whose displayed text is DisplayLocation.
            string sDataModelLocation = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileProp, "Location");

            // A missing file only colours the row and updates state on the server; the row is
            // still returned and shown.
            if (!File.Exists(sDataModelLocation))
            {
                isValid = false;
                // Notify server that file is invalid.
                SetState.InvokeAndWait(fileData.Container);
            }

            // The identifier in this tag is later matched against each supporting file's
            // FileIdentifier in HandleSupportFileDataModification, so it must stay equal to the
            // value read above.
            TreeNodeInfo newNode = new TreeNodeInfo(
            new ModelTreeTag(TreeTagType.SupportingFile, fileData, FilesOutlineColumns.DataSourceColumn, sIdentifier, true), null);

            newNode.Cells = new List<TableCellInfo>();
            newNode.DisplayText = sLocation;
            newNode.EditText = string.Empty;
            if (isRepositoryFile)
            {
               newNode.Image = Addin.Images["BrowseEKM"];
            }

            // When isValid is false, this and the calls below give the node and every cell the
            // same undefined colour and tooltip. Each cell is coloured after its own settings, so
            // the BackColor set in the location cell's initializer is replaced too.
            SetSupportFileBackgroundColor(newNode, isValid);

            TableCellInfo locationCell = new TableCellInfo(string.Empty, true)
                 {
                     ShowEditButton = true, 
                     ButtonImage = Addin.Images["Browse12x12"], 
                     ButtonToolTip = Message.Format("Add an exisiting Data Source from a file"),
                     BackColor = TableView.ReadWriteCellColor,
                     Tag = new ModelTreeTag(TreeTagType.SupportingFile, fileData, FilesOutlineColumns.LocationColumn, sIdentifier, true)
                 };
             SetSupportFileBackgroundColor(locationCell, isValid);
             newNode.Cells.Add(locationCell);

            // Unlike the add-supporting-file row, identifier and description cells here are built
            // with false as the second argument and carry the stored values.
            TableCellInfo identifierCell = new TableCellInfo(
                sIdentifier, 
                false)
            {
                Tag = new ModelTreeTag(TreeTagType.SupportingFile, fileData, FilesOutlineColumns.IdentifierColumn, sIdentifier, true)
            };
            SetSupportFileBackgroundColor(identifierCell, isValid);
            newNode.Cells.Add(identifierCell);

            TableCellInfo descriptionCell = new TableCellInfo(
                sDescription, 
                false)
            {
                Tag = new ModelTreeTag(TreeTagType.SupportingFile, fileData, FilesOutlineColumns.DescriptionColumn, sIdentifier, true)
            };
            SetSupportFileBackgroundColor(descriptionCell, isValid);
            newNode.Cells.Add(descriptionCell);

            return newNode;
        }

        /// <summary>
        /// Gets the clipboard operation.
        /// </summary>
        /// <param name="args">The arguments to the copy operation.</param>
        public override void GetCopyOption(ClipboardOperationArgs args)
        {
            // The base result is replaced by the line below, which starts every request at plain
            // Copy.
            base.GetCopyOption(args);

            UISelection<ModelTreeTag> selection = args.View.GetSelection<ModelTreeTag>();
            // Copy is the fallback for a null or empty selection; cut is offered only when the
            // checks below pass.
            args.AllowedOperation = ClipboardOption.Copy;
            if (selection != null)
            {
                List<ModelTreeTag> tags = selection.Items;
                if (tags.Count > 0)
                {
                    // A tag is treated as read-only when it has no file data, or when it is the
                    // data source column of a file that comes from the repository. One such tag
                    // anywhere in the selection keeps the operation at Copy.
                    var readOnlyFileData = from item in tags
                                           where item.FileData == null || (item.Column == FilesOutlineColumns.DataSourceColumn && ExternalModelHelper.IsFileDataFromRepository(item.FileData))
                                           select item;
                    // Example: selecting the identifier cells of two local files gives no
                    // read-only items, so CopyCut is allowed; adding the add row's cell to that
                    // selection drops back to Copy.
                    if (!readOnlyFileData.Any())
                    {
                        args.AllowedOperation = ClipboardOption.CopyCut;
                    }
                }
            }
        }

        /// <summary>
        /// Defines the columns to become cell editors.
        /// </summary>
        /// <returns>A <see cref="List{Column}"/> containing the columns that are cell editors.</returns>
        public override List<Column> GetColumns()
        {
            // Four columns with indices 0 to 3 are declared, one more than ColumnLabels, which
            // leaves out the tree column. Index 1 has no style, sorting or filter settings.
            List<Column> columns = new List<Column>();
            int index = 0;
            columns.Add(new Column(string.Empty, index)
            {
                Style = Column.ColumnStyle.Path, IsSortable = true, SortingMethod = Column.ColumnSortingMethod.StringLength, Filter = Column.ColumnFilter.Everywhere
            });

            index++;
            columns.Add(new Column(string.Empty, index));
            
            index++;
            columns.Add(new Column(string.Empty, index)
            {
                Style = Column.ColumnStyle.Path, IsSortable = true, SortingMethod = Column.ColumnSortingMethod.StringLength, Filter = Column.ColumnFilter.Everywhere
            });

            index++;
            columns.Add(new Column(string.Empty, index)
            {
                Style = Column.ColumnStyle.Path, IsSortable = true, SortingMethod = Column.ColumnSortingMethod.StringLength, Filter = Column.ColumnFilter.Everywhere
            });

            return columns;
        }

        public override Column.ColumnFilter FilterOption(int columnIndex)
        {
            // Filtering is enabled for indices 0, 2 and 3 only, as GetColumns declares. All other
            // indices return None.
            switch (columnIndex)
            {
                case 0:
                case 2:
                case 3:
                    return Column.ColumnFilter.Everywhere;
                default:
                    return Column.ColumnFilter.None;
            }
            
        }

        /// <summary>
        /// Sets the cell data at the given index.
        /// </summary>
        /// <param name="node">The tree node for the row.</param>
        /// <param name="index">The -1 based index to the cell.</param>
        /// <param name="value">The new text value of the cell.</param>
        /// <returns>True if the value was stored.</returns>
        public override bool SetCellData(TreeNodeInfo node, int index, string value)
        {
            // False is returned when the chosen handler rejects the value, and the handlers make
            // no change in that case.
            bool result = false;
            ModelTreeTag tag;
            // Index -1 addresses the tree column, whose tag sits on the node itself rather than in
            // Cells.
            if (index == -1)
            {
                tag = (ModelTreeTag)node.Tag;
            }
            else
            {
                // Every cell of this model's rows carries a tag.
                TableCellInfo cell = node.Cells[index];
                tag = (ModelTreeTag)cell.Tag;
            }

            // The order of the checks matters: the new-row flag is tested before the
            // supporting-file flag, and whole-file rows fall through to the last branch.
            if (tag.IsNewRow)
            {
                result = HandleNewFileData(value);
            }
            else if (tag.IsSupportFile)
            {
                result = HandleSupportFileDataModification(tag, value);
            }
            else
            {
                result = HandleFileDataModification(tag, value);
            }

            return result;
        }

        /// <summary>
        /// Event handler for the user clicking on an Edit Button.
        /// </summary>
        /// <param name="row">The row index where the button exists.</param>
        /// <param name="column">The column index where the button exists.</param>
        /// <param name="value">The current value of edit text.</param>
        /// <returns>A string containing an editor for the menu, if needed.</returns>
        public override string OnEditButtonClick(Row row, Column column, string value)
        {
            // Set up the context menu and pop it up
            TableCellInfo cell = this.GetCellData(row, column);

            // A cell without a tag is flagged as a new row, and the menu is then given no tag;
            // otherwise the cell's tag goes to the menu so it knows which file and column it is
            // acting on.
            EditButtonArgs editArgs = new EditButtonArgs();

            if (cell.Tag == null)
            {
                editArgs.IsNewRow = true;
            }
            else
            {
                editArgs.Tag = (ModelTreeTag)cell.Tag;
            }

            // The model passes itself so the menu's actions can call back into methods such as
            // AddDataFiles or AddOrModifySupportFile.
            editArgs.ExternalModelTable = this;
            editArgs.RowIndex = row.Index;
            editArgs.ColumnIndex = column.Index;

            // The view is looked up by the name "Data" in the active workspace, and the cell at
            // the clicked model coordinates is cast to a button cell to read its bounds.
            TableView view = UIManager.Instance.GetActiveWorkspace().GetView("Data") as TableView;
            GridViewButtonCell buttonCell = view.GetGridCellByModelCoord(row.Index, column.Index) as GridViewButtonCell;
            RectangleF cellBounds = buttonCell.Bounds;
            // The menu anchors 22 units left of the cell's right edge at its bottom edge. The
            // point is converted from world to grid coordinates and then to screen coordinates for
            // ShowContextMenu.
            PointF buttonPt = view.GridView.PointFromWorld(new PointF(cellBounds.Right - 22, cellBounds.Bottom));
            Point screenPos = view.GridView.PointToGlobal(Point.Truncate(buttonPt));
            view.ShowContextMenu("EditButton", editArgs, view.Control, screenPos);

            // The cell text is never changed here; any change comes from the menu action.
            return string.Empty;
        }
        #endregion
        #region EventHandler
        
        void IEventObserver.Receive(IEvent eventInfo)
        {
            // Only events from the "Units" source with one of the two topics below cause a
            // refresh; every other event is ignored.
            if (eventInfo.Source == "Units")
            {
                if (eventInfo.Topic == "UnitsDisplaySettingsChanged" || eventInfo.Topic == "ProjectUnitSystemChanged")
                {
                    TriggerUpdate();
                }
            }
        }
        #endregion


        /// <summary>
        /// The model subscribes to the event manager as soon as it is built; StartEventListening
        /// checks IsObserverSubscribed so this subscription is not added a second time.
        /// </summary>
        public FilesOutlineModel()
        {
            // Register for units changed events
            UIManager.Instance.EventManager.Subscribe(this);
        }

        /// <summary>
        /// Sets the cell background color to reflect validity of the supportinf file.
        /// </summary>
        /// <param name="cell">The <see cref="TableCellInfo"/> representing the cell.</param>
        /// <param name="valid">True if the supporting file is valid.</param>
        private static void SetSupportFileBackgroundColor(TableCellInfo cell, bool valid)
        {
            // If the file is missing, set background color to red to indicate to the user that the file doesn't
            // exist.
            if (!valid)
            {
                // Only the invalid case changes the cell; for valid files the caller's colours and
                // tooltip are left untouched.
                cell.BackColor = TableView.UnderdefinedColor;
                cell.ToolTipText = Message.Format("Geometry Trace files require a supporting file.  Please attach an .info file.");
            }
        }

        /// <summary>
        /// Populates "New File" row.
        /// </summary>
        /// <returns></returns>
        private static TreeNodeInfo PopulateNewFileRow()
        {
            // The tags built with only a column give this row no file data, which GetCopyOption
            // treats as read-only.
            TreeNodeInfo newNode = new TreeNodeInfo(
            new ModelTreeTag(FilesOutlineColumns.DataSourceColumn), null);

            newNode.Cells = new List<TableCellInfo>();

            newNode.DisplayText = Message.Format("Click here to add a file");
            newNode.EditText = string.Empty;

            // Of the three cells, only the location cell gets a browse button and the read-write
            // colour; identifier and description use the read-only colour.
            TableCellInfo locationCell = new TableCellInfo(string.Empty, true)
            {
                ShowEditButton = true,
                ButtonImage = Addin.Images["Browse12x12"],
                ButtonToolTip = Message.Format("Add an exisiting Data Source from a file"),
                BackColor = TableView.ReadWriteCellColor,
                Tag = new ModelTreeTag(FilesOutlineColumns.LocationColumn)
            };
            newNode.Cells.Add(locationCell);

            TableCellInfo identifierCell = new TableCellInfo(string.Empty, true)
            {
                BackColor = TableView.ReadOnlyCellColor,
                Tag = new ModelTreeTag(FilesOutlineColumns.IdentifierColumn)
            };
            newNode.Cells.Add(identifierCell);

            TableCellInfo descriptionCell = new TableCellInfo(string.Empty, true)
            {
                BackColor = TableView.ReadOnlyCellColor,
                Tag = new ModelTreeTag(FilesOutlineColumns.DescriptionColumn)
            };
            newNode.Cells.Add(descriptionCell);

            return newNode;
        }

        /// <summary>
        /// Sets the foreground of a cell based on the file existence.
        /// </summary>
        /// <param name="cell">The <see cref="TableCellInfo"/> representing the cell.</param>
        /// <param name="fileData">The <see cref="Entity"/> representing the file data object.</param>
        private static void SetCellForegroundColor(TableCellInfo cell, Entity fileData)
        {
            // File data without a File property leaves the cell's foreground unchanged.
            Entity fileProp = DataModelHelper.GetProperty<Entity>(CurrentContext.AsQueryContext, fileData, "File");
            if (fileProp == null)
            {
                return;
            }

            string dataModelLocation = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileProp, "Location");
            // Black marks a file found on disk at its data model Location and red marks a missing
            // one; repository files are checked at the same Location.
            cell.ForeColor = File.Exists(dataModelLocation) ? Palette.Black : Palette.Red;
        }

        /// <summary>
        /// Populates a file data row.
        /// </summary>
        /// <param name="fileData">The <see cref="Entity"/> representing the file property.</param>
        /// <returns>A row for the file property.</returns>
        private static TreeNodeInfo PopulateFileDataRow(Entity fileData)
        {
            // The identifier comes from FileDataProperty, and it is copied into every tag of this
            // row so edits and copies can refer to the file by it.
            Entity fileDataProperty = DataModelHelper.GetProperty<Entity>(CurrentContext.AsQueryContext, fileData, "FileDataProperty");
            string fileIdentifier = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileDataProperty, "FileIdentifier");
            
            TreeNodeInfo newNode = new TreeNodeInfo(
            new ModelTreeTag(TreeTagType.SingleFile, fileData, FilesOutlineColumns.DataSourceColumn, fileIdentifier, true), null);

            newNode.Cells = new List<TableCellInfo>();
            Entity fileProp = DataModelHelper.GetProperty<Entity>(CurrentContext.AsQueryContext, fileData, "File");
            var filePropDict = GetFileEntityPropertiesQuery.InvokeAndWait(CurrentContext.AsQueryContext, fileProp);
            // The displayed and edit text both use DisplayLocation for repository files and the
            // data model Location otherwise, matching PopulateSupportFileRow.
            string sLocation = (bool)filePropDict["IsRepositoryFile"] ? (string)filePropDict["DisplayLocation"] : DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileProp, "Location");
            newNode.DisplayText = sLocation;
            newNode.EditText = sLocation;

            // TreeNodeInfo is passed where a TableCellInfo is expected, so the tree cell gets the
            // same black or red foreground as the other cells.
            SetCellForegroundColor(newNode, fileData);

            if ((bool) filePropDict["IsRepositoryFile"])
            {
                newNode.Image = Addin.Images["BrowseEKM"];
            }

            // Notify server to check to see if the file is broken.
            string sDataModelLocation = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileProp, "Location");
            // The path on disk is checked again here so the server is told about a missing file
            // each time this row is built.
            if (!File.Exists(sDataModelLocation))
            {
                SetState.InvokeAndWait(fileData.Container);
            }

            TableCellInfo locationCell = new TableCellInfo(string.Empty, true)
                                                {
                                                    ShowEditButton = true, 
                                                    ButtonImage = Addin.Images["Browse12x12"], 
                                                    ButtonToolTip = Message.Format("Add an exisiting Data Source from a file"),
                                                    BackColor = TableView.ReadWriteCellColor,
                                                    Tag = new ModelTreeTag(TreeTagType.SingleFile, fileData, FilesOutlineColumns.LocationColumn, fileIdentifier, true)
                                                };
            newNode.Cells.Add(locationCell);

            // The identifier cell shows and edits the FileIdentifier; edits to it reach
            // HandleFileDataModification, which rejects identifiers already in use.
            TableCellInfo identifierCell = new TableCellInfo(
                fileIdentifier,
                false)
            {
                EditText = fileIdentifier,
                Tag = new ModelTreeTag(TreeTagType.SingleFile, fileData, FilesOutlineColumns.IdentifierColumn, fileIdentifier, true)
            };
            SetCellForegroundColor(identifierCell, fileData);
            newNode.Cells.Add(identifierCell);

            // Description is read from the file data itself, the same entity
            // HandleFileDataModification writes it to.
            string sDescription = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileData, "Description");
            TableCellInfo descriptionCell = new TableCellInfo(
                sDescription, 
                false)
            {
                EditText = sDescription,
                Tag = new ModelTreeTag(TreeTagType.SingleFile, fileData, FilesOutlineColumns.DescriptionColumn, fileIdentifier, true)
            };
            SetCellForegroundColor(descriptionCell, fileData);
            newNode.Cells.Add(descriptionCell);

            return newNode;
        }

        /// <summary>
        /// Handles new file data.
        /// </summary>
        /// <param name="value"></param>
        private bool HandleNewFileData(string value)
        {
            // An empty value, a path that does not exist, or no setup container leaves the model
            // unchanged and reports false to the view.
            if (string.IsNullOrEmpty(value) || !File.Exists(value) || 
                this.setupContainerReference == null)
                return false;

            // The new file takes the place of the "add a file" row, the last row.
            this.newFileRow = this.GetRows().Count;
            // AddDataFiles can throw UserReadableFailureException for a path outside the current
            // design point location; the flag below is then not set.
            this.AddDataFiles(new[] { value });

            // AdjustSavedUIState reads NewFileAdded and newFileRow to focus the new row. Example:
            // with two files plus the add row, newFileRow is 3 if GetRows returns those three, and
            // the new file lands at row index 2 = newFileRow - 1.
            this.NewFileAdded = true;
            this.TriggerUpdate();

            return true;
        }

        /// <summary>
        /// Handles the file store file data modification.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool HandleFileDataModification(ModelTreeTag tag, string value)
        {
            // The data source and location columns both replace the file; identifier and
            // description edit stored properties; any other column returns false.
            switch (tag.Column)
            {
                case FilesOutlineColumns.DataSourceColumn:
                case FilesOutlineColumns.LocationColumn:
                    // The same checks as for a new file apply, so a rejected path leaves the
                    // current file in place.
                    if (string.IsNullOrEmpty(value) || !File.Exists(value) || 
                        this.setupContainerReference == null)
                        return false;

                    // ChangeFileData throws UserReadableFailureException for paths outside the
                    // current design point location, before any update is triggered.
                    this.ChangeFileData(tag.FileData, value);

                    this.TriggerUpdate();

                    return true;
                    
                case FilesOutlineColumns.IdentifierColumn:
                    DataReference extModelRef = GuiFilters.GetExternalModelDataReference(CurrentContext.AsQueryContext, this.setupContainerReference);
                    // An identifier that HasFileIdentifier reports for the external model returns
                    // false and leaves the data untouched.
                    if (Addin.HasFileIdentifier(extModelRef, value))
                    {
                        return false;
                    }

                    // The identifier is stored on FileDataProperty, the same entity
                    // PopulateFileDataRow reads it from, not on the file data.
                    DataReference fileDataProperty = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, tag.FileData, "FileDataProperty");
                    SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, fileDataProperty, "FileIdentifier", value);
                    this.TriggerUpdate();

                    return true;

                case FilesOutlineColumns.DescriptionColumn:
                    // The description has no uniqueness check, so any text, including empty, is
                    // written.
                    SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, tag.FileData, "Description", value);
                    this.TriggerUpdate();

                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the file data in the model.
        /// </summary>
        /// <param name="row">The zero-based row index.</param>
        /// <returns>A data reference to the associated file data.</returns>
        private DataReference GetFileData(int row)
        {
            var filesData = GetFilesData();
            // Rows are counted from 1 here: row 1 gives the first file data. Row 0 gives index -1,
            // and ElementAtOrDefault returns null for it and for any index past the end.
            return (filesData != null) ? filesData.ElementAtOrDefault(row - 1) : null;
        }

        /// <summary>
        /// Gets the file data in the model.
        /// </summary>
        /// <returns>A data reference to the associated file data.</returns>
        private List<DataReference> GetFilesData()
        {
            // Both a missing container and a container with no external model give null, which
            // callers treat as "no files".
            if (this.setupContainerReference != null)
            {
                DataReference extModelRef = GuiFilters.GetExternalModelDataReference(CurrentContext.AsQueryContext, this.setupContainerReference);
                if (extModelRef != null)
                {
                    // This list is the source for the top-level file rows, in the order the data
                    // model returns it.
                    return DataModelHelper.GetProperty<List<DataReference>>(CurrentContext.AsQueryContext, extModelRef, "FilesData");
                }
            }

            return null;
        }

        /// <summary>
        /// Handles entity modified event
        /// </summary>
        /// <param name="sender">The sender and is not used.</param>
        /// <param name="e">The <see cref="FrameworkEventArgs"/> instance containing the event data.</param>
        private void InstanceEntityModified(object sender, FrameworkEventArgs e)
        {
            // Only modifications of ExternalModelFileData or ExternalModelFileDataProperty
            // entities in this model's setup container get past the checks below.
            DataReference changedDR = e.EventInformation.GetData("Entity") as DataReference;
            if (changedDR == null)
            {
                return;
            }

            if (changedDR.Container != this.setupContainerReference)
            {
                return;
            }

            if (!(changedDR.Type == "ExternalModelFileData" || changedDR.Type == "ExternalModelFileDataProperty"))
            {
                return;
            }

            bool shouldUpdate = false;
            // The direct cast accepts null. A null Properties entry leaves shouldUpdate false, so
            // no refresh happens even for a matching entity.
            ReadOnlyCollection<string> changedProperties = (ReadOnlyCollection<string>)e.EventInformation.GetData("Properties");
            if (changedProperties != null)
            {
                // Both accepted types set shouldUpdate, so any matching entity that reports
                // changed properties triggers a refresh.
                switch (changedDR.Type)
                {
                    case "ExternalModelFileData":
                        shouldUpdate = true;
                        break;
                    case "ExternalModelFileDataProperty":
                        shouldUpdate = true;
                        break;
                    default:
                        break;
                }
            }

            if (!shouldUpdate)
            {
                return;
            }

            this.TriggerUpdate();
        }

        private void InstanceOnEntitiesCreated(object sender, FrameworkEventArgs frameworkEventArgs)
        {
            // A missing or non-DataReference entity skips the filter and notifies observers
            // directly.
            DataReference entity = frameworkEventArgs.EventInformation.GetData("Entity") as DataReference;
            if (entity != null)
            {
                // The early return needs both conditions: an entity of type ExternalModelFileData
                // refreshes whatever its container, and so does an entity of any type in this
                // setup container.
                if (entity.Type != "ExternalModelFileData" && entity.Container != this.setupContainerReference)
                {
                    return;
                }
            }

            NotifyObservers(ViewModelEvent.UPDATE);
        }

        /// <summary>
        /// Handles entities deleted event
        /// </summary>
        /// <param name="sender">The sender and is not used.</param>
        /// <param name="e">The <see cref="FrameworkEventArgs"/> instance containing the event data.</param>
        private void InstanceEntitiesDeleted(object sender, FrameworkEventArgs e)
        {
            DataReferenceSet deletedEntities = e.EventInformation.GetData("Entities") as DataReferenceSet;
            // A null or empty set ends here, so First below always has an element to return.
            if (deletedEntities == null || !deletedEntities.Any())
            {
                return;
            }

            // A file data of this setup anywhere in the set refreshes the table; otherwise the
            // first deleted entity fails the checks below.
            DataReference deletedEntity = deletedEntities.FirstOrDefault(d => d.Container == this.setupContainerReference && d.Type == "ExternalModelFileData") ?? deletedEntities.First();
            if (deletedEntity.Container != this.setupContainerReference)
            {
                return;
            }

            if (deletedEntity.Type != "ExternalModelFileData")
            {
                return;
            }

            this.TriggerUpdate();
        }
        
        /// <summary>
        /// This starts listening for events.
        /// </summary>
        internal void StartEventListening()
        {
            // The constructor already subscribes, so this check keeps the model from being
            // subscribed to the event manager twice.
            if (!UIManager.Instance.EventManager.IsObserverSubscribed(this))
            {
                UIManager.Instance.EventManager.Subscribe(this);
            }

            // These handlers stay attached to the shared FrameworkEvents instance until
            // StopEventListening removes the same three delegates.
            FrameworkEvents.Instance.EntitiesCreated += this.InstanceOnEntitiesCreated;
            FrameworkEvents.Instance.EntityModified += this.InstanceEntityModified;
            FrameworkEvents.Instance.EntitiesDeleted += this.InstanceEntitiesDeleted;
        }

        /// <summary>
        /// This stops listening for events.
        /// </summary>
        internal void StopEventListening()
        {
            if (UIManager.Instance.EventManager.IsObserverSubscribed(this))
            {
                UIManager.Instance.EventManager.Unsubscribe(this);
            }

            FrameworkEvents.Instance.EntitiesCreated -= this.InstanceOnEntitiesCreated;
            FrameworkEvents.Instance.EntityModified -= this.InstanceEntityModified;
            FrameworkEvents.Instance.EntitiesDeleted -= this.InstanceEntitiesDeleted;
        }

        internal void TriggerUpdate()
        {
            // Observers such as the view are told to reload, which leads back into GetChildren and
            // rebuilds every row from the data model.
            NotifyObservers(ViewModelEvent.UPDATE);
        }

        internal void AddDataFiles(IEnumerable<string> files)
        {
            // Paths not found on disk are dropped without an error; only existing files are
            // validated and added.
            var existingFiles = from file in files where File.Exists(file) select file;  

            foreach (string file in existingFiles)
            {
                // Files are added one at a time. A file outside the current design point location
                // throws, and any files before it in the sequence have already been added by then.
                if (CommonHelper.IsPathValidDesignPointLocation(file))
                {
                    AddDataFile.InvokeAndWait(CurrentContext.AsCommandContext, this.setupContainerReference, file);
                }
                else
                {
                    throw new UserReadableFailureException(Message.Format("Files from non-current design point locations cannot be imported.  Please copy the file to an alternate location and import from there."));
                }
            }
        }

        public void AddOrModifySupportFile(TreeTag tag, DataReference repoFile)
        {
            // With IsSet the tag's FileIdentifier names the supporting file to replace; without it
            // a new supporting file is inserted under the tag's file data.
            if (tag.IsSet)
            {
                ModifyRepositorySupportFile.InvokeAndWait(CurrentContext.AsCommandContext, this.setupContainerReference, tag.FileData, repoFile, tag.FileIdentifier);
            }
            else
            {
                InsertRepositorySupportFile.InvokeAndWait(CurrentContext.AsCommandContext, this.setupContainerReference, tag.FileData, repoFile);
            }
        }
        
        public void AddOrModifySupportFile(TreeTag tag, string file)
        {
            // The location check happens before IsSet is looked at, so an invalid path throws
            // whether the call would modify or insert.
            if (CommonHelper.IsPathValidDesignPointLocation(file))
            {
                if (tag.IsSet)
                {
                    ModifySupportFile.InvokeAndWait(CurrentContext.AsCommandContext, this.setupContainerReference, tag.FileData, file, tag.FileIdentifier);
                }
                else
                {
                    InsertSupportFile.InvokeAndWait(CurrentContext.AsCommandContext, this.setupContainerReference, tag.FileData, file);
                }
            }
            else
            {
                throw new UserReadableFailureException(Message.Format("Files from non-current design point locations cannot be imported.  Please copy the file to an alternate location and import from there."));
            }
        }

        /// <summary>
        /// Changes the file data property.
        /// </summary>
        /// <param name="fileData">The exterrnal model file data.</param>
        /// <param name="file">The file to associate with the row.</param>
        public void ChangeFileData(DataReference fileData, string file)
        {
            // The file data is only modified when the path passes the design point location check;
            // otherwise UserReadableFailureException is thrown and the data stays as it was.
            if (CommonHelper.IsPathValidDesignPointLocation(file))
            {
                ModifyFileData.InvokeAndWait(CurrentContext.AsCommandContext, fileData, file);
            }
            else
            {
                throw new UserReadableFailureException(Message.Format("Files from non-current design point locations cannot be imported.  Please copy the file to an alternate location and import from there."));
            }
        }


        /// <summary>
        /// Called when the UI is hooked to a new project, this provides the means to persist state across
        /// session reloads.
        /// </summary>
        /// <param name="view">The view being saved.</param>
        /// <param name="dict">The dictionary mapping string ids to data objects.</param>
        protected override void SaveForContext(View view, IDictionary<string, object> dict)
        {
            // The container reference is stored under the same key RestoreContext reads, before
            // the base class saves its own state.
            dict["ExternalLoad.FilesOultineModel.DataContainer"] = this.setupContainerReference;

            base.SaveForContext(view, dict);
        }

        /// <summary>
        /// Called when the UI is hooked to a new project, this provides the means to persist state across
        /// session reloads.
        /// </summary>
        /// <param name="view">The view being saved.</param>
        /// <param name="dict">The dictionary mapping string ids to data objects.</param>
        protected override void RestoreContext(View view, IDictionary<string, object> dict)
        {
            DataContainerReference containerRef = null;
            if (dict.ContainsKey("ExternalLoad.FilesOultineModel.DataContainer"))
            {
                containerRef = dict["ExternalLoad.FilesOultineModel.DataContainer"] as DataContainerReference;
            }

            // A missing key, a value of another type, or a container that is no longer alive all
            // clear SetupContainerReference, so the table then shows only the add row.
            if (containerRef != null && containerRef.IsAlive)
            {
                SetupContainerReference = containerRef;
            }
            else
            {
                SetupContainerReference = null;
            }

            base.RestoreContext(view, dict);
        }

        /// <summary>
        /// Applies rules when the saved UI state is adjusted.
        /// </summary>
        /// <param name="viewPassed">The UI view in focus.</param>
        /// <param name="forModelHook">True if applicable.</param>
        protected override void AdjustSavedUIState(View viewPassed, bool forModelHook)
        {
            // Unless a file was just added through HandleNewFileData, the saved UI state is left
            // as the base class adjusted it.
            base.AdjustSavedUIState(viewPassed, forModelHook);

            if (!this.NewFileAdded)
            {
                return;
            }

            TableViewUIState uiState = this.UIState as TableViewUIState;
            // The focused cell is the added file's row, one above newFileRow, in the tree column.
            // NewFileAdded is cleared right after, so this happens once per added file.
            uiState.SetFocusedCell(this.newFileRow - 1, 0, null, null);

            this.NewFileAdded = false;

            // If no column widths are saved yet, a width of 100 is seeded for each entry below.
            List<float> columnWidths = uiState.ColumnWidth;
            if (columnWidths.Count == 0)
            {
                columnWidths.Add(100); // location
                columnWidths.Add(100);  // identifier
                columnWidths.Add(100); // description
            }

            // If no auto-size modes are saved yet, every entry below is set to size by columns.
            List<GridViewAutoSizeMode> columnAutoSizeModes = uiState.ColumnAutoSizeMode;
            if (columnAutoSizeModes.Count == 0)
            {
                columnAutoSizeModes.Add(GridViewAutoSizeMode.Columns);
                columnAutoSizeModes.Add(GridViewAutoSizeMode.Columns); // location
                columnAutoSizeModes.Add(GridViewAutoSizeMode.Columns); // identifier
                columnAutoSizeModes.Add(GridViewAutoSizeMode.Columns); // description
            }
            
        }

        protected override int Compare(int rowIndex1, int rowIndex2, int column, object data1, object data2)
        {
            // Every pair of rows compares as equal, so the model gives sorting no order between
            // rows.
            return 0;
        }

        /// <summary>
        /// Handles the support file data modification.
        /// </summary>
        /// <param name="tag">The <see cref="TreeTag"/> representing the support file row.</param>
        /// <param name="value">The new value to be applied.</param>
        /// <returns>True, if the value was assigned.</returns>
        private bool HandleSupportFileDataModification(TreeTag tag, string value)
        {
            // The tag's FileData is the parent file, not the supporting file; the supporting file
            // is looked up below by identifier when needed.
            var fileData = tag.FileData;
            switch (tag.Column)
            {
                case FilesOutlineColumns.DataSourceColumn:
                case FilesOutlineColumns.LocationColumn:
                    // For location edits, the path must exist and a container must be set before
                    // AddOrModifySupportFile decides between modify and insert.
                    if (string.IsNullOrEmpty(value) || !File.Exists(value) ||
                        this.setupContainerReference == null)
                        return false;

                    // AddOrModifySupportFile can throw UserReadableFailureException for paths
                    // outside the current design point location, and then no update is triggered.
                    this.AddOrModifySupportFile(tag, value);
                    this.TriggerUpdate();

                    return true;

                default:
                    // The add row has no supporting file of its own to rename or describe.
                    if (!tag.IsSet)
                    {
                        return false;
                    }

                    var fileDataProperty = CommonHelper.GetFileDataProperty(fileData);
                    // Identifier and description edits on a supporting-file row are applied to the
                    // supporting file of the edited row, found by the identifier its tag carries.
                    var subFile = CommonHelper.GetSupportingFiles(fileDataProperty).First(s => DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, s, "FileIdentifier") == tag.FileIdentifier);
                    switch (tag.Column)
                    {
                        case FilesOutlineColumns.IdentifierColumn:
                            DataReference extModelRef = GuiFilters.GetExternalModelDataReference(CurrentContext.AsQueryContext, this.setupContainerReference);
                            // Supporting-file identifiers are checked with the same
                            // HasFileIdentifier test as whole files, so a value it reports as
                            // taken is refused.
                            if (Addin.HasFileIdentifier(extModelRef, value))
                            {
                                return false;
                            }

                            // The new identifier is written to the supporting file itself; after
                            // the refresh its row tags carry the new value.
                            SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, subFile, "FileIdentifier", value);
                            this.TriggerUpdate();

                            return true;

                        case FilesOutlineColumns.DescriptionColumn:
                            // Descriptions are written without any uniqueness check, as for whole
                            // files.
                            SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, subFile, "Description", value);
                            this.TriggerUpdate();

                            return true;

                        default:
                            return false;
                    }
            }
        }

        /// <summary>
        /// Static constructor for the <see cref="FilesOutlineModel"/> class.
        /// </summary>
        static FilesOutlineModel()
        {
        }

        
        #region Private variables

        // Column names for this file table
        protected static List<string> columns;

        /// <summary>
        /// Set by HandleNewFileData and cleared by AdjustSavedUIState after it focuses the new row.
        /// </summary>
        internal bool NewFileAdded;
        /// <summary>
        /// Read by GetFilesData and every handler; saved and restored through the context
        /// dictionary under one fixed key.
        /// </summary>
        DataContainerReference setupContainerReference;

        // current selected file data row
        int newFileRow = -1;
        #endregion

    }
}
