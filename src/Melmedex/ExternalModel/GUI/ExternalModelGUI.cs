namespace Melmedex.ExternalModel.GUI
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using Melmedex.Addins.Infrastructure.StaticHelpers;
    using Melmedex.Core.Commands;
    using Melmedex.Core.DataModel;
    using Melmedex.Core.DataModel.ProjectSystem;
    using Melmedex.Core.Events;
    using Melmedex.ExternalLoad.GUI;
    using Melmedex.ProjectSchematic.Queries;
    using Melmedex.UI;
    using Melmedex.UI.Coordinates;
    using Melmedex.UI.Views;
    using Melmedex.UI.Workspaces;

    /// <summary>
    /// Does for the External Model workpage what Addin's StartEditing / EndEditing do for the External
    /// Data one: hooks the External Model outline and properties models to the "Data" and "Property"
    /// views while an External Model setup's tab is current.
    /// </summary>
    public class ExternalModelGUI : IEventObserver
    {
        private const string ModelSubLayout = "Melmedex.ExternalLoad.Core.Addin:ExternalModelSetup";

        /// <summary>
        /// Subscribes to the UI events; the event manager keeps the instance alive.
        /// </summary>
        public ExternalModelGUI()
        {
            UIManager.Instance.EventManager.Subscribe(this);
        }

        /// <summary>
        /// Every event goes through each handler, which checks the event name itself.
        /// </summary>
        public void Receive(IEvent eventInformation)
        {
            HandleActiveLayoutChangedEvent(eventInformation);
            HandleActiveTabContextChangedEvent(eventInformation);
            HandleWorkspaceAboutToCloseEvent(eventInformation);
        }

        /// <summary>
        /// Attaches the two models to the workspace once, reusing them on later calls, binds them to
        /// their views for the given setup container and starts their listening.
        /// </summary>
        internal static void StartEditing(View projectSchematicView, DataContainerReference container)
        {
            Workspace workspace = projectSchematicView.Workspace;

            FilesOutlineModel filesOutlineModel = workspace.GetCustomData<FilesOutlineModel>(string.Empty);
            if (filesOutlineModel == null)
            {
                filesOutlineModel = new FilesOutlineModel();
                workspace.AttachCustomData<FilesOutlineModel>(filesOutlineModel);
            }

            FilePropertiesModel filePropertyModel = workspace.GetCustomData<FilePropertiesModel>(string.Empty);
            if (filePropertyModel == null)
            {
                filePropertyModel = new FilePropertiesModel();
                workspace.AttachCustomData<FilePropertiesModel>(filePropertyModel);
            }

            filesOutlineModel.SetupContainerReference = container;

            DataView filesOutlineView = workspace.GetView("Data", true) as DataView;
            if (filesOutlineView != null)
            {
                if (filesOutlineView.TableModel != filesOutlineModel)
                {
                    filesOutlineView.TableModel = filesOutlineModel;
                }
                // The title is set on every start, since the same model serves every External Model tab.
                filesOutlineModel.Label = string.Format(CultureInfo.CurrentCulture, "Schematic {0} : {1}",
                    GetIdForContainer(projectSchematicView, container), GetSystemCaption(container));
                filesOutlineModel.TriggerUpdate();
            }

            TableView filePropertiesView = workspace.GetView("Property", true) as TableView;
            if (filePropertiesView != null)
            {
                if (filePropertiesView.TableModel != filePropertyModel)
                {
                    // The model receives its view before the view receives the model.
                    filePropertyModel.View = filePropertiesView;
                    filePropertiesView.TableModel = filePropertyModel;
                    filePropertiesView.ProcessGroups = true;
                }
                filePropertyModel.TriggerUpdate();
                filePropertyModel.UpdateTitle(filePropertiesView as PropertyView);
            }

            // Listening starts only after both models are bound to their views.
            filesOutlineModel.StartEventListening();
            filePropertyModel.StartEventListening();
        }

        /// <summary>
        /// Stops the models' listening and unhooks them from their views.
        /// </summary>
        internal static void EndEditing(Workspace workspace)
        {
            FilesOutlineModel filesOutlineModel = workspace.GetCustomData<FilesOutlineModel>(string.Empty);
            if (filesOutlineModel != null)
            {
                filesOutlineModel.StopEventListening();
                DataView filesOutlineView = workspace.GetView("Data", true) as DataView;
                if (filesOutlineView != null)
                {
                    filesOutlineView.UnhookViewModel(filesOutlineModel);
                }
            }

            FilePropertiesModel filePropertyModel = workspace.GetCustomData<FilePropertiesModel>(string.Empty);
            if (filePropertyModel != null)
            {
                filePropertyModel.StopEventListening();
                TableView filePropertiesView = workspace.GetView("Property", true) as TableView;
                if (filePropertiesView != null)
                {
                    filePropertiesView.UnhookViewModel(filePropertyModel);
                }
            }
        }

        /// <summary>
        /// Any layout change ends editing; it resumes through the tab context handler.
        /// </summary>
        private static void HandleActiveLayoutChangedEvent(IEvent eventInformation)
        {
            if ("LayoutChanged" != eventInformation.Name)
            {
                return;
            }

            ActiveLayoutChangedEvent activeLayoutChangedEvent = eventInformation as ActiveLayoutChangedEvent;
            if (activeLayoutChangedEvent == null || activeLayoutChangedEvent.ActiveWorkspace == null)
            {
                return;
            }

            EndEditing(activeLayoutChangedEvent.ActiveWorkspace);
        }

        /// <summary>
        /// Starts editing when the current tab's source is an External Model setup on the External Model
        /// workpage.
        /// </summary>
        private static void HandleActiveTabContextChangedEvent(IEvent eventInformation)
        {
            if ("TabContextChanged" != eventInformation.Name)
            {
                return;
            }

            ActiveTabContextChangedEvent activeTabContextChangedEvent = eventInformation as ActiveTabContextChangedEvent;
            if (activeTabContextChangedEvent == null)
            {
                return;
            }

            TabContext tabContext = activeTabContextChangedEvent.Current;
            if (tabContext == null || activeTabContextChangedEvent.View == null)
            {
                return;
            }

            DataContainerReference container = tabContext.Source as DataContainerReference;
            if (container == null || container.Type != ModelSubLayout)
            {
                return;
            }

            if (tabContext.AssociatedLayout != Addin.ExternalModelWorkpage)
            {
                return;
            }

            View projectSchematicView = tabContext.Workspace.GetView("ProjectSchematic", true);
            if (projectSchematicView != null)
            {
                StartEditing(projectSchematicView, container);
            }
        }

        /// <summary>
        /// Unhooks the views, then releases the models before the workspace shuts down.
        /// </summary>
        private static void HandleWorkspaceAboutToCloseEvent(IEvent eventInformation)
        {
            if ("WorkspaceAboutToClose" != eventInformation.Name)
            {
                return;
            }

            Workspace workspace = eventInformation.GetData("Workspace") as Workspace;
            if (workspace == null)
            {
                return;
            }

            EndEditing(workspace);
            if (workspace.GetCustomData<FilesOutlineModel>(string.Empty) != null)
            {
                workspace.RemoveCustomData<FilesOutlineModel>();
            }
            if (workspace.GetCustomData<FilePropertiesModel>(string.Empty) != null)
            {
                workspace.RemoveCustomData<FilePropertiesModel>();
            }
        }

        /// <summary>
        /// The schematic cell letter of the container ("B"), or empty when it has none.
        /// </summary>
        private static string GetIdForContainer(View projectSchematicView, DataContainerReference container)
        {
            List<Coordinate> coordinates;
            if (projectSchematicView.CoordinateMap.TryGetValue(container, out coordinates) && coordinates.Count > 0)
            {
                return IDManager.GetAlphabeticLabelFromCoordinate(coordinates[0]);
            }
            return string.Empty;
        }

        /// <summary>
        /// The display text of the system that owns the container, or empty.
        /// </summary>
        private static string GetSystemCaption(DataContainerReference container)
        {
            IQueryContext context = CurrentContext.AsQueryContext;
            ReadOnlyCollection<DataReference> components =
                GetComponentsForContainerQuery.InvokeAndWait(context, container, includeAllComponents: false);
            DataReference system = components.Count == 1 ? GetSystemForComponentQuery.InvokeAndWait(components[0]) : null;
            return system == null ? string.Empty : DataModelHelper.GetProperty<string>(context, system, "DisplayText");
        }
    }
}
