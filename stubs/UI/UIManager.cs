// Stand-in for the host framework's UI manager, event manager, GUI operations and their
// registration (not this product's code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Melmedex.Core.Commands;
using Melmedex.Core.Events;
using Melmedex.UI.Attributes;
using Melmedex.UI.Interfaces;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Views;
using Melmedex.UI.Widgets;
using Melmedex.UI.Workspaces;

namespace Melmedex.UI
{
    /// <summary>The running UI: events, menus, workspaces and what the addins registered.</summary>
    public partial class UIManager
    {
        private readonly List<Workspace> workspaces = new List<Workspace>();
        private Workspace activeWorkspace;

        public static UIManager Instance { get; private set; } = new UIManager();

        /// <summary>False when the host runs without a user (batch); set by the host.</summary>
        public static bool IsRunningInteractively { get; set; } = true;

        /// <summary>
        /// The views every workspace has, by name, with their factories. The host adds its own
        /// (e.g. "ProjectSchematic") before it creates a workspace.
        /// </summary>
        public static Dictionary<string, Func<string, View>> BuiltInViews { get; } = new Dictionary<string, Func<string, View>>
        {
            { "TabContext", name => new TabContextView(name) },
            { "SidebarHelp", name => new View(name) },
            { "Data", name => new DataView(name) },
            { "Property", name => new PropertyView(name) },
            { "TabularDataView", name => new TabularView(name) }
        };

        /// <summary>Starts a fresh UI: new event manager, menus, workspaces and registrations.</summary>
        public static void Reset()
        {
            Instance = new UIManager();
            IsRunningInteractively = true;
            FileDialog.Reset();
        }

        public EventManager EventManager { get; } = new EventManager();
        public ContextMenuManager ContextMenuManager { get; } = new ContextMenuManager();

        /// <summary>The images registered by the addins.</summary>
        public ImageLibrary Images { get; } = new ImageLibrary();

        public IEnumerable<Workspace> AllWorkspaces => workspaces.ToList();

        internal List<GuiOperationRegistration> Operations { get; } = new List<GuiOperationRegistration>();
        internal Dictionary<string, Type> CustomViews { get; } = new Dictionary<string, Type>();
        internal Dictionary<string, List<string>> Workpages { get; } = new Dictionary<string, List<string>>();

        public Workspace GetActiveWorkspace() => activeWorkspace;

        /// <summary>Opens a workspace, makes it the active one and raises "WorkspaceCreated".</summary>
        public Workspace CreateWorkspace()
        {
            Workspace workspace = new Workspace();
            workspaces.Add(workspace);
            activeWorkspace = workspace;
            EventManager.Publish(new StandardDataEvent("WorkspaceCreated", "UIManager", "Workspace", workspace));
            return workspace;
        }

        /// <summary>Raises "WorkspaceAboutToClose", then closes the workspace.</summary>
        public void CloseWorkspace(Workspace workspace)
        {
            EventManager.Publish(new StandardDataEvent("WorkspaceAboutToClose", "UIManager", "Workspace", workspace));
            workspaces.Remove(workspace);
            if (activeWorkspace == workspace)
                activeWorkspace = workspaces.LastOrDefault();
        }

        /// <summary>Raises the end of the "Reset Workspace" GUI transaction.</summary>
        public void ResetWorkspace()
        {
            EventManager.Publish(new StandardDataEvent("End", "Reset Workspace", topic: "GuiTransaction"));
        }

        /// <summary>Registers the GUI operations and views declared in an addin's assembly.</summary>
        internal void RegisterAll(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                GuiOperationAttribute operation = type.GetCustomAttribute<GuiOperationAttribute>();
                if (operation != null)
                    Operations.Add(new GuiOperationRegistration(type, operation));
                RegisterViewAttribute view = type.GetCustomAttribute<RegisterViewAttribute>();
                if (view != null)
                    CustomViews[view.ViewName] = type;
            }
        }

        /// <summary>Drops the operations and views an addin's assembly registered (the addin is unloaded).</summary>
        public void Unregister(Assembly assembly)
        {
            Operations.RemoveAll(o => o.Type.Assembly == assembly);
            foreach (string name in CustomViews.Where(v => v.Value.Assembly == assembly).Select(v => v.Key).ToList())
                CustomViews.Remove(name);
        }
    }

    /// <summary>Sends every published event to every subscribed observer.</summary>
    public partial class EventManager
    {
        private readonly List<IEventObserver> observers = new List<IEventObserver>();

        public void Subscribe(IEventObserver observer) => observers.Add(observer);

        public void Unsubscribe(IEventObserver observer) => observers.Remove(observer);

        public bool IsObserverSubscribed(IEventObserver observer) => observers.Contains(observer);

        /// <summary>Observers that unsubscribe while the event is delivered do not receive it.</summary>
        public void Publish(IEvent eventInformation)
        {
            foreach (IEventObserver observer in observers.ToList())
            {
                if (observers.Contains(observer))
                    observer.Receive(eventInformation);
            }
        }
    }

    /// <summary>Takes the dynamic menu entries added while a context menu is being shown.</summary>
    public partial class ContextMenuManager
    {
        private readonly List<DynamicEntity> entities = new List<DynamicEntity>();

        /// <summary>
        /// Adds an entry to the menu being shown: a parent (parentTexts null) or a child of the entry
        /// whose text path is parentTexts.
        /// </summary>
        public void AddDynamicEntity(MenuEntityType type, string text, bool isChecked, Image image, string toolTip,
            float priority, List<string> parentTexts, DynamicGuiOperation operation)
        {
            entities.Add(new DynamicEntity(type, text, priority, parentTexts, operation));
        }

        internal List<DynamicEntity> Take()
        {
            List<DynamicEntity> taken = entities.ToList();
            entities.Clear();
            return taken;
        }

        internal sealed class DynamicEntity
        {
            public DynamicEntity(MenuEntityType type, string text, float priority, List<string> parentTexts, DynamicGuiOperation operation)
            {
                Type = type;
                Text = text;
                Priority = priority;
                ParentTexts = parentTexts;
                Operation = operation;
            }

            public MenuEntityType Type { get; }
            public string Text { get; }
            public float Priority { get; }
            public List<string> ParentTexts { get; }
            public DynamicGuiOperation Operation { get; }
        }
    }

    /// <summary>A registered GUI operation (class with [GuiOperation]).</summary>
    internal sealed class GuiOperationRegistration
    {
        public GuiOperationRegistration(Type type, GuiOperationAttribute operation)
        {
            Type = type;
            Text = operation.Text;
            ContextMenuEntryAttribute entry = type.GetCustomAttribute<ContextMenuEntryAttribute>();
            Priority = entry?.Priority ?? 0f;
            IsDefault = entry?.IsDefault ?? false;
            MenuName = entry?.MenuName;
            VisibilityAttribute visibility = type.GetCustomAttribute<VisibilityAttribute>();
            InContextMenu = visibility == null || visibility.Options.HasFlag(AttributeOptions.InContextMenu);
        }

        public Type Type { get; }
        public string Text { get; }
        public float Priority { get; }
        public bool IsDefault { get; }
        public string MenuName { get; }
        public bool InContextMenu { get; }
    }

    /// <summary>An operation added to a context menu while it is shown; Invoke runs it.</summary>
    public class DynamicGuiOperation
    {
        public virtual void Invoke(GuiOperationContext context)
        {
        }
    }

    /// <summary>What an invoked operation works on.</summary>
    public class GuiOperationContext
    {
        public GuiOperationContext(View view, object data)
        {
            View = view;
            Data = data;
        }

        public View View { get; }
        public Workspace Workspace => View?.Workspace;

        /// <summary>The data the menu was shown with (e.g. the edit button's arguments), or null.</summary>
        public object Data { get; }

        public ICommandContext CommandContext => CurrentContext.AsCommandContext;
    }

    /// <summary>Asks an operation whether its menu entry is shown and enabled.</summary>
    public class GuiInformationContext
    {
        public GuiInformationContext(View view, object data)
        {
            View = view;
            Data = data;
        }

        public View View { get; }

        /// <summary>The data the menu is shown with, or null.</summary>
        public object Data { get; }

        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
    }

    /// <summary>A selection of one type of item.</summary>
    public class UISelection<T>
    {
        public UISelection(List<T> items) { Items = items; }
        public List<T> Items { get; }
        public int Count => Items.Count;
    }

    public enum UISelectionChange
    {
        Replace,
        Reset
    }

    /// <summary>Raised when the selection of a view changes.</summary>
    public class UISelectionEvent : StandardDataEvent
    {
        private readonly List<object> items;

        public UISelectionEvent(View view, List<object> items)
            : base("SelectionChanged", "UI")
        {
            View = view;
            this.items = items;
        }

        public View View { get; }

        public UISelection<T> GetSelection<T>() => new UISelection<T>(items.OfType<T>().ToList());

        /// <summary>Reset when no item of that type is selected any more.</summary>
        public UISelectionChange GetChange<T>() => items.OfType<T>().Any() ? UISelectionChange.Replace : UISelectionChange.Reset;
    }

    /// <summary>A failure whose message the user can read.</summary>
    public class UserReadableFailureException : Exception
    {
        public UserReadableFailureException(string message) : base(message) { }
    }

    public enum ClipboardOption
    {
        None,
        CopyCell,
        Copy = CopyCell,
        CopyCut
    }

    /// <summary>Asks a table model which clipboard operation its selection allows.</summary>
    public class ClipboardOperationArgs
    {
        public ClipboardOperationArgs(View view) { View = view; }
        public View View { get; }
        public ClipboardOption AllowedOperation { get; set; }
    }
}

namespace Melmedex.UI.Interfaces
{
    public interface IGuiOperation
    {
        void Invoke(GuiOperationContext context);
    }

    public interface IGuiOperationContainer
    {
        void GuiItemCallBack(GuiInformationContext context);
    }

    /// <summary>An addin that defines GUI: the host calls Load once the UI runs.</summary>
    public interface IDefineGui
    {
        void Load(GuiDefineContext context);
    }

    /// <summary>What an addin registers its GUI through.</summary>
    public class GuiDefineContext
    {
        /// <summary>Registers the operations and views of the calling addin's assembly.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterAllFromExecutingAssembly() => UIManager.Instance.RegisterAll(Assembly.GetCallingAssembly());

        public void RegisterImageDirectory(string directory)
        {
            if (Directory.Exists(directory))
                UIManager.Instance.Images.AddImagesFromDirectory(directory);
        }
    }
}

namespace Melmedex.UI.Attributes
{
    [Flags]
    public enum AttributeOptions
    {
        InGuiMenu = 1,
        InContextMenu = 4
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiOperationAttribute : Attribute
    {
        public GuiOperationAttribute(string text) { Text = text; }
        public string Text { get; }
        public string ImageName { get; set; }
        public bool AllowNestedOperations { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ContextMenuEntryAttribute : Attribute
    {
        public float Priority { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>The named menu the entry belongs to (e.g. "EditButton"); null for a view's context menu.</summary>
        public string MenuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class VisibilityAttribute : Attribute
    {
        public VisibilityAttribute(AttributeOptions options) { Options = options; }
        public AttributeOptions Options { get; }
    }

    /// <summary>Registers a view class under a name; a workspace creates it with CreateCustomerView.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterViewAttribute : Attribute
    {
        public RegisterViewAttribute(string viewName, ViewCategory category)
        {
            ViewName = viewName;
            Category = category;
        }

        public string ViewName { get; }
        public ViewCategory Category { get; }
    }
}
