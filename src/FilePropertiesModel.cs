/*
 * Drives a three-column property grid (label, value, unit) for the external-load files currently
 * selected in the tree. Receive rebuilds two index-aligned lists from a UI selection event: the
 * file-data references and their property entities. GetRows and GetCellData then derive the
 * visible rows by intersecting the rows each file's format type offers, so only properties shared
 * by every selected file appear. SetCellValue routes an edit by logical row to an Update method,
 * which writes the value to every selected file through commands or PropertyHelper; most Update
 * methods then call TriggerUpdate to redraw. StartEventListening must be called before selection,
 * entity-change, deletion and project-replacement events reach the model, and StopEventListening
 * detaches them.
 */
using Melmedex.Utilities.Table;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melmedex.UI.Views;
using Melmedex.UI;
using Melmedex.Core.Commands;
using Melmedex.Core.Locale;
using Melmedex.Core.DataModel.DataObjects;
using Melmedex.Core.DataModel;
using System.Collections.ObjectModel;
using Melmedex.ExternalLoad.Core.Commands;
using Melmedex.ExternalLoad.Common.DataModel;
using Melmedex.ExternalLoad.Core.DataModel;
using Melmedex.ExternalLoad.GUI.Models.FormatType;
using Melmedex.ExternalLoad.GUI.Models;
using System.IO;
using Melmedex.Core.Events;
using Melmedex.ExternalLoad.GUI.Helpers;
using Melmedex.Core.Commands.Standard;
using System.Diagnostics;
using Melmedex.ExternalLoad.Core;
using Melmedex.Units.Queries;
using Melmedex.Units.DataModel;
using Melmedex.Core.Units;
using Melmedex.Core.DataSpecs;
using Melmedex.Addins.Infrastructure.Events;
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Utilities;

namespace Melmedex.ExternalLoad.GUI
{
    /// <summary>
    /// Acts both as the table model the property view renders and as the observer that feeds it. No
    /// cells are cached: every GetRows, GetCellData and SetCellValue call reads the data model
    /// again and recomputes the row list from the current selection.
    /// </summary>
    public class FilePropertiesModel : TableModel, IEventObserver
    {
        /* Variables */
        internal enum FilePropertiesColumn
        {
            /// <summary>
            /// Values 0 to 2 match the literal column indexes that the Fill and Update methods
            /// switch on, and the three columns GetColumns creates.
            /// </summary>
            PropertyColumn = 0,
            ValueColumn = 1,
            UnitColumn = 2,
        }

        /// <summary>
        /// Names every row a format type can offer. The numeric values do not set the display
        /// order. GetFilePropertyRow indexes into the list built by GetFilePropertyRows, so a row's
        /// position on screen follows that list.
        /// </summary>
        public enum FilePropertyRow
        {
            /// <summary>
            /// Title yields the header labels Property, Value and Unit through FillTitleRow.
            /// SetCellValue has no case for it, so its default branch refuses any edit of this row.
            /// </summary>
            Title,
            Dimension ,
            StartImportAtLine,
            FormatType,            
            Definition,            
            DelimiterType,
            FormatString,
            DelimiterChar,
            LengthUnit,
            CoordinationSystemType,
            SectionName,
            ScaleX,
            ScaleY,
            ScaleZ,
            OriginX,
            OriginY,
            OriginZ,
            ThetaXy,
            ThetaYz,
            ThetaZx,
            VariableConversion,
            MaterialFieldData            
        }

        [Flags]
        internal enum ScenarioContext
        {
            Master = 0,
            Others = 1,
            UserDefinedFormat = 2,
            DelimitedFormat = 3,
            CdbFormat = 4,
            AxdtFormat = 5,
            DimensionType2D = 6,
            DimensionType3D = 7,
            TgzFormat = 8,
            AnfFormat = 9,
            BrdFormat = 10,
            McmFormat = 11,
            SipFormat = 12,
        }

        /// <summary>
        /// These strings are the option keys stored in the dropdown specs and also the case labels
        /// of the Update methods; only their Message.Format form is shown to the user. A key
        /// changed here without changing the matching Fill options makes the edit fall into an
        /// ArgumentException branch.
        /// </summary>
        private const string TwoD = "2D";
        private const string ThreeD = "3D";
        private const string UserDefined = "User Defined";
        private const string Delimited = "Delimited";
        private const string Cdb = "MAPDL CDB";
        private const string Axdt = "AXDT";
        private const string Tgz = "ODB++ TGZ";
        private const string Brd = "Cadence BRD";
        private const string Mcm = "Cadence MCM";
        private const string Sip = "Cadence SIP";
        private const string Anf = "ANSOFT ANF";
        private const string Bool = "Icepak BOOL";
        private const string Cond = "Icepak COND";
        private const string Info = "Info";
        private const string Cartesian = "Cartesian";
        private const string Cylindrical = "Cylindrical";
        /// <summary>
        /// Comma, Semicolon, Space and Tab name a delimiter. UpdateDelimiterType maps each one to
        /// the character text it stores, while FillDelimiterCharRow shows the translated name
        /// rather than that character.
        /// </summary>
        private const string Comma = "Comma";
        private const string Semicolon = "Semicolon";
        private const string Space = "Space";
        private const string Tab = "Tab";
        /// <summary>
        /// Yes and No are the two choices of the Average Corner Nodes row: Yes maps to
        /// AverageCornerNodesToMidSideNodes and No to NoConversions.
        /// </summary>
        private const string Yes = "Yes";
        private const string No = "No";

        /// <summary>
        /// Set through View. Receive compares its workspace with the event's workspace, and
        /// InstanceEntityModified casts it to PropertyView to refresh the title, so it has to be
        /// set before events arrive.
        /// </summary>
        private TableView view;

        /// <summary>
        /// File-data entities of the current selection, in selection order. Entry i pairs with
        /// entry i of the property list below, and the Update methods that loop by index rely on
        /// that pairing.
        /// </summary>
        private readonly List<DataReference> listExternalLoadFileData = new List<DataReference>();
        /// <summary>
        /// Holds the FileDataProperty entity of each selected file. Entries are added in the same
        /// loop as their file data, so both lists keep equal length. An empty list gives zero rows
        /// and makes SetCellValue refuse every edit.
        /// </summary>
        private readonly List<DataReference> listExternalLoadFileDataProperty = new List<DataReference>();

        /* Constructor */
        public FilePropertiesModel()
            : base()
        {
        }

        /* PublicProperties */

        /// <summary>
        ///  View property
        /// </summary>
        public TableView View
        {
            get { return view; }
            set { view = value; }
        }

        /*PublicMethods*/
        /// <summary>
        ///  GetRows
        /// </summary>
        public override List<Row> GetRows()
        {
            List<Row> rows = new List<Row>();
            // Creates one unnamed row per entry of the current row intersection. The Row index is
            // what GetCellData and SetCellValue later map back to a FilePropertyRow.
            var rowCount = GetRowsCount();

            for (int i = 0; i < rowCount; i++)
            {
                rows.Add(new Row(string.Empty, i));
            }

            return rows;
        }

        /// <summary>
        ///  GetColumns
        /// </summary>
        public override List<Column> GetColumns()
        {
            List<Column> columns = new List<Column>();

            // Creates exactly three columns, indexes 0 to 2, which match the validation bounds
            // below and the three default widths in AdjustSavedUIState.
            for (int i = 0; i <= 2; i++)
            {
                columns.Add(new Column(string.Empty, i));
            }
            return columns;
        }

        /// <summary>
        ///  GetCellData
        /// </summary>
        public override TableCellInfo GetCellData(Row row, Column column)
        {
            // The row count and the row lookup each rebuild the intersection from the data model,
            // so both see the same selection within one call.
            var rowCount = GetRowsCount();

            // An index out of range throws here instead of producing an empty cell.
            ValidateInputValuesForGetCellData(row, rowCount, column);
            FilePropertyRow filePropertyRow = GetFilePropertyRow(row.Index);
            TableCellInfo typeConvertedValue = null;

            // Dispatches by logical row, not by index. For example, if the selected files share
            // only Title, Dimension and FormatType in that order, row index 2 resolves to
            // FormatType and FillFormatTypeRow builds the cell.
            switch (filePropertyRow)
            {
                case FilePropertyRow.Title:
                    typeConvertedValue = FillTitleRow(column);
                    break;

                case FilePropertyRow.Dimension:
                    typeConvertedValue = FillDimensionsRow(column);
                    break;

                case FilePropertyRow.StartImportAtLine:
                    typeConvertedValue = FillStartImportAtLineRow(column);
                    break;

                case FilePropertyRow.FormatType:
                    typeConvertedValue = FillFormatTypeRow(column);
                    break;

                case FilePropertyRow.FormatString:
                    typeConvertedValue = FillFormatStringRow(column);
                    break;

                case FilePropertyRow.DelimiterType:
                    typeConvertedValue = FillDelimiterTypeRow(column);
                    break;

                case FilePropertyRow.DelimiterChar:
                    typeConvertedValue = FillDelimiterCharRow(column);
                    break;

                case FilePropertyRow.LengthUnit:
                    typeConvertedValue = FillLengthUnitRow(column);
                    break;

                case FilePropertyRow.SectionName:
                    typeConvertedValue = FillSectionNameRow(column);
                    break;

                case FilePropertyRow.ScaleX:
                    typeConvertedValue = FillScaleXRow(column);
                    break;

                case FilePropertyRow.ScaleY:
                    typeConvertedValue = FillScaleYRow(column);
                    break;

                case FilePropertyRow.ScaleZ:
                    typeConvertedValue = FillScaleZRow(column);
                    break;

                case FilePropertyRow.CoordinationSystemType:
                    typeConvertedValue = FillCoordinateSystemRow(column);
                    break;

                case FilePropertyRow.OriginX:
                    typeConvertedValue = FillOriginXRow(column);
                    break;

                case FilePropertyRow.OriginY:
                    typeConvertedValue = FillOriginYRow(column);
                    break;

                case FilePropertyRow.OriginZ:
                    typeConvertedValue = FillOriginZRow(column);
                    break;

                case FilePropertyRow.ThetaXy:
                    typeConvertedValue = FillThetaXyRow(column);
                    break;

                case FilePropertyRow.ThetaYz:
                    typeConvertedValue = FillThetaYzRow(column);
                    break;

                case FilePropertyRow.ThetaZx:
                    typeConvertedValue = FillThetaZxRow(column);
                    break;
                case FilePropertyRow.VariableConversion:
                    typeConvertedValue = FillVariableConversionRow(column);
                    break;

                case FilePropertyRow.MaterialFieldData:
                    typeConvertedValue = FillMaterialsFieldData(column);
                    break;
            }

            // Runs on every cell after it is built. When a referenced file location is missing on
            // disk, the cell is forced read-only whatever the Fill method set.
            SetReadOnlyState(typeConvertedValue);
            return typeConvertedValue;
        }

        /// <summary>
        ///  SetCellValue
        /// </summary>
        public override bool SetCellValue(Row row, Column column, string value)
        {
            // With no selection there is no entity to write, so the edit is refused before any row
            // lookup.
            if (listExternalLoadFileDataProperty.Count == 0)
            {
                return false;
            }

            // The row count is recomputed here as well. An edit that targets a row index beyond
            // the current list, for example after the selection shrank, is refused by the check
            // below.
            var rowCount = GetRowsCount();

            //Check the input values
            if (!ValidateInputForSetCellValue(row, rowCount, column))
            {
                return false;
            }

            // Resolves the row against the current intersection in the same way GetCellData does,
            // so the edited cell and the written property agree while the selection is unchanged.
            var filePropertyRow = GetFilePropertyRow(row.Index);            

            // Each case delegates to an Update method that checks the column itself. Most accept
            // only column 1; the origin and angle rows also accept column 2 to change the unit.
            switch (filePropertyRow)
            {
                case FilePropertyRow.Dimension:
                    return UpdateDimensions(column, value);

                case FilePropertyRow.StartImportAtLine:
                    return UpateStartImportAtLine(column, value);

                case FilePropertyRow.FormatType:
                    return UpdateFormatType(column, value);                    

                case FilePropertyRow.FormatString:
                    return UpdateFormatString(column, value);

                case FilePropertyRow.DelimiterType:
                    return UpdateDelimiterType(column, value);

                case FilePropertyRow.DelimiterChar:
                    return UpdateDelimiterChar(column, value);

                case FilePropertyRow.LengthUnit:
                    return UpdateLengthUnit(column, value);

                case FilePropertyRow.SectionName:
                    return UpdateSectionName(column, value);

                case FilePropertyRow.MaterialFieldData:
                    return UpdateMaterialFieldData(column, value);

                case FilePropertyRow.ScaleX:
                    return UpdateScaleX(column, value);

                case FilePropertyRow.ScaleY:
                    return UpdateScaleY(column, value);

                case FilePropertyRow.ScaleZ:
                    return UpdateScaleZ(column, value);

                case FilePropertyRow.CoordinationSystemType:
                    return UpdateCoordinateSystemType(column, value);

                case FilePropertyRow.OriginX:
                    return UpdateOriginX(column, value);

                case FilePropertyRow.OriginY:
                    return UpdateOriginY(column, value);

                case FilePropertyRow.OriginZ:
                    return UpdateOriginZ(column, value);

                case FilePropertyRow.ThetaXy:
                    return UpdateThetaXy(column, value);

                case FilePropertyRow.ThetaYz:
                    return UpdateThetaYz(column, value);

                case FilePropertyRow.ThetaZx:
                    return UpdateThetaZx(column, value);

                case FilePropertyRow.VariableConversion:
                    return UpdateVariableConversionOption(column, value);

                // Title and any other row without an Update method end here, so their cells cannot
                // be edited.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Receive
        /// </summary>
        public void Receive(IEvent eventInformation)
        {
            // A unit display or project unit system change only needs a redraw, because
            // ConvertValueToCurrentUnit and the unit cells read the current settings on every
            // call. Other Units topics return without any action.
            if (eventInformation.Source == "Units")
            {
                if (View != null)
                {
                    if (eventInformation.Topic == "UnitsDisplaySettingsChanged" || eventInformation.Topic == "ProjectUnitSystemChanged")
                    {
                        this.TriggerUpdate();
                    }
                }

                return;
            }

            //Reset the list
            if (eventInformation.Source == "Delete File")
            {
                // Clears both lists together so the grid shows no rows instead of pointing at
                // removed entities; the update then redraws the empty grid.
                listExternalLoadFileData.Clear();
                listExternalLoadFileDataProperty.Clear();
                this.TriggerUpdate();
                return;
            }

            // Only selection events go further; every other event type stops here.
            var instance = eventInformation as UISelectionEvent;
            if (instance == null)
            {
                return;
            }

            var workspaceView = instance.View;
            // Selections made in a view of another workspace are ignored, so this model reacts
            // only within its own workspace.
            if (workspaceView == null || workspaceView.Workspace != View.Workspace)
            {
                return;
            }

            var dataView = workspaceView as DataView;
            if (dataView == null)
            {
                return;
            }

            // Continues only when GUIFilters reports that the external-load setup is selected in
            // that view.
            if (!GUIFilters.IsExternalLoadSetupSelected(workspaceView))
            {
                return;
            }

            // The property view is looked up by name. The lists are cleared only after it is known
            // to exist, so an event that finds no property view leaves the previous selection in
            // place.
            var propertyView = (PropertyView)workspaceView.Workspace.GetView("Property", true);
            if (propertyView == null)
            {
                return;
            }
            listExternalLoadFileData.Clear();
            listExternalLoadFileDataProperty.Clear();

            //Get selected LoadTreeTag
            var byType = instance.GetSelection<LoadTreeTag>();
            // An empty tag selection leaves both lists empty and shows the No data label instead
            // of a grid.
            if (byType.Count == 0)
            {
                propertyView.TableModel.Label = Message.Format("No data");
                NotifyObservers(ViewModelEvent.UPDATE);
                return;
            }

            //Validate LoadTreeTag list with ExternalLoadTreeTagType
            var loadTreeTags = byType.Items;

            // Accepts the selection only if every tag is an external-load tag. A mix with any
            // other tag type shows No data rather than a partial grid. An empty sequence cannot
            // reach this line because of the count check above.
            bool all = loadTreeTags.All(item => item.Type == "ExternalLoadTreeTagType");

            if (!all)
            {
                propertyView.TableModel.Label = Message.Format("No data");
                NotifyObservers(ViewModelEvent.UPDATE);
                return;
            }

            //Iterate LoadTreeTag list and add non-empty File Data References to the list
            foreach (var loadTree in loadTreeTags)
            {
                // Support-file rows and the placeholder new row are skipped, so the lists hold
                // only real load files. If every tag is of those kinds, the lists stay empty and
                // the grid has no rows.
                if (!loadTree.IsSupportFile && !loadTree.IsNewRow)
                {
                    listExternalLoadFileData.Add(loadTree.FileData);

                    //Get the File Property of the File Data
                    var fileDataProperty = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, loadTree.FileData, "FileDataProperty");
                    // The property entity is appended right after its file data, which keeps the
                    // two lists index-aligned.
                    listExternalLoadFileDataProperty.Add(fileDataProperty);
                }
            }

            // Points the property view at this model only when it currently shows another model,
            // so the view is not reassigned needlessly.
            if (!ReferenceEquals(propertyView.TableModel, this))
            {
                propertyView.TableModel = this;
            }

            // The title is set first, so the label already matches the new selection when
            // observers redraw.
            UpdateTitle(propertyView);
            TriggerUpdate();
        }

        /// <summary>
        ///  Reset
        /// </summary>
        internal void Reset()
        {
            // Clears both lists together so they stay aligned. Unlike the Delete File branch of
            // Receive, it sends no update notification; a caller that needs a redraw calls
            // TriggerUpdate.
            listExternalLoadFileData.Clear();
            listExternalLoadFileDataProperty.Clear();
        }

        internal void StartEventListening()
        {
            // The subscription check also guards the framework events, so a second call does not
            // attach the handlers twice.
            if (!UIManager.Instance.EventManager.IsObserverSubscribed(this))
            {
                UIManager.Instance.EventManager.Subscribe(this);

                FrameworkEvents.Instance.EntityModified += InstanceEntityModified;
                FrameworkEvents.Instance.EntitiesDeleted += Instance_EntitiesDeleted;
                FrameworkEvents.Instance.ProjectReplaced += Instance_ProjectReplaced;
            }
        }

        internal void StopEventListening()
        {
            if (UIManager.Instance.EventManager.IsObserverSubscribed(this))
            {
                UIManager.Instance.EventManager.Unsubscribe(this);
            }

            // The handlers are detached unconditionally. Removing a handler that is not attached
            // has no effect on a .NET event.
            FrameworkEvents.Instance.EntityModified -= InstanceEntityModified;
            FrameworkEvents.Instance.EntitiesDeleted -= Instance_EntitiesDeleted;
            FrameworkEvents.Instance.ProjectReplaced -= Instance_ProjectReplaced;
        }

        internal void TriggerUpdate()
        {
            // Every refresh funnels through this notification; observers then call GetRows and
            // GetCellData again.
            NotifyObservers(ViewModelEvent.UPDATE);
        }

        internal void UpdateTitle(PropertyView propertyView)
        {
            // A missing view or table model leaves the method with nothing to label.
            if (propertyView == null || propertyView.TableModel == null)
            {
                return;
            }

            // With no files selected, the label is cleared.
            if (listExternalLoadFileData.Count == 0)
            {
                propertyView.TableModel.Label = String.Empty;
                return;
            }

            string externalLoadFileName;

            // A single file shows its location path; several files show a shared message instead
            // of any one path.
            if (listExternalLoadFileData.Count == 1)
            {
                DataReference fileReference = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext,
                    listExternalLoadFileData[0], "File");

                // If the File reference or its Location is missing, the method returns without
                // touching the label, so the previous title stays.
                if (fileReference == null)
                {
                    return;
                }                

                externalLoadFileName =
                    DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileReference,
                        "Location");

                if (string.IsNullOrEmpty(externalLoadFileName))
                {
                    return;
                }
            }
            else
            {
                externalLoadFileName = Message.Format("Multiple files - Applies to selected files");
            }

            // Example: one file whose Location ends in loads.csv gives a label of the form File -
            // followed by that full location.
            propertyView.TableModel.Label = Message.Format("File - {0}", externalLoadFileName);
        }

        /// <summary>
        ///  AdjustSavedUIState
        /// </summary>
        protected override void AdjustSavedUIState(View view, bool forModelHook)
        {
            // The base adjustment runs first. The defaults below fill only empty lists, so widths
            // and modes restored from saved state are kept.
            base.AdjustSavedUIState(view, forModelHook);

           // Defaults add one entry per column GetColumns creates: three widths of 100 and three
           // Fill modes.
           var columnWidth = (UIState as TableViewUIState).ColumnWidth;

            if (columnWidth.Count == 0)
            {
                columnWidth.Add(100.0f);
                columnWidth.Add(100.0f);
                columnWidth.Add(100.0f);
            }

            var columnAutoSizeMode = (UIState as TableViewUIState).ColumnAutoSizeMode;

            if (columnAutoSizeMode.Count == 0)
            {
                columnAutoSizeMode.Add(Melmedex.UI.Toolkit.GridViewAutoSizeMode.Fill);
                columnAutoSizeMode.Add(Melmedex.UI.Toolkit.GridViewAutoSizeMode.Fill);
                columnAutoSizeMode.Add(Melmedex.UI.Toolkit.GridViewAutoSizeMode.Fill);
            }
        }

        /* PrivateMethods */
        private static void ValidateInputValuesForGetCellData(Row row, int rowsCount, Column column)
        {          
            // Valid rows run from 0 to rowsCount - 1. With no selection rowsCount is 0, so every
            // row index throws.
            if (row.Index < 0 || row.Index >= rowsCount)
            {
                throw new ArgumentException(Message.Format("Invalid row index :") + " " + row.Index.ToString(CultureInfo.CurrentCulture));              
            }

            // The column must be 0, 1 or 2.
            if (column.Index < 0 || column.Index > 2)
            {
                throw new ArgumentException(Message.Format("Invalid column index :") + " " + column.Index.ToString(CultureInfo.CurrentCulture));
            }
        }

        private static bool ValidateInputForSetCellValue(Row row, int rowsCount, Column column)
        {
            // Uses the same bounds as the GetCellData check, but reports failure through the
            // return value so a bad edit is refused without an exception.
            if (row.Index < 0 || row.Index >= rowsCount)
            {
                return false;
            }
            
            if (column.Index < 0 || column.Index > 2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when at least one given file-data entry has its Master property set. Any stops at
        /// the first true value, and an empty sequence gives false.
        /// </summary>
        private static bool HasMaster(IEnumerable<DataReference> filesData)
        {
            var context = CurrentContext.AsQueryContext;

            return filesData.Select(fileDataRef => DataModelHelper.GetProperty<bool>(context, fileDataRef, "Master")).Any(master => master);
        }

        /// <summary>
        /// Header row with three read-only label cells. Validation has already limited the column
        /// to 0 to 2.
        /// </summary>
        private static TableCellInfo FillTitleRow(Column column)
        {
            TableCellInfo typeConvertedValue = null;

            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Property"), true, 1, 1);
                    break;
                case 1:
                    typeConvertedValue = new TableCellInfo(Message.Format("Value"), true, 1, 1);
                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(Message.Format("Unit"), true, 1, 1);
                    break;
            }

            return typeConvertedValue;
        }

        /// <summary>
        /// When no unit is stored, falls back to the unit-system unit for the quantity type.
        /// Callers pass the PropertyHelper flag as valuesAreDifferent, so a flagged read shows an
        /// empty unit cell.
        /// </summary>
        private TableCellInfo CreateUnitCell(string quantityType, bool isReadOnly, string defaultUnit, bool ignoreUnitDisplaySetting, bool valuesAreDifferent)
        {
            string unitAbbreviation = defaultUnit;

            if (string.IsNullOrEmpty(unitAbbreviation))
            {
                unitAbbreviation = Core.Addin.GetUnitForUnitSystem(quantityType, null);
            }

            TableCellInfo info = TableModel.CreateUnitCell(quantityType, unitAbbreviation, isReadOnly, ignoreUnitDisplaySetting);

            // The Tag holds a reference to the model's own property list, not a copy of its
            // entries, so it follows later Clear and Add calls on that list.
            info.Tag = listExternalLoadFileDataProperty;

            if (valuesAreDifferent)
            {
                info.DisplayText = string.Empty;
            }

            return info;
        }

        /// <summary>
        /// Builds the rows shown for the current selection. For each selected property entity it
        /// reads FormatType, builds the matching format object and takes the rows that type offers.
        /// Those lists are then intersected. Example: if one file's type offers Title, Dimension
        /// and DelimiterType, and another's offers Title and Dimension, the grid shows Title and
        /// Dimension.
        /// </summary>
        private List<FilePropertyRow> GetFilePropertyRows()
        {
            // No selection yields an empty list, which GetRowsCount turns into zero rows.
            if (listExternalLoadFileDataProperty.Count == 0)
            {
                return new List<FilePropertyRow>();
            }

            // Whether any file in the whole setup is master is computed once; whether the current
            // entry is master is computed for each entry inside the loop.
            bool hasMaster = this.HasMaster();

            bool hasMasterSelected = false;

            FileFormatType formatType = null;

            List<IEnumerable<FilePropertyRow>> filePropertyRowList = new List<IEnumerable<FilePropertyRow>>();

            foreach (var externalLoadFileDataProperty in listExternalLoadFileDataProperty)
            {
                hasMasterSelected = HasMasterSelected(externalLoadFileDataProperty);

                var type = DataModelHelper.GetProperty<Core.DataModel.FormatType>(CurrentContext.AsQueryContext, externalLoadFileDataProperty, "FormatType");

                // Only the AXDT, user-defined, delimited and CDB formats receive the master flags.
                // The other formats are built from a file-data entity alone. Cond, Coord and
                // Surface share the CONDFormat class.
                switch (type)
                {
                    case (Core.DataModel.FormatType.Axdt):
                        formatType = new AXDTFormat(listExternalLoadFileDataProperty.First(), hasMaster, hasMasterSelected);
                        break;
                    case (Melmedex.ExternalLoad.Core.DataModel.FormatType.UserDefined):
                        formatType = new UserDefinedFormat(listExternalLoadFileDataProperty.First(), hasMaster, hasMasterSelected);
                        break;
                    case Core.DataModel.FormatType.Delimited:
                        formatType = new DelimitedFormat(listExternalLoadFileDataProperty.First(), hasMaster, hasMasterSelected);
                        break;
                    case Melmedex.ExternalLoad.Core.DataModel.FormatType.CDB:
                        formatType = new CDBFormat(listExternalLoadFileDataProperty.First(), hasMaster, hasMasterSelected);
                        break;
                    case Core.DataModel.FormatType.Tgz:
                        formatType = new TGZFormat(listExternalLoadFileData.First());
                        break;
                    case Core.DataModel.FormatType.Brd:
                        formatType = new BRDFormat(listExternalLoadFileData.First());
                        break;
                    case Core.DataModel.FormatType.Mcm:
                        formatType = new MCMFormat(listExternalLoadFileData.First());
                        break;
                    case Core.DataModel.FormatType.Sip:
                        formatType = new SIPFormat(listExternalLoadFileData.First());
                        break;
                    case Core.DataModel.FormatType.Anf:
                        formatType = new ANFFormat(listExternalLoadFileData.First());
                        break;
                    case Core.DataModel.FormatType.Bool:
                        formatType = new Models.FormatType.BOOLFormat(listExternalLoadFileData.First());
                        break;
                    case Core.DataModel.FormatType.Cond:
                    case Core.DataModel.FormatType.Coord:
                    case Core.DataModel.FormatType.Surface:
                        formatType  = new CONDFormat(listExternalLoadFileData.First());
                        break;
                }

                filePropertyRowList.Add(formatType.GetFilePropertyRowForType);
            }
            {
                // Intersect is called on the running result, keeps that sequence's order and drops
                // duplicates, so the result follows the first file's row order.
                IEnumerable<FilePropertyRow> commonValues = new List<FilePropertyRow>();

                foreach (var filePropertyRow in filePropertyRowList)
                {
                    if (commonValues.Any())
                    {
                        commonValues = commonValues.Intersect(filePropertyRow);
                    }
                    else
                    {
                        commonValues = filePropertyRow;
                    }
                }

                // ToList materialises the deferred Intersect chain so callers can index the
                // result.
                return commonValues.ToList();
            }
        }                

        /// <summary>
        /// Each call rebuilds the list, so the count always reflects the files' current format
        /// types.
        /// </summary>
        private int GetRowsCount()
        {
            var filePropertyRows = GetFilePropertyRows();

            return filePropertyRows.Count > 0 ? filePropertyRows.Count : 0;
        }

        /// <summary>
        /// Maps a row index to its logical row, and an empty list gives Title. Callers validate the
        /// index first, because an index past the end throws from the list indexer.
        /// </summary>
        private FilePropertyRow GetFilePropertyRow(int row)
        {

            var filePropertyRows = GetFilePropertyRows();

            return filePropertyRows.Count > 0
                ? filePropertyRows[row] : FilePropertyRow.Title;
        }

        /// <summary>
        /// Finds the setup that owns the first selected file. The container's first
        /// ExternalLoadData object supplies the FilesData list, and the result is true when any
        /// file in that list is master, whether selected or not.
        /// </summary>
        private bool HasMaster()
        {
            if (listExternalLoadFileData.Count == 0)
            {
                return false;
            }

            DataReference reference = listExternalLoadFileData[0];

            var container = reference.Container;

            var context = CurrentContext.AsQueryContext;                

            DataObjectContainer objectContainer = (DataObjectContainer)context.Project.GetContainerObject(container, ExternalLoadConstants.MagicKey);

            // Index 0 is read directly, so the container must hold at least one ExternalLoadData
            // object.
            ReadOnlyCollection<DataObject> dataObjectList = objectContainer.GetDataObjectsByType("ExternalLoadData");
            DataObject dataObject = dataObjectList[0];

            DataReference externalLoadData = dataObject.GetDataReference();

            List<DataReference> externalLoadFileData = DataModelHelper.GetProperty<List<DataReference>>(context, externalLoadData, "FilesData");        

            return HasMaster(externalLoadFileData);
        }

        /// <summary>
        /// Searches the owning setup for the file-data entry whose FileDataProperty is the given
        /// entity and returns that entry's Master flag. It returns false when no entry matches.
        /// </summary>
        private bool HasMasterSelected(DataReference externalLoadFileDataProperty)
        {
            var container = externalLoadFileDataProperty.Container;

            var context = CurrentContext.AsQueryContext;

            DataObjectContainer objectContainer = (DataObjectContainer)context.Project.GetContainerObject(container, ExternalLoadConstants.MagicKey);

            ReadOnlyCollection<DataObject> dataObjectList = objectContainer.GetDataObjectsByType("ExternalLoadData");
            DataObject dataObject = dataObjectList[0];

            DataReference externalLoadData = dataObject.GetDataReference();

            List<DataReference> filesData = DataModelHelper.GetProperty<List<DataReference>>(context, externalLoadData, "FilesData");

            foreach (var fileData in filesData)
            {
                // Each candidate is bound as ExternalLoadFileData so that its FileDataProperty can
                // be compared with the entity passed in.
                if (context.Project.Bind<ExternalLoadFileData>(fileData).FileDataProperty == externalLoadFileDataProperty)
                {
                    return DataModelHelper.GetProperty<bool>(context, fileData, "Master");
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the Material Field Data row, which is grouped under Definition with a tooltip on
        /// its label cell.
        /// </summary>
        private TableCellInfo FillMaterialsFieldData(Column column)
        {
            TableCellInfo typeConvertedValue;

            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Material Field Data"), true, 1, 1)
                    {
                        ToolTipText =
                            Message.Format(
                                "If set to 'True' Material Field Data from Engineering data will be used as the Data Types.  If set to false, default Data Types will be used.")
                    };
                    break;
                case 1:
                    bool wasException = false;
                    // The value cell holds the boolean itself rather than text. On a flagged read
                    // the cell shows empty text. UpdateMaterialFieldData parses the edited text
                    // back with bool.TryParse.
                    var materialData = PropertyHelper.GetPropertyValue<bool>(listExternalLoadFileDataProperty, "MaterialFieldData", ref wasException);

                    typeConvertedValue = new TableCellInfo(wasException ? (object)string.Empty : materialData, false, 1, 1);
                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// Shows Yes only when the stored ConversionOption is AverageCornerNodesToMidSideNodes;
        /// every other option value shows No.
        /// </summary>
        private TableCellInfo FillVariableConversionRow(Column column)
        {
            TableCellInfo typeConvertedValue;

            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Average Corner Nodes to Midside Nodes"), true, 1, 1);

                    break;
                case 1:
                    // A single-choice input spec. Options hold the Yes and No keys that
                    // UpdateVariableConversionOption matches, and OptionLabels hold their
                    // translated text in the same order.
                    var stringSpec = new OptionSpec(){IsMultiSelect = false, Access = SpecAccess.Input};

                    var wasException = false;
                    var variableConversionValue = PropertyHelper.GetPropertyValue<VariableConversionOption>(listExternalLoadFileDataProperty, "ConversionOption", ref wasException);

                    // The default is set from the read even when the flag is raised; only the
                    // displayed value below is blanked in that case.
                    stringSpec.Default = variableConversionValue == VariableConversionOption.AverageCornerNodesToMidSideNodes ? Yes : No;

                    List<string> options = new List<string> { Yes, No };
                    List<string> optionsLabels = new List<string> { Message.Format(Yes), Message.Format(No) };

                    stringSpec.Options = options.ToArray();
                    stringSpec.OptionLabels = optionsLabels.ToArray();

                    // A flagged read shows a blank value while the spec keeps the default computed
                    // above.
                    if (wasException)
                    {
                        typeConvertedValue = new TableCellInfo(stringSpec, string.Empty);
                    }
                    else
                    {
                        typeConvertedValue = variableConversionValue == VariableConversionOption.AverageCornerNodesToMidSideNodes ? new TableCellInfo(stringSpec, Yes) : new TableCellInfo(stringSpec, No);
                    }

                    typeConvertedValue.BackColor = TableView.ReadWriteCellColor;

                    break;

                case 2:

                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
                    break;

                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// Builds the dimension dropdown, whose value cell is editable through UpdateDimensions.
        /// </summary>
        private TableCellInfo FillDimensionsRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Dimension"), true, 1, 1);
                    break;
                case 1:
                    var stringSpec = new OptionSpec(){IsMultiSelect = false, Access = SpecAccess.Input};

                    var wasException = false;
                    var dimensionValue = PropertyHelper.GetPropertyValue<DimensionsType>(listExternalLoadFileDataProperty, "Dimensions", ref wasException);
                    // Any value other than TwoD maps to the 3D key, so the dropdown shows only one
                    // of the two keys.
                    stringSpec.Default = dimensionValue == DimensionsType.TwoD ? TwoD : ThreeD;

                    List<string> options = new List<string> { TwoD, ThreeD };
                    List<string> optionsLabels = new List<string> { Message.Format(TwoD), Message.Format(ThreeD) };

                    stringSpec.Options = options.ToArray();
                    stringSpec.OptionLabels = optionsLabels.ToArray();

                    if (wasException)
                    {
                        typeConvertedValue = new TableCellInfo(stringSpec, string.Empty);
                    }
                    else
                    {
                        typeConvertedValue = dimensionValue == DimensionsType.TwoD ? new TableCellInfo(stringSpec, TwoD) : new TableCellInfo(stringSpec, ThreeD);
                    }

                    typeConvertedValue.BackColor = TableView.ReadWriteCellColor;
                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }            

            typeConvertedValue.Spec.Group = Message.Format("Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// Builds the Start Import At Line row, whose label tooltip asks for a value above 0.
        /// </summary>
        private TableCellInfo FillStartImportAtLineRow(Column column)
        {
            TableCellInfo typeConvertedValue;

            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Start Import At Line"), true, 1, 1)
                    {
                        ToolTipText =
                            Message.Format("This property value should be greater than 0.")
                    };
                    break;
                case 1:
                    bool hasException = false;
                    var startImportAtLine = PropertyHelper.GetPropertyValue<int>(listExternalLoadFileDataProperty, "StartImportAtLine", ref hasException);

                    // Formats the stored integer in the current culture, the same culture
                    // UpateStartImportAtLine parses with, so a displayed value can be typed back
                    // unchanged.
                    var valueString = hasException ? string.Empty : startImportAtLine.ToString(CultureInfo.CurrentCulture);

                    typeConvertedValue = new TableCellInfo(valueString, false, 1, 1);
                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// Builds the format dropdown. Changing this value through UpdateFormatType can change
        /// which rows GetFilePropertyRows yields.
        /// </summary>
        private TableCellInfo FillFormatTypeRow(Column column)
        {
            TableCellInfo typeConvertedValue;

            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Format Type"), true, 1, 1);
                    break;
                case 1:
                    var stringSpec = new OptionSpec(){IsMultiSelect = false, Access = SpecAccess.Input};

                    var wasException = false;
                    var formatTypeValue = PropertyHelper.GetPropertyValue<Core.DataModel.FormatType>(listExternalLoadFileDataProperty, "FormatType", ref wasException);

                    // The same format-to-key mapping is applied twice, once for the spec default
                    // and once for the displayed value below. A format with no branch, such as
                    // Coord or Surface, leaves Default unset and the value blank.
                    if (formatTypeValue == Core.DataModel.FormatType.UserDefined)
                    {
                        stringSpec.Default = UserDefined;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Delimited)
                    {
                        stringSpec.Default = Delimited;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.CDB)
                    {
                        stringSpec.Default = Cdb;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Axdt)
                    {
                        stringSpec.Default = Axdt;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Tgz)
                    {
                        stringSpec.Default = Tgz;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Brd)
                    {
                        stringSpec.Default = Brd;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Mcm)
                    {
                        stringSpec.Default = Mcm;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Sip)
                    {
                        stringSpec.Default = Sip;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Anf)
                    {
                        stringSpec.Default = Anf;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Bool)
                    {
                        stringSpec.Default = Bool;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Cond)
                    {
                        stringSpec.Default = Cond;
                    }

                    // Labels and keys are parallel lists built in the same order. That order
                    // differs from the branch order above, which only decides the default.
                    List<string> optionsLabels = new List<string> { Message.Format(UserDefined), Message.Format(Delimited), Message.Format(Cdb), Message.Format(Axdt),  Message.Format(Anf), Message.Format(Brd), Message.Format(Mcm), Message.Format(Sip), Message.Format(Tgz), Message.Format(Bool), Message.Format(Cond)};
                    List<string> options = new List<string> { UserDefined, Delimited, Cdb, Axdt, Anf, Brd, Mcm, Sip, Tgz, Bool, Cond};

                    stringSpec.Options = options.ToArray();
                    stringSpec.OptionLabels = optionsLabels.ToArray();

                    var valueString = String.Empty;
                    // A flagged read wins over any format value and gives a blank cell.
                    if (wasException)
                    {
                        valueString = String.Empty;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.UserDefined)
                    {
                        valueString = UserDefined;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Delimited)
                    {
                        valueString = Delimited;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.CDB)
                    {
                        valueString = Cdb;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Axdt)
                    {
                        valueString = Axdt;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Tgz)
                    {
                        valueString = Tgz;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Brd)
                    {
                        valueString = Brd;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Mcm)
                    {
                        valueString = Mcm;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Sip)
                    {
                        valueString = Sip;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Anf)
                    {
                        valueString = Anf;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Bool)
                    {
                        valueString = Bool;
                    }
                    else if (formatTypeValue == Core.DataModel.FormatType.Cond)
                    {
                        valueString = Cond;
                    }

                    typeConvertedValue = new TableCellInfo(stringSpec, valueString) { BackColor = TableView.ReadWriteCellColor };
                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1); 
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// Builds the Format String row, whose label tooltip describes the value as sample format
        /// data.
        /// </summary>
        private TableCellInfo FillFormatStringRow(Column column)
        {
            TableCellInfo typeConvertedValue;

            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Format String"), true, 1, 1)
                    {
                        ToolTipText = Message.Format("Sample Format Data.")
                    };
                    break;
                case 1:
                    bool hasException = false;
                    var formatString = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "FormatString", ref hasException);

                    typeConvertedValue = new TableCellInfo(formatString, false, 1, 1);

                    // An empty format string read without the flag is coloured as underdefined,
                    // which marks a value still to be supplied. A flagged read is blank but not
                    // coloured.
                    if(string.IsNullOrEmpty(formatString) && !hasException)
                    {
                        typeConvertedValue.BackColor = TableView.UnderdefinedColor;
                    }

                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// Builds the delimiter dropdown. Both switches throw for a DelimiterType outside the five
        /// known values, so a new enum member needs a case in each.
        /// </summary>
        private TableCellInfo FillDelimiterTypeRow(Column column)
        {
            TableCellInfo typeConvertedValue;

            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Delimiter Type"), true, 1, 1);
                    break;
                case 1:
                    var stringSpec = new OptionSpec(){IsMultiSelect = false, Access = SpecAccess.Input};

                    List<string> options = new List<string>();
                    List<string> optionsLabels = new List<string>();

                    // Keys are added in the same order as the labels below, so the two arrays stay
                    // parallel.
                    options.Add(Comma);
                    options.Add(Semicolon);
                    options.Add(Space);
                    options.Add(Tab);
                    options.Add(UserDefined);                    

                    var wasException = false;
                    var delimiterTypeValue = PropertyHelper.GetPropertyValue<DelimiterType>(listExternalLoadFileDataProperty, "DelimiterType", ref wasException);

                    // This switch runs before the flag is checked, so the default comes from
                    // whatever value the helper returned.
                    switch (delimiterTypeValue)
                    {
                        case DelimiterType.Comma:
                            stringSpec.Default = Comma;
                            break;
                        case DelimiterType.Semicolon:
                            stringSpec.Default = Semicolon;
                            break;
                        case DelimiterType.Space:
                            stringSpec.Default = Space;
                            break;
                        case DelimiterType.Tab:
                            stringSpec.Default = Tab;
                            break;
                        case DelimiterType.UserDefined:
                            stringSpec.Default = UserDefined;
                            break;
                        default:
                            throw new ArgumentException("Invalid DelmiterType");
                    }

                    optionsLabels.Add(Message.Format(Comma));
                    optionsLabels.Add(Message.Format(Semicolon));
                    optionsLabels.Add(Message.Format(Space));
                    optionsLabels.Add(Message.Format(Tab));
                    optionsLabels.Add(Message.Format(UserDefined));                    

                    stringSpec.Options = options.ToArray();
                    stringSpec.OptionLabels = optionsLabels.ToArray();

                    if (wasException)
                    {
                        typeConvertedValue = new TableCellInfo(stringSpec, string.Empty);
                    }
                    else
                    {
                        switch (delimiterTypeValue)
                        {
                            case DelimiterType.Comma:
                                typeConvertedValue = new TableCellInfo(stringSpec, Comma);
                                break;
                            case DelimiterType.Semicolon:
                                typeConvertedValue = new TableCellInfo(stringSpec, Semicolon);
                                break;
                            case DelimiterType.Space:
                                typeConvertedValue = new TableCellInfo(stringSpec, Space);
                                break;
                            case DelimiterType.Tab:
                                typeConvertedValue = new TableCellInfo(stringSpec, Tab);
                                break;
                            case DelimiterType.UserDefined:
                                typeConvertedValue = new TableCellInfo(stringSpec, UserDefined);
                                break;
                            default:
                                throw new ArgumentException("Invalid DelmiterType");
                        }
                    }

                    typeConvertedValue.BackColor = TableView.ReadWriteCellColor;
                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// For the four fixed types the cell shows the translated name, for example Comma, rather
        /// than the character itself. Only UserDefined reads the stored DelimiterCharacter.
        /// </summary>
        private TableCellInfo FillDelimiterCharRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Delimiter Character"), true, 1, 1);
                    break;
                case 1:
                    var wasException = false;
                    var delimiterTypeValue = PropertyHelper.GetPropertyValue<DelimiterType>(listExternalLoadFileDataProperty, "DelimiterType", ref wasException);

                    // The cell starts read-only; only the UserDefined branch below opens it.
                    string delimiterChar = String.Empty;
                    var isReadOnly = true;

                    if (wasException)
                    {
                        delimiterChar = String.Empty;
                    }
                    else
                    {
                        switch (delimiterTypeValue)
                        {
                            case DelimiterType.Comma:
                                delimiterChar = Message.Format(Comma);
                                break;
                            case DelimiterType.Semicolon:
                                delimiterChar = Message.Format(Semicolon);
                                break;
                            case DelimiterType.Space:
                                delimiterChar = Message.Format(Space);
                                break;
                            case DelimiterType.Tab:
                                delimiterChar = Message.Format(Tab);
                                break;
                            case DelimiterType.UserDefined:
                                delimiterChar = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "DelimiterCharacter", ref wasException);
                                // The fixed delimiters produce a read-only cell and UserDefined
                                // produces an editable one.
                                isReadOnly = false;
                                break;
                        }
                    }

                    typeConvertedValue = new TableCellInfo(delimiterChar, isReadOnly, 1, 1);

                    // The colour check uses wasException after the UserDefined read, so a flag
                    // from that second read also suppresses the underdefined colour.
                    if (string.IsNullOrEmpty(delimiterChar) && !wasException)
                    {
                        typeConvertedValue.BackColor = TableView.UnderdefinedColor;
                    }
                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// Collapses the stored SectionName to two choices: empty means Data and any non-empty text
        /// means Face Data. UpdateSectionName applies the inverse mapping, so the stored name
        /// itself never appears.
        /// </summary>
        private TableCellInfo FillSectionNameRow(Column column)
        {
            TableCellInfo typeConvertedValue;

            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Edit Table For The Section"), true, 1, 1);
                    break;
                case 1:
                    var stringSpec = new OptionSpec(){IsMultiSelect = false, Access = SpecAccess.Input};
                    
                    var wasException = false;
                    var sectionNameValue = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "SectionName", ref wasException);

                    List<string> optionsLabels = new List<string> { Message.Format("Data"), Message.Format("Face Data") };
                    List<string> options = new List<string> { "Data", "Face Data" };

                    stringSpec.Options = options.ToArray();
                    stringSpec.OptionLabels = optionsLabels.ToArray();

                    var valueString = String.Empty;
                    // On a flagged read, both the default and the displayed value are blank. On an
                    // empty name, the default stays empty while Data is displayed.
                    if (wasException)
                    {
                        stringSpec.Default = String.Empty;
                        valueString = String.Empty;
                    }
                    else if (String.IsNullOrEmpty(sectionNameValue))
                    {
                        stringSpec.Default = String.Empty;
                        valueString = "Data";
                    }
                    else
                    {
                        stringSpec.Default = "Face Data";
                        valueString = "Face Data";
                    }

                    typeConvertedValue = new TableCellInfo(stringSpec, valueString) { BackColor = TableView.ReadWriteCellColor };
                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            // This row is grouped under Table Definition, unlike the other definition rows.
            typeConvertedValue.Spec.Group = Message.Format("Table Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// Here the unit is chosen in the value column, and UpdateLengthUnit stores the choice as
        /// is.
        /// </summary>
        private TableCellInfo FillLengthUnitRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Length Unit"), true, 1, 1);
                    break;
                case 1:
                    bool wasException = false;
                    var lengthUnitvalue = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "LengthUnit", ref wasException);
                    
                    // Passes true for ignoreUnitDisplaySetting, unlike the origin and angle unit
                    // cells. A blank stored unit falls back to the unit-system length unit inside
                    // CreateUnitCell.
                    typeConvertedValue = this.CreateUnitCell("Length", false, lengthUnitvalue, true, wasException);
                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// Builds the coordinate system dropdown, which UpdateCoordinateSystemType writes back.
        /// </summary>
        private TableCellInfo FillCoordinateSystemRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Coordinate System Type"), true, 1, 1);
                    break;
                case 1:
                    var stringSpec = new OptionSpec(){IsMultiSelect = false, Access = SpecAccess.Input};

                    var wasException = false;
                    var coordinateSystemValue = PropertyHelper.GetPropertyValue<CoordinateSystemType>(listExternalLoadFileDataProperty, "CoordinateSystemType", ref wasException);
                    // Any value other than Cartesian maps to the Cylindrical key.
                    stringSpec.Default = coordinateSystemValue == CoordinateSystemType.Cartesian ? Cartesian : Cylindrical;

                    List<string> options = new List<string> { Cartesian, Cylindrical };
                    List<string> optionsLabels = new List<string> { Message.Format(Cartesian), Message.Format(Cylindrical) };

                    stringSpec.Options = options.ToArray();
                    stringSpec.OptionLabels = optionsLabels.ToArray();

                    if (wasException)
                    {
                        typeConvertedValue = new TableCellInfo(stringSpec, string.Empty);
                    }
                    else
                    {
                        typeConvertedValue = coordinateSystemValue == CoordinateSystemType.Cartesian
                            ? new TableCellInfo(stringSpec, Cartesian)
                            : new TableCellInfo(stringSpec, Cylindrical);
                    }

                    typeConvertedValue.BackColor = TableView.ReadWriteCellColor;
                    break;
                case 2:
                    typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Definition");
            return typeConvertedValue;
        }

        /// <summary>
        /// The value and unit columns read different properties: OriginX goes through
        /// ConvertValueToCurrentUnit and OriginXUnit through CreateUnitCell. Both cells sit in the
        /// Rigid Transformation group.
        /// </summary>
        private TableCellInfo FillOriginXRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Origin X"), true, 1, 1);
                    break;
                case 1:
                    // The value column is shown in the project unit when that option is on, and
                    // the unit column below names that unit.
                    typeConvertedValue = ConvertValueToCurrentUnit("OriginX",
                        "OriginXUnit", "Length");
                    break;
                case 2:
                    // The unit cell is editable. A change there reaches UpdateOriginX with column
                    // 2, which converts the stored value to the new unit.
                    bool wasException = false;
                    var storedUnit = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "OriginXUnit", ref wasException);
                    typeConvertedValue = this.CreateUnitCell("Length", false, storedUnit, false, wasException);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Rigid Transformation");
            return typeConvertedValue;
        }

        /// <summary>
        /// Same layout as the Origin X row, reading OriginY and OriginYUnit as a length.
        /// </summary>
        private TableCellInfo FillOriginYRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Origin Y"), true, 1, 1);
                    break;
                case 1:
                    typeConvertedValue = ConvertValueToCurrentUnit("OriginY", "OriginYUnit",
                        "Length");
                    break;
                case 2:
                    bool wasException = false;
                    var storedUnit = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "OriginYUnit", ref wasException);
                    typeConvertedValue = this.CreateUnitCell("Length", false, storedUnit, false, wasException);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Rigid Transformation");
            return typeConvertedValue;
        }

        /// <summary>
        /// Same layout as the Origin X row, reading OriginZ and OriginZUnit as a length.
        /// </summary>
        private TableCellInfo FillOriginZRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Origin Z"), true, 1, 1);
                    break;
                case 1:
                    typeConvertedValue = ConvertValueToCurrentUnit("OriginZ", "OriginZUnit",
                        "Length");
                    break;
                case 2:
                    bool wasException = false;
                    var storedUnit = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "OriginZUnit", ref wasException);
                    typeConvertedValue = this.CreateUnitCell("Length", false, storedUnit, false, wasException);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Rigid Transformation");
            return typeConvertedValue;
        }

        /// <summary>
        /// Same layout as the origin rows, but with the Angle quantity, reading ThetaXY and
        /// ThetaXYUnit.
        /// </summary>
        private TableCellInfo FillThetaXyRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Theta XY"), true, 1, 1);
                    break;
                case 1:
                    typeConvertedValue = ConvertValueToCurrentUnit("ThetaXY", "ThetaXYUnit",
                        "Angle");
                    break;
                case 2:
                    bool wasException = false;
                    var storedUnit = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "ThetaXYUnit", ref wasException);
                    typeConvertedValue = this.CreateUnitCell("Angle", false, storedUnit, false, wasException);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Rigid Transformation");
            return typeConvertedValue;
        }

        /// <summary>
        /// Angle row for ThetaYZ and ThetaYZUnit, built like the Theta XY row.
        /// </summary>
        private TableCellInfo FillThetaYzRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Theta YZ"), true, 1, 1);
                    break;
                case 1:
                    typeConvertedValue = ConvertValueToCurrentUnit("ThetaYZ", "ThetaYZUnit",
                        "Angle");
                    break;
                case 2:
                    bool wasException = false;
                    var storedUnit = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "ThetaYZUnit", ref wasException);
                    typeConvertedValue = this.CreateUnitCell("Angle", false, storedUnit, false, wasException);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Rigid Transformation");
            return typeConvertedValue;
        }

        /// <summary>
        /// Angle row for ThetaZX and ThetaZXUnit, built like the Theta XY row.
        /// </summary>
        private TableCellInfo FillThetaZxRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            switch (column.Index)
            {
                case 0:
                    typeConvertedValue = new TableCellInfo(Message.Format("Theta ZX"), true, 1, 1);
                    break;
                case 1:
                    typeConvertedValue = ConvertValueToCurrentUnit("ThetaZX", "ThetaZXUnit",
                        "Angle");
                    break;
                case 2:
                    bool wasException = false;
                    var storedUnit = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "ThetaZXUnit", ref wasException);
                    typeConvertedValue = this.CreateUnitCell("Angle", false, storedUnit, false, wasException);
                    break;
                default:
                    return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Rigid Transformation");
            return typeConvertedValue;
        }

        /// <summary>
        /// Uses an if chain instead of a switch. Any column outside 0 to 2 returns null, like the
        /// switch-based rows. The unit column stays an empty read-only cell, because a scale entry
        /// is an expression, not a quantity with a unit.
        /// </summary>
        private TableCellInfo FillScaleXRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            if (column.Index == 0)
            {
                typeConvertedValue = new TableCellInfo(Message.Format("X Coordinate"), true, 1, 1)
                {
                    ToolTipText =
                            Message.Format(
                                "Enter a constant value or a function of the spatial coordinates (X, Y, Z)")
                };
            }
            else if (column.Index == 1)
            {
                bool hasException = false;
                var scalePropertyValue = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "ScaleX", ref hasException);

                // The cell is coloured only when the validity read succeeded and the stored
                // result is false.
                bool validityException = false;
                var isValid = PropertyHelper.GetPropertyValue<bool>(listExternalLoadFileDataProperty, "ScaleXValid", ref validityException);

                // A flagged read shows a blank expression, and a blank expression gets no tooltip.
                var expressionValue = hasException ? string.Empty : scalePropertyValue;

                typeConvertedValue = new TableCellInfo(expressionValue, false, 1, 1);

                if (!String.IsNullOrEmpty(expressionValue))
                {                    
                    bool tooltipException = false;
                    // ScaleXToolTip is a separate stored property, applied only when it is read
                    // without the flag.
                    var tooltipValue = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "ScaleXToolTip", ref tooltipException);

                    if (!tooltipException)
                    {
                        typeConvertedValue.ToolTipText = tooltipValue;
                    }
                }

                if(!validityException && !isValid)
                {
                    typeConvertedValue.BackColor = TableView.UnderdefinedColor;
                }                
            }
            else if(column.Index == 2)
            {
                typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1); 
            }
            else
            {
                return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Analytical Transformation");
            return typeConvertedValue;
        }

        /// <summary>
        /// Same structure as the X row, reading ScaleY, ScaleYValid and ScaleYToolTip.
        /// </summary>
        private TableCellInfo FillScaleYRow(Column column)
        {
            TableCellInfo typeConvertedValue;
            if (column.Index == 0)
            {
                typeConvertedValue = new TableCellInfo(Message.Format("Y Coordinate"), true, 1, 1)
                {
                    ToolTipText =
                        Message.Format(
                            "Enter a constant value or a function of the spatial coordinates (X, Y, Z)")
                };
            }
            else if (column.Index == 1)
            {
                bool hasException = false;
                var scalePropertyValue = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "ScaleY", ref hasException);

                bool validityException = false;
                var isValid = PropertyHelper.GetPropertyValue<bool>(listExternalLoadFileDataProperty, "ScaleYValid", ref validityException);

                var expressionValue = hasException ? string.Empty : scalePropertyValue;

                typeConvertedValue = new TableCellInfo(expressionValue, false, 1, 1);

                if (!String.IsNullOrEmpty(expressionValue))
                {
                    bool tooltipException = false;
                    var tooltipValue = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "ScaleYToolTip", ref tooltipException);

                    if (!tooltipException)
                    {
                        typeConvertedValue.ToolTipText = tooltipValue;
                    }
                }

                if (!validityException && !isValid)
                {
                    typeConvertedValue.BackColor = TableView.UnderdefinedColor;
                }
            }
            else if (column.Index == 2)
            {
                typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
            }
            else
            {
                return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Analytical Transformation");
            return typeConvertedValue;
        }

        /// <summary>
        /// Same structure as the X row, reading ScaleZ, ScaleZValid and ScaleZToolTip.
        /// </summary>
        private TableCellInfo FillScaleZRow(Column column)
        {
            TableCellInfo typeConvertedValue;

            if (column.Index == 0)
            {
                typeConvertedValue = new TableCellInfo(Message.Format("Z Coordinate"), true, 1, 1)
                {
                    ToolTipText =
                            Message.Format(
                                "Enter a constant value or a function of the spatial coordinates (X, Y, Z)")
                };
            }
            else if (column.Index == 1)
            {
                bool hasException = false;
                var scalePropertyValue = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "ScaleZ", ref hasException);

                bool validityException = false;
                var isValid = PropertyHelper.GetPropertyValue<bool>(listExternalLoadFileDataProperty, "ScaleZValid", ref validityException);

                var expressionValue = hasException ? string.Empty : scalePropertyValue;

                typeConvertedValue = new TableCellInfo(expressionValue, false, 1, 1);

                if (!String.IsNullOrEmpty(expressionValue))
                {
                    bool tooltipException = false;
                    var tooltipValue = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, "ScaleZToolTip", ref tooltipException);

                    if (!tooltipException)
                    {
                        typeConvertedValue.ToolTipText = tooltipValue;
                    }
                }

                if (!validityException && !isValid)
                {
                    typeConvertedValue.BackColor = TableView.UnderdefinedColor;
                }
            }
            else if (column.Index == 2)
            {
                typeConvertedValue = new TableCellInfo(string.Empty, true, 1, 1);
            }
            else
            {
                return null;
            }

            typeConvertedValue.Spec.Group = Message.Format("Analytical Transformation");
            return typeConvertedValue;
        }

        /// <summary>
        /// Only column 1 is editable. The value is written through PropertyHelper to every selected
        /// property entity, followed by a refresh.
        /// </summary>
        private bool UpdateVariableConversionOption(Column column, string value)
        {
            if (column.Index == 1)
            {
                switch (value)
                {
                    case Yes:
                        PropertyHelper.SetPropertyValue<VariableConversionOption>(listExternalLoadFileDataProperty, "ConversionOption", VariableConversionOption.AverageCornerNodesToMidSideNodes);
                        TriggerUpdate();
                        return true;
                    case No:
                        PropertyHelper.SetPropertyValue<VariableConversionOption>(listExternalLoadFileDataProperty, "ConversionOption", VariableConversionOption.NoConversions);
                        TriggerUpdate();
                        return true;
                }

                // Text other than the two keys throws rather than returning false.
                throw new ArgumentException(Message.Format("Unknown value"));
            }

            return false;
        }
        
        /// <summary>
        /// Runs SetDimensionType for each selected property entity and notifies after each one, so
        /// three selected files produce three update notifications. Text other than the two keys
        /// throws.
        /// </summary>
        private bool UpdateDimensions(Column column, string value)
        {
            if (column.Index == 1)
            {
                switch (value)
                {
                    case TwoD:
                        foreach (var dataReference in listExternalLoadFileDataProperty)
                        {                         
                            SetDimensionType.InvokeAndWait(CurrentContext.AsCommandContext, dataReference, DimensionsType.TwoD);
                            TriggerUpdate();
                        }
                        return true;                        
                    case ThreeD:
                        foreach (var dataReference in listExternalLoadFileDataProperty)
                        {
                            SetDimensionType.InvokeAndWait(CurrentContext.AsCommandContext, dataReference, DimensionsType.ThreeD);
                            TriggerUpdate();
                        }
                        return true;
                }

                throw new ArgumentException(Message.Format("Unknown value"));
            }

            return false;
        }

        /// <summary>
        /// Accepts only column 1 and a whole number of at least 1. The value is written to every
        /// selected file, and the method itself sends no update notification.
        /// </summary>
        private bool UpateStartImportAtLine(Column column, string value)
        {
            if (column.Index == 1)
            {
                int tempValue;
                // Parses in the current culture. Input such as 0, -2 or 1.5 returns false and
                // nothing is written.
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out tempValue))
                {
                    return false;
                }

                if (tempValue < 1)
                {
                    return false;
                }

                // The command takes the file data and its property entity at the same index,
                // relying on the aligned lists.
                for (int i = 0; i < listExternalLoadFileData.Count; i++)
                {
                    SetStartImportAtLine.InvokeAndWait(CurrentContext.AsCommandContext, listExternalLoadFileData[i], listExternalLoadFileDataProperty[i], tempValue);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps the option key to the enum, with keys mirroring FillFormatTypeRow's Options;
        /// unknown text throws.
        /// </summary>
        private bool UpdateFormatType(Column column, string value)
        {
            if (column.Index == 1)
            {
                Core.DataModel.FormatType formatType;

                switch (value)
                {
                    case UserDefined:                        
                            formatType = Core.DataModel.FormatType.UserDefined;
                        break;
                    case Delimited:
                        formatType = Core.DataModel.FormatType.Delimited;
                        break;
                    case Cdb:
                        formatType = Core.DataModel.FormatType.CDB;
                        break;
                    case Brd:
                        formatType = Core.DataModel.FormatType.Brd;
                        break;
                    case Mcm:
                        formatType = Core.DataModel.FormatType.Mcm;
                        break;
                    case Sip:
                        formatType = Core.DataModel.FormatType.Sip;
                        break;
                    case Tgz:
                        formatType = Core.DataModel.FormatType.Tgz;
                        break;
                    case Anf:
                        formatType = Core.DataModel.FormatType.Anf;
                        break;                    
                    case Axdt:
                        formatType = Core.DataModel.FormatType.Axdt;
                        break;
                    case Bool:
                        formatType = Core.DataModel.FormatType.Bool;                            
                        break;
                    case Cond:
                        formatType = Core.DataModel.FormatType.Cond;
                        break;
                    default:
                        throw new ArgumentException(Message.Format("Unknown value"));
                }

                // After the loop a single TriggerUpdate redraws. Because the row list depends on
                // each file's format type, the grid may gain or lose rows.
                for (int i = 0; i < listExternalLoadFileData.Count; i++)
                {
                    SetFormatType.InvokeAndWait(CurrentContext.AsCommandContext, listExternalLoadFileData[i], listExternalLoadFileDataProperty[i], formatType);                    
                }

                TriggerUpdate();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes Material Field Data to every selected property entity, then refreshes.
        /// </summary>
        private bool UpdateMaterialFieldData(Column column, string value)
        {
            bool tempValue;
            if (column.Index == 1)
            {
                // bool.TryParse accepts True or False in any letter case; any other text returns
                // false with nothing written.
                if (!bool.TryParse(value, out tempValue))
                {
                    return false;
                }
                try
                {
                    foreach (var dataReference in listExternalLoadFileDataProperty)
                    {
                        SetMaterialFieldData.InvokeAndWait(CurrentContext.AsCommandContext, dataReference, tempValue);
                    }
                }
                catch(Exception e)
                {
                    Trace.WriteLine(e.ToString());
                    return false;
                }

                TriggerUpdate();

                return true;
            }

            return false;            
        }

        /// <summary>
        /// Any text, including empty text, is written unchanged. An exception from a command is
        /// traced, and the edit is reported as failed without a refresh.
        /// </summary>
        private bool UpdateFormatString(Column column, string value)
        {
            if (column.Index == 1)
            {

                try
                {
                    foreach (var dataReference in listExternalLoadFileDataProperty)
                    {
                        SetFormatString.InvokeAndWait(CurrentContext.AsCommandContext, dataReference, value);
                    }
                }
                catch(Exception e)
                {
                    Trace.WriteLine(e.ToString());
                    return false; 
                }                

                TriggerUpdate();

                return true;
            }

            return false;
        }        

        /// <summary>
        /// Each choice stores both a type and a character text. Comma, semicolon and space store
        /// that single character, and UserDefined passes an empty character to be entered in the
        /// Delimiter Character row.
        /// </summary>
        private bool UpdateDelimiterType(Column column, string value)
        {
            if (column.Index == 1)
            {
                DelimiterType delimiterType;
                string delimiterChar;
                switch (value)
                {
                    case Comma:
                        delimiterType = DelimiterType.Comma;
                        delimiterChar = ",";
                        break;
                    case Semicolon:
                        delimiterType = DelimiterType.Semicolon;
                        delimiterChar = ";";
                        break;
                    case Space:
                        delimiterType = DelimiterType.Space;
                        delimiterChar = " ";
                        break;
                    case Tab:
                        delimiterType = DelimiterType.Tab;
                        // The escaped literal is the two-character text of a backslash followed by
                        // t, not a tab character.
                        delimiterChar = "\\t";
                        break;
                    case UserDefined:
                        delimiterType = DelimiterType.UserDefined;
                        delimiterChar = String.Empty;
                        break;
                    default:
                        throw new ArgumentException(Message.Format("Unknown value"));
                }

                // The type and character are written per file together with its property entity,
                // and a single refresh follows.
                for (int i = 0; i < listExternalLoadFileData.Count; i++)
                {
                    SetDelimiterType.InvokeAndWait(CurrentContext.AsCommandContext, listExternalLoadFileData[i], listExternalLoadFileDataProperty[i], delimiterType, delimiterChar);
                }

                TriggerUpdate();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the delimiter character to every selected file, then redraws.
        /// </summary>
        private bool UpdateDelimiterChar(Column column, string value)
        {
            if (column.Index == 1)
            {
                // Accepts empty text or one character; longer input returns false. Example: a
                // single semicolon is written to every file, while two semicolons are refused.
                if (value.Length > 1)
                {
                    return false;
                }

                for (int i = 0; i < listExternalLoadFileData.Count; i++)
                {
                    SetDelimiterCharacter.InvokeAndWait(CurrentContext.AsCommandContext, listExternalLoadFileData[i], listExternalLoadFileDataProperty[i], value);
                }

                TriggerUpdate();

                return true;
            }

            return false;
        }

        private bool UpdateSectionName(Column column, string value)
        {
            if (column.Index == 1)
            {

                try
                {
                    // Data maps to an empty SectionName and any other text to Face Data, matching
                    // how FillSectionNameRow reads it back.
                    if (value == "Data")
                    {
                        value = String.Empty;
                    }
                    else
                    {
                        value = "Face Data";
                    }

                    foreach (var externalLoadFileDataProperty in listExternalLoadFileDataProperty)
                    {
                        SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, externalLoadFileDataProperty, "SectionName", value);
                    }               
                }
                catch(Exception e)
                {
                    Trace.WriteLine(e.ToString());
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Column 1 takes a number in the displayed unit, parsed in the current culture. Column 2
        /// converts the stored value to a new unit through UpdateUnitString.
        /// </summary>
        private bool UpdateOriginX(Column column, string value)
        {
            if (column.Index == 1)
            {
                double tempValue;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out tempValue))
                {
                    return false;
                }

                // UpdateUnit runs first so that, when project units are on, the stored unit
                // becomes the project unit the number was shown in. The number is then stored
                // without conversion. Example: stored 2 in inches shows as 50.8 in a millimetre
                // project; typing 60 stores unit mm and value 60.
                this.UpdateUnit("OriginXUnit", "Length");
                PropertyHelper.SetPropertyValue<double>(listExternalLoadFileDataProperty, "OriginX", tempValue);
                return true;
            }
            
            if (column.Index == 2)
            {
                return UpdateUnitString(value, "OriginX", "OriginXUnit");
            }

            return false;
        }

        /// <summary>
        /// Same pattern as UpdateOriginX, for OriginY and OriginYUnit.
        /// </summary>
        private bool UpdateOriginY(Column column, string value)
        {
            if (column.Index == 1)
            {
                double tempValue;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out tempValue))
                {
                    return false;
                }

                this.UpdateUnit("OriginYUnit", "Length");
                PropertyHelper.SetPropertyValue<double>(listExternalLoadFileDataProperty, "OriginY", tempValue);
                return true;
            }

            if (column.Index == 2)
            {
                return UpdateUnitString(value, "OriginY", "OriginYUnit");
            }

            return false;
        }

        /// <summary>
        /// Same pattern as UpdateOriginX, for OriginZ and OriginZUnit.
        /// </summary>
        private bool UpdateOriginZ(Column column, string value)
        {
            if (column.Index == 1)
            {
                double tempValue;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out tempValue))
                {
                    return false;
                }

                this.UpdateUnit("OriginZUnit", "Length");
                PropertyHelper.SetPropertyValue<double>(listExternalLoadFileDataProperty, "OriginZ", tempValue);
                return true;
            }

            if (column.Index == 2)
            {
                return UpdateUnitString(value, "OriginZ", "OriginZUnit");
            }

            return false;
        }

        /// <summary>
        /// Changes the unit while keeping the physical quantity. Each file is converted from its
        /// own stored unit, so files that held different units all end up in the new unit.
        /// </summary>
        private bool UpdateUnitString(string toUnit, string valueProperty, string unitProperty)
        {
            foreach (var externalLoadFileDataProperty in listExternalLoadFileDataProperty)
            {
                // The value and the old unit are read before either is overwritten. The conversion
                // needs the old unit, which the second write below replaces.
                var value = DataModelHelper.GetProperty<double>(CurrentContext.AsQueryContext, externalLoadFileDataProperty, valueProperty);

                var fromUnit = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext,
                    externalLoadFileDataProperty, unitProperty);

                // Example: 1500 stored with mm and a new unit of m gives 1.5, after which value
                // 1.5 and unit m are stored.
                var newValue = UnitsManager.ConvertUnit(value, fromUnit, toUnit);

                SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, externalLoadFileDataProperty,
                    valueProperty, newValue);

                SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, externalLoadFileDataProperty,
                    unitProperty, toUnit);
            }

            TriggerUpdate();

            return true;
        }

        /// <summary>
        /// Does nothing unless the project-unit option is on and a project unit system is bound.
        /// </summary>
        private void UpdateUnit(string unitProperty, string quantityType)
        {
            if (!OptionsHelper.UseProjectUnit)
            {
                return;
            }

            var dataRef = GetProjectUnitSystemQuery.InvokeAndWait(CurrentContext.AsQueryContext);

            var unitsystem = CurrentContext.AsCommandContext.Project.Bind<UnitSystemEntity>(dataRef);

            if (unitsystem == null)
            {
                return;
            }

            var unitSystemName = unitsystem.UnitSystemName;

            // Looks up the project system's unit for the quantity type, for example a length unit
            // for the origin rows.
            var abbreviation = UnitsManager.GetQuantityUnitForUnitSystem(unitSystemName, quantityType);

            bool hasException = false;
            //Get the displayed unit
            var displayedUnit = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, unitProperty, ref hasException);

            // The write happens only when the unit read back through PropertyHelper differs from
            // the project unit.
            if (abbreviation != displayedUnit)
            {
                PropertyHelper.SetPropertyValue<string>(listExternalLoadFileDataProperty, unitProperty, abbreviation);
            }
        }

        /// <summary>
        /// Builds the value cell for an origin or angle row. With project units off, the stored
        /// number is shown as is. With them on, it is converted from the stored unit to the project
        /// unit; for example, 0.5 stored in m shows as 500 in a millimetre system.
        /// </summary>
        private TableCellInfo ConvertValueToCurrentUnit(string valueProperty, string unitProperty, string quantityType)
        {
            bool hasException = false;

            var storedValue = PropertyHelper.GetPropertyValue<double>(listExternalLoadFileDataProperty, valueProperty, ref hasException);

            TableCellInfo typeConvertedValue;

            //Check if there is an exception. If yes, set out..x property to empty string and set isReadOnly to false. Else, unit conversion.

            if (hasException)
            {
                typeConvertedValue = new TableCellInfo(string.Empty, false, 1, 1);
            }
            else
            {
                string str = string.Empty;

                // When project units are on but no unit system is bound, the text stays empty.
                if (OptionsHelper.UseProjectUnit)
                {
                    var dataRef = GetProjectUnitSystemQuery.InvokeAndWait(CurrentContext.AsQueryContext);
                    var unitsystem = CurrentContext.AsCommandContext.Project.Bind<UnitSystemEntity>(dataRef);

                    if (unitsystem != null)
                    {
                        var unitSystemName = unitsystem.UnitSystemName;

                        var newUnitAbbreviation = UnitsManager.GetQuantityUnitForUnitSystem(unitSystemName, quantityType);

                        // hasException is reused for the unit read, so from here on it reports
                        // only that read.
                        var oldUnitAbbreviation = PropertyHelper.GetPropertyValue<string>(listExternalLoadFileDataProperty, unitProperty, ref hasException);

                         
                        if (hasException)
                        {
                            str = string.Empty;
                        }
                        else
                        {
                            // Converts from the unit stored with the value to the project unit and
                            // formats the result in the current culture.
                            var newValue = UnitsManager.ConvertUnit(storedValue, oldUnitAbbreviation, newUnitAbbreviation);

                            str = newValue.ToString(CultureInfo.CurrentCulture);
                        }
                    }
                }
                else
                {
                    str = storedValue.ToString(CultureInfo.CurrentCulture);
                }

                typeConvertedValue = new TableCellInfo(str, false, 1, 1);
            }
            return typeConvertedValue;
        }

        /// <summary>
        /// Passes the chosen abbreviation straight to SetLengthUnit for each file. No value is
        /// converted and no refresh is requested here.
        /// </summary>
        private bool UpdateLengthUnit(Column column, string value)
        {
            if (column.Index == 1)
            {   
                foreach (var externalLoadFileDataProperty in listExternalLoadFileDataProperty)
                {
                    SetLengthUnit.InvokeAndWait(CurrentContext.AsCommandContext, externalLoadFileDataProperty, value);
                }               

                return true;
            }

            return false;
        }        

        /// <summary>
        /// Accepts only the Cartesian and Cylindrical keys, and other text throws. Each selected
        /// property entity is written, with no TriggerUpdate call in this method.
        /// </summary>
        private bool UpdateCoordinateSystemType(Column column, string value)
        {
            if (column.Index == 1)
            {
                if (value == Cartesian)
                {
                    foreach (var externalLoadFileDataProperty in listExternalLoadFileDataProperty)
                    {                    
                        SetCoordinateSystemType.InvokeAndWait(CurrentContext.AsCommandContext, externalLoadFileDataProperty, CoordinateSystemType.Cartesian);
                    }

                    return true;
                }
                else if (value == Cylindrical)
                {
                    foreach (var externalLoadFileDataProperty in listExternalLoadFileDataProperty)
                    {
                        SetCoordinateSystemType.InvokeAndWait(CurrentContext.AsCommandContext, externalLoadFileDataProperty, CoordinateSystemType.Cylindrical);
                    }
                    return true;
                }

                throw new ArgumentException(Message.Format("Unknown value"));
            }

            return false;
        }

        /// <summary>
        /// Follows the origin pattern with the Angle quantity. A number typed in column 1 adopts
        /// the project angle unit when that option is on, while column 2 converts the stored angle,
        /// for example 90 degrees to about 1.5708 radians.
        /// </summary>
        private bool UpdateThetaXy(Column column, string value)
        {
            if (column.Index == 1)
            {
                double tempValue;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out tempValue))
                {
                    return false;
                }

                this.UpdateUnit("ThetaXYUnit", "Angle");
                PropertyHelper.SetPropertyValue<double>(listExternalLoadFileDataProperty, "ThetaXY", tempValue);
                return true;
            }

            if (column.Index == 2)
            {
                return UpdateUnitString(value, "ThetaXY", "ThetaXYUnit");
            }

            return false;
        }

        /// <summary>
        /// Same pattern as UpdateThetaXy, for ThetaYZ and ThetaYZUnit.
        /// </summary>
        private bool UpdateThetaYz(Column column, string value)
        {
            if (column.Index == 1)
            {
                double tempValue;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out tempValue))
                {
                    return false;
                }

                this.UpdateUnit("ThetaYZUnit", "Angle");
                PropertyHelper.SetPropertyValue<double>(listExternalLoadFileDataProperty, "ThetaYZ", tempValue);
                return true;
            }

            if (column.Index == 2)
            {
                return UpdateUnitString(value, "ThetaYZ", "ThetaYZUnit");
            }

            return false;
        }

        /// <summary>
        /// Same pattern as UpdateThetaXy, for ThetaZX and ThetaZXUnit.
        /// </summary>
        private bool UpdateThetaZx(Column column, string value)
        {
            if (column.Index == 1)
            {
                double tempValue;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out tempValue))
                {
                    return false;
                }

                this.UpdateUnit("ThetaZXUnit", "Angle");
                PropertyHelper.SetPropertyValue<double>(listExternalLoadFileDataProperty, "ThetaZX", tempValue);
                return true;
            }

            if (column.Index == 2)
            {
                return UpdateUnitString(value, "ThetaZX", "ThetaZXUnit");
            }

            return false;
        }

        /// <summary>
        /// Refuses an empty expression, so the scale cannot be cleared to blank. The expression
        /// text is stored as entered, with no parsing here.
        /// </summary>
        private bool UpdateScaleX(Column column, string value)
        {
            if (column.Index == 1)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }

                PropertyHelper.SetPropertyValue<string>(listExternalLoadFileDataProperty, "ScaleX", value);

                // The loop bound comes from the file-data list but indexes the property list,
                // which works because both lists have equal length. The expression status is
                // updated for every entry before the redraw.
                for (int i = 0; i < listExternalLoadFileData.Count; i++)
                {
                    ExternalDataHelper.UpdateScaleXExpressionStatus(listExternalLoadFileDataProperty[i]);
                }

                TriggerUpdate();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as UpdateScaleX, for ScaleY and its expression status.
        /// </summary>
        private bool UpdateScaleY(Column column, string value)
        {
            if (column.Index == 1)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }

                PropertyHelper.SetPropertyValue<string>(listExternalLoadFileDataProperty, "ScaleY", value);

                for (int i = 0; i < listExternalLoadFileData.Count; i++)
                {
                    ExternalDataHelper.UpdateScaleYExpressionStatus(listExternalLoadFileDataProperty[i]);
                }

                TriggerUpdate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as UpdateScaleX, for ScaleZ and its expression status.
        /// </summary>
        private bool UpdateScaleZ(Column column, string value)
        {
            if (column.Index == 1)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }

                PropertyHelper.SetPropertyValue<string>(listExternalLoadFileDataProperty, "ScaleZ", value);

                for (int i = 0; i < listExternalLoadFileData.Count; i++)
                {
                    ExternalDataHelper.UpdateScaleZExpressionStatus(listExternalLoadFileDataProperty[i]);

                }

                TriggerUpdate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unless every referenced file exists, this clears the default, sets ReadOnly access and
        /// applies the read-only colour, replacing any colour a Fill method chose.
        /// </summary>
        private void SetReadOnlyState(TableCellInfo info)
        {
            if (FileExist())
            {
                return;                
            }

            info.Spec.Default = null;
            info.Spec.Access = SpecAccess.ReadOnly;
            info.BackColor = TableView.ReadOnlyCellColor;
        }

        /// <summary>
        /// Returns false with no selection, or as soon as one referenced location is missing on
        /// disk.
        /// </summary>
        private bool FileExist()
        {
            if (listExternalLoadFileData.Count == 0)
            {
                return false;
            }
            else
            {
                foreach (var externalLoadFileData in listExternalLoadFileData)
                {
                    var fileReference = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, externalLoadFileData, "File");

                    // Files whose File reference is null are skipped, so a selection in which no
                    // file has a reference counts as existing.
                    if (fileReference != null)
                    {
                        var filePath = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext,
                            fileReference,
                            "Location");  

                        if (!File.Exists(filePath))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Refreshes the title and grid only for the two entity types this grid shows. It does not
        /// check whether the modified entity belongs to the current selection.
        /// </summary>
        private void InstanceEntityModified(object sender, FrameworkEventArgs e)
        {
            var reference = e.EventInformation.GetData("Entity") as DataReference;

            if (reference == null)
            {
                return;
            }

            // Entities of any other type end here before the property list is read.
            if (reference.Type != "ExternalLoadFileData" && reference.Type != "ExternalLoadFileDataProperty")
            {
                return;
            }

            bool needsRefresh = false;

            var collection = e.EventInformation.GetData("Properties") as ReadOnlyCollection<string>;

            if (collection != null && reference != null)
            {
                switch (reference.Type)
                {
                    case "ExternalLoadFileData":
                        // A file-data change counts only when its changed properties include File,
                        // since that can change the title. Any change to a property entity counts,
                        // and an event with no property list causes no refresh.
                        if (!collection.Contains("File"))
                        {
                            break;
                        }
                        needsRefresh = true;
                        break;
                    case "ExternalLoadFileDataProperty":                        
                        needsRefresh = true;
                        break;
                }
            }

            if (!needsRefresh)
            {
                return;
            }

            this.UpdateTitle(view as PropertyView);
            this.TriggerUpdate();
        }

        /// <summary>
        /// Redraws after a file-data entity is deleted from the same container as the first
        /// selected file. The lists are not cleared here; the Delete File branch of Receive does
        /// that.
        /// </summary>
        private void Instance_EntitiesDeleted(object sender, FrameworkEventArgs e)
        {
            if (listExternalLoadFileData.Count == 0)
            {
                return;
            }

            var deletedEntities = e.EventInformation.GetData("Entities") as DataReferenceSet;

            if ((deletedEntities == null) || !deletedEntities.Any())
            {
                return;
            }

            // Only the first deleted entity is examined for its container and type.
            var reference = deletedEntities.First();

            if (reference.Container != listExternalLoadFileData[0].Container)
            {
                return;
            }

            if (reference.Type != "ExternalLoadFileData")
            {
                return;
            }

            this.TriggerUpdate();
        }

        /// <summary>
        /// After a project replacement the stored references no longer apply, so both lists are
        /// dropped. No update notification is sent here.
        /// </summary>
        private void Instance_ProjectReplaced(object sender, FrameworkEventArgs e)
        {
            this.Reset();
        }
    }
}
