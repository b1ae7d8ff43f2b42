/*
 * Drives the External Load addins from typed commands the way a host would. The constructor resets
 * the global framework, context, host and UI state, loads the core and then the GUI addin, and
 * opens a workspace. Run splits each line into a command word and its arguments, and Execute maps
 * that onto schematic, view, table, preference and unit calls. The workspace and lastMenu fields
 * carry state from one command to the next, so click needs an earlier menu, button or edit, and
 * close swaps in a new workspace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmedex.Core.Addins;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core;
using Melmedex.Core.Preference;
using Melmedex.Core.Services;
using Melmedex.Core.Units;
using Melmedex.Core.Units.Commands;
using Melmedex.ProjectSchematic;
using Melmedex.ProjectSchematic.View;
using Melmedex.UI;
using Melmedex.UI.Interfaces;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Views;
using Melmedex.UI.Widgets;
using Melmedex.UI.Workspaces;

namespace Melmedex.ExternalLoad.Example
{
    /// <summary>
    /// Plays the host's part: loads the core and GUI addins, opens a workspace, and turns typed
    /// lines (one command each, see the README) into the host's UI actions, printing what the host shows.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        /// <summary>The workpage the host opens for a container type that has no default operation.</summary>
        private static readonly Dictionary<string, string> Workpages = new Dictionary<string, string>
        {
            { "Melmedex.ExternalLoad.Core.Addin:ExternalLoadSetup", "ExternalLoadWorkpage" },
            { "Melmedex.ExternalLoad.Core.Addin:ExternalModelSetup", "ExternalModelWorkpage" },
        };

        /// <summary>
        /// Maps the first argument of the system command to a container type. An unknown word
        /// throws KeyNotFoundException, which Run prints as an error. The values match the
        /// Workpages keys, so Edit finds a workpage for any system added here.
        /// </summary>
        private static readonly Dictionary<string, string> SystemTypes = new Dictionary<string, string>
        {
            { "load", "Melmedex.ExternalLoad.Core.Addin:ExternalLoadSetup" },
            { "model", "Melmedex.ExternalLoad.Core.Addin:ExternalModelSetup" },
        };

        private readonly Melmedex.ExternalLoad.Core.Addin coreAddin = new Melmedex.ExternalLoad.Core.Addin();
        private readonly Melmedex.ExternalLoad.GUI.Addin guiAddin = new Melmedex.ExternalLoad.GUI.Addin();
        /// <summary>
        /// The close command replaces this, so every view lookup reads it afresh.
        /// </summary>
        private Workspace workspace;
        /// <summary>
        /// The menu a later click acts on. It is set by menu, button and a default-entry Edit, and
        /// becomes null when button returns no menu.
        /// </summary>
        private ContextMenu lastMenu;
        private bool loaded;

        public HostSession()
        {
            // Resets the shared singletons first, so each session starts from reset global state
            // rather than whatever an earlier session left behind.
            FrameworkEventsReset();
            CurrentContext.Reset(new Project());
            HostState.Reset();
            UIManager.Reset();
            // Core loads before the GUI addin, and Dispose unloads them in the reverse order.
            coreAddin.Load(new AddinLoadContext());
            guiAddin.Load(new AddinLoadContext());
            ((IDefineGui)guiAddin).Load(new GuiDefineContext());
            loaded = true;
            workspace = UIManager.Instance.CreateWorkspace();
        }

        private static void FrameworkEventsReset() => Melmedex.Addins.Infrastructure.Events.FrameworkEvents.Reset();

        /// <summary>Runs every line of a script; returns what they printed.</summary>
        public string RunScript(string script) =>
            string.Concat(script.Split('\n').Select(line => Run(line.TrimEnd('\r'))));

        /// <summary>Runs one command; returns what it printed (an error is printed, not thrown).</summary>
        public string Run(string line)
        {
            // Blank lines and lines starting with # print nothing, so scripts can carry comments.
            string text = line.Trim();
            if (text.Length == 0 || text.StartsWith("#"))
                return string.Empty;
            // Repeated spaces give no empty words: "  sort T 1 desc" yields sort, T, 1 and desc.
            string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                string output = Execute(words[0], words.Skip(1).ToArray(), text);
                // Null or empty output prints nothing. Any other output ends in exactly one
                // newline, so RunScript's concatenation keeps each result on its own line.
                return string.IsNullOrEmpty(output) ? string.Empty : output.TrimEnd('\n') + "\n";
            }
            catch (Exception ex)
            {
                // Reflection wraps exceptions in TargetInvocationException, so the inner
                // exception's message is printed instead.
                Exception inner = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                return $"error: {inner.Message}\n";
            }
        }

        private string Execute(string command, string[] args, string line)
        {
            switch (command)
            {
                case "system":
                    // The host selects the system it has just added.
                    string cell = SchematicHost.AddSystem(SystemTypes[args[0]], Rest(line, 2));
                    ((ProjectSchematicView)workspace.GetView(ProjectSchematicView.ViewName)).SelectCell(cell);
                    return cell;
                case "rename":
                    SchematicHost.RenameSystem(args[0], Rest(line, 2));
                    return null;
                case "edit":
                    return Edit(args[0]);
                case "menu":
                    lastMenu = View(args[0]).OpenContextMenu();
                    return lastMenu.ToString();
                case "click":
                    // "click 2" invokes entry 2 of the kept menu. Without a kept menu the call
                    // throws, and Run prints the error.
                    lastMenu.Invoke(int.Parse(args[0]));
                    return null;
                case "select":
                    // An omitted spec becomes an empty string, which Select treats as a row list
                    // with no rows.
                    Select(View(args[0]), args.Length > 1 ? args[1] : string.Empty);
                    return null;
                case "set":
                    // "set T 1 2 New name" writes "New name" to row 1, column 2. A false return
                    // from SetCell prints "refused".
                    return Table(args[0]).SetCell(int.Parse(args[1]), int.Parse(args[2]), Rest(line, 4)) ? null : "refused";
                case "button":
                    lastMenu = Table(args[0]).ClickEditButton(int.Parse(args[1]), int.Parse(args[2]));
                    return lastMenu?.ToString();
                case "sort":
                    // Only a literal third word "desc" sorts descending. The table is rendered
                    // after the sort.
                    Table(args[0]).Sort(int.Parse(args[1]), args.Length > 2 && args[2] == "desc");
                    return Table(args[0]).Render();
                case "copy":
                    return Table(args[0]).GetCopyOption().ToString();
                case "dialog":
                    // Every argument goes to FileDialog, and "show dialog" later reads back
                    // FileDialog.LastFilter.
                    FileDialog.Enqueue(args);
                    return null;
                case "show":
                    return Show(args[0]);
                case "pref":
                    Preferences.Set(args[0], args[1]);
                    return null;
                case "units":
                    // "units display" sets the display setting to the opposite of
                    // OptionsHelper.UseProjectUnit. Any other form passes everything after
                    // "units", including the first word, as the unit-system name.
                    if (args[0] == "display")
                        SetUnitDisplaySettingsCommand.InvokeAndWait(!OptionsHelper.UseProjectUnit);
                    else
                        SetProjectUnitSystemCommand.InvokeAndWait(CurrentContext.AsCommandContext, Rest(line, 1));
                    return null;
                case "designpoint":
                    return DesignPointService.ChangeBaseDesignPoint(args.Length > 0 ? args[0] : null);
                case "layout":
                    workspace.SwitchLayout(args[0]);
                    return null;
                case "reset":
                    UIManager.Instance.ResetWorkspace();
                    return null;
                case "close":
                    // A new workspace replaces the closed one so later view lookups still work.
                    UIManager.Instance.CloseWorkspace(workspace);
                    workspace = UIManager.Instance.CreateWorkspace();
                    return null;
                case "unload":
                    Dispose();
                    return null;
                default:
                    throw new ArgumentException($"unknown command '{command}'");
            }
        }

        /// <summary>
        /// Selects the cell in the schematic and opens it: its default visible operation, else the
        /// container's workpage, whose schematic coordinates then show on the tab.
        /// </summary>
        private string Edit(string cell)
        {
            ProjectSchematicView schematic = (ProjectSchematicView)workspace.GetView(ProjectSchematicView.ViewName);
            schematic.SelectCell(cell);
            DataContainerReference container = SchematicHost.FindContainer(cell) ?? throw new ArgumentException($"no system at {cell}");
            // A default entry means the cell has its own operation, so the workpage path below is
            // skipped.
            MenuEntry entry = schematic.OpenContextMenu().DefaultEntry;
            if (entry != null)
            {
                // A fresh menu is opened for the invoke and kept, just as the menu command would
                // keep it.
                lastMenu = schematic.OpenContextMenu();
                lastMenu.Invoke(entry);
                return null;
            }
            // A container type missing from Workpages throws KeyNotFoundException. The workpage is
            // created on first use and reused afterwards.
            string workpage = Workpages[container.Type];
            if (!Workspace.WorkpageExists(workpage))
                Workspace.CreateWorkpage(workspace, workpage, Workspace.BasicViews);
            Workspace.ActivateWorkpage(workspace, workpage, container, container.Type);
            SchematicHost.NotifyCoordinateMapChanged();
            return null;
        }

        private string Show(string what)
        {
            switch (what)
            {
                case "tabs":
                    return ((TabContextView)workspace.GetView("TabContext")).Render();
                case "schematic":
                    // Each system prints as its cell, text, the container type after the last
                    // colon, and its state, so
                    // "Melmedex.ExternalLoad.Core.Addin:ExternalModelSetup" shows as
                    // [ExternalModelSetup].
                    return string.Join("\n", SchematicHost.ListSystems().Select(s => $"{s.Cell}: {s.DisplayText} [{s.ContainerType.Split(':').Last()}] {s.State}"));
                case "dialog":
                    return FileDialog.LastFilter;
                default:
                    return Table(what).Render();
            }
        }

        /// <summary>Rows "0,2", or cells "1:0-1:4" (row:col ranges, inclusive); a cell letter on the schematic.</summary>
        private static void Select(View view, string spec)
        {
            if (view is ProjectSchematicView schematic)
            {
                schematic.SelectCell(spec);
                return;
            }
            TableView table = view as TableView ?? throw new ArgumentException($"{view.Name} is not a table");
            // Without a colon the spec is a row list, so "0,2" selects rows 0 and 2.
            if (!spec.Contains(':'))
            {
                table.SelectRows(spec.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray());
                return;
            }
            List<(int row, int col)> cells = new List<(int row, int col)>();
            foreach (string range in spec.Split(','))
            {
                // Each comma-separated piece is a rectangle: "0:1-1:2" adds (0,1), (0,2), (1,1)
                // and (1,2). A piece without a dash adds one cell, and a start past its end adds
                // none.
                string[] ends = range.Split('-');
                (int row, int col) from = Cell(ends[0]);
                (int row, int col) to = ends.Length > 1 ? Cell(ends[1]) : from;
                for (int row = from.row; row <= to.row; row++)
                    for (int col = from.col; col <= to.col; col++)
                        cells.Add((row, col));
            }
            table.SelectCells(cells);
        }

        private static (int row, int col) Cell(string text)
        {
            // Text without a colon, or with parts that are not numbers, throws, and Run prints the
            // error.
            string[] parts = text.Split(':');
            return (int.Parse(parts[0]), int.Parse(parts[1]));
        }

        private View View(string name) => workspace.GetView(name) ?? throw new ArgumentException($"no view '{name}' on this workspace");

        private TableView Table(string name) => View(name) as TableView ?? throw new ArgumentException($"{name} is not a table");

        /// <summary>
        /// Splits words the same way Run does, so Rest("set T 1 2 a  b", 4) gives "a b" with the
        /// double space collapsed.
        /// </summary>
        private static string Rest(string line, int words) =>
            string.Join(" ", line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(words));

        /// <summary>Unloads the addins (once).</summary>
        public void Dispose()
        {
            if (!loaded)
                return;
            loaded = false;
            // Unloads in the reverse of load order, then unregisters the GUI assembly from
            // UIManager.
            guiAddin.Unload(new AddinUnloadContext());
            coreAddin.Unload(new AddinUnloadContext());
            UIManager.Instance.Unregister(typeof(Melmedex.ExternalLoad.GUI.Addin).Assembly);
        }
    }
}
