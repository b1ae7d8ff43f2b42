using System;
using System.IO;
using System.Linq;
using Melmedex.Addins.Infrastructure.Events;
using Melmedex.ExternalLoad.Example;
using Xunit;

namespace Melmedex.ExternalLoad.Tests
{
    /// <summary>
    /// The External Model setup (Edit..., its outline and properties) and the edit button's Browse,
    /// driven through the example's host session.
    /// </summary>
    public sealed class ExternalModelTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("extmodel-").FullName;
        private readonly HostSession host = new HostSession();

        public void Dispose()
        {
            host.Dispose();
            Directory.Delete(folder, true);
        }

        private string NewFile(string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "1,2,3\n");
            return path;
        }

        private string Run(params string[] lines) => string.Concat(lines.Select(host.Run));

        /// <summary>The line of a rendered view that shows a row, e.g. "  3: ...".</summary>
        private static string Line(string view, int row) =>
            view.Split('\n').Single(l => l.StartsWith($"  {row}: "));

        /// <summary>The index of the first row of a rendered view whose text contains a label.</summary>
        private static int RowOf(string view, string label) =>
            view.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && char.IsDigit(l[0]) && l.Contains(label))
                .Select(l => int.Parse(l.Split(':')[0])).First();

        /// <summary>An External Model system "Parts" at A, opened, with the files typed in.</summary>
        private void OpenModel(params string[] files)
        {
            Run("system model Parts", "edit A");
            foreach (string file in files)
            {
                string data = Run("show Data");
                Assert.Equal(string.Empty, Run($"set Data {RowOf(data, "Click here to add a file")} -1 {file}"));
            }
        }

        [Fact]
        public void EditOpensTheExternalModelWorkpageWithItsModels()
        {
            Assert.Equal("A\n", Run("system model Parts"));
            Run("edit A");

            Assert.Contains("Edit...", Run("menu ProjectSchematic"));
            Assert.Contains("A:Parts", Run("show tabs"));
            string data = Run("show Data");
            Assert.Contains("Schematic A : Parts", data);
            Assert.Contains("Data Source | Location | Identifier | Description", data);
            Assert.Contains("Click here to add a file", Line(data, 0));
            Assert.StartsWith("Property: ", Run("show Property"));
        }

        [Fact]
        public void OutlineAddsTypedAndBrowsedFilesAndReplacesAFile()
        {
            string cdb = NewFile("base.cdb"), inp = NewFile("part.inp"), bdf = NewFile("other.bdf");
            OpenModel(cdb);

            Assert.Contains("Browse...", Run($"dialog {inp}", "button Data 1 0"));
            Run("click 0");
            Assert.StartsWith("All External Model Formats|*.cdb;*.inp;*.bdf;*.nas;*.dat;|MAPDL Input (*.cdb)|", Run("show dialog"));
            Run($"dialog {bdf}", "button Data 0 0", "click 0");

            string data = Run("show Data");
            Assert.Contains($"{bdf} | [...] | File1", Line(data, 0));
            Assert.Contains($"{inp} | [...] | File2", Line(data, 1));
            // The Abaqus file has the "add supporting file" child row; the others have none.
            Assert.Contains("Click here to add a supporting file", Line(data, 2));
            Assert.Contains("Click here to add a file", Line(data, 3));
        }

        [Fact]
        public void SupportingFilesOfAnAbaqusFileAreAddedReplacedRenamedAndDescribed()
        {
            string inp = NewFile("part.inp"), first = NewFile("mat.txt"), second = NewFile("mat2.txt");
            OpenModel(inp);

            Run($"dialog {first}", "button Data 1 0", "click 0");
            Assert.Contains($"{first} | [...]* | File2", Line(Run("show Data"), 1));
            Run($"dialog {second}", "button Data 1 0", "click 0");
            Assert.Contains($"{second} | [...]* | File2", Line(Run("show Data"), 1));

            // Identifiers are unique across the files and supporting files of the model.
            Assert.Equal("refused\n", Run("set Data 1 1 File1"));
            Assert.Equal(string.Empty, Run("set Data 1 1 Materials", "set Data 1 2 Material cards"));
            string data = Run("show Data");
            Assert.Contains($"{second} | [...]* | Materials | Material cards", Line(data, 1));
            Assert.Contains("Click here to add a supporting file", Line(data, 2));
        }

        [Fact]
        public void PropertyEditsAreWrittenToEverySelectedFile()
        {
            OpenModel(NewFile("a.cdb"), NewFile("b.cdb"));
            Run("select Data 0,1");
            string properties = Run("show Property");
            Assert.Contains("Multiple files - Applies to selected files", properties);
            Assert.Contains("Process Mesh200", properties);

            Run($"set Property {RowOf(properties, "Application Source")} 1 Abaqus");
            Run($"set Property {RowOf(properties, "Unit System")} 1 Metric (mm, t, N, s, mV, mA)");
            Run($"set Property {RowOf(properties, "Origin X")} 1 2.5", $"set Property {RowOf(properties, "Origin X")} 2 mm");
            Run($"set Property {RowOf(properties, "Number Of Copies")} 1 2");

            // Each file alone shows what was written to both.
            foreach (int row in new[] { 0, 2 })
            {
                Run($"select Data {row}");
                string single = Run("show Property");
                Assert.Contains("Abaqus", single);
                Assert.Contains("Metric (mm, t, N, s, mV, mA)", single);
                Assert.Contains("2500 | mm", Line(single, RowOf(single, "Origin X")));
                Assert.Contains("Transform Original", single);
                Assert.DoesNotContain("Process Mesh200", single);
            }
        }

        [Fact]
        public void BrowseAddsAndReplacesExternalDataFilesAndCancelChangesNothing()
        {
            string a = NewFile("a.csv"), b = NewFile("b.csv"), c = NewFile("c.csv");
            Run("system load Loads", "edit A");

            Assert.Contains("Browse...", Run($"dialog {a} {b}", "button Data 0 0"));
            Run("click 0");
            Assert.Equal("All Files (*.*)|*.*", Run("show dialog").TrimEnd());
            Run($"dialog {c}", "button Data 0 0", "click 0");
            string data = Run("show Data");
            Assert.Contains(c, Line(data, 0));
            Assert.Contains(b, Line(data, 1));

            Run("button Data 1 0", "click 0");
            Assert.Equal(data, Run("show Data"));
        }

        [Fact]
        public void ApplicationSourceFollowsTheExtensionAndOnlyKnownSourcesAreTaken()
        {
            OpenModel(NewFile("mesh.dat"), NewFile("mesh.xyz"));
            Run("select Data 0");
            string properties = Run("show Property");
            Assert.Contains("NASTRAN", Line(properties, RowOf(properties, "Application Source")));
            Run("select Data 1");
            Assert.Contains("MAPDL", Run("show Property"));

            Assert.Equal("error: Unknown application source Solver\n", Run($"set Property {RowOf(properties, "Application Source")} 1 Solver"));
        }

        [Fact]
        public void AMissingFileMarksTheRowRedAndTheComponentForAttention()
        {
            string cdb = NewFile("base.cdb");
            OpenModel(cdb);
            Assert.Contains("A: Parts [ExternalModelSetup] UpToDate", Run("show schematic"));

            File.Delete(cdb);
            Run("layout Project", "edit A");
            Assert.Contains("(red)", Line(Run("show Data"), 0));
            Assert.Contains("A: Parts [ExternalModelSetup] AttentionRequired", Run("show schematic"));
        }

        [Fact]
        public void LeavingTheWorkpageUnhooksTheModelsAndStopsTheirListening()
        {
            int before = FrameworkEvents.Instance.HandlerCount(FrameworkEvents.EntitiesCreatedName);
            OpenModel();
            Assert.Equal(before + 1, FrameworkEvents.Instance.HandlerCount(FrameworkEvents.EntitiesCreatedName));

            Run("layout Project");
            Assert.Equal("Data: \n", Run("show Data"));
            Assert.Equal(before, FrameworkEvents.Instance.HandlerCount(FrameworkEvents.EntitiesCreatedName));
        }
    }
}
