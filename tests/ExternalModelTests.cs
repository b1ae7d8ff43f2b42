/*
 * Drives a `HostSession` through text commands such as "system", "edit", "show", "set", "dialog",
 * "button" and "click", and checks the text it prints back. xUnit builds a new instance for each
 * test, so every test gets its own temporary folder and session, and `Dispose` removes both.
 * Helpers find a row in a rendered view by its "  N: " prefix or by a label. `OpenModel` creates a
 * "Parts" External Model system at cell A and types files into its add-file row. Some tests also
 * go past the commands to the active workspace's `TableView` and model, or count event handlers on
 * `FrameworkEvents`.
 */
using System;
using System.IO;
using System.Linq;
using Melmedex.Addins.Infrastructure.Events;
using Melmedex.ExternalLoad.Example;
using Melmedex.UI;
using Melmedex.UI.Views;
using Xunit;

namespace Melmedex.ExternalLoad.Tests
{
    /// <summary>
    /// The External Model setup (Edit..., its outline and properties) and the edit button's Browse,
    /// driven through the example's host session.
    /// </summary>
    public sealed class ExternalModelTests : IDisposable
    {
        /// <summary>
        /// `CreateTempSubdirectory` makes a new, uniquely named folder under the temp path with
        /// this prefix, so tests running in parallel never share files.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("extmodel-").FullName;
        private readonly HostSession host = new HostSession();

        public void Dispose()
        {
            // The session is disposed first; then the folder is deleted recursively, together with
            // every file and subfolder the test created in it.
            host.Dispose();
            Directory.Delete(folder, true);
        }

        private string NewFile(string name)
        {
            string path = Path.Combine(folder, name);
            // The content is one comma-separated line; the tests mostly rely on the file existing
            // and on its extension.
            File.WriteAllText(path, "1,2,3\n");
            return path;
        }

        /// <summary>
        /// Runs the commands in order and joins their outputs, so the result is empty only when no
        /// command printed anything; for example, outputs "x\n" and "" give "x\n".
        /// </summary>
        private string Run(params string[] lines) => string.Concat(lines.Select(host.Run));

        /// <summary>The line of a rendered view that shows a row, e.g. "  3: ...".</summary>
        private static string Line(string view, int row) =>
            view.Split('\n').Single(l => l.StartsWith($"  {row}: "));

        /// <summary>The index of the first row of a rendered view whose text contains a label.</summary>
        private static int RowOf(string view, string label) =>
            view.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && char.IsDigit(l[0]) && l.Contains(label))
                .Select(l => int.Parse(l.Split(':')[0])).First();

        /// <summary>Types a value into the column of the Property row with a label, as it shows now.</summary>
        private string SetProperty(string label, int column, string value) =>
            Run($"set Property {RowOf(Run("show Property"), label)} {column} {value}");

        /// <summary>An External Model system "Parts" at A, opened, with the files typed in.</summary>
        private void OpenModel(params string[] files)
        {
            // In a fresh session the first system takes cell A, which the following "edit A" opens
            // on the workpage.
            Run("system model Parts", "edit A");
            foreach (string file in files)
            {
                // The view is rendered again on each pass because every added file pushes the
                // add-file row one row further down.
                string data = Run("show Data");
                // The add-file row is found by its text and addressed with column -1; an accepted
                // path prints nothing, which is checked for every file.
                Assert.Equal(string.Empty, Run($"set Data {RowOf(data, "Click here to add a file")} -1 {file}"));
            }
        }

        [Fact]
        public void EditOpensTheExternalModelWorkpageWithItsModels()
        {
            string file = NewFile("a{1}.inp");
            OpenModel(file);
            Run("select Data 0");
            // A is taken, so the second system gets cell B and prints its name.
            Assert.Equal("B\n", Run("system model Other"));
            Run("edit B");

            Assert.Contains("Edit...", Run("menu ProjectSchematic"));
            Assert.Contains("B:Other", Run("show tabs"));
            string data = Run("show Data");
            Assert.Contains("Schematic B : Other", data);
            Assert.Contains("Data Source | Location | Identifier | Description", data);
            Assert.Contains("Click here to add a file", Line(data, 0));
            // B's Property view must not carry over the file that was selected on A's tab.
            Assert.DoesNotContain(file, Run("show Property"));

            // Back on A's tab, its file is still the selected one.
            Run("edit A");
            Assert.Contains(file, Run("show Property"));
        }

        [Fact]
        public void OutlineAddsTypedAndBrowsedFilesAndReplacesAFile()
        {
            string cdb = NewFile("base.cdb"), inp = NewFile("part.inp"), bdf = NewFile("other.bdf");
            OpenModel(cdb);

            // The dialog is preset to return the .inp path; pressing the edit button in row 1,
            // column 0 (the add-file row below the single file) prints a menu whose entry 0 is
            // Browse....
            Assert.Contains("Browse...", Run($"dialog {inp}", "button Data 1 0"));
            Run("click 0");
            // The file filter lists all external model formats together first, then each format on
            // its own.
            Assert.StartsWith("All External Model Formats|*.cdb;*.inp;*.bdf;*.nas;*.dat;|MAPDL Input (*.cdb)|", Run("show dialog"));
            // Browsing on row 0 replaces base.cdb with other.bdf, and the file keeps its
            // identifier File1, as the next check shows.
            Run($"dialog {bdf}", "button Data 0 0", "click 0");

            string data = Run("show Data");
            Assert.Contains($"{bdf} | * [...] | File1", Line(data, 0));
            Assert.Contains($"{inp} | * [...] | File2", Line(data, 1));
            // The Abaqus file has the "add supporting file" child row; the others have none.
            Assert.Contains("Click here to add a supporting file", Line(data, 2));
            Assert.Contains("Click here to add a file", Line(data, 3));

            // File2 already belongs to part.inp in row 1, so giving row 0 that identifier is
            // refused.
            Assert.Equal("refused\n", Run("set Data 0 1 File2"));
            // Column 1 holds the identifier and column 2 the description.
            Run("set Data 0 1 Base", "set Data 0 2 Base mesh");
            Assert.Contains($"{bdf} | * [...] | Base | Base mesh", Line(Run("show Data"), 0));

            // A file of another design point's folder is refused, as a new file or over a file.
            Melmedex.Core.Services.DesignPointService.ProjectDirectory = folder;
            // The project directory is set first so that the design point command and the dp0
            // folder refer to the same place.
            Run("designpoint");
            Directory.CreateDirectory(Path.Combine(folder, "dp0"));
            string old = NewFile(Path.Combine("dp0", "old.inp"));
            // Row 3 is the add-file row and row 0 an existing file; the same error is given for
            // both, and the file is added nowhere.
            Assert.StartsWith("error: Files from non-current design point locations", Run($"set Data 3 -1 {old}"));
            Assert.StartsWith("error: Files from non-current design point locations", Run($"set Data 0 -1 {old}"));
            Assert.DoesNotContain(old, Run("show Data"));

            // A file row may be cut; the "add a file" row only copied.
            TableView view = (TableView)UIManager.Instance.GetActiveWorkspace().GetView("Data");
            Run("select Data 0");
            // `GetCopyOption` is read straight from the view for whichever row is selected.
            Assert.Equal(ClipboardOption.CopyCut, view.GetCopyOption());
            Run("select Data 3");
            Assert.Equal(ClipboardOption.Copy, view.GetCopyOption());
        }

        [Fact]
        public void SupportingFilesOfAnAbaqusFileAreAddedReplacedRenamedAndDescribed()
        {
            string inp = NewFile("part.inp"), first = NewFile("materials.inp"), second = NewFile("materials2.inp"), third = NewFile("materials3.inp");
            OpenModel(inp);

            // Row 1 is the supporting-file add row of part.inp, so the first supporting file comes
            // in as File2.
            Run($"dialog {first}", "button Data 1 0", "click 0");
            Assert.Contains($"{first} | * [...] | File2", Line(Run("show Data"), 1));
            // Row 1 now holds materials.inp, so this Browse replaces it; the new file keeps File2.
            Run($"dialog {second}", "button Data 1 0", "click 0");
            Assert.Contains($"{second} | * [...] | File2", Line(Run("show Data"), 1));
            // The supporting add row has moved to row 2, so materials3.inp is added below the
            // existing supporting file.
            Run($"dialog {third}", "button Data 2 0", "click 0");

            // Identifiers are unique across the files and supporting files of the model.
            Assert.Equal("refused\n", Run("set Data 2 1 File1"));
            // Both the rename and the description are accepted silently.
            Assert.Equal(string.Empty, Run("set Data 2 1 Materials", "set Data 2 2 Material cards"));
            string data = Run("show Data");
            Assert.Contains($"{second} | * [...] | File2 | ", Line(data, 1));
            Assert.Contains($"{third} | * [...] | Materials | Material cards", Line(data, 2));
            Assert.Contains("Click here to add a supporting file", Line(data, 3));

            // The add row's identifier and description take no edit.
            var model = (Melmedex.ExternalModel.GUI.FilesOutlineModel)((TableView)UIManager.Instance.GetActiveWorkspace().GetView("Data")).TableModel;
            // `GetChildren(null)` gives the top-level rows; the first is part.inp, and its last
            // child is the add-supporting-file row.
            TreeNodeInfo addRow = model.GetChildren(model.GetChildren(null).First()).Last();
            // `SetCellData` returns false for refused edits, here on the identifier and
            // description columns of the add row.
            Assert.False(model.SetCellData(addRow, 1, "Extra"));
            Assert.False(model.SetCellData(addRow, 2, "Extra"));
        }

        [Fact]
        public void PropertyEditsAreWrittenToEverySelectedFile()
        {
            OpenModel(NewFile("a.cdb"), NewFile("b.cdb"));
            Run("select Data 0,1");
            string properties = Run("show Property");
            Assert.Contains("Multiple files - Applies to selected files", properties);
            // Before the source changes, the Process Mesh200 row is offered; once Abaqus is
            // written it is gone, as the loop below checks.
            Assert.Contains("Process Mesh200", properties);

            SetProperty("Application Source", 1, "Abaqus");
            SetProperty("Unit System", 1, "Metric (mm, t, N, s, mV, mA)");
            // Value and unit are set separately: 2.5 in column 1, then mm in column 2. Each file
            // later shows 2500 mm, so the unit change converted the value by a factor of 1000
            // rather than only relabelling it.
            SetProperty("Origin X", 1, "2.5");
            SetProperty("Origin X", 2, "mm");
            // The Offset method is what makes the Node Offset row appear, so it is written first.
            SetProperty("Node And Element Renumbering Method", 1, "Offset");
            SetProperty("Node Offset", 1, "1000");
            SetProperty("Process Model Data", 1, "True");

            // Each file alone shows what was written to both.
            foreach (int row in new[] { 0, 2 })
            {
                Run($"select Data {row}");
                string single = Run("show Property");
                Assert.Contains("Abaqus", single);
                Assert.Contains("Metric (mm, t, N, s, mV, mA)", single);
                Assert.Contains("2500 | mm", Line(single, RowOf(single, "Origin X")));
                Assert.Contains("1000", Line(single, RowOf(single, "Node Offset")));
                Assert.Contains("True", Line(single, RowOf(single, "Process Model Data")));
                Assert.DoesNotContain("Process Mesh200", single);
            }

            // Copies bring back automatic renumbering and offer to transform the original.
            Run("select Data 0,2");
            // Two copies are written to both selected files at once.
            SetProperty("Number Of Copies", 1, "2");
            properties = Run("show Property");
            // With copies, renumbering goes back to Automatic and the Node Offset row is no longer
            // shown.
            Assert.Contains("Automatic", Line(properties, RowOf(properties, "Renumbering")));
            Assert.DoesNotContain("Node Offset", properties);
            Assert.Contains("Transform Original", properties);
        }

        [Fact]
        public void BrowseAddsAndReplacesExternalDataFilesAndCancelChangesNothing()
        {
            string a = NewFile("a.csv"), b = NewFile("b.csv"), c = NewFile("c.csv"), coord = NewFile("part.coord");
            // part.info is created next to part.coord but is never passed to the dialog.
            NewFile("part.info");
            Run("system load Loads", "edit A");

            // The dialog returns four paths, and the edit button of the add-file row in a fresh
            // External Data setup is pressed.
            Assert.Contains("Browse...", Run($"dialog {a} {b} {coord} {NewFile("skin.surface")}", "button Data 0 0"));
            Run("click 0");
            // The .info file attached while the files are added gets an identifier of its own.
            string[] identifiers = Run("show Data").Split('\n').Select(l => l.Split(" | ")).Where(l => l.Length > 2 && l[2].StartsWith("File")).Select(l => l[2].Split(' ')[0]).ToArray();
            // The four chosen files plus the attached part.info give five distinct identifiers.
            Assert.Equal(5, identifiers.Distinct().Count());
            // The External Data file filter is only "All Files".
            Assert.Equal("All Files (*.*)|*.*", Run("show dialog").TrimEnd());
            // Browsing on row 0 replaces a.csv with c.csv, while b.csv stays in row 1.
            Run($"dialog {c}", "button Data 0 0", "click 0");
            string data = Run("show Data");
            Assert.Contains(c, Line(data, 0));
            Assert.Contains(b, Line(data, 1));

            // No dialog path is set before this Browse; the test treats that as a cancel, and the
            // view must stay exactly as before.
            Run("button Data 1 0", "click 0");
            Assert.Equal(data, Run("show Data"));
        }

        [Fact]
        public void BrowseAttachesAndReplacesTheSupportingFileOfAnExternalDataTraceFile()
        {
            string coord = NewFile("trace.coord"), first = NewFile("first.info"), second = NewFile("second.info");
            // The trace file is typed straight into the add-file row, so row 1 becomes its
            // supporting-file row.
            Run("system load Loads", "edit A", $"set Data 0 -1 {coord}");

            Run($"dialog {first}", "button Data 1 0", "click 0");
            Assert.Contains(first, Line(Run("show Data"), 1));
            // A second Browse on the same row replaces first.info.
            Run($"dialog {second}", "button Data 1 0", "click 0");
            string data = Run("show Data");
            Assert.Contains(second, Line(data, 1));
            // After the replacement, row 2 is still the add-file row, so no extra supporting row
            // was added.
            Assert.Contains("Click here to add a file", Line(data, 2));
        }

        [Fact]
        public void ApplicationSourceFollowsTheExtensionAndOnlyKnownNamesAreTaken()
        {
            OpenModel(NewFile("mesh.dat"), NewFile("mesh.xyz"));
            Run("select Data 0");
            string properties = Run("show Property");
            // The .dat extension gives NASTRAN.
            Assert.Contains("NASTRAN", Line(properties, RowOf(properties, "Application Source")));
            Run("select Data 1");
            // The .xyz file shows MAPDL.
            Assert.Contains("MAPDL", Run("show Property"));

            // A name outside the known sources is reported as an error and is not applied.
            Assert.Equal("error: Unknown application source Solver\n", SetProperty("Application Source", 1, "Solver"));
            // A unit system name that maps to none leaves the file's unit system to be chosen.
            SetProperty("Unit System", 1, "Metric (m, kg, N, s, V, A)");
            // A known unit system is set first, so that switching to "Imperial", which maps to
            // none, visibly leaves the unit system underdefined.
            SetProperty("Unit System", 1, "Imperial");
            Assert.Contains("(underdefined", Line(Run("show Property"), RowOf(Run("show Property"), "Unit System")));

            // Mesh200 elements are only processed from MAPDL sources.
            SetProperty("Process Mesh200", 1, "True");
            SetProperty("Application Source", 1, "Abaqus");
            // Going to Abaqus and back to MAPDL clears the earlier True, so Process Mesh200 reads
            // False again.
            SetProperty("Application Source", 1, "MAPDL");
            properties = Run("show Property");
            Assert.Contains("False", Line(properties, RowOf(properties, "Process Mesh200")));
        }

        [Fact]
        public void AMissingFileMarksTheRowRedAndTheComponentForAttention()
        {
            string cdb = NewFile("base.cdb");
            OpenModel(cdb);
            // While the file exists, the component is up to date.
            Assert.Contains("A: Parts [ExternalModelSetup] UpToDate", Run("show schematic"));

            File.Delete(cdb);
            // The file is deleted and the workpage is left and reopened, so the outline is hooked
            // again and checks the file afresh.
            Run("layout Project", "edit A");
            // Hooked again after the file was typed in, the outline focuses the file's row.
            Assert.Equal(0, ((TableView)UIManager.Instance.GetActiveWorkspace().GetView("Data")).TableModel.UIState.FocusedRow);
            // The missing file's row is shown in red.
            Assert.Contains("(red)", Line(Run("show Data"), 0));
            Assert.Contains("A: Parts [ExternalModelSetup] AttentionRequired", Run("show schematic"));
        }

        [Fact]
        public void LeavingTheWorkpageUnhooksTheModelsAndStopsTheirListening()
        {
            // Handler counts are taken before anything opens, so the later checks compare against
            // the session's own baseline.
            int before = EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.EntitiesCreatedName);
            int deletedBefore = EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.EntitiesDeletedName);
            OpenModel();
            // Opening the workpage adds exactly one EntitiesCreated handler.
            Assert.Equal(before + 1, EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.EntitiesCreatedName));

            Run("layout Project");
            // With the Project layout, the Data view is empty and both handler counts are back to
            // their baseline.
            Assert.Equal("Data: \n", Run("show Data"));
            Assert.Equal(before, EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.EntitiesCreatedName));
            Assert.Equal(deletedBefore, EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.EntitiesDeletedName));

            // Reopening and then closing must also leave no extra handler.
            Run("edit A", "close");
            Assert.Equal(before, EventHandlers.Count(FrameworkEvents.Instance, FrameworkEvents.EntitiesCreatedName));
        }
    }
}
