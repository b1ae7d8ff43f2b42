/*
 * Drives a three-column property table (label, value, unit) that shows and edits the load settings
 * of the external model files picked in the model tree. Receive handles selection, unit and delete
 * events: a selection made up only of external model tree tags refills two parallel lists with
 * each file's data reference and its property entity, then puts this model into the workspace's
 * property view and notifies observers. GetRows, GetCellData and SetCellValue rebuild the list of
 * visible rows from the current property values each time they run, so rows such as component
 * keys, offsets, Transform Original and Mesh200 appear or disappear as other values change. Reads
 * merge the values of every selected file and show a blank cell when they differ, and writes go to
 * all of them. StartEventListening must run before any event reaches this model, and
 * StopEventListening detaches it again.
 */
namespace Melmedex.ExternalModel.GUI
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using Melmedex.Addins.Infrastructure.Events;
    using Melmedex.Addins.Infrastructure.StaticHelpers;
    using Melmedex.Core.Commands;
    using Melmedex.Core.Commands.Standard;
    using Melmedex.Core.DataModel;
    using Melmedex.Core.DataSpecs;
    using Melmedex.Core.Events;
    using Melmedex.Core.Locale;
    using Melmedex.Core.Units;
    using Melmedex.ExternalLoad.Core;
    using Melmedex.ExternalLoad.Common;
    using Melmedex.ExternalLoad.Common.DataModel;
    using Melmedex.ExternalLoad.Core.DataModel;
    using Melmedex.ExternalLoad.GUI.Common;
    using Melmedex.ExternalModel.Core;
    using Melmedex.ExternalModel.Core.Commands;
    using Melmedex.ExternalLoad.GUI.Helpers;
    using Melmedex.ExternaModel.GUI;
    using Melmedex.UI;
    using Melmedex.UI.Toolkit;
    using Melmedex.UI.Views;
    using Melmedex.Units.DataModel;
    using Melmedex.Units.Queries;
    using Melmedex.Utilities.Table;

    /// <summary>
    /// This class defines table that is being used in PropertyView to display file properties.
    /// </summary>
    public class FilePropertiesModel : TableModel, IEventObserver
    {
        /// <summary>
        /// Backing field for View. Receive reads View.Workspace to ignore selections from other
        /// workspaces, so a view must be assigned before selection events arrive;
        /// InstanceEntityModified casts it to PropertyView when it refreshes the label.
        /// </summary>
        private TableView view;
        /// <summary>
        /// FileData references of the selected tags, in selection order, skipping support files and
        /// new-row placeholders. FileExist and UpdateTitle read it, and the delete handler compares
        /// against entry 0. When empty, every cell is forced read-only and the label is cleared.
        /// </summary>
        private readonly List<DataReference> listExternalLoadFileData = new List<DataReference>();
        /// <summary>
        /// Property entities that line up index by index with the file data list: entry i is the
        /// "FileDataProperty" of file i. Every PropertyHelper read and write in this class works on
        /// the whole list, so one edit applies to all selected files. When it is empty there are no
        /// rows and SetCellValue refuses every edit.
        /// </summary>
        private readonly List<DataReference> listExternalLoadFileDataProperty = new List<DataReference>();

        /// <summary>
        /// This enum defines property that should be displayed in each row of the table.
        /// </summary>
        public enum FilePropertyRow
        {
            /// <summary>
            /// Title
            /// </summary>
            Title,

            /// <summary>
            /// ApplicationSource
            /// </summary>
            ApplicationSource,

            /// <summary>
            /// UnitSystem
            /// </summary>
            UnitSystem,

            /// <summary>
            /// OriginX
            /// </summary>
            OriginX,

            /// <summary>
            /// OriginY
            /// </summary>
            OriginY,

            /// <summary>
            /// OriginZ
            /// </summary>
            OriginZ,

            /// <summary>
            /// ThetaXy
            /// </summary>
            ThetaXy,

            /// <summary>
            /// ThetaYz
            /// </summary>
            ThetaYz,

            /// <summary>
            /// ThetaZx
            /// </summary>
            ThetaZx,

            /// <summary>
            /// NumberOfCopies
            /// </summary>
            NumberOfCopies,

            /// <summary>
            /// TransformOriginal
            /// </summary>
            TransformOriginal,

            /// <summary>
            /// NodeAndElementRenumberingMethod
            /// </summary>
            NodeAndElementRenumberingMethod,

            /// <summary>
            /// NodeOffset
            /// </summary>
            NodeOffset,

            /// <summary>
            /// ElementOffset
            /// </summary>
            ElementOffset,

            /// <summary>
            /// ProcessModelData
            /// </summary>
            ProcessModelData,

            /// <summary>
            /// ProcessMesh200FromCdb
            /// </summary>
            ProcessMesh200FromCdb,

            /// <summary>
            /// ProcessElementComponents
            /// </summary>
            ProcessElementComponents,

            /// <summary>
            /// ElementComponentKey
            /// </summary>
            ElementComponentKey,

            /// <summary>
            /// ProcessNodalComponents
            /// </summary>
            ProcessNodalComponents,

            /// <summary>
            /// NodalComponentKey
            /// </summary>
            NodalComponentKey,

            /// <summary>
            /// ProcessFaceComponents
            /// </summary>
            ProcessFaceComponents,

            /// <summary>
            /// FaceComponentKey
            /// </summary>
            FaceComponentKey
        }

        /// <summary>
        /// This enum defines set of property that are being displayed in table columns.
        /// </summary>
        internal enum FilePropertiesColumn
        {
            /// <summary>
            /// Column to display properties name.
            /// </summary>
            PropertyColumn = 0,

            /// <summary>
            /// Column to display properties value.
            /// </summary>
            ValueColumn,

            /// <summary>
            /// Column to display properties unit.
            /// </summary>
            UnitColumn
        }

        /// <summary>
        /// Gets or sets TableModel.View.
        /// </summary>
        public TableView View
        {
            get
            {
                return this.view;
            }

            set
            {
                this.view = value;
            }
        }

        /// <summary>
        /// FilePropertiesModel constructor
        /// </summary>
        public FilePropertiesModel()
        {
        }

        /// <summary>
        /// Creates and fills rows.
        /// </summary>
        /// <returns> List of rows.</returns>
        public override List<Melmedex.Utilities.Table.Row> GetRows()
        {
            // Rows carry nothing but their index; GetCellData turns index i into the i-th entry of
            // GetFilePropertyRows, so the count must come from that same list.
            var rows = new List<Melmedex.Utilities.Table.Row>();

            // The count is recomputed from live property values. For example, changing Number Of
            // Copies from 0 to 2 adds the Transform Original row, so the next call returns one
            // more row.
            int rowCount = this.GetRowsCount();

            for (int i = 0; i < rowCount; i++)
            {
                // The row label stays empty because the Title row draws the column headers as
                // ordinary cells.
                rows.Add(new Melmedex.Utilities.Table.Row(string.Empty, i));
            }

            return rows;
        }

        /// <summary>
        /// Creates a TableViewModel.Column header object.
        /// </summary>
        /// <returns>A list of column header definitions.</returns>
        public override List<Melmedex.Utilities.Table.Column> GetColumns()
        {
            // Builds one column for each FilePropertiesColumn value, indices 0 through 2
            // inclusive, so column.Index can be compared straight against the enum in every Fill
            // and Update method.
            var cols = new List<Melmedex.Utilities.Table.Column>();
            for (int i = (int)FilePropertiesColumn.PropertyColumn; i <= (int)FilePropertiesColumn.UnitColumn; i++)
            {
                // The header text is left empty; the Title row shows "Property", "Value" and
                // "Unit" as its first data row.
                var column = new Melmedex.Utilities.Table.Column(string.Empty, i);
                cols.Add(column);
            }

            return cols;
        }

        /// <summary>
        /// Returns cell model per row and column
        /// </summary>
        /// <param name="row">Raw information for cell</param>
        /// <param name="column">Column information for cell</param>
        /// <returns>Cell info</returns>
        public override TableCellInfo GetCellData(Melmedex.Utilities.Table.Row row, Melmedex.Utilities.Table.Column column)
        {
            // Each cell request rebuilds the row list, which queries several property values. The
            // index check and the row lookup therefore see the same state only if nothing changes
            // between them.
            int rowCount = this.GetRowsCount();
            // Throws ArgumentException when an index is out of range. SetCellValue handles the
            // same case by returning false instead, so the read and write paths treat bad input
            // differently.
            ValidateInputValuesForGetCellData(row, rowCount, column);

            // Maps the visible index to a logical row. For example, with Process Nodal Components
            // false, index 3 is ProcessNodalComponents and index 4 is ProcessElementComponents;
            // with it true, index 4 becomes NodalComponentKey and every later row moves down by
            // one.
            FilePropertyRow filePropertyRow = this.GetFilePropertyRow(row.Index);
            TableCellInfo info = null;
            // Group heading shared by the six component rows. The other Fill methods set their own
            // group internally.
            const string definitionGroupName = "Definition";

            // Every FilePropertyRow member has a case here. Each Fill method builds the cell for
            // the requested column and sets the cell's group before returning it.
            switch (filePropertyRow)
            {
                case FilePropertyRow.Title:
                    info = FillTitleRow(column);
                    break;
                case FilePropertyRow.ApplicationSource:
                    info = FillApplicationSourceRow(column);
                    break;
                case FilePropertyRow.UnitSystem:
                    info = FillUnitSystemRow(column);
                    break;
                case FilePropertyRow.NumberOfCopies:
                    info = FillNumberOfCopiesRow(column);
                    break;
                case FilePropertyRow.TransformOriginal:
                    info = FillTransformOriginalRow(column);
                    break;
                case FilePropertyRow.OriginX:
                    info = FillOriginXRow(column);
                    break;
                case FilePropertyRow.OriginY:
                    info = FillOriginYRow(column);
                    break;
                case FilePropertyRow.OriginZ:
                    info = FillOriginZRow(column);
                    break;
                case FilePropertyRow.ThetaXy:
                    info = FillThetaXyRow(column);
                    break;
                case FilePropertyRow.ThetaYz:
                    info = FillThetaYzRow(column);
                    break;
                case FilePropertyRow.ThetaZx:
                    info = FillThetaZxRow(column);
                    break;
                case FilePropertyRow.NodeAndElementRenumberingMethod:
                    info = FillNodeAndElementRenumberingMethod(column);
                    break;
                case FilePropertyRow.NodeOffset:
                    info = FillNodeOffset(column);
                    break;
                case FilePropertyRow.ElementOffset:
                    info = FillElementOffset(column);
                    break;
                case FilePropertyRow.ProcessNodalComponents:
                    // The enum member name is also the property name read from the entity, here
                    // "ProcessNodalComponents". Renaming the member would change which property is
                    // read. The fourth argument fills the "{0}" placeholder of the tooltip.
                    info = FillProcessComponents(column, filePropertyRow.ToString(), Message.Format("Process Nodal Components"), "nodal components", definitionGroupName);
                    break;
                case FilePropertyRow.NodalComponentKey:
                    // The key rows also use the member name, for example "NodalComponentKey", as
                    // the string property to read.
                    info = FillComponentKey(column, filePropertyRow.ToString(), Message.Format("Nodal Component Key"), definitionGroupName);
                    break;
                case FilePropertyRow.ProcessElementComponents:
                    info = FillProcessComponents(column, filePropertyRow.ToString(), Message.Format("Process Element Components"), "element components", definitionGroupName);
                    break;
                case FilePropertyRow.ElementComponentKey:
                    info = FillComponentKey(column, filePropertyRow.ToString(), Message.Format("Element Component Key"), definitionGroupName);
                    break;
                case FilePropertyRow.ProcessFaceComponents:
                    info = FillProcessComponents(column, filePropertyRow.ToString(), Message.Format("Process Face Components"), "face components", definitionGroupName);
                    break;
                case FilePropertyRow.FaceComponentKey:
                    info = FillComponentKey(column, filePropertyRow.ToString(), Message.Format("Face Component Key"), definitionGroupName);
                    break;
                case FilePropertyRow.ProcessModelData:
                    info = FillProcessModelData(column);
                    break;
                case FilePropertyRow.ProcessMesh200FromCdb:
                    info = this.FillProcessMesh200FromCdb(column);
                    break;
            }

            // Applied after every cell is built. If nothing is selected, or any selected file's
            // location is missing on disk, the cell, labels included, becomes read-only with its
            // default cleared.
            this.SetReadOnlyState(info);
            return info;
        }

        /// <summary>
        /// Sets values to the table cells.
        /// </summary>
        /// <param name="row">Set values for cell by row.</param>
        /// <param name="column">Set values for cell by column.</param>
        /// <param name="value">String representation of value.</param>
        /// <returns>IsSuccess</returns>
        public override bool SetCellValue(Melmedex.Utilities.Table.Row row, Melmedex.Utilities.Table.Column column, string value)
        {
            //// exit if there's nothing to update
            if (this.listExternalLoadFileDataProperty.Count == 0)
            {
                // Checked before index validation, so an edit that arrives after the selection was
                // cleared or a file was deleted changes nothing and reports failure.
                return false;
            }

            int rowCount = this.GetRowsCount();
            // Out-of-range indices return false here rather than throwing as GetCellData does.
            if (!ValidateInputForSetCellValue(row, rowCount, column))
            {
                return false;
            }

            // Resolved against the current row list, the same mapping GetCellData uses, so the
            // edit reaches the row the user saw only if the visible rows have not changed in
            // between.
            FilePropertyRow filePropertyRow = this.GetFilePropertyRow(row.Index);

            switch (filePropertyRow)
            {
                // Title has no case and falls through to false. Non-value columns of rows without
                // units are refused inside each Update method.
                case FilePropertyRow.ApplicationSource:
                    return this.UpdateApplicationSource(column, value);
                case FilePropertyRow.UnitSystem:
                    return this.UpdateUnitSystem(column, value);
                case FilePropertyRow.NodeAndElementRenumberingMethod:
                    return this.UpdateNodeAndElementRenumberingMethod(column, value);
                case FilePropertyRow.NodeOffset:
                    return this.UpdateNodeOffset(column, value);
                case FilePropertyRow.ElementOffset:
                    return this.UpdateElementOffset(column, value);
                case FilePropertyRow.ProcessNodalComponents:
                    // All six component rows share one updater. It parses a boolean unless the
                    // property name contains "Key", in which case it stores the text as given.
                    return this.UpdateProcessMeshComponents(column, value, filePropertyRow.ToString());
                case FilePropertyRow.NodalComponentKey:
                    return this.UpdateProcessMeshComponents(column, value, filePropertyRow.ToString());
                case FilePropertyRow.ProcessElementComponents:
                    return this.UpdateProcessMeshComponents(column, value, filePropertyRow.ToString());
                case FilePropertyRow.ElementComponentKey:
                    return this.UpdateProcessMeshComponents(column, value, filePropertyRow.ToString());
                case FilePropertyRow.ProcessFaceComponents:
                    return this.UpdateProcessMeshComponents(column, value, filePropertyRow.ToString());
                case FilePropertyRow.FaceComponentKey:
                    return this.UpdateProcessMeshComponents(column, value, filePropertyRow.ToString());
                case FilePropertyRow.ProcessModelData:
                    return this.UpdateProcessModelData(column, value);
                case FilePropertyRow.ProcessMesh200FromCdb:
                    return this.UpdateProcessMesh200FromCdb(column, value);
                case FilePropertyRow.NumberOfCopies:
                    return this.UpdateNumberOfCopies(column, value);
                case FilePropertyRow.TransformOriginal:
                    return this.UpdateTransformOriginal(column, value);
                case FilePropertyRow.OriginX:
                    return this.UpdateOriginX(column, value);
                case FilePropertyRow.OriginY:
                    return this.UpdateOriginY(column, value);
                case FilePropertyRow.OriginZ:
                    return this.UpdateOriginZ(column, value);
                case FilePropertyRow.ThetaXy:
                    return this.UpdateThetaXy(column, value);
                case FilePropertyRow.ThetaYz:
                    return this.UpdateThetaYz(column, value);
                case FilePropertyRow.ThetaZx:
                    return this.UpdateThetaZx(column, value);
            }

            // Reached only by the Title row, which cannot be edited.
            return false;
        }

        /// <summary>
        /// Code that should be executed when the event is received.
        /// This method is required to implement the interface.
        /// </summary>
        /// <param name="eventInformation">The event supplied.</param>
        public void Receive(IEvent eventInformation)
        {
            // Unit events only refresh the table when a view is attached. They always return here,
            // so they never reach the selection handling below.
            if (eventInformation.Source == "Units")
            {
                if (this.View != null && (eventInformation.Topic == "UnitsDisplaySettingsChanged" || eventInformation.Topic == "ProjectUnitSystemChanged"))
                {
                    this.TriggerUpdate();
                }

                return;
            }

            // A "Delete File" event empties both lists whatever the workspace, leaving zero rows
            // and making later edits fail.
            if (eventInformation.Source == "Delete File")
            {
                this.listExternalLoadFileData.Clear();
                this.listExternalLoadFileDataProperty.Clear();
                this.TriggerUpdate();
                return;
            }

            // Any other event that is not a UI selection is ignored.
            var e = eventInformation as UISelectionEvent;
            if (e == null)
            {
                return;
            }

            View selectedView = e.View;
            // Ignores selections from other workspaces by comparing against the workspace of this
            // model's View.
            if (selectedView == null || selectedView.Workspace != this.View.Workspace)
            {
                return;
            }

            // Only selections made in a data view are considered.
            if (selectedView as DataView == null)
            {
                return;
            }

            // Continues only when the selected view shows the external model setup, as decided by
            // GuiFilters.
            if (!GuiFilters.IsExternalModelSetupSelected(selectedView))
            {
                return;
            }

            // Looks up the property view by the name "Property". Returning here leaves both lists
            // untouched, so the previous selection is still shown.
            var propertyView = (PropertyView)selectedView.Workspace.GetView("Property", true);
            if (propertyView == null)
            {
                return;
            }

            // The lists are cleared only after every filter has passed. An unrelated selection
            // therefore leaves the table showing the files chosen before.
            this.listExternalLoadFileData.Clear();
            this.listExternalLoadFileDataProperty.Clear();

            UISelection<ModelTreeTag> selection = e.GetSelection<ModelTreeTag>();

            // An empty selection sets "No data" on whichever table model the property view
            // currently holds and notifies. With the lists now empty, this model has no rows.
            if (selection.Count == 0)
            {
                ((TableView)propertyView).TableModel.Label = Message.Format("No data");
                this.NotifyObservers(ViewModelEvent.UPDATE);
                return;
            }

            var items = selection.Items;
            // Any tag of another type rejects the whole selection. All() on an empty sequence
            // would be true, but that case already returned above.
            var allItemsAreExternalModelTreeTags = items.All(item => item.Type == "ExternalModelTreeTagType");

            if (!allItemsAreExternalModelTreeTags)
            {
                ((TableView)propertyView).TableModel.Label = Message.Format("No data");
                this.NotifyObservers(ViewModelEvent.UPDATE);
                return;
            }

            foreach (ModelTreeTag tag in items)
            {
                // Support files and new-row placeholders are skipped. If only those are selected,
                // the lists stay empty, the model is still installed, and UpdateTitle clears the
                // label.
                if (!tag.IsSupportFile && !tag.IsNewRow)
                {
                    this.listExternalLoadFileData.Add(tag.FileData);

                    // The property entity is fetched once per tag and appended at the same index
                    // as its FileData, which keeps the two lists parallel.
                    DataReference fileProperty = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, tag.FileData, "FileDataProperty");
                    this.listExternalLoadFileDataProperty.Add(fileProperty);
                }
            }

            // Reassigns the property view's model only when it currently shows a different one.
            if (!ReferenceEquals(((TableView)propertyView).TableModel, this))
            {
                ((TableView)propertyView).TableModel = this;
            }

            // The label is set before observers are told to update, so the refreshed table shows
            // the new title together with its rows.
            this.UpdateTitle(propertyView);
            this.TriggerUpdate();
        }

        /// <summary>
        /// Enables event listening
        /// </summary>
        internal void StartEventListening()
        {
            // The guard keeps the model from being registered twice with the UI event manager.
            if (!UIManager.Instance.EventManager.IsObserverSubscribed(this))
            {
                UIManager.Instance.EventManager.Subscribe(this);
            }

            // These framework handlers are attached with += on every call, with no guard, so each
            // StartEventListening is expected to be matched by one StopEventListening.
            FrameworkEvents.Instance.EntityModified += InstanceEntityModified;
            FrameworkEvents.Instance.EntitiesDeleted += Instance_EntitiesDeleted;
        }

        /// <summary>
        /// Stops event listening
        /// </summary>
        internal void StopEventListening()
        {
            // Unregisters from the UI event manager only if it is currently subscribed, mirroring
            // StartEventListening.
            if (UIManager.Instance.EventManager.IsObserverSubscribed(this))
            {
                UIManager.Instance.EventManager.Unsubscribe(this);
            }

            // Detaches the same two framework handlers that StartEventListening attached.
            FrameworkEvents.Instance.EntityModified -= InstanceEntityModified;
            FrameworkEvents.Instance.EntitiesDeleted -= Instance_EntitiesDeleted;
        }

        /// <summary>
        /// Forces the UI to update the title.
        /// </summary>
        internal void TriggerUpdate()
        {
            // Only sends UPDATE to observers, which then query GetRows and GetCellData again. The
            // label itself changes only through UpdateTitle, so callers that need a new label call
            // that first.
            this.NotifyObservers(ViewModelEvent.UPDATE);
        }

        /// <summary>
        /// Update property view
        /// </summary>
        /// <param name="propertyView">A reference to the view whose title is to be updated</param>
        internal void UpdateTitle(PropertyView propertyView)
        {
            // The property view is treated as a TableView; with no table model there is nowhere to
            // put a label.
            if (propertyView == null || ((TableView)propertyView).TableModel == null)
            {
                return;
            }

            // With no files selected the label is set to an empty string.
            if (this.listExternalLoadFileData.Count == 0)
            {
                ((TableView)propertyView).TableModel.Label = string.Empty;
                return;
            }

            string location;
            // For one file the label shows its location, reached through the "File" reference and
            // its "Location". If either is missing or empty the method returns and leaves the
            // previous label in place.
            if (this.listExternalLoadFileData.Count == 1)
            {
                DataReference file = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, this.listExternalLoadFileData[0], "File");
                if (file == null)
                {
                    return;
                }

                location = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, file, "Location");
                if (string.IsNullOrEmpty(location))
                {
                    return;
                }
            }
            else
            {
                // Several selected files share one fixed text. Either way the result goes through
                // the "File - {0}" format, so a single file at location L is labelled "File - L".
                location = Message.Format("Multiple files - Applies to selected files");
            }

            ((TableView)propertyView).TableModel.Label = string.Format(CultureInfo.CurrentCulture, Message.Format("File - {0}"), location);
        }

        /// <summary>
        /// Adjust View UI State
        /// </summary>
        /// <param name="view">View owning the states to adjust</param>
        /// <param name="forModelHook">True if the operation is being performed as part of saving before a new model is loaded</param>
        protected override void AdjustSavedUIState(View view, bool forModelHook)
        {
            // Runs the base adjustment first, then fills in defaults only when the lists are
            // empty, so widths and modes already saved are kept.
            base.AdjustSavedUIState(view, forModelHook);

            // Assumes the UI state is a TableViewUIState. An empty list gets three widths of 100,
            // one for each column GetColumns creates.
            List<float> columnWidth = ((TableViewUIState)this.UIState).ColumnWidth;
            if (columnWidth.Count == 0)
            {
                columnWidth.Add((float)100);
                columnWidth.Add((float)100);
                columnWidth.Add((float)100);
            }

            // Likewise, each of the three columns gets Fill auto-size mode when no saved mode
            // exists.
            List<GridViewAutoSizeMode> columnAutoSizeMode = ((TableViewUIState)this.UIState).ColumnAutoSizeMode;
            if (columnAutoSizeMode.Count == 0)
            {
                columnAutoSizeMode.Add(GridViewAutoSizeMode.Fill);
                columnAutoSizeMode.Add(GridViewAutoSizeMode.Fill);
                columnAutoSizeMode.Add(GridViewAutoSizeMode.Fill);
            }
        }

        /// <summary>
        /// Validate input values for GetCellData
        /// </summary>
        /// <param name="row">Raw information for cell</param>
        /// <param name="rowsCount">Number of rows</param>
        /// <param name="column">Column information for cell</param>
        private static void ValidateInputValuesForGetCellData(Melmedex.Utilities.Table.Row row, int rowsCount, Melmedex.Utilities.Table.Column column)
        {
            // The row index must lie in [0, rowsCount). With no files selected rowsCount is 0, so
            // any GetCellData call throws here.
            if (row.Index < 0 || row.Index >= rowsCount)
            {
                throw new System.ArgumentException(Message.Format("Invalid row index :") + " " + row.Index.ToString(CultureInfo.CurrentCulture));
            }

            // The column index must lie between PropertyColumn (0) and UnitColumn (2) inclusive.
            if (column.Index < (int)FilePropertiesColumn.PropertyColumn || column.Index > (int)FilePropertiesColumn.UnitColumn)
            {
                throw new System.ArgumentException(Message.Format("Invalid column index :") + " " + column.Index.ToString(CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// Validate input for setCellValue
        /// </summary>
        /// <param name="row">Raw information for cell</param>
        /// <param name="rowsCount">Number of rows</param>
        /// <param name="column">Column information for cell</param>
        private static bool ValidateInputForSetCellValue(Melmedex.Utilities.Table.Row row, int rowsCount, Melmedex.Utilities.Table.Column column)
        {
            // Same bounds as the GetCellData check, but reports failure with false instead of an
            // exception.
            if (row.Index < 0 || row.Index >= rowsCount)
            {
                return false;
            }

            if (column.Index < (int)FilePropertiesColumn.PropertyColumn || column.Index > (int)FilePropertiesColumn.UnitColumn)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fill info for title row
        /// </summary>
        /// <param name="column">Column information for cell</param>
        /// <returns>Cell info </returns>
        private static TableCellInfo FillTitleRow(Melmedex.Utilities.Table.Column column)
        {
            // The Title row acts as the header. Each column shows its heading built the way other
            // label cells are, with the flag set to true, and no group is assigned.
            TableCellInfo info = null;

            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Property"), true, 1, 1);
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    info = new TableCellInfo(Message.Format("Value"), true, 1, 1);
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(Message.Format("Unit"), true, 1, 1);
                    break;
            }

            return info;
        }

        /// <summary>
        /// Creates Unit system for dropdown menu in the table
        /// </summary>
        /// <param name="valuesAreDifferent">Flag to indicate if values are different</param>
        /// <returns>dropdown with Unit systems</returns>
        private TableCellInfo CreateUnitSystemCell(bool valuesAreDifferent)
        {
            // The output holder is seeded with an empty read-only collection before the query
            // fills it.
            TableCellInfo info = null;
            List<string> unitSystemsNames = new List<string>();
            Output<ReadOnlyCollection<string>> result = new Output<ReadOnlyCollection<string>>();
            result.Set(new ReadOnlyCollection<string>(unitSystemsNames));

            // Runs the unit system names query synchronously; result.Get() afterwards returns what
            // the query stored.
            GetUnitSystemsNamesQuery.InvokeAndWait(CurrentContext.AsCommandContext, result);

            unitSystemsNames = result.Get().ToList();

            //// only get consistent unit systems
            unitSystemsNames = result.Get().ToList().Intersect(Addins.Infrastructure.Units.ConsistentUnits.ConsistentUnitSystems.Select(t => t.MapFromInternalUnitSystemNameToUserFacingName())).ToList();

            //// add or remove "beta" unit systems based on beta functionality in BIOptions
            unitSystemsNames = UnitFunctionHelpers.AddOrRemoveUnitSystemsBasedOnBetaFunctionality(result.Get().ToList(), unitSystemsNames, true);

            // By this point the names are those present in both the query result and the
            // consistent unit systems (mapped to user-facing names), adjusted by the beta helper.
            // list refers to the same List object, so adding the current value below also changes
            // unitSystemsNames.
            List<string> list = unitSystemsNames;

            // in readonly mode, datafield is readonly
            DataSpec spec = new StringSpec();
            // A read-only string spec is the fallback used when only one option remains after the
            // current value is added.
            spec.Access = SpecAccess.ReadOnly;

            // Set only when an editable dropdown ends up with an empty value, which drives the
            // background colour below.
            bool isUnderDefined = false;

            if (list != null && list.Count > 0)
            {
                // Reads UnitSystem from every selected property entity. The flag passed in by
                // value is reused here as the ref argument.
                string propertyValue = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, "UnitSystem", ref valuesAreDifferent);
                string modifiedPropertyValue = string.Empty;
                if (!string.IsNullOrEmpty(propertyValue))
                {
                    // The stored internal name is mapped to its user-facing form so it can be
                    // compared with the list entries.
                    modifiedPropertyValue = propertyValue.MapFromInternalUnitSystemNameToUserFacingName();
                }

                // When the stored value is not an option, a matching entry with a " (BETA)" suffix
                // is shown instead. Otherwise the value itself is appended so the dropdown can
                // still display it. An empty stored value finds neither and appends an empty
                // option.
                if (!list.Contains(modifiedPropertyValue))
                {
                    if (list.Contains(modifiedPropertyValue + " (BETA)"))
                    {
                        modifiedPropertyValue += " (BETA)";
                    }
                    else
                    {
                        //// Add to the list of options
                        list.Add(modifiedPropertyValue);
                    }
                }

                // With more than one option the cell becomes an editable dropdown. Labels and
                // options are the same user-facing names, so SetCellValue receives a user-facing
                // name, which UpdateUnitSystem maps back to the internal name.
                if (list.Count > 1)
                {
                    spec = new OptionSpec
                    {
                        OptionLabels = list.ToArray(),
                        Options = list.ToArray()
                    };

                    spec.Access = SpecAccess.ReadWrite;

                    // An editable dropdown with no current value is marked underdefined.
                    if (string.IsNullOrEmpty(modifiedPropertyValue))
                    {
                        isUnderDefined = true;
                    }
                }

                info = new TableCellInfo(spec, modifiedPropertyValue);
            }

            // Read-only single-option cells still get the read-write colour here; only the
            // empty-dropdown case gets the underdefined colour.
            info.BackColor = isUnderDefined ? TableView.UnderdefinedColor : TableView.ReadWriteCellColor;
            // The tag carries the list of selected property entities alongside the cell.
            info.Tag = this.listExternalLoadFileDataProperty;

            return info;
        }

        /// <summary>
        /// Creates unit cell for the table.
        /// </summary>
        /// <param name="quantityType">The type of the quantity, i.e., length.</param>
        /// <param name="isReadOnly">determines whether the cell is read only.</param>
        /// <param name="defaultUnit">The unit assigned as default, can be empty.</param>
        /// <param name="ignoreUnitDisplaySetting">Indicates whether the unit display setting should be ignored.</param>
        /// <param name="valuesAreDifferent">Flag indicating that values are different.</param>
        /// <returns>Dropdown with all units corresponding to the quantityType.</returns>
        private TableCellInfo CreateUnitCell(string quantityType, bool isReadOnly, string defaultUnit, bool ignoreUnitDisplaySetting, bool valuesAreDifferent)
        {
            // An explicit default unit wins. When it is empty, the unit is taken from
            // Addin.GetUnitForUnitSystem for the quantity type with a null second argument.
            string unit = defaultUnit;
            if (string.IsNullOrEmpty(unit))
            {
                // get the unit from the unit system
                unit = Addin.GetUnitForUnitSystem(quantityType, null);
            }

            // Delegates to the four-argument CreateUnitCell with the chosen unit, then attaches
            // the selected property entities as the tag.
            TableCellInfo info = CreateUnitCell(quantityType, unit, isReadOnly, ignoreUnitDisplaySetting);
            info.Tag = this.listExternalLoadFileDataProperty;

            // When the selected files store different units, the display text is blanked so no
            // single unit is shown, while the cell built above keeps its dropdown.
            if (valuesAreDifferent)
            {
                info.DisplayText = string.Empty;
            }

            return info;
        }

        /// <summary>
        /// Check if the properly with name processComponentsPropertyName is True or False
        /// </summary>
        /// <param name="processComponentsPropertyName">Property name as string.</param>
        /// <returns>True/False</returns>
        private bool ShowComponentKey(string processComponentsPropertyName)
        {
            // The differ flag is discarded, so whether the key row appears depends only on the
            // boolean the helper returns.
            bool isPropertyUnderDefined = false;
            return PropertyHelper.GetPropertyValue<bool>(this.listExternalLoadFileDataProperty, processComponentsPropertyName, ref isPropertyUnderDefined);
        }

        /// <summary>
        /// Check if the application source is Dictionary SolverKeywords.
        /// ProcessMesh200FromCdb should be False and not shown to user when Application Source is Dictionary SolverKeywords.
        /// </summary>
        /// <returns>True/False</returns>
        private bool ShowProcessMesh200FromCdb()
        {
            bool isPropertyUnderDefined = false;
            // Mesh200 processing is offered only when the merged ApplicationSource equals
            // ExternalLoadConstants.ApplicationSourceMapdl; any other source hides the row.
            string result = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, "ApplicationSource", ref isPropertyUnderDefined);
            return result == ExternalLoadConstants.ApplicationSourceMapdl;
        }

        /// <summary>
        /// Loads list of file properties based on file types
        /// </summary>
        /// <returns>List of file properties.</returns>
        private List<FilePropertyRow> GetFilePropertyRows()
        {
            // With no property entities there are no rows at all, not even the Title row.
            if (this.listExternalLoadFileDataProperty.Count == 0)
            {
                return new List<FilePropertyRow>();
            }

            var result = new List<FilePropertyRow>();

            // Rows always follow this order: Title, source, unit system, three component toggles
            // each directly followed by its key when on, model data, optional Mesh200, renumbering
            // with optional offsets, copies with optional Transform Original, then the six
            // transform values. That gives 15 rows minimum and 22 maximum.
            result.Add(FilePropertyRow.Title);
            result.Add(FilePropertyRow.ApplicationSource);
            result.Add(FilePropertyRow.UnitSystem);

            result.Add(FilePropertyRow.ProcessNodalComponents);
            // Inserting a key row right after its toggle shifts every later row index by one,
            // which is why indices are always resolved through this list.
            if (this.ShowComponentKey("ProcessNodalComponents"))
            {
                result.Add(FilePropertyRow.NodalComponentKey);
            }

            result.Add(FilePropertyRow.ProcessElementComponents);
            if (this.ShowComponentKey("ProcessElementComponents"))
            {
                result.Add(FilePropertyRow.ElementComponentKey);
            }

            result.Add(FilePropertyRow.ProcessFaceComponents);
            if (this.ShowComponentKey("ProcessFaceComponents"))
            {
                result.Add(FilePropertyRow.FaceComponentKey);
            }

            result.Add(FilePropertyRow.ProcessModelData);
            if (this.ShowProcessMesh200FromCdb())
            {
                result.Add(FilePropertyRow.ProcessMesh200FromCdb);
            }

            bool isPropertyUnderDefined = false;

            // The renumbering row always appears. Node and element offsets are added only when
            // every selected file uses Offset; if the files disagree, the offsets stay hidden.
            result.Add(FilePropertyRow.NodeAndElementRenumberingMethod);
            NodeAndElementRenumberingMethodType renumberingMethod = PropertyHelper.GetPropertyValue<NodeAndElementRenumberingMethodType>(listExternalLoadFileDataProperty, "NodeAndElementRenumberingMethod", ref isPropertyUnderDefined);

            if (renumberingMethod == NodeAndElementRenumberingMethodType.Offset && !isPropertyUnderDefined)
            {
                result.Add(FilePropertyRow.NodeOffset);
                result.Add(FilePropertyRow.ElementOffset);
            }

            result.Add(FilePropertyRow.NumberOfCopies);
            // The shared differ flag is reset before it is reused for NumberOfCopies.
            isPropertyUnderDefined = false;
            int numberOfCopies = PropertyHelper.GetPropertyValue<int>(listExternalLoadFileDataProperty, "NumberOfCopies", ref isPropertyUnderDefined);

            // Transform Original appears only for a positive copy count. With 0 copies the list
            // has one row fewer.
            if (numberOfCopies > 0)
            {
                result.Add(FilePropertyRow.TransformOriginal);
            }

            // The six rigid transformation rows are always the last six, whatever was added above.
            result.Add(FilePropertyRow.OriginX);
            result.Add(FilePropertyRow.OriginY);
            result.Add(FilePropertyRow.OriginZ);
            result.Add(FilePropertyRow.ThetaXy);
            result.Add(FilePropertyRow.ThetaYz);
            result.Add(FilePropertyRow.ThetaZx);

            return result;
        }

        /// <summary>
        /// Number of rows to calculate how many is going to be in the table.
        /// </summary>
        /// <returns>Number of rows to display</returns>
        private int GetRowsCount()
        {
            // The visible row count; zero when no property entities are held.
            var rowsCount = this.GetFilePropertyRows().Count;

            if (rowsCount > 0)
            {
                return rowsCount;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gives the file property shown at a row, from the list based on file types
        /// </summary>
        /// <param name="row">row number as int.</param>
        /// <returns>The file property of the row.</returns>
        private FilePropertyRow GetFilePropertyRow(int row)
        {
            // Rebuilds the list on every call. The index is assumed to be in range because both
            // callers validate it first.
            var list = this.GetFilePropertyRows();

            if (list.Count > 0)
            {
                // Indexing is direct, so an index that went stale after a property change would
                // select a different logical row.
                return list[row];
            }
            else
            {
                // Reached only when no rows exist.
                return FilePropertyRow.Title;
            }
        }

        /// <summary>
        /// Fills Application Source Row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillApplicationSourceRow(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Application Source"), true, 1, 1);
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    // Options and labels are both the keys of FEParserHelper.ParserNodes, so the
                    // value written back is exactly one of those keys.
                    OptionSpec spec = new OptionSpec();
                    spec.IsMultiSelect = false;
                    spec.Access = SpecAccess.ReadWrite;
                    spec.Options = FEParserHelper.ParserNodes.Keys.ToArray();
                    spec.OptionLabels = FEParserHelper.ParserNodes.Keys.ToArray();

                    bool valuesAreDifferent = false;
                    string propertyValue = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, "ApplicationSource", ref valuesAreDifferent);
                    // When the selected files have different sources, the cell shows no value.
                    if (valuesAreDifferent)
                    {
                        propertyValue = string.Empty;
                    }

                    info = new TableCellInfo(spec, propertyValue);
                    info.BackColor = TableView.ReadWriteCellColor;
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            // Application Source is placed in the "Description" group, unlike the other rows. The
            // group is set on whichever column's cell was built.
            string definitionGroupName = "Description";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills Unit System cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillUnitSystemRow(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Unit System"), true, 1, 1);
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    // Always passes false; whether the files differ is worked out inside
                    // CreateUnitSystemCell.
                    bool valuesAreDifferent = false;
                    info = CreateUnitSystemCell(valuesAreDifferent);
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Definition";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills OriginXRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillOriginXRow(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Origin X"), true, 1, 1);
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    // The value column shows OriginX converted to the project length unit when
                    // project units are in use, or the raw stored number otherwise.
                    info = this.ConvertValueToCurrentUnit("OriginX", "OriginXUnit", "Length");
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    bool isDifferent = false;
                    // The unit column shows the stored OriginXUnit as its default, blanked when
                    // the selected files disagree.
                    string propertyValue = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, "OriginXUnit", ref isDifferent);
                    info = this.CreateUnitCell("Length", isReadOnly: false, defaultUnit: propertyValue, ignoreUnitDisplaySetting: false, valuesAreDifferent: isDifferent);
                    break;
                default:
                    return null;
            }

            // The origin, rotation and copy rows all share the "Rigid Transformation" group.
            string definitionGroupName = "Rigid Transformation";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills OriginYRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillOriginYRow(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Origin Y"), true, 1, 1);
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    // Same as Origin X, but for the OriginY value and OriginYUnit, both in Length.
                    info = this.ConvertValueToCurrentUnit("OriginY", "OriginYUnit", "Length");
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    bool isDifferent = false;
                    // The stored Y unit becomes the cell's default unit; disagreement across files
                    // blanks its text.
                    string propertyValue = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, "OriginYUnit", ref isDifferent);
                    info = this.CreateUnitCell("Length", isReadOnly: false, defaultUnit: propertyValue, ignoreUnitDisplaySetting: false, valuesAreDifferent: isDifferent);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Rigid Transformation";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills OriginZRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillOriginZRow(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Origin Z"), true, 1, 1);
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    // Same as Origin X, but for OriginZ and OriginZUnit.
                    info = this.ConvertValueToCurrentUnit("OriginZ", "OriginZUnit", "Length");
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    bool isDifferent = false;
                    // The stored Z unit becomes the default; disagreement blanks the text.
                    string propertyValue = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, "OriginZUnit", ref isDifferent);
                    info = this.CreateUnitCell("Length", isReadOnly: false, defaultUnit: propertyValue, ignoreUnitDisplaySetting: false, valuesAreDifferent: isDifferent);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Rigid Transformation";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills ThetaXyRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillThetaXyRow(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Theta XY"), true, 1, 1);
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    // The property names here are the literals "ThetaXY" and "ThetaXYUnit", not
                    // the enum member name, and the quantity type is Angle.
                    info = this.ConvertValueToCurrentUnit("ThetaXY", "ThetaXYUnit", "Angle");
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    bool isDifferent = false;
                    // The stored angle unit for XY becomes the default unit shown.
                    string propertyValue = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, "ThetaXYUnit", ref isDifferent);
                    info = this.CreateUnitCell("Angle", isReadOnly: false, defaultUnit: propertyValue, ignoreUnitDisplaySetting: false, valuesAreDifferent: isDifferent);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Rigid Transformation";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills ThetaYzRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillThetaYzRow(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Theta YZ"), true, 1, 1);
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    // Uses "ThetaYZ" and "ThetaYZUnit" with quantity type Angle.
                    info = this.ConvertValueToCurrentUnit("ThetaYZ", "ThetaYZUnit", "Angle");
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    bool isDifferent = false;
                    // The stored angle unit for YZ becomes the default unit shown.
                    string propertyValue = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, "ThetaYZUnit", ref isDifferent);
                    info = this.CreateUnitCell("Angle", isReadOnly: false, defaultUnit: propertyValue, ignoreUnitDisplaySetting: false, valuesAreDifferent: isDifferent);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Rigid Transformation";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills ThetaZxRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillThetaZxRow(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Theta ZX"), true, 1, 1);
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    // Uses "ThetaZX" and "ThetaZXUnit" with quantity type Angle.
                    info = this.ConvertValueToCurrentUnit("ThetaZX", "ThetaZXUnit", "Angle");
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    bool isDifferent = false;
                    // The stored angle unit for ZX becomes the default unit shown.
                    string propertyValue = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, "ThetaZXUnit", ref isDifferent);
                    info = this.CreateUnitCell("Angle", isReadOnly: false, defaultUnit: propertyValue, ignoreUnitDisplaySetting: false, valuesAreDifferent: isDifferent);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Rigid Transformation";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills NumberOfCopiesRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillNumberOfCopiesRow(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Number Of Copies"), true, 1, 1);
                    // The tooltip states that 0 copies means a single instance;
                    // UpdateNumberOfCopies rejects negative input.
                    info.ToolTipText = Message.Format("This property value cannot be negative.  Please note that '0' implies only one instance of the model.");
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    bool isDifferent = false;
                    // Unlike the offset rows, the differ flag is not consulted here; the cell is
                    // built from the integer the helper returns.
                    int numberOfCopies = PropertyHelper.GetPropertyValue<int>(this.listExternalLoadFileDataProperty, "NumberOfCopies", ref isDifferent);
                    info = new TableCellInfo(numberOfCopies, false, 1, 1);
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Rigid Transformation";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills TransformOriginalRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillTransformOriginalRow(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Transform Original"), true, 1, 1);
                    info.ToolTipText = Message.Format("If set to 'True' this will transform the first copied instance.  If set to false, there are no transformations applied");
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    bool isDifferent = false;
                    // Built from the merged boolean; the differ flag is not consulted.
                    bool isTransformOriginal = PropertyHelper.GetPropertyValue<bool>(this.listExternalLoadFileDataProperty, "TransformOriginal", ref isDifferent);
                    info = new TableCellInfo(isTransformOriginal, false, 1, 1);
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Rigid Transformation";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills NodeAndElementRenumberingMethodRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillNodeAndElementRenumberingMethod(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Node And Element Renumbering Method"), true, 1, 1);
                    info.ToolTipText = Message.Format("By selecting Offset, the user will be able to specify offset values for nodes and elements");
                    break;
                case (int)FilePropertiesColumn.ValueColumn:

                    OptionSpec spec = new OptionSpec();
                    spec.IsMultiSelect = false;
                    spec.Access = SpecAccess.ReadWrite;

                    List<string> optionsValues = new List<string>();
                    List<string> labelValues = new List<string>();

                    // Options are the enum names and labels are their localized texts.
                    // SetCellValue therefore receives "Automatic" or "Offset", which
                    // UpdateNodeAndElementRenumberingMethod switches on.
                    optionsValues.Add(NodeAndElementRenumberingMethodType.Automatic.ToString());
                    optionsValues.Add(NodeAndElementRenumberingMethodType.Offset.ToString());
                    labelValues.Add(Message.Format(NodeAndElementRenumberingMethodType.Automatic.ToString()));
                    labelValues.Add(Message.Format(NodeAndElementRenumberingMethodType.Offset.ToString()));

                    spec.Options = optionsValues.ToArray();
                    spec.OptionLabels = labelValues.ToArray();
                    // Automatic is the spec default, which is cleared again below when copies
                    // exist or files are missing.
                    spec.Default = NodeAndElementRenumberingMethodType.Automatic.ToString();

                    bool valuesAreDifferent = false;
                    NodeAndElementRenumberingMethodType propertyValue = PropertyHelper.GetPropertyValue<NodeAndElementRenumberingMethodType>(
                        this.listExternalLoadFileDataProperty,
                        "NodeAndElementRenumberingMethod",
                        ref valuesAreDifferent);

                    // Files that disagree on the method get an empty selection instead of either
                    // option.
                    if (valuesAreDifferent)
                    {
                        info = new TableCellInfo(spec, string.Empty);
                    }
                    else
                    {
                        switch (propertyValue)
                        {
                            case NodeAndElementRenumberingMethodType.Automatic:
                                info = new TableCellInfo(spec, NodeAndElementRenumberingMethodType.Automatic.ToString());
                                break;
                            case NodeAndElementRenumberingMethodType.Offset:
                                info = new TableCellInfo(spec, NodeAndElementRenumberingMethodType.Offset.ToString());
                                break;
                            default:
                                // Any enum value other than the two listed throws here, so the
                                // table cannot display it.
                                throw new System.ArgumentException("Invalid NodeAndElementRenumberingMethodType");
                        }
                    }

                    info.BackColor = TableView.ReadWriteCellColor;
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            // Runs for all three columns. A positive copy count locks the whole row, matching
            // UpdateNumberOfCopies, which forces Automatic when copies are set.
            var valuesAreDifferentNumberOfCopies = false;
            int numberOfCopies = PropertyHelper.GetPropertyValue<int>(this.listExternalLoadFileDataProperty, "NumberOfCopies", ref valuesAreDifferentNumberOfCopies);

            if (numberOfCopies > 0)
            {
                // Clearing the default and marking the cell read-only turns the row into display
                // only, with the read-only colour.
                info.Spec.Default = null;
                info.Spec.Access = SpecAccess.ReadOnly;
                info.BackColor = TableView.ReadOnlyCellColor;
            }

            // The renumbering method, offsets, model data and Mesh200 rows sit in the "Definition"
            // group.
            string definitionGroupName = "Definition";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills NodeOffsetRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillNodeOffset(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Node Offset"), true, 1, 1);
                    info.ToolTipText = Message.Format("This value may not be less than zero");
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    bool isDifferent = false;
                    // The merged NodeOffset is shown as invariant-culture text; files that
                    // disagree show an empty cell.
                    int nodeOffset = PropertyHelper.GetPropertyValue<int>(this.listExternalLoadFileDataProperty, "NodeOffset", ref isDifferent);

                    if (isDifferent)
                    {
                        info = new TableCellInfo(string.Empty, false, 1, 1);
                    }
                    else
                    {
                        info = new TableCellInfo(nodeOffset.ToString(CultureInfo.InvariantCulture), false, 1, 1);
                    }

                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Definition";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills ElementOffsetRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillElementOffset(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Element Offset"), true, 1, 1);
                    info.ToolTipText = Message.Format("This value may not be less than zero");
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    bool isDifferent = false;
                    // Same handling as the node offset: invariant-culture text, blank when the
                    // files disagree.
                    int elementOffset = PropertyHelper.GetPropertyValue<int>(this.listExternalLoadFileDataProperty, "ElementOffset", ref isDifferent);

                    if (isDifferent)
                    {
                        info = new TableCellInfo(string.Empty, false, 1, 1);
                    }
                    else
                    {
                        info = new TableCellInfo(elementOffset.ToString(CultureInfo.InvariantCulture), false, 1, 1);
                    }

                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Definition";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        ///  Updates the value and unit for NodeOffset
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">The NodeOffset to be set; in whatever unit</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateNodeOffset(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                // Only the value column can be edited; other columns return false without writing
                // anything.
                var nodeOffset = 0;
                // Offsets are parsed with the invariant culture and shown with the invariant
                // culture in FillNodeOffset, so the text round-trips. An offset may not be less than zero.
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out nodeOffset) || nodeOffset < 0)
                {
                    return false;
                }

                // Writes the parsed offset to every selected property entity. For example, "12"
                // stores 12, while "1.5" fails integer parsing and writes nothing.
                PropertyHelper.SetPropertyValue<int>(this.listExternalLoadFileDataProperty, "NodeOffset", nodeOffset);

                return true;
            }

            return false;
        }

        /// <summary>
        ///  Updates the value and unit for ElementOffset
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">The NodeOffset to be set; in whatever unit</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateElementOffset(Melmedex.Utilities.Table.Column column, string value)
        {
            // Only the value column can be edited.
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                var elementOffset = 0;
                // The same rules as the node offset apply: invariant culture, integers only, not
                // below zero. So "3" is stored and "-3" returns false.
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out elementOffset) || elementOffset < 0)
                {
                    return false;
                }

                PropertyHelper.SetPropertyValue<int>(this.listExternalLoadFileDataProperty, "ElementOffset", elementOffset);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills ProcessMesh200FromCdbRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillProcessMesh200FromCdb(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Process Mesh200 Elements"), true, 1, 1);
                    info.ToolTipText = Message.Format("If set to 'True', Mesh200 elements defined in the cbd file will be processed.  If set to false, they are not processed.");
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    bool isDifferent = false;
                    // Built from the merged boolean; the row exists only when
                    // ShowProcessMesh200FromCdb allows it.
                    bool isProcessMesh200FromCdb = PropertyHelper.GetPropertyValue<bool>(this.listExternalLoadFileDataProperty, "ProcessMesh200FromCdb", ref isDifferent);
                    info = new TableCellInfo(isProcessMesh200FromCdb, false, 1, 1);
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Definition";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills ProcessModelDataRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillProcessModelData(Melmedex.Utilities.Table.Column column)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(Message.Format("Process Model Data"), true, 1, 1);
                    info.ToolTipText = Message.Format("If set to 'True' model data, like Coordinate Systems, Element Orientations etc., defined in the file will be processed.  If set to false, they are not processed.");
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    bool isDifferent = false;

                    // Built from the merged boolean; the differ flag is not consulted.
                    bool isProcessModelData = PropertyHelper.GetPropertyValue<bool>(this.listExternalLoadFileDataProperty, "ProcessModelData", ref isDifferent);

                    info = new TableCellInfo(isProcessModelData, false, 1, 1);
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            string definitionGroupName = "Definition";
            info.Spec.Group = Message.Format(definitionGroupName);

            return info;
        }

        /// <summary>
        /// Fills ProcessNodalComponentsNameRow/ProcessElementComponentsNameRow/ProcessFaceComponentsNameRow cell row
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <param name="propertyName">Property name as string.</param>
        /// <param name="labelName">Label name to display as string.</param>
        /// <param name="groupName">Group name to display as string.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillComponentKey(Melmedex.Utilities.Table.Column column, string propertyName, string labelName, string groupName)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(labelName, true, 1, 1);
                    info.ToolTipText = Message.Format("If set to a name that is part of some of the components in the cdb file then only those components would be processed.");
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    bool isDifferent = false;
                    // The key is shown as the stored string, read under the enum-derived property
                    // name passed by GetCellData.
                    string componentKey = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, propertyName, ref isDifferent);
                    info = new TableCellInfo(componentKey, false, 1, 1);
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            info.Spec.Group = Message.Format(groupName);

            return info;
        }

        /// <summary>
        /// Fills ProcessNodalComponentsRow/ProcessElementComponentsRow/ProcessFaceComponentsRow cell row.
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <param name="propertyName">Property name as string.</param>
        /// <param name="labelName">Label name to display as string.</param>
        /// <param name="toolTipTextValue">Tooltip text to display as string.</param>
        /// <param name="groupName">Group name to display as string.</param>
        /// <returns>The cell info as TableCellInfo.</returns>
        private TableCellInfo FillProcessComponents(Melmedex.Utilities.Table.Column column, string propertyName, string labelName, string toolTipTextValue, string groupName)
        {
            TableCellInfo info;
            switch (column.Index)
            {
                case (int)FilePropertiesColumn.PropertyColumn:
                    info = new TableCellInfo(labelName, true, 1, 1);
                    // The placeholder takes the plain text passed in, for example "nodal
                    // components", giving a tooltip that names which component kind is processed.
                    info.ToolTipText = Message.Format("If set to 'True' {0} defined in the file will be processed.  If set to false, they are not processed.", toolTipTextValue);
                    break;
                case (int)FilePropertiesColumn.ValueColumn:
                    bool isDifferent = false;
                    // The toggle value also decides, through ShowComponentKey, whether the
                    // matching key row is listed.
                    bool processComponents = PropertyHelper.GetPropertyValue<bool>(this.listExternalLoadFileDataProperty, propertyName, ref isDifferent);
                    info = new TableCellInfo(processComponents, false, 1, 1);
                    break;
                case (int)FilePropertiesColumn.UnitColumn:
                    info = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            info.Spec.Group = Message.Format(groupName);

            return info;
        }

        /// <summary>
        ///  Updates the value and unit for ProcessMesh200FromCdb
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">The ProcessMesh200FromCdb to be set; in whatever unit</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateProcessMesh200FromCdb(Melmedex.Utilities.Table.Column column, string value)
        {
            // Only the value column accepts edits.
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                bool isProcessMesh200FromCdb;
                // bool.TryParse accepts "True" or "false" in any letter case, with surrounding
                // whitespace; any other text fails and nothing is written.
                if (!bool.TryParse(value, out isProcessMesh200FromCdb))
                {
                    return false;
                }

                PropertyHelper.SetPropertyValue<bool>(this.listExternalLoadFileDataProperty, "ProcessMesh200FromCdb", isProcessMesh200FromCdb);

                return true;
            }

            return false;
        }

        /// <summary>
        ///  Updates the value and unit for ProcessModelData
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">The ProcessModelData to be set; in whatever unit</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateProcessModelData(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                bool isProcessModelData;

                // Same parsing rule as the Mesh200 toggle; invalid text returns false without
                // writing.
                if (!bool.TryParse(value, out isProcessModelData))
                {
                    return false;
                }

                PropertyHelper.SetPropertyValue<bool>(this.listExternalLoadFileDataProperty, "ProcessModelData", isProcessModelData);

                return true;
            }

            return false;
        }

        /// <summary>
        ///  Updates the value and unit for ProcessNodalComponents/ProcessElementComponents/ProcessFaceComponents/NodalComponentKey/ElementComponentKey/FaceComponentKey
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">The ProcessNodalComponents/ProcessElementComponents/ProcessFaceComponents to be set; in whatever unit</param>
        /// <param name="property">property name as string.</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateProcessMeshComponents(Melmedex.Utilities.Table.Column column, string value, string property)
        {
            // Only the value column accepts edits; both toggles and keys come through here.
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                //// For the key we don't need boolean value. We need to update with string value
                if (!property.Contains("Key"))
                {
                    bool processComponents;

                    // Toggle rows must parse as booleans; anything else returns false.
                    if (!bool.TryParse(value, out processComponents))
                    {
                        return false;
                    }

                    PropertyHelper.SetPropertyValue<bool>(this.listExternalLoadFileDataProperty, property, processComponents);
                }
                else
                {
                    // Key rows store the text as typed, including an empty string. The generic
                    // type is inferred from the string argument.
                    PropertyHelper.SetPropertyValue(this.listExternalLoadFileDataProperty, property, value);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        ///  Updates the value and unit for OriginX
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">The OriginX to be set; in whatever unit</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateOriginX(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                var originXValue = 0.0;
                // Parsed with the current culture, the same culture ConvertValueToCurrentUnit uses
                // for display, so "1,5" means 1.5 in a culture that uses a comma as the decimal
                // separator.
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out originXValue))
                {
                    return false;
                }

                // The unit is updated before the value. When project units are on, the stored unit
                // becomes the project unit, so the number typed is taken in the unit the user
                // sees. For example, with a stored unit of m and a project unit of mm, typing 5
                // stores 5 mm.
                this.UpdateUnit("OriginXUnit", "Length");
                PropertyHelper.SetPropertyValue<double>(this.listExternalLoadFileDataProperty, "OriginX", originXValue);

                return true;
            }
            else if (column.Index == (int)FilePropertiesColumn.UnitColumn)
            {
                // Choosing a new unit converts the stored value rather than reinterpreting it; see
                // UpdateUnitString.
                return this.UpdateUnitString(value, "OriginX", "OriginXUnit");
            }

            return false;
        }

        /// <summary>
        ///  Updates the value and unit for OriginY
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">The OriginY to be set; in whatever unit</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateOriginY(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                var originYValue = 0.0;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out originYValue))
                {
                    return false;
                }

                // Same order as Origin X: first align OriginYUnit with the project length unit,
                // then store the typed number.
                this.UpdateUnit("OriginYUnit", "Length");
                PropertyHelper.SetPropertyValue<double>(this.listExternalLoadFileDataProperty, "OriginY", originYValue);

                return true;
            }
            else if (column.Index == (int)FilePropertiesColumn.UnitColumn)
            {
                // Changing the unit converts each file's OriginY into the chosen unit.
                return this.UpdateUnitString(value, "OriginY", "OriginYUnit");
            }

            return false;
        }

        /// <summary>
        ///  Updates the value and unit for OriginZ
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">The OriginZ to be set; in whatever unit</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateOriginZ(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                var originZValue = 0.0;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out originZValue))
                {
                    return false;
                }

                // Same order as Origin X: first align OriginZUnit with the project length unit,
                // then store the number.
                this.UpdateUnit("OriginZUnit", "Length");
                PropertyHelper.SetPropertyValue<double>(this.listExternalLoadFileDataProperty, "OriginZ", originZValue);

                return true;
            }
            else if (column.Index == (int)FilePropertiesColumn.UnitColumn)
            {
                // Changing the unit converts each file's OriginZ into the chosen unit.
                return this.UpdateUnitString(value, "OriginZ", "OriginZUnit");
            }

            return false;
        }

        /// <summary>
        ///  Updates the value and unit for NumberOfCopies
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">The NumberOfCopies to be set; in whatever unit</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateNumberOfCopies(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                int copyValue;
                // The copy count is parsed with the current culture, while offsets use the
                // invariant culture.
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out copyValue))
                {
                    return false;
                }

                //// Negative integers aren't supported
                if (copyValue < 0)
                {
                    return false;
                }

                // Zero copies turns Transform Original off, and the next row rebuild hides that
                // row as well.
                if (copyValue == 0)
                {
                    PropertyHelper.SetPropertyValue<bool>(this.listExternalLoadFileDataProperty, "TransformOriginal", false);
                }

                // Any positive count forces Automatic renumbering and resets both offsets to 0
                // before the count is stored. For example, entering 2 hides the offset rows, shows
                // Transform Original and locks the renumbering row.
                if (copyValue > 0)
                {
                    PropertyHelper.SetPropertyValue<NodeAndElementRenumberingMethodType>(this.listExternalLoadFileDataProperty, "NodeAndElementRenumberingMethod", NodeAndElementRenumberingMethodType.Automatic);
                    PropertyHelper.SetPropertyValue<int>(this.listExternalLoadFileDataProperty, "NodeOffset", 0);
                    PropertyHelper.SetPropertyValue<int>(this.listExternalLoadFileDataProperty, "ElementOffset", 0);
                }

                // The count is written last, after the related properties have been adjusted.
                PropertyHelper.SetPropertyValue<int>(this.listExternalLoadFileDataProperty, "NumberOfCopies", copyValue);

                return true;
            }

            return false;
        }

        /// <summary>
        ///  Updates the bool value for TransformOriginal
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">The TransformOriginal to be set.</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateTransformOriginal(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                bool isTransformOriginal;
                // Only a text that parses as a boolean is stored; otherwise false is returned and
                // nothing changes.
                if (!bool.TryParse(value, out isTransformOriginal))
                {
                    return false;
                }

                PropertyHelper.SetPropertyValue<bool>(this.listExternalLoadFileDataProperty, "TransformOriginal", isTransformOriginal);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles value updating with unit column
        /// </summary>
        /// <param name="toUnit">string Unit value</param>
        /// <param name="valueProperty">string Value property</param>
        /// <param name="unitProperty">string Unit property</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateUnitString(string toUnit, string valueProperty, string unitProperty)
        {
            ////Update all selected property before apply units
            foreach (DataReference property in this.listExternalLoadFileDataProperty)
            {
                // For each selected file, reads the current value and unit and converts the value
                // into the new unit so the physical quantity stays the same. For example, 2 in m
                // becomes 2000 when mm is chosen.
                double value = DataModelHelper.GetProperty<double>(CurrentContext.AsQueryContext, property, valueProperty);
                string unit = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, property, unitProperty);
                double convertedValue = UnitsManager.ConvertUnit(value, unit, toUnit);

                // Writes the converted value first and then the new unit, each through its own
                // command, on every entity.
                SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, property, valueProperty, convertedValue);
                SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, property, unitProperty, toUnit);
            }

            // Refreshes once after every file has been converted. The method always reports
            // success, since the unit text is not checked here.
            this.TriggerUpdate();
            return true;
        }

        /// <summary>
        /// Handles renumbering method updating
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="value">string Unit value</param>
        /// <returns>If the update was successful</returns>
        private bool UpdateNodeAndElementRenumberingMethod(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                NodeAndElementRenumberingMethodType method;

                switch (value)
                {
                    // Matches the option strings, not their localized labels. Choosing Automatic
                    // also resets both offsets to 0 on every selected file.
                    case "Automatic":
                        {
                            method = NodeAndElementRenumberingMethodType.Automatic;
                            //// set node and element offsets to 0
                            PropertyHelper.SetPropertyValue<int>(this.listExternalLoadFileDataProperty, "NodeOffset", 0);
                            PropertyHelper.SetPropertyValue<int>(this.listExternalLoadFileDataProperty, "ElementOffset", 0);
                            break;
                        }

                    // Offset leaves the existing offsets as they are; they become visible once the
                    // rows are rebuilt.
                    case "Offset":
                        method = NodeAndElementRenumberingMethodType.Offset;
                        break;
                    default:
                        // Any text other than the two option strings throws instead of returning
                        // false.
                        throw new System.ArgumentException(Message.Format("Unknown value"));
                }

                // Stored as the enum name string, while GetFilePropertyRows and the Fill method
                // read it back as NodeAndElementRenumberingMethodType.
                PropertyHelper.SetPropertyValue<string>(this.listExternalLoadFileDataProperty, "NodeAndElementRenumberingMethod", method.ToString());
                // Refreshes so the offset rows appear or disappear right after the change.
                this.TriggerUpdate();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Update unit system for the file properties used as part of GetCellData
        /// </summary>
        /// <param name="unitProperty">the unit to be derived</param>
        /// <param name="quantityType">the quantity type corresponding to the unit</param>
        private void UpdateUnit(string unitProperty, string quantityType)
        {
            // Without project units the stored unit is left as it is, and the typed value is taken
            // in that unit.
            if (!OptionsHelper.UseProjectUnit)
            {
                return;
            }

            // get the project unit system
            DataReference reference = GetProjectUnitSystemQuery.InvokeAndWait(CurrentContext.AsQueryContext);
            // The project unit system is resolved from the query result; if it cannot be bound, no
            // unit is changed.
            UnitSystemEntity projectUnitSystem = CurrentContext.AsCommandContext.Project.Bind<UnitSystemEntity>(reference);
            if (projectUnitSystem == null)
            {
                return;
            }

            // get the unit corresponding to the quantity and unit system
            string projectUnitSystemName = projectUnitSystem.UnitSystemName;
            // Looks up the unit that the project unit system assigns to the quantity type, for
            // example its length unit.
            string unitSystemUnitForQuantityType = UnitsManager.GetQuantityUnitForUnitSystem(projectUnitSystemName, quantityType);

            // compare values
            bool isPropertyUnderDefined = false;
            // The differ flag is ignored, so only the merged value returned by the helper is
            // compared.
            string fileDataPropertyValue = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, unitProperty, ref isPropertyUnderDefined);

            if (unitSystemUnitForQuantityType != fileDataPropertyValue)
            {
                // Rewrites the unit property on all selected files only when it differs. The value
                // itself is not converted, because the caller stores a newly typed value right
                // after.
                PropertyHelper.SetPropertyValue<string>(this.listExternalLoadFileDataProperty, unitProperty, unitSystemUnitForQuantityType);
            }
        }

        /// <summary>
        /// Update unit system for the file properties used as part of GetCellData
        /// </summary>
        /// <param name="valueProperty">the value property of FileData to convert</param>
        /// <param name="unitProperty">the unit of the FileData to convert</param>
        /// <param name="quantityType">the quantity type corresponding to the unit</param>
        /// <returns>The updated celltableinfo for the designated valueproperty</returns>
        private TableCellInfo ConvertValueToCurrentUnit(string valueProperty, string unitProperty, string quantityType)
        {
            bool isPropertyUnderDefined = false;
            // Files that disagree on the value get an empty cell, and no conversion is attempted.
            double value = PropertyHelper.GetPropertyValue<double>(this.listExternalLoadFileDataProperty, valueProperty, ref isPropertyUnderDefined);

            TableCellInfo info;
            if (isPropertyUnderDefined)
            {
                info = new TableCellInfo(string.Empty, false, 1, 1);
            }
            else
            {
                string valueText = string.Empty;

                // With project units on, the value is converted from the stored unit into the
                // project unit for display only; nothing is written back. For example, a stored
                // 0.5 m shows as 500 under a millimetre project unit.
                if (OptionsHelper.UseProjectUnit)
                {
                    // get the project unit system
                    DataReference reference = GetProjectUnitSystemQuery.InvokeAndWait(CurrentContext.AsQueryContext);
                    UnitSystemEntity projectUnitSystem = CurrentContext.AsCommandContext.Project.Bind<UnitSystemEntity>(reference);
                    // If the project unit system cannot be bound, valueText stays empty and the
                    // cell is blank.
                    if (projectUnitSystem != null)
                    {
                        // get unit corresponding to the quantity and unit system
                        string projectUnitSystemName = projectUnitSystem.UnitSystemName;
                        string unitSystemUnitForQuantityType = UnitsManager.GetQuantityUnitForUnitSystem(projectUnitSystemName, quantityType);

                        // Reuses the same flag, so files that agree on the value but disagree on
                        // its unit also produce a blank cell.
                        string fileDataPropertyValue = PropertyHelper.GetPropertyValue<string>(this.listExternalLoadFileDataProperty, unitProperty, ref isPropertyUnderDefined);

                        if (isPropertyUnderDefined)
                        {
                            valueText = string.Empty;
                        }
                        else
                        {
                            double convertedValue = UnitsManager.ConvertUnit(value, fileDataPropertyValue, unitSystemUnitForQuantityType);
                            valueText = convertedValue.ToString(CultureInfo.CurrentCulture);
                        }
                    }
                }
                else
                {
                    // Without project units the raw stored number is shown, formatted in the
                    // current culture to match how the Update methods parse it.
                    valueText = value.ToString(CultureInfo.CurrentCulture);
                }

                info = new TableCellInfo(valueText, false, 1, 1);
            }

            return info;
        }

        /// <summary>
        /// Update application source
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <param name="value">Value to set as string.</param>
        /// <returns>If the update is successful.</returns>
        private bool UpdateApplicationSource(Melmedex.Utilities.Table.Column column, string value)
        {
            // Only the value column applies a new source.
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                foreach (DataReference property in this.listExternalLoadFileDataProperty)
                {
                    // Issues one SetApplicationSourceCommand per selected property entity. The
                    // text is passed on as given, without a check against the parser keys here.
                    SetApplicationSourceCommand.InvokeAndWait(CurrentContext.AsCommandContext, property, value);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Update unit system
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <param name="value">Value to set as string.</param>
        /// <returns>If the update is successful.</returns>
        private bool UpdateUnitSystem(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                // Converts the user-facing name chosen in the dropdown back to the internal unit
                // system name.
                string unitSystem = value.MapFromUserFacingNameToInternalUnitSystemName();
                // For a beta entry the trailing " (BETA)" is removed and the name mapped again.
                // For example, "Foo (BETA)" is mapped as "Foo". The suffix is removed only when
                // the first mapping returned a non-empty name.
                if (!string.IsNullOrEmpty(unitSystem) && value.Contains("(BETA)"))
                {
                    var valueWithoutBeta = value.Substring(0, value.Length - " (BETA)".Length);
                    unitSystem = valueWithoutBeta.MapFromUserFacingNameToInternalUnitSystemName();
                }

                foreach (DataReference property in this.listExternalLoadFileDataProperty)
                {
                    // Applies the unit system to every selected property entity with the command's
                    // flag set to true.
                    SetUnitSystem.InvokeAndWait(CurrentContext.AsCommandContext, property, unitSystem, true);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Update Value and unit for ThetaXY
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <param name="value">Value to set as string.</param>
        /// <returns>If the update is successful.</returns>
        private bool UpdateThetaXy(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                var thetaXY = 0.0;
                // Parsed with the current culture, matching the display formatting.
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out thetaXY))
                {
                    return false;
                }

                // Aligns ThetaXYUnit with the project angle unit before storing, so the number is
                // taken in the displayed unit.
                this.UpdateUnit("ThetaXYUnit", "Angle");
                PropertyHelper.SetPropertyValue<double>(this.listExternalLoadFileDataProperty, "ThetaXY", thetaXY);

                return true;
            }
            else if (column.Index == (int)FilePropertiesColumn.UnitColumn)
            {
                // Changing the unit converts each file's ThetaXY into the chosen unit.
                return this.UpdateUnitString(value, "ThetaXY", "ThetaXYUnit");
            }

            return false;
        }

        /// <summary>
        /// Update Value and unit for ThetaYZ
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <param name="value">Value to set as string.</param>
        /// <returns>If the update is successful.</returns>
        private bool UpdateThetaYz(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                var thetaYZ = 0.0;
                // Parsed with the current culture, matching the display formatting.
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out thetaYZ))
                {
                    return false;
                }

                // Aligns ThetaYZUnit with the project angle unit before storing the number.
                this.UpdateUnit("ThetaYZUnit", "Angle");
                PropertyHelper.SetPropertyValue<double>(this.listExternalLoadFileDataProperty, "ThetaYZ", thetaYZ);

                return true;
            }
            else if (column.Index == (int)FilePropertiesColumn.UnitColumn)
            {
                // Changing the unit converts each file's ThetaYZ into the chosen unit.
                return this.UpdateUnitString(value, "ThetaYZ", "ThetaYZUnit");
            }

            return false;
        }

        /// <summary>
        /// Update Value and unit for ThetaZX
        /// </summary>
        /// <param name="column">Column details.</param>
        /// <param name="value">Value to set as string.</param>
        /// <returns>If the update is successful.</returns>
        private bool UpdateThetaZx(Melmedex.Utilities.Table.Column column, string value)
        {
            if (column.Index == (int)FilePropertiesColumn.ValueColumn)
            {
                var thetaZX = 0.0;
                // Parsed with the current culture, matching the display formatting.
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out thetaZX))
                {
                    return false;
                }

                // Aligns ThetaZXUnit with the project angle unit before storing the number.
                this.UpdateUnit("ThetaZXUnit", "Angle");
                PropertyHelper.SetPropertyValue<double>(this.listExternalLoadFileDataProperty, "ThetaZX", thetaZX);

                return true;
            }
            else if (column.Index == (int)FilePropertiesColumn.UnitColumn)
            {
                // Changing the unit converts each file's ThetaZX into the chosen unit.
                return this.UpdateUnitString(value, "ThetaZX", "ThetaZXUnit");
            }

            return false;
        }

        /// <summary>
        /// Sets ReadOnly state.
        /// </summary>
        /// <param name="info">Reference to the object containing cell information.</param>
        private void SetReadOnlyState(TableCellInfo info)
        {
            // Leaves the cell unchanged when every selected file's location is present on disk.
            // info must be non-null, since it is dereferenced below.
            if (this.FileExist())
            {
                return;
            }

            // Otherwise the default is cleared, the cell is made read-only and given the read-only
            // colour, so the whole table locks when any file is missing.
            info.Spec.Default = null;
            info.Spec.Access = SpecAccess.ReadOnly;
            info.BackColor = TableView.ReadOnlyCellColor;
        }

        /// <summary>
        /// Checks if all selected file exist.
        /// </summary>
        /// <returns>True/False</returns>
        private bool FileExist()
        {
            // With nothing selected this reports false, which makes every cell read-only.
            if (this.listExternalLoadFileData.Count == 0)
            {
                return false;
            }

            // The disk is checked for each file on every call, and GetCellData calls this once per
            // cell.
            foreach (DataReference fileData in this.listExternalLoadFileData)
            {
                DataReference file = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, fileData, "File");
                // A file data entry with no "File" reference is skipped, so it counts as present.
                if (file != null)
                {
                    string location = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, file, "Location");
                    // System.IO.File.Exists returns false for a null or empty path as well as for
                    // a path not found, so such a location also locks the table.
                    if (!System.IO.File.Exists(location))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Instance_EntityModified method
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event information</param>
        private void InstanceEntityModified(object sender, FrameworkEventArgs e)
        {
            // Reads the modified entity from the event's "Entity" data; anything that is not a
            // DataReference is ignored.
            DataReference reference = e.EventInformation.GetData("Entity") as DataReference;
            if (reference == null)
            {
                return;
            }

            // Make sure the entity is a valid file object
            if (reference.Type != "ExternalModelFileData" && reference.Type != "ExternalModelFileDataProperty")
            {
                return;
            }

            bool updateLabel = false;

            // Check property names of modified object
            ReadOnlyCollection<string> names = (ReadOnlyCollection<string>)e.EventInformation.GetData("Properties");
            // Without a list of property names nothing is refreshed.
            if (names != null)
            {
                // A FileData entity triggers a refresh only when its "File" property changed. Any
                // change to a FileDataProperty entity triggers one.
                switch (reference.Type)
                {
                    case "ExternalModelFileData":
                        {
                            if (names.Contains("File"))
                            {
                                updateLabel = true;
                            }
                        }

                        break;
                    case "ExternalModelFileDataProperty":
                        {
                            updateLabel = true;
                        }

                        break;
                }
            }

            // The check does not test whether the entity belongs to the current selection, so any
            // matching entity causes a refresh.
            if (!updateLabel)
            {
                return;
            }

            // The view is cast to PropertyView; if it is not one, the cast gives null and
            // UpdateTitle returns at once, leaving only the notify.
            this.UpdateTitle(this.view as PropertyView);
            this.TriggerUpdate();
        }

        /// <summary>
        /// Instance EntitiesDeleted
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event information</param>
        private void Instance_EntitiesDeleted(object sender, FrameworkEventArgs e)
        {
            // Deletions are ignored when no file is selected, since the container comparison below
            // needs entry 0.
            if (this.listExternalLoadFileData.Count == 0)
            {
                return;
            }

            // Reads the deleted set from the event's "Entities" data; a missing or empty set is
            // ignored.
            DataReferenceSet deleted = e.EventInformation.GetData("Entities") as DataReferenceSet;
            if (deleted == null || !deleted.Any())
            {
                return;
            }

            // Picks the first deleted ExternalModelFileData in the same container as the first
            // selected file. If there is none, it falls back to the first deleted entity, which
            // then has to pass the checks below.
            DataReference reference = deleted.FirstOrDefault(d => d.Container == this.listExternalLoadFileData[0].Container && d.Type == "ExternalModelFileData") ?? deleted.First();
            // A file data sharing a container with the first selected file, anywhere in the set,
            // refreshes the table.
            if (reference.Container != this.listExternalLoadFileData[0].Container)
            {
                // A deleted entity in another container leaves the table as it is.
                return;
            }

            // Make sure the entity is a file
            if (reference.Type != "ExternalModelFileData")
            {
                // Deletions of other entity types in that container are ignored.
                return;
            }

            // Only notifies observers. The held lists are emptied by the "Delete File" event in
            // Receive, not here.
            this.TriggerUpdate();
        }
    }
}
