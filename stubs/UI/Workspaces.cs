// Stand-in for the host framework's workspaces, workpages and tabs (not this product's code).
using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.Events;
using Melmedex.UI.Views;

namespace Melmedex.UI.Workspaces
{
    /// <summary>
    /// A workspace: its views (the built-in ones and the custom views created in it), its tabs and the
    /// current layout (the workpage of the current tab; "Project" for the schematic tab).
    /// </summary>
    public partial class Workspace
    {
        public const string ProjectLayout = "Project";

        private readonly List<View> views = new List<View>();
        private readonly Dictionary<Type, object> customData = new Dictionary<Type, object>();

        internal Workspace()
        {
            foreach (KeyValuePair<string, Func<string, View>> builtIn in UIManager.BuiltInViews)
                AddView(builtIn.Value(builtIn.Key));
            CurrentTab = new TabContext(this, null, null, ProjectLayout) { Title = ProjectLayout };
            Tabs.Add(CurrentTab);
            ActiveView = GetView("ProjectSchematic") ?? views[0];
        }

        /// <summary>The views that are on no workpage of their own (the basic set).</summary>
        public static List<string> BasicViews => new List<string> { "SidebarHelp", "Data", "Property" };

        public string Layout => CurrentTab.AssociatedLayout;
        public TabContext CurrentTab { get; private set; }

        /// <summary>The view the user worked in last.</summary>
        public View ActiveView { get; internal set; }

        internal List<TabContext> Tabs { get; } = new List<TabContext>();

        public View GetView(string name) => views.FirstOrDefault(v => v.Name == name);

        /// <summary>Same as GetView(name): every view of the workspace is found, on whatever workpage.</summary>
        public View GetView(string name, bool includeHidden) => GetView(name);

        /// <summary>Creates a registered custom view (once) and puts it on the workpage.</summary>
        public void CreateCustomerView(string workpage, string viewName)
        {
            if (GetView(viewName) == null)
            {
                Type type = UIManager.Instance.CustomViews[viewName];
                AddView((View)Activator.CreateInstance(type, viewName));
            }
            if (!UIManager.Instance.Workpages.TryGetValue(workpage, out List<string> workpageViews))
                UIManager.Instance.Workpages[workpage] = workpageViews = new List<string>();
            if (!workpageViews.Contains(viewName))
                workpageViews.Add(viewName);
        }

        public static bool WorkpageExists(string workpage) => UIManager.Instance.Workpages.ContainsKey(workpage);

        public static void CreateWorkpage(Workspace workspace, string workpage, List<string> viewNames)
        {
            UIManager.Instance.Workpages[workpage] = viewNames.ToList();
        }

        /// <summary>
        /// Opens the tab of the source and owner on the workpage (or brings it forward), then raises
        /// "LayoutChanged" and "TabContextChanged".
        /// </summary>
        public static void ActivateWorkpage(Workspace workspace, string workpage, object source, string owner)
        {
            TabContext tab = workspace.Tabs.FirstOrDefault(t => t.AssociatedLayout == workpage && Equals(t.Source, source) && Equals(t.Owner, owner));
            if (tab == null)
            {
                tab = new TabContext(workspace, source, owner, workpage) { Title = workpage };
                workspace.Tabs.Add(tab);
            }
            workspace.Activate(tab);
        }

        /// <summary>Brings forward the first tab of a layout ("Project" is the schematic's tab).</summary>
        public void SwitchLayout(string layout)
        {
            Activate(Tabs.First(t => t.AssociatedLayout == layout));
        }

        /// <summary>
        /// Saves the views' state on the current tab, makes the tab current and restores its views: the
        /// schematic before the events, every other view after them, when the tab's models listen.
        /// </summary>
        private void Activate(TabContext tab)
        {
            UIManager ui = UIManager.Instance;
            SaveCurrentTab();
            CurrentTab = tab;
            RestoreCurrentTab(true);
            ui.EventManager.Publish(new ActiveLayoutChangedEvent(this, tab.AssociatedLayout));
            ui.EventManager.Publish(new ActiveTabContextChangedEvent(tab, GetView("TabContext")));
            RestoreCurrentTab(false);
        }

        /// <summary>Keeps each view's selection, and the saved context of the model it shows, for the current tab.</summary>
        internal void SaveCurrentTab()
        {
            foreach (View view in views)
            {
                Dictionary<string, object> context = new Dictionary<string, object>();
                (view as TableView)?.TableModel?.SaveContext(view, context);
                CurrentTab.SavedViews[view.Name] = (view.Selection, context);
            }
        }

        /// <summary>
        /// Gives each view what it had on the current tab: the schematic selects the tab's own system (a
        /// tab without one gets its saved selection), every other view its selection on that tab, or none;
        /// a shown model gets its saved context back. Each selection is announced, the schematic's first.
        /// Restores the schematic alone, the other views alone, or (null) all of them.
        /// </summary>
        internal void RestoreCurrentTab(bool? schematic = null)
        {
            foreach (View view in views.OrderBy(v => v.Name != "ProjectSchematic").ToList())
            {
                if (schematic.HasValue && schematic.Value != (view.Name == "ProjectSchematic"))
                    continue;
                CurrentTab.SavedViews.TryGetValue(view.Name, out (List<object> Selection, Dictionary<string, object> Context) saved);
                if (saved.Context != null)
                    (view as TableView)?.TableModel?.RestoreSavedContext(view, saved.Context);
                bool ownSystem = view.Name == "ProjectSchematic" && CurrentTab.Source is DataContainerReference;
                view.RestoreSelection(ownSystem ? new List<object> { CurrentTab.Source } : saved.Selection ?? new List<object>());
            }
        }

        private void AddView(View view)
        {
            view.Workspace = this;
            views.Add(view);
        }

        public void AttachCustomData<T>(T data) => customData[typeof(T)] = data;

        public T GetCustomData<T>(string key) => customData.TryGetValue(typeof(T), out object data) ? (T)data : default(T);

        public void RemoveCustomData<T>() => customData.Remove(typeof(T));

        public static void AttachCustomDataToCurrentWorkspace<T>(T data) => UIManager.Instance.GetActiveWorkspace().AttachCustomData(data);

        public static T GetCurrentCustomData<T>(string key) => UIManager.Instance.GetActiveWorkspace().GetCustomData<T>(key);

        public static void RemoveCustomDataFromCurrentWorkspace<T>() => UIManager.Instance.GetActiveWorkspace().RemoveCustomData<T>();
    }

    /// <summary>Raised when the workspace's layout changes ("LayoutChanged").</summary>
    public class ActiveLayoutChangedEvent : StandardDataEvent
    {
        public ActiveLayoutChangedEvent(Workspace workspace, string newLayout) : base("LayoutChanged", "Workspace")
        {
            ActiveWorkspace = workspace;
            NewLayout = newLayout;
        }

        public Workspace ActiveWorkspace { get; }
        public string NewLayout { get; }
    }

    /// <summary>Raised when another tab becomes current ("TabContextChanged").</summary>
    public class ActiveTabContextChangedEvent : StandardDataEvent
    {
        public ActiveTabContextChangedEvent(TabContext current, View view) : base("TabContextChanged", "Workspace")
        {
            Current = current;
            View = view;
        }

        public TabContext Current { get; }
        public View View { get; }
    }

    /// <summary>A tab of a workspace: what it shows (Source, Owner) on which workpage.</summary>
    public partial class TabContext
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal TabContext(Workspace workspace, object source, object owner, string associatedLayout)
        {
            Workspace = workspace;
            Source = source;
            Owner = owner;
            AssociatedLayout = associatedLayout;
        }

        public Workspace Workspace { get; }
        public object Source { get; }
        public object Owner { get; }
        public string AssociatedLayout { get; }
        public string Title { get; internal set; }
        public Toolkit.Image Image { get; internal set; }

        /// <summary>Each view's selection and saved model context on this tab, by view name.</summary>
        internal Dictionary<string, (List<object> Selection, Dictionary<string, object> Context)> SavedViews { get; } =
            new Dictionary<string, (List<object> Selection, Dictionary<string, object> Context)>();

        /// <summary>Whether the title shows the schematic coordinate.</summary>
        public bool ShowCoordinate { get; set; } = true;

        public object this[string key]
        {
            get => values.TryGetValue(key, out object value) ? value : null;
            set => values[key] = value;
        }
    }
}

namespace Melmedex.UI.Application
{
    /// <summary>Keeps the namespace the addin imports; nothing of it is used.</summary>
    internal static class ApplicationNamespace
    {
    }
}

namespace Melmedex.UI.Coordinates
{
    /// <summary>Raised when a view's coordinate map changes ("View Coordinate Map Changed").</summary>
    public class ViewCoordinateMapChangedEvent : StandardDataEvent
    {
        public ViewCoordinateMapChangedEvent(View view) : base("View Coordinate Map Changed", view.Name) { View = view; }
        public View View { get; }
    }
}
