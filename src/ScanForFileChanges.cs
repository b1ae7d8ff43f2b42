using System.Collections.Generic;
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.ExternalLoad.Core.Commands;
using Melmedex.UI;
using Melmedex.UI.Attributes;
using Melmedex.UI.Interfaces;

namespace Melmedex.ExternalLoad.GUI
{

    [GuiOperation(
       "Scan for File Changes",
       ImageName = "external_load",
       AllowNestedOperations = true)]
    [ContextMenuEntry(Priority = Common.ContextMenuItems.ScanForFileChanges, IsDefault = false)]
    [Visibility((AttributeOptions)21)]
    public class ScanForFileChanges : IGuiOperation, IGuiOperationContainer
    {

        /// <summary>
        /// Scans the linked files of the external load data container for changes.
        /// </summary>
        /// <param name="context"></param>
        public void Invoke(GuiOperationContext context)
        {
            var dataContainer = GUIFilters.GetExternalLoadDataContainer(context.View);
            // Blocks until the core scan command completes; the same static container lookup as
            // the visibility callback supplies the target.
            Melmedex.ExternalLoad.Core.Commands.ScanForFileChanges.InvokeAndWait(context.CommandContext,dataContainer);

        }

        /// <summary>
        /// Checks if there is a dataReference with the "ExternalLoadData".
        /// If such a data reference exists and has linked files, appears in the context menu.
        /// </summary>
        public void GuiItemCallBack(GuiInformationContext context)
        {
            //Turn off initially
            context.Visible = false;

            // Both checks must pass: an external-load setup selected and the schematic view
            // active; otherwise the entry stays hidden from the false default set above.
            var isValidContext = GUIFilters.IsExternalLoadSetupSelected(context.View) && GUIFilters.IsSchematicView(context.View);

            if (!isValidContext)
            {
               
                return;
            }
            // Every data-model lookup below reads through this same query context.
            var current_context = CurrentContext.AsQueryContext;

            // Get a data external load data container
            var dataContainer = GUIFilters.GetExternalLoadDataContainer(context.View);
            // With no data container there is no data reference to look up, so the entry stays
            // hidden.
            if (dataContainer == null)
            {
                return;
            }
            // Get the data reference of the files
            var dataReference = GUIFilters.GetExternalLoadDataReference("ExternalLoadData", current_context, dataContainer);

            if (dataReference == null)
            {
                return;
            }

            //Check if the data reference has any files
            var linkedFiles = DataModelHelper.GetProperty<List<DataReference>>(current_context, dataReference, "FilesData");

            // A null property and an empty list are treated alike: either way there is nothing to
            // scan, so the entry stays hidden.
            if (linkedFiles == null || linkedFiles.Count == 0)
            {
                return;
            }

            //Only when linked files exist, the operation is visible.
            context.Visible = true;
        }

    }
}
