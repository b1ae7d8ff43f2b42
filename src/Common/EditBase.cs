/*
 * Provides the shared base for edit operations. ActivateLayout creates the workpage named for the
 * container's type, activates it with the container as its source, and then calls the subclass's
 * UpdateTabTitle to title the tab shown for that container.
 */
using System;
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Addins.Infrastructure.Templates.ContainerTemplate;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel._Attributes;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.UI;
using Melmedex.UI.Attributes;
using Melmedex.UI.Interfaces;
using Melmedex.UI.Views;
using Melmedex.UI.Workspaces;

namespace Melmedex.ExternalLoad.GUI.Common
{
    public abstract class EditBase
    {
        public string ContainerType = string.Empty;

        public void ActivateLayout( GuiOperationContext context, DataContainerReference container )
        {
            Workspace workspace = context.Workspace;
            // The name depends only on the container type, so every container of one type maps to
            // the same workpage name.
            string workpageName = Addin.GetWorkpageName( container.Type );
            Addin.CreateWorkpage( workspace, workpageName );
            Workspace.ActivateWorkpage( workspace, workpageName, container, container.Type );
            // Called after activation so that the tab for this container can be found by its
            // source and retitled.
            UpdateTabTitle( workspace, container );
        }

        public abstract void UpdateTabTitle( Workspace workspace, DataContainerReference container );

    }
}
