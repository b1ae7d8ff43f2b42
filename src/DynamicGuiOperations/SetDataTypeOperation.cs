/*
 * A GUI operation that applies one data type string to every selected data-specification row. It
 * issues one SetColumnDataType call per row, in list order, passing that row's file data property
 * and column data.
 */
using System.Collections.Generic;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.ExternalLoad.Core.Commands;
using Melmedex.UI;

namespace Melmedex.ExternalLoad.GUI.DynamicGuiOperations
{
    internal class SetDataTypeOperation : DynamicGuiOperation
    {
        #region Fields

        private readonly List<DataSpecificationModel.RowHelper> selectedItems;
        private readonly string dataType;

        #endregion

        #region Constructor

        public SetDataTypeOperation(List<DataSpecificationModel.RowHelper> selectedItems, string dataType)
        {
            // Stores the caller's list reference rather than a copy, so any rows added or removed
            // before Invoke runs are included.
            this.selectedItems = selectedItems;
            this.dataType = dataType;
        }

        public override void Invoke(GuiOperationContext context)
        {
            foreach (var row in selectedItems)
            {
                SetColumnDataType.InvokeAndWait(CurrentContext.AsCommandContext, row.FileDataProperty, row.ColumnData, dataType);
            }
        }


        #endregion
    }
}
