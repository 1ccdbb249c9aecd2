using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.CAM;
using CamBam.UI;
using Xunit;

namespace FileMerge.Tests
{
    /// <summary>
    /// File Merge's jobs, worked through its window as CamBam starts it.
    /// The host's state is static, so the tests stay in this one class and run one at a time.
    /// </summary>
    public class FileMergeTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp folder keeps saved drawings and the config file apart from
        /// other runs.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private CamBamUI ui;

        public FileMergeTests()
        {
            Directory.CreateDirectory(dir);
            // Relative paths now resolve into the test's own folder.
            Environment.CurrentDirectory = dir;
            // Replacing the static defaults points the config file at the test's folder, which is
            // where the config test looks for FileMerge.config.
            CamBamConfig.Defaults = new CamBamConfig { SystemPath = dir };
            Start();
        }

        public void Dispose()
        {
            // The main window is disposed before the folder holding its files is deleted, with its
            // contents.
            ThisApplication.TopWindow.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ImportAddsDrawingsWithNewNamesAndIds()
        {
            // The current drawing already uses IDs 1 and 2, so merged entities are expected to be
            // renumbered from 3 upward.
            string current = Save("current.cb", new[] { Layer("Layer1", 1, 2) }, Part("Part1", "", Op(1)));
            string a = Save("a.cb", new[] { Layer("Layer1", 10, 20) },
                Part("Part1", "20", Op(20, 10), new MOP3DSurface { PrimitiveIds = new[] { 20 }, BoundaryShapeIds = new[] { 10 } }));
            string b = Save("b.cb", new[] { Layer("Holes", 5) }, Part("Part1", "", Op(5)));
            ui.OpenFile(current, true);
            // An empty layer added only in memory must survive the import and keep its place as
            // the second layer.
            CamBamUI.MainUI.ActiveView.CADFile.Layers.Add(Layer("Sketch"));
            FileMergeUI window = OpenFileMerge();
            Choose(window, null, a, b);
            Click(window, "btnMerge");

            CADFile cad = CamBamUI.MainUI.ActiveView.CADFile;
            Assert.Equal(current, cad.Filename);
            // The second Layer1 clashes and is expected as Layer2, while Holes keeps its name.
            Assert.Equal(new[] { "Layer1", "Sketch", "Layer2", "Holes" }, cad.Layers.Select(layer => layer.Name));
            // IDs 10 and 20 in a.cb become 3 and 4, the next IDs after 1 and 2.
            Assert.Equal(new[] { 3, 4 }, cad.Layers["Layer2"].Entities.Select(entity => entity.ID));
            Assert.Equal(new[] { 5 }, cad.Layers["Holes"].Entities.Select(entity => entity.ID));
            Assert.Equal(new[] { "Part1", "Part2", "Part3" }, cad.Parts.Select(part => part.Name));
            CAMPart part2 = cad.Parts[1];
            // The nesting ID is text, so "20" must follow entity 20 to its new ID, "4".
            Assert.Equal("4", part2.Nesting.PointListID);
            // Op(20, 10) becomes 4, 3: each ID is mapped and the order is kept.
            Assert.Equal(new[] { 4, 3 }, ((MOPFromGeometry)part2.MachineOps[0]).PrimitiveIds);
            MOP3DSurface surface = (MOP3DSurface)part2.MachineOps[1];
            Assert.Equal(new[] { 4 }, surface.PrimitiveIds);
            Assert.Equal(new[] { 3 }, surface.BoundaryShapeIds);
            // b.cb's entity 5 comes in after 3 and 4, so its next free ID, 5, happens to match.
            Assert.Equal(new[] { 5 }, ((MOPFromGeometry)cad.Parts[2].MachineOps[0]).PrimitiveIds);
            // Seven top-level nodes: four layers and three parts.
            Assert.Equal(7, ui.CADFileTree.Nodes.Count);
        }

        [Fact]
        public void MergeWithTemplatePutsEntitiesIntoTheLayerNamedByTheFile()
        {
            string template = Save("template.cb", new[] { Layer("Outline", 1), Layer("Other", 2) });
            // The part of the file name between the dots picks the template layer that receives
            // the entities.
            string outline = Save("x.Outline.cb", new[] { Layer("Cut", 7, 8) });
            string holes = Save("y.Holes.cb", new[] { Layer("Drill", 9) });
            ui.OpenFile(Save("current.cb", new[] { Layer("Current", 1) }), true);
            FileMergeUI window = OpenFileMerge();
            Check(window, "rbMerge");
            Choose(window, template, outline, holes);
            Click(window, "btnMerge");

            CADFile cad = CamBamUI.MainUI.ActiveView.CADFile;
            // After a merge the open drawing is expected to be the template, not the drawing that
            // was current before.
            Assert.Equal(template, cad.Filename);
            Assert.Equal(new[] { "Outline", "Other", "Drill" }, cad.Layers.Select(layer => layer.Name));
            // Template entity 1 stays, and Cut's 7 and 8 become 3 and 4 after the template's
            // highest ID, 2.
            Assert.Equal(new[] { 1, 3, 4 }, cad.Layers["Outline"].Entities.Select(entity => entity.ID));
        }

        [Fact]
        public void MergeWithoutTemplateMergesIntoTheFirstChosenFile()
        {
            ui.OpenFile(Save("current.cb", new[] { Layer("Current", 1) }), true);
            string first = Save("first.cb", new[] { Layer("A", 1) });
            string second = Save("second.cb", new[] { Layer("B", 1) });
            FileMergeUI window = OpenFileMerge();
            // With nothing chosen, these two clicks in import and then merge mode must change
            // nothing that the later asserts would see.
            Click(window, "btnMerge");
            Check(window, "rbMerge");
            Click(window, "btnMerge");
            Choose(window, null, first, second);
            Click(window, "btnMerge");

            CADFile cad = CamBamUI.MainUI.ActiveView.CADFile;
            // Without a template, the open drawing is expected to take a name ending in
            // ".first.cb", so the first chosen file supplies it.
            Assert.EndsWith(".first.cb", cad.Filename);
            Assert.Equal(new[] { "A", "B" }, cad.Layers.Select(layer => layer.Name));
            // B's entity 1 clashes with A's and becomes 2.
            Assert.Equal(new[] { 2 }, cad.Layers["B"].Entities.Select(entity => entity.ID));
        }

        [Fact]
        public void ImportTakesTheLibraryInAsANewLayerWhateverItsFileName()
        {
            string current = Save("current.cb", new[] { Layer("Outline", 1) });
            string library = Save("lib.Outline.cb", new[] { Layer("Outline", 1) });
            ui.OpenFile(current, true);
            FileMergeUI window = OpenFileMerge();
            Choose(window, library);
            Click(window, "btnMerge");

            CADFile cad = CamBamUI.MainUI.ActiveView.CADFile;
            // The library's name part is ignored in import mode: the clashing layer becomes
            // Outline1.
            Assert.Equal(new[] { "Outline", "Outline1" }, cad.Layers.Select(layer => layer.Name));
            Assert.Equal(new[] { 2 }, cad.Layers["Outline1"].Entities.Select(entity => entity.ID));
        }

        [Fact]
        public void SwitchingModeRelabelsAndClearsTheChosenFiles()
        {
            string current = Save("current.cb", new[] { Layer("Layer1", 1) });
            string other = Save("other.cb", new[] { Layer("Other", 1) });
            ui.OpenFile(current, true);
            FileMergeUI window = OpenFileMerge();
            Choose(window, other, other);
            Check(window, "rbMerge");
            Assert.Equal("Template", window.Controls["btnLibTemp"].Text);
            // Switching mode is expected to clear both text boxes, so the next click has nothing
            // to merge.
            Assert.Equal("", window.Controls["tbFiles"].Text);
            Assert.Equal("", window.Controls["tbLibTemp"].Text);
            Check(window, "rbImport");
            Assert.Equal("Library", window.Controls["btnLibTemp"].Text);
            Click(window, "btnMerge");

            // The files chosen before the switch must not be imported after switching back.
            Assert.Equal(new[] { "Layer1" }, CamBamUI.MainUI.ActiveView.CADFile.Layers.Select(layer => layer.Name));
        }

        [Fact]
        public void ConfigIsWrittenOnCloseAndReadBackAtTheNextStart()
        {
            // In a fresh folder the window is expected to open in import mode.
            Assert.True(((RadioButton)OpenFileMerge().Controls["rbImport"]).Checked);
            // The change is made on the defaults, not in the window, and the next window is
            // expected to pick it up.
            FileMergeConfig.Defaults.DoMode = Mode.Merge;
            Assert.True(((RadioButton)OpenFileMerge().Controls["rbMerge"]).Checked);
            // Closing the main window must write the config file into the folder set as
            // SystemPath.
            ThisApplication.TopWindow.Close();
            Assert.True(File.Exists(Path.Combine(dir, "FileMerge.config")));

            // A second start in the same folder must read the saved mode back.
            Start();
            FileMergeUI window = OpenFileMerge();
            Assert.True(((RadioButton)window.Controls["rbMerge"]).Checked);
            Assert.Equal("Template", window.Controls["btnLibTemp"].Text);
        }

        [Fact]
        public void DoneClosesAndTheWindowComesBackAsItWas()
        {
            CamBamConfig.Defaults.ViewBackgroundColor = Color.White;
            FileMergeUI first = OpenFileMerge();
            FileMergeUI window = OpenFileMerge();
            // Closing one of two open windows must not affect the other.
            Click(first, "btnDone");
            window.Bounds = new Rectangle(60, 50, 500, 320);
            Click(window, "btnDone");
            Assert.True(window.IsDisposed);
            // The background colour is set beforehand so that this check shows Done leaves it
            // unchanged.
            Assert.Equal(Color.White, CamBamConfig.Defaults.ViewBackgroundColor);

            // The bounds set before Done are expected on the next window opened.
            Assert.Equal(new Rectangle(60, 50, 500, 320), OpenFileMerge().Bounds);
        }

        /// <summary>
        /// Starts the host and the plug-in as CamBam does.
        /// </summary>
        private void Start()
        {
            // A new CamBamUI also replaces the static MainUI and TopWindow, so later lookups reach
            // this host.
            ui = new CamBamUI();
            FileMergePlugin.InitPlugin(ui);
            ThisApplication.TopWindow.Show();
        }

        private FileMergeUI OpenFileMerge()
        {
            // Single throws unless exactly one Plugins item is labelled File Merge.
            ui.Menus.mnuPlugins.DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == "File Merge").PerformClick();
            // The newest owned FileMergeUI is taken to be the one the click just opened.
            return ThisApplication.TopWindow.OwnedForms.OfType<FileMergeUI>().Last();
        }

        /// <summary>
        /// Sets what the file dialogs hand over: the library or template file and the chosen files.
        /// </summary>
        private static void Choose(FileMergeUI window, string libTemplate, params string[] files)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            if (libTemplate != null)
            {
                // Reflection sets the private fields that the dialogs would fill; a renamed field
                // makes GetField return null and SetValue throw.
                typeof(FileMergeUI).GetField("libTemplateFile", flags).SetValue(window, libTemplate);
                window.Controls["tbLibTemp"].Text = libTemplate;
            }
            typeof(FileMergeUI).GetField("mergeFiles", flags).SetValue(window, new List<string>(files));
            // The text box is filled too, so the window shows what was chosen.
            window.Controls["tbFiles"].Text = string.Join("; ", files);
        }

        private static void Click(Form window, string button)
        {
            ((Button)window.Controls[button]).PerformClick();
        }

        private static void Check(Form window, string radioButton)
        {
            ((RadioButton)window.Controls[radioButton]).Checked = true;
        }

        private string Save(string name, Layer[] layers, params CAMPart[] parts)
        {
            CADFile cad = new CADFile();
            foreach (Layer layer in layers)
            {
                // The layer's entities were added before it had a parent, so they keep the given
                // IDs; adding the layer does not renumber them.
                cad.Layers.Add(layer);
            }
            foreach (CAMPart part in parts)
            {
                cad.Parts.Add(part);
            }
            string file = Path.Combine(dir, name);
            cad.Save(file);
            return file;
        }

        private static Layer Layer(string name, params int[] ids)
        {
            Layer layer = new Layer { Name = name };
            foreach (int id in ids)
            {
                // With no parent drawing yet, EntityList leaves the given ID in place.
                layer.Entities.Add(new Entity { ID = id });
            }
            return layer;
        }

        private static CAMPart Part(string name, string pointListId, params MachineOp[] ops)
        {
            CAMPart part = new CAMPart { Name = name };
            // An empty string means the part has no placing entity.
            part.Nesting.PointListID = pointListId;
            part.MachineOps.AddRange(ops);
            return part;
        }

        private static MOPFromGeometry Op(params int[] ids)
        {
            return new MOPFromGeometry { PrimitiveIds = ids };
        }
    }
}
