/*
 * A GUI operation that writes one unit string to the Unit property of each selected row's column
 * data. It issues one SetEntityPropertyCommand per row, in list order.
 */
#region using

using System.Collections.Generic;
using Melmedex.ExternalLoad.GUI.DynamicGuiOperations;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.Units.Commands;
using Melmedex.UI;

#endregion

namespace Melmedex.ExternalLoad.GUI
{
    class SetUnitOperation : DynamicGuiOperation
    {
        #region Fields

        private readonly List<DataSpecificationModel.RowHelper> selectedItems;

        private readonly string unit;

        #endregion

        #region Constructor

        public SetUnitOperation(List<DataSpecificationModel.RowHelper> selectedItems, string unit)
        {
            // Keeps the caller's list reference rather than a copy, so Invoke works on the list as
            // it is when it runs. An empty list issues no commands.
            this.selectedItems = selectedItems;
            this.unit = unit;
        }

        public override void Invoke(GuiOperationContext context)
        {
            foreach (var dataSpecification in selectedItems)
            {
                Melmedex.Core.Commands.Standard.SetEntityPropertyCommand.InvokeAndWait(CurrentContext.AsCommandContext, dataSpecification.ColumnData, "Unit", unit);
            }
        }

        #endregion           
    }
}
