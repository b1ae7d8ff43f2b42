/*
 * Serves as the base for helpers that set the title and icon of workspace tabs shown for
 * containers of one type, fixed by a subclass through containerType and image. The
 * single-container UpdateTabTitle finds the container's tab in the "TabContext" view by owner and
 * source. It flags the tab to hide its coordinate and be left out of automatic renaming, then sets
 * a title built from the container's single component: the display text of that component's
 * system, prefixed with the system's column label on the schematic. The workspace overload repeats
 * this for each container of the helper's type in the current project.
 */
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.ProjectSchematic;
using Melmedex.ProjectSchematic.Queries;
using Melmedex.ProjectSchematic.View;
using Melmedex.UI;
using Melmedex.UI.Views;
using Melmedex.UI.Workspaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Melmedex.ExternalLoad.GUI.Common
{
    #region Abstract Base Class

    /// <summary>
    /// This base class CANNOT be directly used 
    /// </summary>
    public abstract class TabHelper
    {

        /// <summary>
        /// Tabs match only when both their owner string and the container's type equal this value.
        /// </summary>
        protected string containerType;
        protected string defaultTabName;
        /// <summary>
        /// Key into Addin.Images for the tab icon.
        /// </summary>
        protected string image;

        /// <summary>
        /// Updates every Excitaion Setup tab title
        /// </summary>
        /// <param name="workspace">The Workspace</param>
        public void UpdateTabTitle(Workspace workspace)
        {
            if( workspace == null )
            {
                return;
            }
            TabContextView tabContextView = (TabContextView)workspace.GetView( "TabContext" );

            if( tabContextView == null )
            {
                return;
            }

            var project = CurrentContext.AsQueryContext.Project;
            // Containers come from the current context's project, not from the workspace; each
            // match goes to the single-container overload, which repeats the view checks.
            foreach( var container in project.GetContainers() )
            {
                if( container.Type == this.containerType )
                {
                    UpdateTabTitle( workspace, container );
                }
            }
        }

        public TabContext FindTab( Workspace workspace, DataContainerReference containerReference )
        {
            // A container of another type can't match, so the tab list isn't searched.
            if( containerReference.Type != this.containerType )
            {
                return null;
            }

            TabContextView tabContextView = (TabContextView)workspace.GetView( "TabContext" );
            if( tabContextView != null )
            {
                foreach( var tab in tabContextView.Tabs )
                {
                    // Owner and Source are read with as, so a tab whose owner isn't a string or
                    // whose source isn't a container reference is skipped; the first tab with the
                    // same container is returned, otherwise null.
                    string owner = tab.Owner as string;
                    if( owner == this.containerType )
                    {
                        DataContainerReference sourceContainer = tab.Source as DataContainerReference;
                        if( sourceContainer == containerReference )
                        {
                            return tab;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Updates the tab title (for given container) with a new title
        /// </summary>
        /// <param name="workspace">Worksapce</param>
        /// <param name="containerReference">Data container reference</param>
        public void UpdateTabTitle( Workspace workspace, DataContainerReference containerReference )
        {
            if( workspace == null )
            {
                return;
            }

            TabContextView tabContextView = (TabContextView)workspace.GetView( "TabContext" );
            if( tabContextView == null )
            {
                return;
            }

            TabContext tabContext = FindTab( workspace, containerReference );
            if( tabContext == null )
            {
                return;
            }

            IQueryContext queryContext = CurrentContext.AsQueryContext;
            if( queryContext == null )
            {
                return;
            }

            ProjectSchematicView projectSchematicView = (ProjectSchematicView)workspace.GetView( "ProjectSchematic" );
            if( projectSchematicView == null )
            {
                return;
            }

            // Applied before the title is built, so these flags are set even when the title comes
            // out empty.
            tabContext.ShowCoordinate = false;
            tabContext["TabContext.ExcludeFromAutoRename"] = true;

            // An empty title is still passed to UpdateTab.
            string title = GetTabTitle( containerReference, projectSchematicView, queryContext );
            Melmedex.UI.Toolkit.Image icon = Addin.Images[this.image];

            tabContextView.UpdateTab( tabContext, title, null, icon );
        }

        private static string GetTabTitle( DataContainerReference containerRef, View projectSchematicView,
            IQueryContext context )
        {
            // Only a container with exactly one component gets a title; zero or several
            // components, a null component, or a component without a system give an empty string.
            ReadOnlyCollection<DataReference> components =
                GetComponentsForContainerQuery.InvokeAndWait( context, containerRef, includeAllComponents: false );
            if( components.Count == 1 )
            {
                DataReference component = components[ 0 ];
                if( component != null )
                {
                    DataReference system = GetSystemForComponentQuery.InvokeAndWait( component );
                    if( system != null )
                    {
                        return BuildNameWithCoordinate( projectSchematicView, system );
                    }
                }
            }
            return string.Empty;
        }

        private static string BuildNameWithCoordinate( View projectSchematicView, DataReference systemReference )
        {
            if( projectSchematicView == null )
            {
                return string.Empty;
            }

            string name = DataModelHelper.GetProperty<string>( CurrentContext.AsQueryContext, systemReference,
                "DisplayText" );

            List<Coordinate> coordinates;
            // Uses the column of the system's first schematic coordinate: e.g. a column label "B"
            // and display text "Static" give "B:Static"; with no coordinate entry the display text
            // is returned alone.
            if( projectSchematicView.CoordinateMap.TryGetValue( systemReference, out coordinates )
                && coordinates.Count > 0 )
            {
                String columnLabel = IDManager.GetAlphabeticLabelFromIndex( coordinates[ 0 ].Column );
                // Invariant culture keeps the "label:name" form independent of the user's locale.
                name = string.Format( CultureInfo.InvariantCulture, "{0}:{1}", columnLabel, name );
            }

            return name;
        }

    }
    #endregion
}
