/*
 * Checks the host side through `HostSession` commands. Loading the addins registers one handler on
 * each framework event, and unloading removes them all. Editing an External Data ("load") system
 * binds a table model of a set type to each of four views and titles the tab. Layout changes,
 * reset, close and design point changes detach or reattach those models. `ModelOf` reads the
 * active workspace's view model, which is null while nothing is bound.
 */
using System;
using System.IO;
using Melmedex.Addins.Infrastructure.Events;
using Melmedex.Core.Commands;
using Melmedex.ExternalLoad.Example;
using Melmedex.UI;
using Melmedex.UI.Views;
using Melmedex.UI.Workspaces;
using Xunit;

namespace Melmedex.ExternalLoad.Tests
{
    /// <summary>The host's part: the addins loaded by the example, an External Data setup opened and followed.</summary>
    public class HostTests : IDisposable
    {
        /// <summary>
        /// A new session is made for each test and disposed after it, so the handler counts start
        /// from a fresh host.
        /// </summary>
        private readonly HostSession host = new HostSession();

        public void Dispose() => host.Dispose();

        private static TableModel ModelOf(string view) =>
            ((TableView)UIManager.Instance.GetActiveWorkspace().GetView(view)).TableModel;

        [Fact]
        public void AddinsRegisterOnLoadAndLetGoOnUnload()
        {
            host.Run("system model Parts");
            host.Run("select ProjectSchematic A");
            Assert.Contains("Edit...", host.Run("menu ProjectSchematic"));
            Assert.StartsWith("Preview of:", host.Run("show PreviewView"));
            // After load, each framework event has exactly one handler, and the UI event manager
            // has two observers.
            Assert.Equal(1, EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.DesignPointChangedName));
            Assert.Equal(1, EventHandlers.Count(CurrentContext.AsQueryContext.Project.EventSource, "PersistenceStateChanged"));
            Assert.Equal(1, EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.EntityModifiedName));
            Assert.Equal(2, EventHandlers.Observers(UIManager.Instance.EventManager));

            host.Run("unload");

            // After unload, the schematic menu is empty and every count checked before, plus
            // DesignPointAboutToChange, is zero.
            Assert.Equal(string.Empty, host.Run("menu ProjectSchematic"));
            Assert.Equal(0, EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.DesignPointAboutToChangeName));
            Assert.Equal(0, EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.DesignPointChangedName));
            Assert.Equal(0, EventHandlers.Count(CurrentContext.AsQueryContext.Project.EventSource, "PersistenceStateChanged"));
            Assert.Equal(0, EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.EntityModifiedName));
            Assert.Equal(0, EventHandlers.Observers(UIManager.Instance.EventManager));
        }

        [Fact]
        public void EditingAnExternalDataCellBindsTheFourModelsAndTitlesTheTab()
        {
            // The command prints the new system's cell name.
            Assert.Equal("A\n", host.Run("system load Loads"));
            host.Run("edit A");

            string data = host.Run("show Data");
            Assert.StartsWith("Data: Schematic A : Loads", data);
            Assert.Contains("Click here to add a file", data);
            // Each of the other three views gets its own model type.
            Assert.IsType<Melmedex.ExternalLoad.GUI.FilePropertiesModel>(ModelOf("Property"));
            Assert.IsType<Melmedex.ExternalLoad.GUI.DataSpecificationModel>(ModelOf("TabularDataView"));
            Assert.IsType<Melmedex.ExternalLoad.GUI.PreviewModel>(ModelOf("PreviewView"));
            Assert.Contains("A:Loads", host.Run("show tabs"));

            // Switching straight between two open tabs shows each tab's own title.
            host.Run("system load Other");
            // B is opened while A's tab is still open, so the switch back to A goes between two
            // open tabs.
            host.Run("edit B");
            Assert.StartsWith("Data: Schematic B : Other", host.Run("show Data"));
            host.Run("edit A");
            Assert.StartsWith("Data: Schematic A : Loads", host.Run("show Data"));
        }

        [Fact]
        public void RenamingTheSystemRetitlesItsTab()
        {
            // A setup container that no system owns is passed over.
            CurrentContext.AsCommandContext.Project.CreateContainer("Melmedex.ExternalLoad.Core.Addin:ExternalLoadSetup");
            host.Run("system load Loads");
            host.Run("edit A");
            // After the rename, the tab keeps cell A and shows the new name.
            host.Run("rename A Other");
            Assert.Contains("A:Other", host.Run("show tabs"));
        }

        [Fact]
        public void DesignPointLayoutResetAndCloseDetachReattachAndRemoveTheModels()
        {
            string folder = Directory.CreateTempSubdirectory("host-").FullName;
            // Two systems are set up in turn, each with one CSV file typed in and selected.
            foreach ((string name, string cell) in new[] { ("Inlet", "A"), ("Outlet", "B") })
            {
                host.Run("system load " + name);
                host.Run("edit " + cell);
                string file = Path.Combine(folder, name + ".csv");
                File.WriteAllText(file, "1,2\n");
                host.Run($"set Data 0 -1 {file}");
                host.Run("select Data 0");
            }

            host.Run("layout Project");
            // Leaving for the Project layout unbinds the Data model, and a reset leaves it
            // unbound.
            Assert.Null(ModelOf("Data"));
            host.Run("reset");
            Assert.Null(ModelOf("Data"));

            // The first tab of the layout comes forward with its own system and its selected file.
            host.Run("layout ExternalLoadWorkpage");
            Assert.StartsWith("Data: Schematic A : Inlet", host.Run("show Data"));
            // Property and Preview follow the first tab's selected file, shown by its full path.
            Assert.StartsWith($"Property: File - {Path.Combine(folder, "Inlet.csv")}\n", host.Run("show Property"));
            Assert.StartsWith($"Preview of: File - {Path.Combine(folder, "Inlet.csv")}\n", host.Run("show PreviewView"));
            // The folder is deleted before the design point change, so the workpage stays on A
            // even though its file is gone.
            Directory.Delete(folder, true);
            host.Run("select ProjectSchematic Z");
            host.Run("designpoint");
            Assert.StartsWith("Data: Schematic A : Inlet", host.Run("show Data"));

            host.Run("close");
            // Close removes the models but leaves the Preview view in the workspace.
            Assert.Null(ModelOf("Data"));
            Assert.NotNull(UIManager.Instance.GetActiveWorkspace().GetView("PreviewView"));
        }

        [Fact]
        public void ComingToTheWorkpageLayoutAttachesTheModelsAndTheyListenOnce()
        {
            int before = EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.EntitiesCreatedName);
            host.Run("system load Loads");
            host.Run("edit A");
            host.Run("layout Project");
            host.Run("layout ExternalLoadWorkpage");
            // Leaving and coming back adds one EntitiesCreated handler in all, not one for each
            // visit.
            Assert.Equal(before + 1, EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.EntitiesCreatedName));

            // The layout change alone, as on startup on the workpage, attaches the models.
            Workspace workspace = UIManager.Instance.GetActiveWorkspace();
            // `EndEditing` unhooks the models without changing the layout.
            Melmedex.ExternalLoad.GUI.Addin.EndEditing(workspace.GetView("ProjectSchematic"));
            Assert.Null(ModelOf("Data"));
            // Publishing the layout event alone, with no edit command, is enough to bind the
            // outline model again.
            UIManager.Instance.EventManager.Publish(new ActiveLayoutChangedEvent(workspace, "ExternalLoadWorkpage"));
            Assert.IsType<Melmedex.ExternalLoad.GUI.FilesOutlineModel>(ModelOf("Data"));
        }

        [Fact]
        public void SchematicMenuOfAnExternalDataCellWithoutFilesOffersNeitherEditNorScan()
        {
            host.Run("system load Loads");
            host.Run("select ProjectSchematic A");
            string menu = host.Run("menu ProjectSchematic");
            // A Loads cell with no files offers neither Edit... nor Scan for File Changes.
            Assert.DoesNotContain("Edit...", menu);
            Assert.DoesNotContain("Scan for File Changes", menu);
        }
    }
}
