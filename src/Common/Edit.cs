/*
 * Offers an "Edit..." operation in the menus and the context menu that opens the workpage for the
 * external model setup container selected on the project schematic. GuiItemCallBack shows the item
 * only when such a container is selected and the view is the schematic itself. Invoke looks the
 * container up again and passes it to the base class's ActivateLayout, which calls back into
 * UpdateTabTitle to title the tab.
 */
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.UI;
using Melmedex.UI.Attributes;
using Melmedex.UI.Interfaces;
using Melmedex.UI.Workspaces;
using Melmedex.Utilities.Debug;

namespace Melmedex.ExternalLoad.GUI.Common
{
    /// <summary>
    /// GUI Operations for Edit context menu item for component
    /// </summary>
    [VisibilityAttribute( AttributeOptions.InGuiMenu | AttributeOptions.InContextMenu )]
    [GuiOperation( "Edit...", ImageName = "setup", AllowNestedOperations = true )]
    [ContextMenuEntry( Priority = ContextMenuItems.Edit, IsDefault = true )]
    public class Edit : EditBase, IGuiOperation, IGuiOperationContainer
    {
        public void Invoke( GuiOperationContext context )
        {
            ContainerType = "Melmedex.ExternalLoad.Core.Addin:ExternalModelSetup";
            // Yields null unless the schematic's single selection is a container of the external
            // model setup type.
            DataContainerReference container = GuiFilters.GetExternalModelDataContainer( context.View );

            ActivateLayout( context, container );
        }

        public void GuiItemCallBack( GuiInformationContext context )
        {
            context.Visible = false;
            bool externalModelSetupSelected = GuiFilters.IsExternalModelSetupSelected( context.View );
            // Because && short-circuits, IsSchematicView, which throws on a null view, runs only
            // after the first check passes, and that check is false for a null view.
            if ( ( externalModelSetupSelected && GuiFilters.IsSchematicView( context.View ) ) == false )
            {
                return;
            }
            context.Visible = true;
        }

        /// <summary>
        /// The ExternalModelTabHelper matches only tabs owned by the external model setup type
        /// whose source is this container.
        /// </summary>
        public override void UpdateTabTitle( Workspace workspace, DataContainerReference container )
        {
            var tabHelper = new ExternalModelTabHelper();
            tabHelper.UpdateTabTitle( workspace, container );
        }
    }
}
