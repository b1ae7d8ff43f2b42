/*
 * Supplies a read-only table for the preview view of an external load file entry. Receive takes UI
 * selection events, stores the selected file data entities in listExternalLoadFileData, attaches
 * this model to the workspace's PreviewView and notifies observers to redraw. GetColumns, GetRows
 * and GetCellData then each re-read the entity properties, and only a selection of exactly one
 * entry yields content. GetRows builds previewFileData for the entry's format type, and
 * GetCellData reads data rows from it, so data cells depend on an earlier GetRows call. Handlers
 * registered by StartEventListening refresh the title and table when relevant entities are
 * modified or deleted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Melmedex.Addins.Infrastructure;
using Melmedex.Addins.Infrastructure.Events;
using Melmedex.Addins.Infrastructure.StaticHelpers;

using Melmedex.Core;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.Events;
using Melmedex.Core.Locale;

using Melmedex.ExternalLoad.Common.DataModel;
using Melmedex.ExternalLoad.Core;
using Melmedex.ExternalLoad.Core.DataModel;

using Melmedex.UI;
using Melmedex.UI.Views;

using Melmedex.Utilities.Table;


namespace Melmedex.ExternalLoad.GUI
{
    /// <summary>
    /// This class is TableModel of the preview view
    /// </summary>
    internal class PreviewModel : TableModel, IEventObserver
    {
        /// <summary>
        /// Assigned through View. Receive compares its workspace with the event's view, and the
        /// entity handlers cast it to PreviewView, so if it is not a PreviewView, UpdateTitle
        /// receives null and returns.
        /// </summary>
        private TableView viewPreview;
        /// <summary>
        /// Only GetRows assigns this, with one reader per format. When GetRows returns early, the
        /// reader from an earlier call stays in place. GetCellData indexes its PreviewRows with
        /// row.Index - 1 because row 0 is the header.
        /// </summary>
        private IPreviewFileData previewFileData = null;
        /// <summary>
        /// Holds the FileData of the selected tree tags, without tags flagged IsSupportFile or
        /// IsNewRow. Receive clears it on each selection event that reaches the preview view.
        /// </summary>
        private readonly List<DataReference> listExternalLoadFileData = new List<DataReference>();
        
        /// <summary>
        /// This constructor to Initialize the class instance.
        /// </summary>
        public PreviewModel()
        {
        }

        /// <summary>
        /// Gets or sets the TableView for this Table Model
        /// </summary>
        public TableView View
        {
            get
            {
                return viewPreview;
            }
            set
            {
                viewPreview = value;
            }
        }

        /// <summary>
        /// Gets cell information with a valid row and column for the requested data to display in the table.
        /// </summary>
        /// <param name="row">Table row object</param>
        /// <param name="column">Table column object</param>
        /// <returns> TableCellInfo object </returns>
        public override TableCellInfo GetCellData(Row row, Column column)
        {
            IQueryContext queryContext = CurrentContext.AsQueryContext;
            TableCellInfo retValue = null;
            // A cell is computed only for exactly one selected entry. Zero or several entries
            // return null cell info.
            if (listExternalLoadFileData.Count != 1)
            {
                return retValue;
            }

            DataReference file = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, listExternalLoadFileData[0],
                                                                            "File");
            // A file data entity without a "File" reference yields no cell.
            if (file == null)
            {
                return retValue;
            }

            string filePath = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, file, "Location");

            // For a missing file, every requested cell carries the message. GetColumns and GetRows
            // each return a single entry at index 0 in this case, so the table shows one message
            // cell.
            if (!File.Exists(filePath))
            {
                string errorMessage = Message.Format("Preview is not available. '{0}' does not exist.", filePath);
                retValue = new TableCellInfo(errorMessage, true);
                return retValue;
            }

            DataReference dataProperty = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, listExternalLoadFileData[0],
                                                                                    "FileDataProperty");
            List<DataReference> externalLoadColumnData = DataModelHelper.GetProperty<List<DataReference>>(queryContext, dataProperty,
                                                                                                           "ColumnsData");
            // By default, the column count is the full ColumnsData list of the FileDataProperty.
            int numColumns = externalLoadColumnData.Count;
            List<DataReference> filteredColumnData = externalLoadColumnData;

            FormatType formatType = DataModelHelper.GetProperty<FormatType>(CurrentContext.AsQueryContext, dataProperty, "FormatType");
            // For AXDT, the list from ColumnsDataHelper.GetColumnsData for the section name
            // replaces the full list and bounds both header and data columns. If the helper
            // returns 3 of 8 entries, numColumns is 3 and columns 3 to 7 stay empty.
            if (formatType == FormatType.AXDT)
            {
                string sectionName = DataModelHelper.GetProperty<string>(queryContext, dataProperty, "SectionName");
                filteredColumnData = ColumnsDataHelper.GetColumnsData(externalLoadColumnData, sectionName);
                numColumns = filteredColumnData.Count;
            }

            // Row 0 shows each column's DataType through Addin.GetTranslatedDataType. Columns at
            // or past numColumns get an empty header.
            if (row.Index == 0)
            {
                // Row 0 contains the header information
                string headerText = String.Empty;
                if (column.Index < numColumns)
                {
                    DataReference columnData = filteredColumnData[column.Index];
                    string type = DataModelHelper.GetProperty<string>(queryContext, columnData, "DataType");
                    headerText = Addin.GetTranslatedDataType(type);
                }
                retValue = new TableCellInfo(headerText, true);
            }
            else
            {
                // Data row n maps to PreviewRows[n - 1]. With 5 preview rows, row 5 reads
                // PreviewRows[4] and row 6 gets an empty cell.
                int previewRowCount = previewFileData.PreviewRows.Count;
                string cellValue = string.Empty;
                if (row.Index <= previewRowCount)
                {
                    PreviewRowData previewRow = previewFileData.PreviewRows[row.Index - 1];
                    // A preview row with more values than numColumns shows nothing at all rather
                    // than being cut off. With numColumns 3, a row of 4 values gives three empty
                    // cells, and a row of 2 values gives an empty column 2.
                    if (previewRow.RowData.Count <= numColumns && (column.Index < previewRow.RowData.Count && column.Index < numColumns))
                    {
                        cellValue = previewRow.RowData[column.Index];
                    }
                }
                retValue = new TableCellInfo(cellValue, true);
            }

            return retValue;
        }

        /// <summary>
        /// Gets all the data in form of columns which need to be displayed.
        /// The number of columns follows the column data of the file.
        /// </summary>
        /// <returns> Returns list of columns of the table</returns>
        public override List<Column> GetColumns()
        {
            List<Column> columns = new List<Column>();

            // GetColumns applies the same selection and file checks as GetCellData, so the column
            // layout matches the cells.
            if (listExternalLoadFileData.Count != 1)
            {
                return columns;
            }

            DataReference fileRef = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, listExternalLoadFileData[0],
                                                                               "File");
            if (fileRef == null)
            {
                return columns;
            }

            string filePath = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileRef, "Location");

            // A missing file gives one column at index 0 to hold the message that GetCellData
            // produces.
            if (!File.Exists(filePath))
            {
                columns.Add(new Column(string.Empty, 0));
                return columns;
            }

            DataReference dataProp = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, listExternalLoadFileData[0],
                                                                                "FileDataProperty");
            IQueryContext queryContext = CurrentContext.AsQueryContext;

            FormatType formatType = DataModelHelper.GetProperty<FormatType>(CurrentContext.AsQueryContext, dataProp, "FormatType");

            string inputFormat;
            DelimiterType delimiterType;
            string freeFormDelimiter;

            // The format settings are checked as in GetRows: an empty format string, an Other
            // delimiter without a character, or OtherFormat yields no columns. A missing delimiter
            // or format also yields no rows, so the table stays empty.
            if (formatType == FormatType.UserDefined)
            {
                inputFormat = DataModelHelper.GetProperty<string>(queryContext, dataProp, "FormatString");
                if (string.IsNullOrEmpty(inputFormat))
                {
                    return columns;
                }
            }
            else if (formatType == FormatType.Delimited)
            {
                delimiterType = DataModelHelper.GetProperty<DelimiterType>(CurrentContext.AsQueryContext, dataProp, "DelimiterType");

                if (delimiterType == DelimiterType.Other)
                {
                    freeFormDelimiter = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, dataProp,
                                                                            "DelimiterCharacter");
                    if (string.IsNullOrEmpty(freeFormDelimiter))
                    {
                        return columns;
                    }
                }
            }
            else if (formatType == FormatType.OtherFormat)
            {
                // OtherFormat has no preview, and UpdateTitle appends "No Preview" to the label
                // for it.
                return columns;
            }

            List<DataReference> externalLoadColumnData = DataModelHelper.GetProperty<List<DataReference>>(queryContext, dataProp,
                                                                                                           "ColumnsData");

            // The column count uses the same source as numColumns in GetCellData, so each column
            // index has a matching header entry.
            int maxColumnNumber = externalLoadColumnData.Count;

            if (formatType == FormatType.AXDT)
            {
                string sectionName = DataModelHelper.GetProperty<string>(queryContext, dataProp, "SectionName");
                List<DataReference> columnsData = ColumnsDataHelper.GetColumnsData(externalLoadColumnData, sectionName);
                maxColumnNumber = columnsData.Count;
            }

            // Columns get empty names and indexes 0 to count - 1. Visible header text comes from
            // row 0 in GetCellData.
            for (int i = 0; i < maxColumnNumber; i++)
            {
                columns.Add(new Column(string.Empty, i));
            }

            return columns;
        }

        /// <summary>
        /// Gets all the data in the form of rows which need to be displayed
        /// </summary>
        /// <returns> Returns list of rows of the table</returns>
        public override List<Row> GetRows()
        {
            List<Row> rows = new List<Row>();

            // Same selection and file checks as GetColumns, so rows and columns agree on when the
            // table is empty.
            if (listExternalLoadFileData.Count != 1)
            {
                return rows;
            }

            DataReference fileRef = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext,
                                                                               listExternalLoadFileData[0], "File");

            if (fileRef == null)
            {
                return rows;
            }

            string filePath = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileRef, "Location");

            if (!File.Exists(filePath))
            {
                // A missing file gives one row at index 0, which pairs with the single column for
                // the message cell.
                rows.Add(new Row(string.Empty, 0));
                return rows;
            }

            DataReference dataProp = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, listExternalLoadFileData[0],
                                                                                "FileDataProperty");

            // Binds the property entity to its typed form, which supplies ColumnsData, SectionName
            // and the AXDT section numbers given to the preview readers.
            ExternalLoadFileDataProperty loadDataProp = ((IExecutionContext)CurrentContext.AsQueryContext).Project.Bind<ExternalLoadFileDataProperty>(dataProp);
            FormatType formatType = DataModelHelper.GetProperty<FormatType>(CurrentContext.AsQueryContext, dataProp, "FormatType");

            // Trace file format types produce no rows. This check runs before the format-specific
            // branches.
            if (OutputFormatTypeLists.TraceFileDataTypes.Contains(formatType))
            {
                return rows;
            }

            if (formatType == FormatType.UserDefined)
            {
                string inputFormat = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, dataProp,
                                                                         "FormatString");
                if (string.IsNullOrEmpty(inputFormat))
                {
                    return rows;
                }

                List<DataFormat> formatAttributes = new List<DataFormat>();

                // IsValidFormatString fills formatAttributes. An invalid string returns no rows
                // and leaves previewFileData unchanged.
                if (!DataFormat.IsValidFormatString(inputFormat, ref formatAttributes))
                {
                    return rows;
                }

                // Each reader is limited to ExternalLoadConstants.LinesToPreview lines of the
                // file.
                previewFileData = new PreviewFileDataForUserDefined(formatAttributes, filePath, loadDataProp, ExternalLoadConstants.LinesToPreview);
            }
            else if (formatType == FormatType.Delimited)
            {
                DelimiterType delimiterType = DataModelHelper.GetProperty<DelimiterType>(CurrentContext.AsQueryContext, dataProp, "DelimiterType");
                //validation for freeform delimiter
                if (delimiterType == DelimiterType.Other)
                {
                    string freeFormDelimiter = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, dataProp, "DelimiterCharacter");
                    //freeform delimiter not valid
                    if (string.IsNullOrEmpty(freeFormDelimiter))
                    {
                        return rows;
                    }
                }

                // The delimited reader gets the count of the whole ColumnsData list.
                int columnCount = loadDataProp.ColumnsData.Count;

                previewFileData = new PreviewFileDataForDelimited(columnCount, filePath, loadDataProp, ExternalLoadConstants.LinesToPreview);

            }
            else if (formatType != FormatType.AXDT)
            {
                // Any remaining format other than AXDT, such as OtherFormat, returns no rows. AXDT
                // is the only case that reaches the next branch.
                return rows;
            }
            else if (formatType == FormatType.AXDT)
            {
                // AXDT uses only the columns returned for the section name. If that list is empty,
                // no rows are produced.
                List<DataReference> columnsData = ColumnsDataHelper.GetColumnsData(loadDataProp.ColumnsData, loadDataProp.SectionName);
                int columnCount = columnsData.Count;
                if (columnCount == 0)
                {
                    return rows;
                }

                // By default the Data section type is used with AxdtDataSection. The exact section
                // name "Face Data" switches to the FaceData type and AxdtFaceDataSection.
                AXDTSection axdtSectionType = AXDTSection.Data;
                int axdtDataSection = loadDataProp.AxdtDataSection;
                if (loadDataProp.SectionName == "Face Data")
                {
                    axdtSectionType = AXDTSection.FaceData;
                    axdtDataSection = loadDataProp.AxdtFaceDataSection;
                }

                previewFileData = new PreviewFileDataAXDT(filePath, ExternalLoadConstants.LinesToPreview, columnCount, axdtSectionType, axdtDataSection);
            }

            //row 0 is header row
            rows.Add(new Row(string.Empty, 0));

            // Reads the preview lines, then adds one row per preview line at index i + 1 after the
            // header. Three preview lines give rows 0 to 3, which matches GetCellData's row.Index
            // - 1 lookup.
            previewFileData.UpdatePreviewRows();
            int rowCount = previewFileData.PreviewRows.Count;

            for (int i = 0; i < rowCount; i++)
            {
                rows.Add(new Row(string.Empty, i + 1));
            }

            return rows;
        }

        /// <summary>
        /// Rejects any edit of the cells.
        /// </summary>
        /// <param name="row">Table row object</param>
        /// <param name="column">Table column object</param>
        /// <param name="value">string value</param>
        /// <returns>false</returns>
        public override bool SetCellValue(Row row, Column column, string value)
        {
            // The preview is a read-only table
            return false;
        }

        /// <summary>
        /// Function for receiving selection events
        /// </summary>
        /// <param name="eventInfo">IEvent object</param>
        public void Receive(IEvent eventInfo)
        {
            // Only UI selection events are handled. Any other event is ignored.
            UISelectionEvent selEvent = eventInfo as UISelectionEvent;
            if (selEvent == null)
            {
                return;
            }

            Melmedex.UI.Views.View view = selEvent.View;
            // it must be for current workspace
            if (view == null || view.Workspace != viewPreview.Workspace)
            {
                // Selections from views in other workspaces, or without a view, are ignored.
                return;
            }

            // filters, e.g. external load tree selection
            if (!GUIFilters.IsExternalLoadSetupSelected(view))
            {
                // The selection must pass GUIFilters.IsExternalLoadSetupSelected, and the view
                // must be a DataView.
                return;
            }

            DataView dataView = view as DataView;
            if (dataView == null)
            {
                return;
            }

            // Looks up the workspace's preview view by its registered name. Without one, the
            // stored selection is left as it was.
            PreviewView previewView = (PreviewView)view.Workspace.GetView(PreviewView.ViewName, true);
            if (previewView == null)
            {
                return;
            }

            // The list is cleared before the selection is checked, so an empty or mixed selection
            // leaves it empty, and GetColumns, GetRows and GetCellData then produce nothing.
            listExternalLoadFileData.Clear();

            UISelection<TreeTag> selection = selEvent.GetSelection<TreeTag>();
            // This branch needs an attached table model. With zero items and no model, the code
            // continues: All on an empty list is true, nothing is added, this model is attached
            // and UpdateTitle sets an empty label.
            if (selection.Count == 0 && previewView.TableModel != null)
            {
                // We cannot set the TableModel to null because when selected items are deleted
                // not all items are deleted before the selection event is triggered.
                // In order not to get several empty preview tables, we just clear the preview.
                previewView.TableModel.Label = Message.Format("No data");
                NotifyObservers(ViewModelEvent.UPDATE);
                return;
            }

            List<TreeTag> selItems = selection.Items;
            // Every tag must carry the type name that LoadTreeTag sets in SetType. The check only
            // stops processing when a table model is already attached.
            bool allItemsFilterPassed = selItems.All(item => item.Type == "ExternalLoadTreeTagType");
            if (!allItemsFilterPassed && previewView.TableModel != null)
            {
                // We cannot set the TableModel to null because when selected items are deleted
                // not all items are deleted before the selection event is triggered.
                // In order not to get several empty preview tables, we just clear the preview.
                previewView.TableModel.Label = Message.Format("No data");
                NotifyObservers(ViewModelEvent.UPDATE);
                return;
            }

            foreach (TreeTag item in selItems)
            {
                // Tags flagged IsSupportFile or IsNewRow are skipped. A selection of one entry
                // plus such tags still counts as a single entry and gets a preview.
                if (!item.IsSupportFile && !item.IsNewRow)
                {
                    this.listExternalLoadFileData.Add(item.FileData);
                }
            }

            // This model is assigned only when another model or no model is attached.
            if (!ReferenceEquals(previewView.TableModel, this))
            {
                previewView.TableModel = this;
            }
            // The title is set before observers are notified, so the redraw shows the new label.
            UpdateTitle(previewView);
            NotifyObservers(ViewModelEvent.UPDATE);
        }

        /// <summary>
        /// Register this model as observer
        /// </summary>
        internal void StartEventListening()
        {
            // The subscription check keeps repeated starts from subscribing twice to UI events
            // and to the framework events.
            if (!UIManager.Instance.EventManager.IsObserverSubscribed(this))
            {
                // The IsObserverSubscribed check guards both the UI subscription and the framework
                // event handlers, so repeated starts add each handler once.
                UIManager.Instance.EventManager.Subscribe(this);

                FrameworkEvents.Instance.EntityModified += this.InstanceEntityModified;
                FrameworkEvents.Instance.EntitiesDeleted += this.InstanceEntitiesDeleted;
            }
        }

        /// <summary>
        /// Unregister this model as observer.
        /// </summary>
        internal void StopEventListening()
        {
            // The UI unsubscription is guarded, but the framework handlers are removed
            // unconditionally.
            if (UIManager.Instance.EventManager.IsObserverSubscribed(this))
            {
                UIManager.Instance.EventManager.Unsubscribe(this);
            }

            FrameworkEvents.Instance.EntityModified -= this.InstanceEntityModified;
            FrameworkEvents.Instance.EntitiesDeleted -= this.InstanceEntitiesDeleted;
        }

        /// <summary>
        /// Trigger Update
        /// </summary>
        internal void TriggerUpdate()
        {
            // Used by the entity handlers after UpdateTitle to redraw the table.
            NotifyObservers(ViewModelEvent.UPDATE);
        }

        /// <summary>
        /// updates the label, based on the selection.
        /// </summary>
        /// <param name="previewView">preview view</param>
        internal void UpdateTitle(PreviewView previewView)
        {
            // Nothing changes without a preview view and its table model.
            if (previewView == null || previewView.TableModel == null)
            {
                return;
            }

            // An empty selection clears the label.
            if (listExternalLoadFileData.Count == 0)
            {
                previewView.TableModel.Label = string.Empty;
                return;
            }

            string fileLocation;

            if (listExternalLoadFileData.Count == 1)
            {

                DataReference file = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, listExternalLoadFileData[0],
                                                                                "File");

                // A missing file reference or an empty location leaves the current label
                // unchanged.
                if (file == null)
                {
                    return;
                }

                fileLocation = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, file, "Location");

                if (string.IsNullOrEmpty(fileLocation))
                {
                    return;
                }

                DataReference dataProperty = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, listExternalLoadFileData[0],
                                                                                        "FileDataProperty");

                FormatType formatType = DataModelHelper.GetProperty<FormatType>(CurrentContext.AsQueryContext, dataProperty, "FormatType");

                // For OtherFormat, " - No Preview" is appended, matching the empty table that
                // GetColumns returns.
                if (formatType == FormatType.OtherFormat)
                {
                    fileLocation += " - " + Message.Format("No Preview");
                }
                else if (formatType == FormatType.AXDT)
                {
                    // For AXDT, the section name follows a " : Section Name - " marker, with
                    // "Data" used when the name is empty. With untranslated messages, "loads.axdt"
                    // with no section becomes "File - loads.axdt : Section Name - Data".
                    string sectionName = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, dataProperty,
                                                                             "SectionName");
                    fileLocation += " : " + Message.Format("Section Name");
                    fileLocation += " - ";
                    fileLocation += string.IsNullOrEmpty(sectionName) ? "Data" : sectionName;
                }
            }
            else
            {
                // Several selected entries show a fixed message, since the table stays empty for
                // them.
                fileLocation = Message.Format("Multiple files - No Preview");
            }

            previewView.TableModel.Label = string.Format(CultureInfo.CurrentCulture, Message.Format("File - {0}"), fileLocation);
        }

        private void InstanceEntityModified(object sender, FrameworkEventArgs e)
        {
            // The modified entity comes from the event data under "Entity". Events without a
            // DataReference there are ignored.
            DataReference modifiedEntity = e.EventInformation.GetData("Entity") as DataReference;
            if (modifiedEntity == null)
            {
                return;
            }

            // The list of changed property names is cast directly, so a non-null entity requires
            // the "Properties" entry to hold a string list.
            IList<string> modifiedProperties = (IList<string>)e.EventInformation.GetData("Properties");
            bool refresh = false;

            // A UnitSystem change on a model file data property refreshes the preview. This is
            // tested before the general property branch.
            if ((modifiedEntity.Type == "ExternalModelFileDataProperty") && modifiedProperties.Contains("UnitSystem")) 
            {
                refresh = true;
            }
            else if ((modifiedEntity.Type == "ExternalLoadFileDataProperty") || (modifiedEntity.Type == "ExternalModelFileDataProperty"))
            {
                // For load and model file data properties, changes to format, delimiter,
                // dimensions, start line or section name refresh the preview, since these feed
                // GetColumns and GetRows.
                if ((modifiedProperties.Contains("FormatString")) || (modifiedProperties.Contains("Dimensions")) ||
                    (modifiedProperties.Contains("StartImportAtLine")) || (modifiedProperties.Contains("StartImportAtLine")) ||
                    (modifiedProperties.Contains("FormatType")) || (modifiedProperties.Contains("DelimiterType")) ||
                    (modifiedProperties.Contains("DelimiterCharacter")) || (modifiedProperties.Contains("SectionName")))
                {
                    refresh = true;
                }
            }
            else if (modifiedEntity.Type == "ExternalLoadColumnData")
            {
                // A DataType change on column data alters the header text in row 0.
                if (modifiedProperties.Contains("DataType"))
                {
                    refresh = true;
                }
            }
            else if ((modifiedEntity.Type == "ExternalLoadFileData") || (modifiedEntity.Type == "ExternalModelFileData"))
            {
                // A change of the "File" reference alters both the location in the title and the
                // file that is read.
                if (modifiedProperties.Contains("File"))
                {
                    refresh = true;
                }
            }

            // A refresh happens for any matching entity, whether or not it belongs to the current
            // selection. The title is updated first, then the table.
            if (refresh)
            {
                UpdateTitle(this.viewPreview as PreviewView);
                TriggerUpdate();
            }
        }

        private void InstanceEntitiesDeleted(object sender, FrameworkEventArgs e)
        {
            // With nothing selected, deletions need no refresh.
            if (listExternalLoadFileData.Count == 0)
            {
                return;
            }
            int listCount = listExternalLoadFileData.Count;

            // The selected list is passed to Addin.ResetArgumentForEntityDeleted, and its count is
            // compared with the count from before the call.
            Addin.ResetArgumentForEntityDeleted(e, "ExternalLoadFileData", listExternalLoadFileData);

            // The title and table refresh only when the count is unchanged after the call. When
            // the count changes, no update is triggered here.
            if (listExternalLoadFileData.Count == listCount)
            {
                UpdateTitle(this.viewPreview as PreviewView);
                TriggerUpdate();
            }
        }
    }
}
