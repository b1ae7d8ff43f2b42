/*
 * Provides static helpers that decide, from a view's workspace, whether a menu item applies and
 * which data it acts on. Lookups go through the workspace's "ProjectSchematic" view:
 * GetDataContainer takes the single container selected there and returns it only if the project
 * reports the requested type, and the external model and external load wrappers fix that type.
 * GetExternalModelData and GetExternalLoadData chain this with GetExternalDataReference, which
 * returns the first data reference of a named type in the container. GuiItemContextCheckForData
 * enables or hides an item from the ModelTreeTag selection of the current view.
 */
using System;
using System.Linq;
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Locale;
using Melmedex.ExternaModel.GUI;
using Melmedex.UI;
using Melmedex.UI.Views;
using Melmedex.UI.Workspaces;
using Melmedex.Utilities;
using Melmedex.Utilities.Debug;

namespace Melmedex.ExternalLoad.GUI.Common
{
    /// <summary>
    /// This class provides helper functions for GUI class filtering based on the select view. 
    /// Note: This class is used extensively by the Excitation Setup component GUI. (Melmedex.ExternalLoad.GUI) 
    /// </summary>
    static internal class GuiFilters
    {
        /// <summary>
        /// Name of the schematic view; the container checks read the selection from that view
        /// rather than from the view passed in.
        /// </summary>
        internal const string ProjectSchematicName = "ProjectSchematic";

        internal const string DataName = "Data";

        #region External load Gui filters
        /// <summary>
        /// Checks if the View is for Excitation Setup GUI
        /// </summary>
        public static bool IsExternalModelSetupSelected( View view )
        {
            // A null view, or one with no workspace, counts as not selected instead of throwing.
            if( view == null || view.Workspace == null )
            {
                return false;
            }

            View projectSchematicView = view.Workspace.GetView( ProjectSchematicName, true );
            if( projectSchematicView == null )
            {
                return false;
            }
            // True exactly when the schematic's single selection is an external model setup
            // container.
            return GetExternalModelDataContainer( view ) == null ? false : true;
        }

        /// <summary>
        /// Checks if the View is the project schematic view
        /// </summary>
        public static bool IsSchematicView( View view )
        {
            // Unlike IsExternalModelSetupSelected, a null view here is a caller error and throws.
            if( view == null )
            {
                throw new ArgumentException( "Parameter cannot be null", "view" );
            }

            if( view.Workspace == null )
            {
                return false;
            }

            View projectSchematicView = view.Workspace.GetView( ProjectSchematicName, true );

            // Reference comparison: true only for the schematic view instance itself; a workspace
            // without that view gives null and so false.
            return projectSchematicView == view;
        }

        /// <summary>
        /// The given view only supplies the workspace and project; the selection comes from the
        /// schematic. Returns null when the workspace, the schematic view or a single selection is
        /// missing, or when the selected container's type differs, e.g. a selected
        /// ExternalLoadSetup container gives null when ExternalModelSetup is asked for.
        /// </summary>
        private static DataContainerReference GetDataContainer( View view, string type )
        {
            if( view == null )
            {
                throw new ArgumentException( "Parameter cannot be null", "view" );
            }
            Workspace workspace = view.Workspace;
            IReadDataModel project = view.Project;
            if( workspace == null )
            {
                return null;
            }
            View projectSchematicView = workspace.GetView( ProjectSchematicName, true );
            if( projectSchematicView == null )
            {
                return null;
            }
            DataContainerReference container = projectSchematicView.GetSingleUISelection<DataContainerReference>();
            if( container == null )
            {
                return null;
            }
            // The type comes from the project, not from the reference, and is compared by exact
            // string equality.
            if( project.GetContainerType( container ) != type )
            {
                return null;
            }
            return container;
        }

        internal static DataContainerReference GetExternalModelDataContainer( View view )
        {
            return GetDataContainer( view, "Melmedex.ExternalLoad.Core.Addin:ExternalModelSetup" );
        }

        internal static DataContainerReference GetExternalLoadDataContainer( View view )
        {
            return GetDataContainer( view, "Melmedex.ExternalLoad.Core.Addin:ExternalLoadSetup" );
        }

        internal static DataReference GetExternalModelDataReference( IQueryContext context, DataContainerReference container )
        {
            return GetExternalDataReference( "ExternalModelData", context, container );
        }

        internal static DataReference GetExternalLoadDataReference( IQueryContext context, DataContainerReference container )
        {
            return GetExternalDataReference( "ExternalLoadData", context, container );
        }

        /// <summary>
        /// Returns the first reference of the given data type in the container, or null when there
        /// is none; further references of that type are ignored.
        /// </summary>
        private static DataReference GetExternalDataReference( string type, IQueryContext context, DataContainerReference container )
        {
            var externalData = ProjectSchematicHelper.GetDataReferencesByType( context, container, type );
            if( ListOperations.IsEmpty( externalData ) )
            {
                return null;
            }

            return ListOperations.First( externalData );
        }
        #endregion

        #region External Model Gui Filters

        internal static void GuiItemContextCheckForData( GuiInformationContext context )
        {
            UISelection<ModelTreeTag> selection = context.View.GetSelection<ModelTreeTag>();
            if( selection != null )
            {
                var items = selection.Items;
                // A non-empty selection always shows the item; an absent or empty selection hides
                // and disables it.
                if( items.Count > 0 )
                {
                    // Any null tag, or any tag without FileData, disables the item while still
                    // showing it.
                    var results = items.Where( tag => tag == null || tag.FileData == null );

                        if( results.Any() )
                    {
                        context.Enabled = false;
                        context.Visible = true;
                        return;
                    }

                    context.Enabled = true;
                    context.Visible = true;
                    return;
                }
            }
            context.Enabled = false;
            context.Visible = false;
        }
        #endregion

        internal static DataReference GetExternalModelData( GuiOperationContext context )
        {
            // Expects context.View and its Workspace to be set; neither is checked here.
            View view = context.View.Workspace.GetView( ProjectSchematicName, true );
            if( view == null )
            {
                return null;
            }

            // Passing the schematic view itself gives GetDataContainer both the workspace and the
            // selection source.
            DataContainerReference container = GetExternalModelDataContainer( view );
            return GetExternalModelDataReference( context.CommandContext, container );
        }

        /// <summary>
        /// Same lookup as GetExternalModelData, but for the external load container and its
        /// "ExternalLoadData" reference.
        /// </summary>
        internal static DataReference GetExternalLoadData( GuiOperationContext context )
        {
            View view = context.View.Workspace.GetView( ProjectSchematicName, true );
            if( view == null )
            {
                return null;
            }

            DataContainerReference container = GetExternalLoadDataContainer( view );
            return GetExternalLoadDataReference( context.CommandContext, container );
        }

    }
}
