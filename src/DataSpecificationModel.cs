/*
 * Feeds a table view that lists, for each selected external load file, one row per data column
 * showing its letter code, data type, unit, identifier and combined file:identifier label, and
 * writes user edits back through commands. Receive rebuilds two index-aligned lists of file data
 * and file data properties from a tree selection, installs this model into the tabular view and
 * requests a refresh. On each refresh, GetRows, GetColumns and GetCellData rebuild the grid from
 * those lists. GetRowHelper maps a flat row number back to a file and one of its column data
 * entries, and both reading and editing go through it. Entity-change and deletion events update
 * the title and refresh, while unit-system events only refresh.
 */
namespace Melmedex.ExternalLoad.GUI
{
	using Melmedex.ExternalLoad.Core;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using Melmedex.ExternalLoad.Core.Commands;
	using Melmedex.ExternalLoad.Core.DataModel;
	using Melmedex.UI;
	using Melmedex.UI.Views;
	using Melmedex.Addins.Infrastructure.Events;
	using Melmedex.UI.Toolkit;
	using Melmedex.Utilities.Table;
	using Melmedex.Core.Commands;
	using Melmedex.Core.Commands.Standard;
	using Melmedex.Core.DataModel;
	using Melmedex.Core.DataModel.ProjectSystem;
	using Melmedex.Core.DataSpecs;
	using Melmedex.Core.Events;
	using Melmedex.Core.Locale;
	using Melmedex.Addins.Infrastructure.StaticHelpers;

	/// <summary>
	/// Acts both as the table model behind the view and as an event observer. StartEventListening
	/// must run before selection, unit or entity events reach it, and StopEventListening detaches
	/// it again.
	/// </summary>
	internal class DataSpecificationModel : TableModel, IEventObserver
	{
		/// <summary>
		/// Locates the source of one grid cell: the file, its property entity and the column data
		/// entry behind a data row. It is built fresh on each lookup and attached to data cells as
		/// their Tag.
		/// </summary>
		internal class RowHelper
		{
			public Melmedex.Core.DataModel.DataReference FileData { get; set; }
			public Melmedex.Core.DataModel.DataReference FileDataProperty { get; set; }
			public Melmedex.Core.DataModel.DataReference ColumnData { get; set; }
			/// <summary>
			/// Zero-based position of the entry within its own file's filtered column list, not
			/// within the whole grid. It drives the letter code shown in the first column.
			/// </summary>
			public int ColumnDataIndex { get; set; }
			public int RowIndex { get; set; }
			public int ColumnIndex { get; set; }


		}

		/// <summary>
		/// The ordinal values 0 to 4 are compared directly against Column.Index everywhere, so the
		/// member order must stay in step with the order in which GetColumns creates the columns.
		/// </summary>
		internal enum DataSpecificationColumns
		{
			ColumnNumberColumn,
			DataTypeColumn,
			DataUnitColumn,
			DataIdentifierColumn,
			CombinedIdentifierColumn,
		}

		#region Private Members

		/// <summary>
		/// Filled in Receive in step with the property list below. Entry i here and entry i there
		/// belong to the same selected file, which UpdateTitle relies on when it reads index 0 of
		/// both.
		/// </summary>
		private readonly List<DataReference> listExternalLoadFileData = new List<DataReference>();

		/// <summary>
		/// Holds the FileDataProperty entity of each selected file, in the same order as the file
		/// data list. The row count and the mixed-format checks are computed from this list.
		/// </summary>
		private readonly List<DataReference> listExternalLoadFileDataProperty = new List<DataReference>();

		private TableView tableView;

		#endregion Private Members

		#region Constructor

		public DataSpecificationModel()
		{
		}

		#endregion Constructor

		#region Public Members

		public TableView View
		{
			get { return tableView; }
			set { tableView = value; }
		}

		/// <summary>
		/// Row 0 is always the header row. The data rows are numbered from 1 to the total
		/// column-data count of all selected files, and GetRowHelper later resolves those numbers
		/// back to their entries.
		/// </summary>
		public override List<Row> GetRows()
		{
			List<Row> list = new List<Row>();

			bool hasMultipleFormatsWithAxdt = Addin.HasMultipleFormatsWithAxdt(this.listExternalLoadFileDataProperty);
			bool hasMultipleSectionNames = Addin.HasMultipleSectionNames(this.listExternalLoadFileDataProperty);
			// A selection that mixes the AXDT format with other formats, or that spans several
			// section names, produces an empty grid. UpdateTitle shows the matching explanation in
			// the label for these same two cases.
			if (hasMultipleFormatsWithAxdt || hasMultipleSectionNames)
			{
				return list;
			}

			Row headerRow = new Row(string.Empty, 0)
			{
				Style = Row.RowStyle.Header
			};
			list.Add(headerRow);

			int rowCount = GetRowsCount();
			for (int rowIndex = 1; rowIndex <= rowCount; rowIndex++)
			{
				Row dataRow = new Row(string.Empty, rowIndex);
				list.Add(dataRow);
			}

			return list;
		}

		/// <summary>
		/// All five columns have empty captions because their visible names come from header row 0
		/// through PopulateHeaderCell. Each column is fixed, sortable and filtered by string
		/// equality.
		/// </summary>
		public override List<Column> GetColumns()
		{
			List<Column> columns = new List<Column>();

			bool hasMultipleFormatsWithAxdt = Addin.HasMultipleFormatsWithAxdt(this.listExternalLoadFileDataProperty);
			bool hasMultipleSectionNames = Addin.HasMultipleSectionNames(this.listExternalLoadFileDataProperty);
			// Mirrors the guard in GetRows, so a rejected selection yields no rows and no columns
			// together.
			if (hasMultipleFormatsWithAxdt || hasMultipleSectionNames)
			{
				return columns;
			}

			int columnIndex = 0;
			Column columnNumberColumn = new Column(string.Empty, columnIndex)
			{
				Style = Column.ColumnStyle.Fixed,
				IsSortable = true,
				SortingMethod = Column.ColumnSortingMethod.Automatic,
				Filter = Column.ColumnFilter.EqualToString
			};
			columns.Add(columnNumberColumn);

			columnIndex++;
			Column dataTypeColumn = new Column(string.Empty, columnIndex)
			{
				Style = Column.ColumnStyle.Fixed,
				IsSortable = true,
				SortingMethod = Column.ColumnSortingMethod.Automatic,
				Filter = Column.ColumnFilter.EqualToString
			};
			columns.Add(dataTypeColumn);

			columnIndex++;
			Column dataUnitColumn = new Column(string.Empty, columnIndex)
			{
				Style = Column.ColumnStyle.Fixed,
				IsSortable = true,
				SortingMethod = Column.ColumnSortingMethod.Automatic,
				Filter = Column.ColumnFilter.EqualToString
			};
			columns.Add(dataUnitColumn);

			columnIndex++;
			Column dataIdentifierColumn = new Column(string.Empty, columnIndex)
			{
				Style = Column.ColumnStyle.Fixed,
				IsSortable = true,
				SortingMethod = Column.ColumnSortingMethod.Automatic,
				Filter = Column.ColumnFilter.EqualToString
			};
			columns.Add(dataIdentifierColumn);

			columnIndex++;
			Column combinedIdentifierColumn = new Column(string.Empty, columnIndex)
			{
				Style = Column.ColumnStyle.Fixed,
				IsSortable = true,
				SortingMethod = Column.ColumnSortingMethod.Automatic,
				Filter = Column.ColumnFilter.EqualToString
			};
			columns.Add(combinedIdentifierColumn);

			return columns;
		}

		/// <summary>
		/// Every one of the five known column indices uses string-equality filtering. Any other
		/// index gets no filter.
		/// </summary>
		public override Column.ColumnFilter FilterOption(int columnIndex)
		{
			if (columnIndex == (int)DataSpecificationColumns.ColumnNumberColumn ||
				columnIndex == (int)DataSpecificationColumns.DataTypeColumn ||
				columnIndex == (int)DataSpecificationColumns.DataUnitColumn ||
				columnIndex == (int)DataSpecificationColumns.DataIdentifierColumn ||
				columnIndex == (int)DataSpecificationColumns.CombinedIdentifierColumn)
			{
				return Column.ColumnFilter.EqualToString;
			}
			else
			{
				return Column.ColumnFilter.None;
			}
		}

		/// <summary>
		/// Row 0 produces header captions. Any other row is resolved to its column data entry, and
		/// a row number beyond the combined column count of the selected files throws instead of
		/// showing a blank cell.
		/// </summary>
		public override TableCellInfo GetCellData(Row row, Column column)
		{
			RowHelper rowHelper = null;
			TableCellInfo info;

			if (row.Index == 0)
			{
				info = PopulateHeaderCell(column);
			}
			else
			{
				rowHelper = this.GetRowHelper(row.Index, column.Index);
				if (rowHelper == null)
				{
					throw new InvalidOperationException($"Couldn't find the helper for {row.Index}, {column.Index}");
				}

				info = PopulateRowData(column, rowHelper);
				// Storing the helper on the cell lets later code recover the underlying entities
				// from the cell alone.
				info.Tag = rowHelper;
			}

			// Header cells pass a null helper and are left as they are. Data cells become
			// read-only when their source file is absent from disk.
			SetReadOnlyState(info, rowHelper);

			return info;
		}

		/// <summary>
		/// Returns true only when a command was issued. A false result covers unknown columns, rows
		/// that resolve to no entry (including header row 0), the read-only letter and
		/// combined-identifier columns, an unchanged data type, and rejected identifiers.
		/// </summary>
		public override bool SetCellValue(Row row, Column column, string value)
		{
			if (column.Index > (int)DataSpecificationColumns.CombinedIdentifierColumn || row.Index < 0)
			{
				return false;
			}

			RowHelper rowHelper = this.GetRowHelper(row.Index, column.Index);
			if (rowHelper == null)
			{
				return false;
			}

			if (column.Index == (int)DataSpecificationColumns.ColumnNumberColumn || column.Index == (int)DataSpecificationColumns.CombinedIdentifierColumn)
			{
				return false;
			}

			DataReference fileDataProperty = rowHelper.FileDataProperty;
			DataReference columnData = rowHelper.ColumnData;

			// The data type is read before any change and decides the identifier rules below. For
			// the data type column, it is also compared with the new value to skip a no-op
			// command.
			string initialDataType = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, columnData, "DataType");

			if (column.Index == (int)DataSpecificationColumns.DataTypeColumn)
			{
				if (value == initialDataType)
				{
					return false;
				}

				// The data type is changed through a dedicated command that also receives the file
				// property. Unit and identifier changes use the generic property command instead.
				SetColumnDataType.InvokeAndWait(CurrentContext.AsCommandContext, fileDataProperty, columnData, value);
				return true;
			}

			if (column.Index == (int)DataSpecificationColumns.DataUnitColumn)
			{
				SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, columnData, "Unit", value);
				return true;
			}

			if (column.Index == (int)DataSpecificationColumns.DataIdentifierColumn)
			{
				// For these quantity data types an identifier is mandatory, so an empty value is
				// refused. Coordinates and other types accept an empty identifier.
				if ((initialDataType == "Temperature") ||
					(initialDataType == "Pressure") ||
					(initialDataType == "Heat Transfer Coefficient") ||
					(initialDataType == "Displacement") ||
					(initialDataType == "Thickness") ||
					(initialDataType == "Heat Flux") ||
					(initialDataType == "Heat Generation") ||
					(initialDataType == "Heat Rate") ||
					(initialDataType == "Force") ||
					(initialDataType == "Velocity") ||
					(initialDataType == "Stress") ||
					(initialDataType == "Strain") ||
					(initialDataType == "Body Force Density"))
				{
					if (string.IsNullOrEmpty(value))
					{
						return false;
					}
				}

				// The comparison is case-insensitive across every column data entry of the file,
				// including the edited column itself. For example, changing "T1" to "t1" on the
				// same column is refused because its current value already matches.
				if (IsDataIdentifierUnique(value, rowHelper.FileDataProperty) == false)
				{
					return false;
				}

				SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, columnData, "Identifier", value);
				// Only the identifier branch refreshes explicitly, since the combined identifier
				// column shows this value too.
				this.TriggerUpdate();
			}

			return true;
		}

		/// <summary>
		/// Two event families arrive here. Unit-setting events only refresh an attached view.
		/// Selection events rebuild the selected-file lists whenever the selection belongs to this
		/// view's workspace and is an external load setup shown in a data view.
		/// </summary>
		public void Receive(IEvent eventInfo)
		{
			if (eventInfo.Source == "Units")
			{
				if (this.View != null)
				{
					if (eventInfo.Topic == "UnitsDisplaySettingsChanged" ||
					    eventInfo.Topic == "ProjectUnitSystemChanged")
					{
						this.TriggerUpdate();
					}
				}

				// Units events stop here even when ignored, so they never reach the selection
				// handling below.
				return;
			}

			var uiSelectionEvent = eventInfo as UISelectionEvent;
			if (uiSelectionEvent == null)
			{
				return;
			}

			var view = uiSelectionEvent.View;

			if (view == null || view.Workspace != this.View.Workspace)
			{
				return;
			}

			if (GUIFilters.IsExternalLoadSetupSelected(view) == false)
			{
				return;
			}

			var dataView = view as DataView;
			if (dataView == null)
			{
				return;
			}

			// The grid is shown in the workspace's tabular data view. Without that view there is
			// nowhere to display the selection, and the current lists are kept.
			var tabularView = (TabularView)view.Workspace.GetView("TabularDataView", true);
			if (tabularView == null)
			{
				return;
			}

			// The lists are cleared only after every check above has passed. A selection that is
			// then rejected below leaves them empty rather than holding the previous files.
			this.listExternalLoadFileData.Clear();
			this.listExternalLoadFileDataProperty.Clear();

			var selection = uiSelectionEvent.GetSelection<LoadTreeTag>();
			if (selection.Count == 0 && tabularView.TableModel != null)
			{
				tabularView.TableModel.Label = Message.Format("No data");
				this.NotifyObservers(ViewModelEvent.UPDATE);
				return;
			}

			var selectedItems = selection.Items;
			// A mixed selection that contains anything other than external load file tags is
			// treated like an empty one and shows "No data".
			bool allRowsAreExternalLoadFiles = selectedItems.All(item => item.Type == "ExternalLoadTreeTagType");

			if (allRowsAreExternalLoadFiles == false && tabularView.TableModel != null)
			{
				tabularView.TableModel.Label = Message.Format("No data");
				this.NotifyObservers(ViewModelEvent.UPDATE);
				return;
			}

			foreach (var treeTag in selectedItems)
			{
				// Support files and placeholder new rows are skipped. The file data and its
				// property entity are always appended together, which keeps the two lists aligned
				// by index.
				if (treeTag.IsSupportFile == false && treeTag.IsNewRow == false)
				{
					this.listExternalLoadFileData.Add(treeTag.FileData);
					var fileDataProperty = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, treeTag.FileData, "FileDataProperty");
					this.listExternalLoadFileDataProperty.Add(fileDataProperty);
				}
			}

			// The model takes over the tabular view only when it is not already installed, so
			// repeated selections do not reassign it.
			if (!ReferenceEquals(tabularView.TableModel, this))
			{
				tabularView.TableModel = this;
			}

			this.UpdateTitle(tabularView);
			this.TriggerUpdate();
		}

		#endregion Public Members

		#region Internal

		internal void StartEventListening()
		{
			// The subscription check keeps a repeated start from registering this observer, or the
			// framework event handlers, twice.
			if (UIManager.Instance.EventManager.IsObserverSubscribed(this) == false)
			{
				UIManager.Instance.EventManager.Subscribe(this);

				FrameworkEvents.Instance.EntityModified += this.InstanceEntityModified;
				FrameworkEvents.Instance.EntitiesDeleted += this.InstanceEntitiesDeleted;
			}
		}

		/// <summary>
		/// The observer is removed only when the subscription check reports it as registered. The
		/// framework event handlers, by contrast, are detached without any check.
		/// </summary>
		internal void StopEventListening()
		{
			if (UIManager.Instance.EventManager.IsObserverSubscribed(this))
			{
				UIManager.Instance.EventManager.Unsubscribe(this);
			}

			FrameworkEvents.Instance.EntityModified -= this.InstanceEntityModified;
			FrameworkEvents.Instance.EntitiesDeleted -= this.InstanceEntitiesDeleted;
		}

		/// <summary>
		/// Observers of this model react to UPDATE by re-querying rows, columns and cells, so this
		/// one call redraws the whole grid.
		/// </summary>
		internal void TriggerUpdate()
		{
			this.NotifyObservers(ViewModelEvent.UPDATE);
		}

		/// <summary>
		/// Sets the tabular view's label from the current selection. It is empty when nothing is
		/// selected, the file's own title for a single file, and for several files a message
		/// explaining whether data is hidden or edits apply to all of them.
		/// </summary>
		internal void UpdateTitle(TabularView tabularView)
		{
			if (tabularView == null || tabularView.TableModel == null)
			{
				return;
			}

			if (this.listExternalLoadFileData.Count == 0 ||
				this.listExternalLoadFileDataProperty.Count == 0)
			{
				tabularView.TableModel.Label = string.Empty;
				return;
			}

			string title;
			if (this.listExternalLoadFileData.Count == 1)
			{
				title = ExternalDataHelper.GetTitle(this.listExternalLoadFileData[0], this.listExternalLoadFileDataProperty[0]);
			}
			else
			{
				bool hasMultipleFormatsWithAxdt = Addin.HasMultipleFormatsWithAxdt(this.listExternalLoadFileDataProperty);
				bool hasMultipleSectionNames = Addin.HasMultipleSectionNames(this.listExternalLoadFileDataProperty);
				// The AXDT mix check comes before the section-name check, so a selection matching
				// both shows only the AXDT message.
				if (hasMultipleFormatsWithAxdt)
				{
					title = Message.Format("File - AXDT Format Type with other Format Type(s) - Data will not be shown");
				}
				else if (hasMultipleSectionNames)
				{
					title = Message.Format("File - Multiple Sections - Data will not be shown");
				}
				else
				{
					title = Message.Format("File - Multiple Files - Applies to selected files");
				}
			}

			tabularView.TableModel.Label = title;
		}

		/// <summary>
		/// Adjusts the user interface state as soon as the view has been loaded from a saved UI state.
		/// </summary>
		/// <param name="viewPassed">The view passed in.</param>
		/// <param name="forModelHook">if set to <c>true</c> hook for model.</param>
		protected override void AdjustSavedUIState(View viewPassed, bool forModelHook)
		{
			base.AdjustSavedUIState(viewPassed, forModelHook);

			var columnWidths = (this.UIState as TableViewUIState).ColumnWidth;
			// When the saved state has no widths, one entry is added per column, five in all to
			// match the enum. Existing saved widths are left untouched.
			if (columnWidths.Count == 0)
			{
				columnWidths.Add(100f);
				columnWidths.Add(100f);
				columnWidths.Add(100f);
				columnWidths.Add(100f);
				columnWidths.Add(100f);
			}

			var columnSizeMode = (this.UIState as TableViewUIState).ColumnAutoSizeMode;
			// The auto-size modes follow the same rule. All five columns fill the available width
			// unless a saved state already supplies modes.
			if (columnSizeMode.Count == 0)
			{
				columnSizeMode.Add(GridViewAutoSizeMode.Fill);
				columnSizeMode.Add(GridViewAutoSizeMode.Fill);
				columnSizeMode.Add(GridViewAutoSizeMode.Fill);
				columnSizeMode.Add(GridViewAutoSizeMode.Fill);
				columnSizeMode.Add(GridViewAutoSizeMode.Fill);
			}
		}

		#endregion Internal

		#region Private

		/// <summary>
		/// Builds the read-only caption cells of row 0. A column index outside the five known
		/// columns throws an ArgumentException.
		/// </summary>
		private static TableCellInfo PopulateHeaderCell(Column column)
		{
			TableCellInfo info;
			switch (column.Index)
			{
				case (int)DataSpecificationColumns.ColumnNumberColumn:
					{
						info = new TableCellInfo(Message.Format("Column"), true);// true : readOnly
						break;
					}

				case (int)DataSpecificationColumns.DataTypeColumn:
					{
						info = new TableCellInfo(Message.Format("Data Type"), true);// true : readOnly
						break;
					}

				case (int)DataSpecificationColumns.DataUnitColumn:
					{
						info = new TableCellInfo(Message.Format("Data Unit"), true);// true : readOnly
						break;
					}

				case (int)DataSpecificationColumns.DataIdentifierColumn:
					{
						info = new TableCellInfo(Message.Format("Data Identifier"), true);// true : readOnly
						break;
					}

				case (int)DataSpecificationColumns.CombinedIdentifierColumn:
					{
						info = new TableCellInfo(Message.Format("Combined Identifier"), true);// true : readOnly
						break;
					}

				default:
					{
						throw new ArgumentException(Message.Format("Unknown cell"));
					}
			}

			return info;
		}

		/// <summary>
		/// Reads the column's data type once and hands it to the unit, identifier and data type
		/// builders, because each of them changes its output based on that type.
		/// </summary>
		private static TableCellInfo PopulateRowData(Column column, RowHelper helper)
		{
			DataReference fileDataProperty = helper.FileDataProperty;
			DataReference columnData = helper.ColumnData;
			string dataType = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, columnData, "DataType");

			TableCellInfo cell = null;
			if (column.Index == (int)DataSpecificationColumns.ColumnNumberColumn)
			{
				cell = PopulateColumnNumberCell(helper);
			}
			else if (column.Index == (int)DataSpecificationColumns.DataTypeColumn)
			{
				cell = PopulateDataTypeCell(columnData, fileDataProperty, dataType);
			}
			else if (column.Index == (int)DataSpecificationColumns.DataUnitColumn)
			{
				cell = PopulateDataUnitCell(columnData, fileDataProperty, dataType);
			}
			else if (column.Index == (int)DataSpecificationColumns.DataIdentifierColumn)
			{
				cell = PopulateDataIdentiferCell(columnData, dataType);
			}
			else if (column.Index == (int)DataSpecificationColumns.CombinedIdentifierColumn)
			{
				cell = PopulateCombinedIdentifierCell(columnData, fileDataProperty);
			}

			// An index outside the five known columns matches no branch, and the method returns
			// null in that case.
			return cell;
		}

		/// <summary>
		/// ColumnDataIndex is zero-based, while the code generator expects one-based numbers, hence
		/// the added one. Entry 0 therefore shows "A".
		/// </summary>
		private static TableCellInfo PopulateColumnNumberCell(RowHelper rowHelper)
		{
			string columnCode = GetExcelColumnCode(rowHelper.ColumnDataIndex + 1);
			return new TableCellInfo(columnCode, true);
		}

		/// <summary>
		/// Converts a one-based number into a spreadsheet-style letter code in bijective base 26.
		/// For 28: index 27 gives 27 % 26 = 1, so "B", and then 27 / 26 - 1 = 0; index 0 gives "A"
		/// and then -1, which ends the loop, producing "AB". An input of zero or less returns an
		/// empty string.
		/// </summary>
		private static string GetExcelColumnCode(int columnNumber)
		{
			const string columnCodeChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			int charCount = columnCodeChars.Length;

			string result = string.Empty;
			int index = columnNumber - 1;
			while (index >= 0)
			{
				int charIndex = index % charCount;
				result = $"{columnCodeChars[charIndex]}{result}";
				// Subtracting one after the division is what makes the code bijective. Without it,
				// 27 would be written as "BA" instead of "AA".
				index = (index / charCount) - 1;
			}
			return result;
		}

		/// <summary>
		/// Builds the single-choice drop-down of the data types a column may take. Options carry
		/// the internal values and OptionLabels carry their localized text, both kept in the same
		/// order so that index i of one matches index i of the other.
		/// </summary>
		private static TableCellInfo PopulateDataTypeCell(DataReference columnData, DataReference externalLoadFileDataProperty, string dataType)
		{
			var spec = new OptionSpec() { IsMultiSelect = false, Access = SpecAccess.Write };
			var dataTypes = new List<string>(); // This is the internal value
			var dataTypesDisplay = new List<string>();

			// "Unknown" is offered only while it is the current value. Once a column is given
			// another type, it cannot be set back to "Unknown" through this list.
			if (dataType == "Unknown")
			{
				dataTypes.Add("Unknown");
				dataTypesDisplay.Add(Message.Format("Unknown"));
			}

			dataTypes.Add("Not Used");
			dataTypesDisplay.Add(Message.Format("Not Used"));

			dataTypes.Add("X Coordinate");
			dataTypesDisplay.Add(Message.Format("X Coordinate"));

			dataTypes.Add("Y Coordinate");
			dataTypesDisplay.Add(Message.Format("Y Coordinate"));

			DimensionsType dimensions = DataModelHelper.GetProperty<DimensionsType>(CurrentContext.AsQueryContext, externalLoadFileDataProperty, "Dimensions");
			// The Z coordinate is offered only for three-dimensional files.
			if (dimensions == DimensionsType.Three)
			{
				dataTypes.Add("Z Coordinate");
				dataTypesDisplay.Add(Message.Format("Z Coordinate"));
			}

			dataTypes.Add("Node ID");
			dataTypesDisplay.Add(Message.Format("Node ID"));

			dataTypes.Add("Element ID");
			dataTypesDisplay.Add(Message.Format("Element ID"));

			// Ordinary files offer the fixed list of load quantities. Material field data files
			// instead offer the keys of the field variable collection.
			if (ExternalDataHelper.IsMaterialFieldData(externalLoadFileDataProperty) == false)
			{
				dataTypes.Add("Temperature");
				dataTypesDisplay.Add(Message.Format("Temperature"));

				dataTypes.Add("Pressure");
				dataTypesDisplay.Add(Message.Format("Pressure"));

				dataTypes.Add("Heat Transfer Coefficient");
				dataTypesDisplay.Add(Message.Format("Heat Transfer Coefficient"));

				dataTypes.Add("Heat Flux");
				dataTypesDisplay.Add(Message.Format("Heat Flux"));

				dataTypes.Add("Heat Generation");
				dataTypesDisplay.Add(Message.Format("Heat Generation"));

				dataTypes.Add("Heat Rate");
				dataTypesDisplay.Add(Message.Format("Heat Rate"));

				dataTypes.Add("Thickness");
				dataTypesDisplay.Add(Message.Format("Thickness"));

				dataTypes.Add("Displacement");
				dataTypesDisplay.Add(Message.Format("Displacement"));

				dataTypes.Add("Force");
				dataTypesDisplay.Add(Message.Format("Force"));

				dataTypes.Add("Velocity");
				dataTypesDisplay.Add(Message.Format("Velocity"));

				dataTypes.Add("Stress");
				dataTypesDisplay.Add(Message.Format("Stress"));

				dataTypes.Add("Strain");
				dataTypesDisplay.Add(Message.Format("Strain"));

				dataTypes.Add("Body Force Density");
				dataTypesDisplay.Add(Message.Format("Body Force Density"));
			}
			else
			{
				foreach (var item in FieldVariableDataHelper.FieldVariableColl.Keys)
				{
					dataTypes.Add(item);
					dataTypesDisplay.Add(Message.Format(item));
				}
			}

			spec.Options = dataTypes.ToArray();
			spec.OptionLabels = dataTypesDisplay.ToArray();
			spec.Default = dataType;

			var cellData = new TableCellInfo(spec, dataType)
			{
				Tag = columnData
			};
			// A two-dimensional file whose column is still typed as a Z coordinate keeps that
			// value but is marked with the underdefined color.
			if (dimensions == DimensionsType.Two && dataType == "Z Coordinate")
			{
				cellData.BackColor = TableView.UnderdefinedColor;
			}

			return cellData;
		}

		/// <summary>
		/// Chooses the unit shown for a column by its data type. IDs, unused columns, strain and
		/// unknown columns get fixed read-only text. Coordinates show a read-only length unit, and
		/// other quantities get an editable unit cell.
		/// </summary>
		private static TableCellInfo PopulateDataUnitCell(DataReference columnData, DataReference externalLoadFileDataProperty, string dataType)
		{
			TableCellInfo cell = null;

			switch (dataType)
			{
				case "Not Used":
				case "Node ID":
				case "Element ID":
					cell = new TableCellInfo(string.Empty, true);
					break;
				case "Z Coordinate":
				case "X Coordinate":
					{
						// For coordinates, the length unit comes from the column itself for AXDT
						// files, otherwise from the master file when one exists in the same
						// container, and otherwise from the file's own length unit.
						FormatType format = DataModelHelper.GetProperty<FormatType>(CurrentContext.AsQueryContext, externalLoadFileDataProperty, "FormatType");
						string unit;
						if (format == FormatType.ANSYSAXDT)
						{
							unit = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, columnData, "Unit");
						}
						else if (HasMaster(externalLoadFileDataProperty))
						{
							unit = GetMasterLenghtUnit(externalLoadFileDataProperty);
						}
						else
						{
							unit = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, externalLoadFileDataProperty, "LengthUnit");
						}

						cell = new TableCellInfo(unit, true);
					}
					break;
				case "Y Coordinate":
					{
						CoordinateSystemType coordSystem = DataModelHelper.GetProperty<CoordinateSystemType>(CurrentContext.AsQueryContext, externalLoadFileDataProperty, "CoordinateSystemType");
						// In a polar system the Y column holds an angle, so it gets an editable
						// angle unit rather than the read-only length unit.
						if (coordSystem == CoordinateSystemType.Polar)
						{
							cell = CreateUnitCell("Angle", false, columnData, true);// false : not readonly, true : ignore global unit display switch
						}
						else
						{
							FormatType format = DataModelHelper.GetProperty<FormatType>(CurrentContext.AsQueryContext, externalLoadFileDataProperty, "FormatType");
							string unit;
							if (format == FormatType.ANSYSAXDT)
							{
								unit = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, columnData, "Unit");
							}
							else if (HasMaster(externalLoadFileDataProperty))
							{
								unit = GetMasterLenghtUnit(externalLoadFileDataProperty);
							}
							else
							{
								unit = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, externalLoadFileDataProperty, "LengthUnit");
							}

							cell = new TableCellInfo(unit, true);
						}
					}
					break;
				case "Strain":
					cell = new TableCellInfo(string.Empty, true)
					{
						Tag = columnData
					};
					break;

				case "Temperature":
					cell = CreateUnitCell("Temperature", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Pressure":
					cell = CreateUnitCell("Pressure", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Heat Transfer Coefficient":
					cell = CreateUnitCell("Heat Transfer Coefficient", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Displacement":
					cell = CreateUnitCell("Length", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Thickness":
					cell = CreateUnitCell("Length", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Heat Flux":
					cell = CreateUnitCell("Heat Flux", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Heat Generation":
					cell = CreateUnitCell("Heat Generation", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Heat Rate":
					cell = CreateUnitCell("Heat Rate", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Unknown":
					cell = new TableCellInfo("Unknown", true);
					break;

				case "Force":
					cell = CreateUnitCell("Force", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Velocity":
					cell = CreateUnitCell("Velocity", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Stress":
					cell = CreateUnitCell("Stress", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				case "Body Force Density":
					// Body force density is shown with the unit of the "Specific Weight" quantity.
					cell = CreateUnitCell("Specific Weight", false, columnData, true);// false : not readonly, true : ignore global unit display switch
					break;

				// Any other type is treated as a quantity name. Field variable types are first
				// mapped to their quantity type, and any failure is traced and rethrown as an
				// ArgumentException.
				default:
					try
					{
						string quantityType = dataType;
						if (FieldVariableDataHelper.IsFieldVariableDataType(dataType))
						{
							quantityType = FieldVariableDataHelper.GetFieldVariableQuantityType(dataType);
						}

						cell = CreateUnitCell(quantityType, false, columnData, true);// false : not readonly, true : ignore global unit display switch
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(e.ToString());
						throw new ArgumentException("Invalid ColumnData Data Type");
					}
					break;
			}

			return cell;
		}

		/// <summary>
		/// The identifier is editable only for physical quantity types and field variable types.
		/// Coordinates show their identifier read-only, and IDs, unused and unknown columns show an
		/// empty read-only cell.
		/// </summary>
		private static TableCellInfo PopulateDataIdentiferCell(DataReference columnData, string dataType)
		{
			TableCellInfo cell;
			string identifier = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, columnData, "Identifier");

			switch (dataType)
			{
				case "Unknown":
				case "Not Used":
				case "Node ID":
				case "Element ID":
					cell = new TableCellInfo(string.Empty, true);
					break;

				case "Z Coordinate":
				case "Y Coordinate":
				case "X Coordinate":
					cell = new TableCellInfo(identifier, true);
					break;

				case "Thickness":
				case "Displacement":
				case "Heat Transfer Coefficient":
				case "Pressure":
				case "Temperature":
				case "Heat Flux":
				case "Heat Generation":
				case "Heat Rate":
				case "Force":
				case "Velocity":
				case "Stress":
				case "Strain":
				case "Body Force Density":
					cell = new TableCellInfo(identifier, false);
					break;

				default:
					try
					{
						cell = new TableCellInfo(identifier, false);
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(e.ToString());
						throw new ArgumentException("Invalid DataType");
					}
					break;
			}

			cell.Tag = columnData;
			return cell;
		}

		/// <summary>
		/// Joins the file identifier and the column identifier with a colon. For example, "F1" and
		/// "Temp" give "F1:Temp", and an empty column identifier leaves just "F1".
		/// </summary>
		private static TableCellInfo PopulateCombinedIdentifierCell(DataReference columnData, DataReference externalLoadFileDataProperty)
		{
			string identifier = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, columnData, "Identifier");
			string fileId = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, externalLoadFileDataProperty, "FileIdentifier");
			if (!string.IsNullOrEmpty(identifier))
			{
				fileId = fileId + ":" + identifier;
			}

			return new TableCellInfo(fileId, true);
		}

		/// <summary>
		/// The displayed unit is the column's stored unit when it has one, and otherwise the
		/// unit-system default for the quantity type. If the column also holds a unit read from the
		/// file that is valid for that quantity, it is passed along as an extra choice.
		/// </summary>
		private static TableCellInfo CreateUnitCell(string quantityType, bool isReadOnly, DataReference columnData, bool ignoreUnitDisplaySetting)
		{
			string unit = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, columnData, "Unit");
			string displayUnit = unit;

			if (string.IsNullOrEmpty(unit))
			{
				displayUnit = Melmedex.ExternalLoad.Core.Addin.GetUnitForUnitSystem(quantityType, null);
			}

			// The variable is reused here: from this point, unit holds the file-supplied unit,
			// while displayUnit keeps the value chosen above.
			unit = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, columnData, "UnknownFileUnit");
			TableCellInfo cell;
			if (string.IsNullOrEmpty(unit) == false && AXDTFormatHelper.IsUnitValidForQuantityType(quantityType, unit))
			{
				var units = new List<string>();
				units.Add(unit);
				cell = CreateUnitCell(quantityType, displayUnit, isReadOnly, ignoreUnitDisplaySetting, units);
			}
			else
			{
				cell = CreateUnitCell(quantityType, displayUnit, isReadOnly, ignoreUnitDisplaySetting);
			}

			cell.Tag = columnData;

			return cell;
		}

		/// <summary>
		/// Follows the file data's File reference to its Location and checks that path on disk. It
		/// returns false for a null entity or a missing reference.
		/// </summary>
		private static bool FileExist(DataReference externalLoadFileData)
		{
			if (externalLoadFileData == null)
			{
				return false;
			}

			var fileRef = DataModelHelper.GetProperty<DataReference>(CurrentContext.AsQueryContext, externalLoadFileData, "File");
			if (fileRef != null)
			{
				string file = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, fileRef, "Location");
				if (System.IO.File.Exists(file))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// When a row's source file cannot be found on disk, each cell in that row loses its
		/// default, becomes read-only and is greyed. Cells of existing files keep the access their
		/// builder gave them.
		/// </summary>
		private static void SetReadOnlyState(TableCellInfo info, RowHelper helper)
		{
			if (helper == null)
			{
				return;
			}

			if (FileExist(helper.FileData))
			{
				return;
			}

			info.Spec.Default = null;
			info.Spec.Access = SpecAccess.Read;
			info.BackColor = TableView.ReadOnlyCellColor;
		}

		/// <summary>
		/// Looks up the external load data in the same container as the file property and reports
		/// whether any of its files is flagged as master.
		/// </summary>
		private static bool HasMaster(DataReference externalLoadFileDataProperty)
		{
			var context = CurrentContext.AsQueryContext;
			DataContainerReference container = externalLoadFileDataProperty.Container;

			var externalLoadData = Melmedex.ExternalLoad.Core.Addin.GetExternalLoadDataReferenceFromContainerByType("ExternalLoadData", context, container);
			List<DataReference> listExternalLoadFileData = DataModelHelper.GetProperty<List<DataReference>>(CurrentContext.AsQueryContext, externalLoadData, "FilesData");
			return listExternalLoadFileData.Select(fileDataRef => DataModelHelper.GetProperty<bool>(context, fileDataRef, "Master")).Any(master => master);
		}

		/// <summary>
		/// Returns the length unit of the first file flagged as master in the same container, and
		/// an empty string when none is flagged.
		/// </summary>
		private static string GetMasterLenghtUnit(DataReference externalLoadFileDataProperty)
		{
			var context = CurrentContext.AsQueryContext;
			DataContainerReference container = externalLoadFileDataProperty.Container;
			var externalLoadData = Melmedex.ExternalLoad.Core.Addin.GetExternalLoadDataReferenceFromContainerByType("ExternalLoadData", context, container);
			List<DataReference> listExternalLoadFileData = DataModelHelper.GetProperty<List<DataReference>>(CurrentContext.AsQueryContext, externalLoadData, "FilesData");

			foreach (var fileData in listExternalLoadFileData)
			{
				var isMaster = DataModelHelper.GetProperty<bool>(context, fileData, "Master");
				if (isMaster)
				{
					var fileDataProperty = DataModelHelper.GetProperty<DataReference>(context, fileData, "FileDataProperty");
					var lengthUnit = DataModelHelper.GetProperty<string>(context, fileDataProperty, "LengthUnit");
					return lengthUnit;
				}
			}

			return string.Empty;
		}

		private static bool IsDataIdentifierUnique(string dataIdentifier, DataReference fileDataProperty)
		{
			var listColumnData = DataModelHelper.GetProperty<List<DataReference>>(CurrentContext.AsQueryContext, fileDataProperty, "ColumnsData");
			foreach (var columnData in listColumnData)
			{
				var identifier = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, columnData, "Identifier");
				if (identifier.Equals(dataIdentifier, System.StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Walks the selected files in list order, numbering their filtered column entries
		/// consecutively from 1. With file A holding 3 entries and file B holding 2, rows 1 to 3
		/// map to A[0] to A[2], row 4 to B[0], row 5 to B[1], and row 6 returns null.
		/// </summary>
		private RowHelper GetRowHelper(int rowIndex, int columnIndex)
		{
			if (rowIndex <= 0)
			{
				return null;
			}

			int currentRowIndex = 1;

			var context = CurrentContext.AsQueryContext;

			foreach (var externalLoadFileData in this.listExternalLoadFileData)
			{
				DataReference fileDataProperty = DataModelHelper.GetProperty<DataReference>(context, externalLoadFileData, "FileDataProperty");
				var listColumnData = DataModelHelper.GetProperty<List<DataReference>>(context, fileDataProperty, "ColumnsData");
				if (listColumnData == null || listColumnData.Count == 0)
				{
					continue;
				}

				FormatType format;
				string sectionName;
				List<DataReference> listFilteredColumnData;

				format = DataModelHelper.GetProperty<FormatType>(context, fileDataProperty, "FormatType");
				// AXDT files keep columns for several sections. Only those of the file's current
				// section are counted, matching the count GetRowsCount adds for that file.
				if (format == FormatType.ANSYSAXDT)
				{
					sectionName = DataModelHelper.GetProperty<string>(context, fileDataProperty, "SectionName");
					listFilteredColumnData = ColumnsDataHelper.GetColumnsData(listColumnData, sectionName);
				}
				else
				{
					listFilteredColumnData = listColumnData;
				}

				// Files with no entries in the current section add no rows and are skipped without
				// moving the row counter.
				if (listFilteredColumnData.Count == 0)
					continue;

				if (currentRowIndex == rowIndex)
				{
					var helper = new RowHelper()
					{
						FileData = externalLoadFileData,
						FileDataProperty = fileDataProperty,
						ColumnData = listFilteredColumnData[0],
						ColumnDataIndex = 0,
						RowIndex = rowIndex,
						ColumnIndex = columnIndex
					};

					return helper;
				}
				else if ((currentRowIndex + listFilteredColumnData.Count) > rowIndex)
				{
					var helper = new RowHelper()
					{
						FileData = externalLoadFileData,
						FileDataProperty = fileDataProperty,
						ColumnData = listFilteredColumnData[rowIndex - currentRowIndex],
						ColumnDataIndex = rowIndex - currentRowIndex,
						RowIndex = rowIndex,
						ColumnIndex = columnIndex
					};

					return helper;
				}
				else
				{
					currentRowIndex = currentRowIndex + listFilteredColumnData.Count;
				}
			}

			return null;
		}

		/// <summary>
		/// Sums the entries that GetRowHelper can address: all column data for ordinary files, and
		/// only the current section's columns for AXDT files. Files with no column list add
		/// nothing.
		/// </summary>
		private int GetRowsCount()
		{
			int count = 0;
			var context = CurrentContext.AsQueryContext;

			foreach (var fileDataProperty in this.listExternalLoadFileDataProperty)
			{
				FormatType format = DataModelHelper.GetProperty<FormatType>(context, fileDataProperty, "FormatType");
				var listColumnData = DataModelHelper.GetProperty<List<DataReference>>(context, fileDataProperty, "ColumnsData");

				if (listColumnData != null)
				{
					if (format == FormatType.ANSYSAXDT)
					{
						string sectionName = DataModelHelper.GetProperty<string>(context, fileDataProperty, "SectionName");
						count += ColumnsDataHelper.GetColumnsDataCount(listColumnData, sectionName);
					}
					else
					{
						count += listColumnData.Count;
					}
				}
			}

			return count;
		}

		#endregion Private

		#region FrameworkEvent

		/// <summary>
		/// Reacts only to changes of file property, file data or column data entities. The listed
		/// properties affect titles or cell contents, and any of them retitles and redraws the
		/// grid, whether or not the entity belongs to the current selection.
		/// </summary>
		private void InstanceEntityModified(object sender, FrameworkEventArgs e)
		{
			DataReference entity = e.EventInformation.GetData("Entity") as DataReference;
			if (entity == null)
				return;

			if (entity.Type != "ExternalLoadFileDataProperty" &&
				entity.Type != "ExternalLoadFileData" &&
				entity.Type != "ExternalLoadColumnData")
			{
				return;
			}

			// Assumes the event always carries a Properties collection alongside the entity.
			ReadOnlyCollection<string> changedProperties = (ReadOnlyCollection<string>)e.EventInformation.GetData("Properties");

			bool updateTitle = false;
			switch (entity.Type)
			{
				case "ExternalLoadFileDataProperty":
					if (changedProperties.Contains("FormatString") ||
						changedProperties.Contains("Dimensions"))
					{
						updateTitle = true;
					}
					else if (changedProperties.Contains("LengthUnit") ||
						changedProperties.Contains("CoordinateSystemType"))
					{
						updateTitle = true;
					}
					else if (changedProperties.Contains("FileIdentifier"))
					{
						updateTitle = true;
					}
					else if (changedProperties.Contains("StartImportAtLine") ||
							changedProperties.Contains("FormatType") ||
							changedProperties.Contains("DelimiterType") ||
							changedProperties.Contains("DelimiterCharacter"))
					{
						updateTitle = true;
					}
					else if (changedProperties.Contains("SectionName"))
					{
						updateTitle = true;
					}
					else if (changedProperties.Contains("MaterialFieldData"))
					{
						updateTitle = true;
					}
					break;

				case "ExternalLoadFileData":
					if (changedProperties.Contains("File"))
						updateTitle = true;
					break;

				case "ExternalLoadColumnData":
					if (changedProperties.Contains("DataType") ||
						changedProperties.Contains("Unit"))
					{
						updateTitle = true;
					}
					break;

				default:
					break;
			}

			if (false == updateTitle)
				return;

			// When the stored view is not a TabularView, the cast yields null and UpdateTitle
			// returns at once, but the refresh below still runs.
			this.UpdateTitle(this.tableView as TabularView);

			this.TriggerUpdate();
		}

		/// <summary>
		/// Each selected-file list is passed to the add-in together with the entity type it holds.
		/// Afterwards the title is recomputed and the grid refreshed every time, whatever was
		/// deleted.
		/// </summary>
		private void InstanceEntitiesDeleted(object sender, FrameworkEventArgs e)
		{
			Addin.ResetArgumentForEntityDeleted(e, "ExternalLoadFileData", this.listExternalLoadFileData);
			Addin.ResetArgumentForEntityDeleted(e, "ExternalLoadFileDataProperty", this.listExternalLoadFileDataProperty);

			this.UpdateTitle(this.tableView as TabularView);

			this.TriggerUpdate();
		}

		#endregion FrameworkEvent
	}
}
