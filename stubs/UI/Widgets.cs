// Stand-in for the host framework's context menus and UI events (not this product's code).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmedex.Core.Events;
using Melmedex.UI.Views;

namespace Melmedex.UI.Widgets
{
    /// <summary>
    /// Builds a context menu from the operations registered under a menu name (null for a view's
    /// own menu) that are marked for context menus, in priority order; each operation's callback
    /// decides whether it is shown and whether it is enabled. Publishing "Context Menu Shown" then
    /// lets handlers queue dynamic entries, which are nested under their parent-text path and
    /// appended after the registered ones, by priority. The entries are flattened depth first, so
    /// an index from ToString can be passed to Invoke, which throws for a disabled entry.
    /// </summary>
    public enum MenuEntityType
    {
        Parent,
        Child
    }

    /// <summary>Raised while a view's context menu is shown ("Context Menu Shown").</summary>
    public class UIContextMenuManagerEvent : StandardDataEvent
    {
        public UIContextMenuManagerEvent(string name, View view) : base(name, "ContextMenuManager") { View = view; }
        public View View { get; }
    }

    /// <summary>One menu entry; its children form a submenu.</summary>
    public class MenuEntry
    {
        internal MenuEntry(string text, float priority, bool isDefault, bool enabled, Action<GuiOperationContext> invoke)
        {
            Text = text;
            Priority = priority;
            IsDefault = isDefault;
            Enabled = enabled;
            InvokeAction = invoke;
        }

        public string Text { get; }
        public float Priority { get; }
        public bool IsDefault { get; }
        public bool Enabled { get; }
        public int Depth { get; internal set; }
        public List<MenuEntry> Children { get; } = new List<MenuEntry>();
        internal Action<GuiOperationContext> InvokeAction { get; }
    }

    /// <summary>
    /// A context menu as shown: the registered operations left visible (by priority), then the dynamic
    /// entries added while "Context Menu Shown" was handled. Entries are numbered depth first.
    /// </summary>
    public class ContextMenu
    {
        private ContextMenu(View view, object data, List<MenuEntry> top)
        {
            View = view;
            Data = data;
            Entries = new List<MenuEntry>();
            Add(top, 0);
        }

        public View View { get; }
        public object Data { get; }

        /// <summary>Every entry, submenu entries after their parent.</summary>
        public List<MenuEntry> Entries { get; }

        /// <summary>The visible default operation, or null.</summary>
        public MenuEntry DefaultEntry => Entries.FirstOrDefault(e => e.IsDefault && e.Enabled);

        public void Invoke(int index) => Invoke(Entries[index]);

        public void Invoke(MenuEntry entry)
        {
            if (!entry.Enabled)
                throw new InvalidOperationException($"'{entry.Text}' is disabled");
            entry.InvokeAction(new GuiOperationContext(View, Data));
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < Entries.Count; i++)
            {
                MenuEntry entry = Entries[i];
                text.Append(new string(' ', 2 * entry.Depth)).Append(i).Append(". ").Append(entry.Text);
                if (entry.Children.Count > 0)
                    text.Append(" >");
                if (!entry.Enabled)
                    text.Append(" (disabled)");
                text.AppendLine();
            }
            return text.ToString();
        }

        private void Add(IEnumerable<MenuEntry> entries, int depth)
        {
            foreach (MenuEntry entry in entries)
            {
                entry.Depth = depth;
                Entries.Add(entry);
                Add(entry.Children, depth + 1);
            }
        }

        /// <summary>Builds a view's context menu (menuName null) or a named menu shown with data.</summary>
        internal static ContextMenu Show(View view, string menuName, object data)
        {
            UIManager ui = UIManager.Instance;
            List<MenuEntry> top = new List<MenuEntry>();
            foreach (GuiOperationRegistration registration in ui.Operations.Where(o => o.MenuName == menuName && o.InContextMenu).OrderBy(o => o.Priority))
            {
                object operation = Activator.CreateInstance(registration.Type);
                GuiInformationContext information = new GuiInformationContext(view, data);
                (operation as Interfaces.IGuiOperationContainer)?.GuiItemCallBack(information);
                if (information.Visible)
                    top.Add(new MenuEntry(registration.Text, registration.Priority, registration.IsDefault, information.Enabled,
                        context => ((Interfaces.IGuiOperation)operation).Invoke(context)));
            }

            ui.ContextMenuManager.Take();
            ui.EventManager.Publish(new UIContextMenuManagerEvent("Context Menu Shown", view));
            List<ContextMenuManager.DynamicEntity> dynamic = ui.ContextMenuManager.Take();
            List<MenuEntry> added = new List<MenuEntry>();
            foreach (ContextMenuManager.DynamicEntity entity in dynamic)
            {
                MenuEntry entry = new MenuEntry(entity.Text, entity.Priority, false, true, entity.Operation.Invoke);
                if (entity.ParentTexts == null || entity.ParentTexts.Count == 0)
                {
                    added.Add(entry);
                    continue;
                }
                List<MenuEntry> level = added;
                MenuEntry parent = null;
                foreach (string parentText in entity.ParentTexts)
                {
                    parent = level.First(e => e.Text == parentText);
                    level = parent.Children;
                }
                parent.Children.Add(entry);
            }
            top.AddRange(added.OrderBy(e => e.Priority));
            if (view?.Workspace != null)
                view.Workspace.ActiveView = view;
            return new ContextMenu(view, data, top);
        }
    }
}
