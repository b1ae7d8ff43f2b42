/*
 * Checks whether the current UI selection is an ExternalLoadSetup container in the project
 * schematic, and finds data inside such a container. IsExternalLoadSetupSelected and
 * GetExternalLoadDataContainer get the workspace view named ProjectSchematic, read its single
 * selected DataContainerReference, and accept it only when the project reports the
 * ExternalLoadSetup container type. GetExternalLoadDataReference then returns the first data
 * reference of a given type in a container, or null when there is none.
 */
using System;
using System.Collections.Generic;

using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.Domain;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Ipc;
using Melmedex.Core.Ipc.Commands;
using Melmedex.Addins.Api;

using Melmedex.UI.Toolkit;
using Melmedex.UI.Views;
using Melmedex.UI.Workspaces;

using Melmedex.ExternalLoad.Core;

using Melmedex.Utilities;

namespace Melmedex.ExternalLoad.GUI
{
    internal static class GUIFilters
    {
        #region Fields
        internal const string ProjectSchematicName = "ProjectSchematic"; // ProjectSchematicView.ViewName is readonly, so we hard code it.
        internal const string DataName = "Data"; // ContainerDataReference.InputData is readonly, so we hard code it.
        #endregion

        #region Check View
        /// <summary>
        /// A null view or workspace gives false instead of an exception. A missing schematic also
        /// gives false, both from the check below and from GetExternalLoadDataContainer.
        /// </summary>
        public static Boolean IsExternalLoadSetupSelected(View view)
        {
            if ((view == null) || (view.Workspace == null))
            {
                return false;
            }

            // Get the view by name (ProjectSchematicName)
            View projectSchematicView = view.Workspace.GetView(ProjectSchematicName);
            if (projectSchematicView == null)
            {
                return false;
            }

            // Get the data container reference
            DataContainerReference containerReference = GetExternalLoadDataContainer(view);
            return containerReference != null;
        }

        /// <summary>
        /// A null view throws, unlike in IsExternalLoadSetupSelected. A view with no workspace is
        /// simply not the schematic. The result is true only when the given view equals the
        /// workspace's schematic view.
        /// </summary>
        public static bool IsSchematicView(View view)
        {
            if (view == null)
            {
                throw new ArgumentException("Parameter cannot be null", "view");
            }

            if (view.Workspace == null)
            {
                return false;
            }

            // Get the view by name
            View projectSchematicView = view.Workspace.GetView(ProjectSchematicName);
            return (projectSchematicView == view);
        }

        internal static DataContainerReference GetExternalLoadDataContainer(View view)
        {
            if (view == null)
            {
                throw new ArgumentException("Parameter cannot be null", "view");
            }
            // Required for queries below
            Workspace workspace = view.Workspace;
            // The project is read before the workspace null check and is used only for the
            // container type test below.
            IReadDataModel project = view.Project;

            if (workspace == null)
            {
                return null;
            }

            // Get the view by name.
            View projectSchematicView = workspace.GetView(ProjectSchematicName);
            if (projectSchematicView == null)
            {
                return null;
            }

            // Get the data container reference
            DataContainerReference containerReference = projectSchematicView.GetSingleUISelection<DataContainerReference>();
            if (containerReference == null)
            {
                return null;
            }

            // Validate type
            if (project.GetContainerType(containerReference) != "Melmedex.ExternalLoad.Core.Addin:ExternalLoadSetup")
            {
                return null;
            }

            return containerReference;
        }

        internal static DataReference GetExternalLoadDataReference(string type, IQueryContext context, DataContainerReference container)
        {
            IEnumerable<DataReference> dataReferences = null;

            dataReferences = ProjectSchematicHelper.GetDataReferencesByType(context, container, type);

            // An empty result returns null, so callers must check for null. When several
            // references match, the first one in enumeration order is returned.
            if (ListOperations.IsEmpty<DataReference>(dataReferences)) { return null; }

            return ListOperations.First<DataReference>(dataReferences);
        }
        #endregion
    }
}
