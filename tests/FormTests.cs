/*
 * Drives Form1 end to end against the in-process host. Each test fills TerraExplorer.Current with
 * feature layers whose data files sit in a fresh temp folder, then Run starts the form on an STA
 * thread of its own and runs the test body there. A 10 ms WinForms timer on that thread answers
 * message boxes: it records each box's text in messages and presses the button named by answer.
 * This lets the body click buttons synchronously and then poll with WaitFor. The host is one
 * object per process and the constructor resets it, which is why test parallelization is switched
 * off for the whole assembly. AddBlockingLayer uses a named pipe to hold a build mid-way for the
 * abort tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TerraExplorerX;
using ThreeDMLTool.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ThreeDMLTool.Tests
{
    // Each test sets up the stand-in host, then drives Form1 as a user does, on a UI thread of its own.
    public class FormTests : IDisposable
    {
        private readonly TerraExplorer host = TerraExplorer.Current;
        /// <summary>
        /// A new random folder under the temp path for each test, since xUnit builds a new instance
        /// of the class per test. Data files, built 3DML files and pipes all go here, and Dispose
        /// deletes the folder with everything in it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Text of every message box answered, in the order shown; tests compare the whole list, so
        /// an extra or missing box fails them.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// Name of the button pressed on boxes with more than one button; it must be set before the
        /// click that leads to the box, since the timer reads it when the box appears.
        /// </summary>
        private DialogResult answer = DialogResult.No;
        /// <summary>
        /// Written and read only on the UI thread that Run starts.
        /// </summary>
        private Form1 form;

        /// <summary>
        /// The host is shared by every test in the process, so its project and both flags are reset
        /// here; tests that need other flags set them after this has run.
        /// </summary>
        public FormTests()
        {
            Directory.CreateDirectory(dir);
            ClearProject();
            host.IsPro = true;
            host.CanConvertToO3DML = false;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Items hands back a copy of the project list, so deleting while looping over it skips
        /// nothing; TEAdapterTests calls this too.
        /// </summary>
        internal static void ClearProject()
        {
            foreach (var item in TerraExplorer.Current.Items)
                TerraExplorer.Current.DeleteItem(TreeItemOf(item).ID);
        }

        /// <summary>
        /// The project only ever holds feature layers and mesh layers, so any other item would fail
        /// the cast.
        /// </summary>
        private static ITreeItem TreeItemOf(object item)
        {
            return item is IFeatureLayer66 layer ? layer.TreeItem : ((IMeshLayer)item).TreeItem;
        }

        /// <summary>
        /// The layer is named after the file without its extension, and its connection string puts
        /// FileName second, after TEPlugName, so the adapter must find it by key. An existing file
        /// is left as it is, so a named pipe made by AddBlockingLayer is never written to, which
        /// would block.
        /// </summary>
        private IFeatureLayer66 AddLayer(string fileName, bool models = true, bool groundObject = true)
        {
            string path = Path.Combine(dir, fileName);
            if (!File.Exists(path)) File.WriteAllText(path, "models of " + fileName);
            return host.CreateFeatureLayer(Path.GetFileNameWithoutExtension(fileName), "TEPlugName=OGR;FileName=" + path, LayerGeometryType.Point, models, groundObject);
        }

        // a data file that the build waits on until Release
        private string AddBlockingLayer(string fileName)
        {
            string path = Path.Combine(dir, fileName);
            // mkfifo makes a named pipe, so the build's read of this file blocks until a writer
            // opens it; this needs a Unix-like system with mkfifo on the path.
            Process.Start("mkfifo", path).WaitForExit();
            AddLayer(fileName);
            return path;
        }

        private static void Release(string fifo)
        {
            // Opening the write end blocks until the reader has the pipe open, so this runs off
            // the UI thread; closing it at once gives the reader end of file, an empty source.
            Task.Run(() => new FileStream(fifo, FileMode.Open, FileAccess.Write).Dispose());
        }

        private string[] MeshPaths()
        {
            // Mesh layers in project order; the host appends new ones at the end unless it is
            // given an index.
            return host.Items.OfType<IMeshLayer>().Select(mesh => mesh.Path).ToArray();
        }

        /// <summary>
        /// Column 0 of each row holds the layer name, column 1 the data file path and column 2 the
        /// status text, as the tests below read them.
        /// </summary>
        private ListView List => (ListView)form.Controls["listView1"];

        private string Status(int index) => List.Items[index].SubItems[2].Text;

        /// <summary>
        /// PerformClick runs the handler on this thread before returning; any box the handler shows
        /// is answered by the timer inside the box's modal loop.
        /// </summary>
        private void Click(string button) => ((Button)form.Controls[button]).PerformClick();

        private void Build(DialogResult replace)
        {
            // The test expects btnCreate to stay disabled while a build runs, so waiting for it to
            // come back waits for the whole build, including any question the build asks.
            answer = replace;
            Click("btnCreate");
            WaitFor(() => form.Controls["btnCreate"].Enabled);
        }

        // starts Form1 as Program.Main does, waits until it has asked the host, then runs the body
        private void Run(Action body)
        {
            Exception error = null;
            // WinForms controls must be used on the thread that created them and need a
            // single-threaded apartment, so the form, the timer and the test body all share this
            // thread.
            var thread = new Thread(() =>
            {
                // A WinForms timer fires only while this thread pumps messages, in WaitFor's
                // DoEvents or in a message box's modal loop; that is what lets it answer boxes
                // that block a click handler.
                var timer = new System.Windows.Forms.Timer { Interval = 10, Enabled = true };
                timer.Tick += (s, e) => AnswerMessageBoxes();
                try
                {
                    form = new Form1();
                    form.Show();
                    // Waits until the form has finished asking the host, marked by the arrow
                    // cursor, or until the form has closed itself, as it does on a refused
                    // licence.
                    WaitFor(() => form.IsDisposed || form.Cursor == Cursors.Arrow);
                    body();
                }
                catch (Exception ex)
                {
                    // An exception left on this thread would not fail the test, so it is kept and
                    // rethrown on the test thread once this thread ends.
                    error = ex;
                }
                timer.Dispose();
                form.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) throw new Exception("on the UI thread", error);
        }

        private void AnswerMessageBoxes()
        {
            // Boxes are found by the private type and field names of the WinForms MessageBox
            // implementation in use. Filtering on DialogResult None skips a box already answered
            // but not yet closed, and ToList copies the list because clicking closes forms.
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible && f.DialogResult == DialogResult.None).ToList())
            {
                messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                var buttons = box.Controls.OfType<Button>().ToList();
                // A single button means an information box, pressed with OK; otherwise answer's
                // name, such as Yes, must equal a button's text with its mnemonic ampersand
                // removed.
                string wanted = buttons.Count == 1 ? "OK" : answer.ToString();
                buttons.First(button => button.Text.Replace("&", "") == wanted).PerformClick();
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Each wait gives up after 30 seconds with a TimeoutException, which Run passes on to
            // the test.
            var deadline = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > deadline) throw new TimeoutException();
                // DoEvents runs the form's queued work and the timer's ticks while the condition
                // is polled every 10 ms.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void LicenceRefused_ShowsTheErrorAndCloses()
        {
            // Without a Pro licence the form is expected to show only the NoLicense box and then
            // close itself, so the body just waits for disposal.
            host.IsPro = false;
            AddLayer("a.shp");
            Run(() => WaitFor(() => form.IsDisposed));
            Assert.Equal(new[] { Resources.NoLicense }, messages);
        }

        [Fact]
        public void Listing_ShowsTheModelLayersOfShpSqliteAndGpkg()
        {
            // c.kml is a point model layer too, so its absence shows the list keeps only shp,
            // sqlite and gpkg data; d.shp drops out because it is not shown as models.
            AddLayer("a.shp");
            AddLayer("b.sqlite");
            AddLayer("c.kml");
            AddLayer("d.shp", models: false);
            AddLayer("e.gpkg");
            Run(() =>
            {
                Assert.Equal(new[] { "a", "b", "e" }, List.Items.Cast<ListViewItem>().Select(item => item.Text));
                Assert.Equal(Path.Combine(dir, "e.gpkg"), List.Items[2].SubItems[1].Text);
                Assert.All(List.Items.Cast<ListViewItem>(), item => Assert.True(item.Checked && item.SubItems[2].Text == Resources.Status_None));
                Assert.True(form.Controls["btnCreate"].Enabled);
            });
        }

        [Fact]
        public void BuildPerLayer_WritesEachCheckedLayerThenLoadsOrReplaces()
        {
            var a = AddLayer("a.shp");
            var b = AddLayer("b.sqlite", groundObject: false);
            AddLayer("c.gpkg");
            Run(() =>
            {
                // Unchecking c keeps it out of the build: no c.3dml is written and its status
                // stays None.
                List.Items[2].Checked = false;
                // Answering No keeps the feature layers. Each checked layer gets its own .3dml
                // beside its data file, the meshes are appended at the root, and GroundObject is
                // back to each layer's own value.
                Build(DialogResult.No);
                Assert.Contains("models of a.shp", File.ReadAllText(Path.Combine(dir, "a.3dml")));
                Assert.Contains("models of b.sqlite", File.ReadAllText(Path.Combine(dir, "b.3dml")));
                Assert.False(File.Exists(Path.Combine(dir, "c.3dml")));
                Assert.Equal(new[] { Resources.Status_Done, Resources.Status_Done, Resources.Status_None }, new[] { Status(0), Status(1), Status(2) });
                Assert.Equal(new[] { Path.Combine(dir, "a.3dml"), Path.Combine(dir, "b.3dml") }, MeshPaths());
                Assert.True(a.GroundObject && !b.GroundObject);

                List.Items[0].Checked = List.Items[1].Checked = true;
                // Answering Yes replaces in place. a.3dml goes in at a's index 0 and a is removed,
                // then b.3dml goes in at b's index 1, giving a.3dml, b.3dml, c and then the two
                // meshes of the first build. Both builds asked the replace question.
                Build(DialogResult.Yes);
                Assert.Equal(new[] { "c" }, List.Items.Cast<ListViewItem>().Select(item => item.Text));
                Assert.Equal(new[] { "a.3dml", "b.3dml", "c", "a.3dml", "b.3dml" }, host.Items.Select(item => item is IMeshLayer mesh ? Path.GetFileName(mesh.Path) : TreeItemOf(item).Name));
                Assert.Equal(new[] { Resources.ReplaceFeatureLayers, Resources.ReplaceFeatureLayers }, messages);
            });
        }

        [Fact]
        public void CombinedBuild_WritesOneFileFromAllCheckedLayers()
        {
            AddLayer("a.shp");
            AddLayer("b.gpkg");
            Run(() =>
            {
                ((CheckBox)form.Controls["chkCombineAllSources"]).Checked = true;
                // With the box checked, all checked layers go into one file named after the first
                // layer plus Combined, beside that layer's data file.
                Build(DialogResult.No);
                string combined = File.ReadAllText(Path.Combine(dir, "aCombined.3dml"));
                Assert.Contains("models of a.shp", combined);
                Assert.Contains("models of b.gpkg", combined);

                List.Items[0].Checked = List.Items[1].Checked = true;
                // aCombined.3dml already exists, so this build is expected to write
                // aCombined1.3dml. The expected order puts the new mesh after the first one, not
                // in a removed layer's place, and both feature layers leave the project and the
                // list.
                Build(DialogResult.Yes);
                Assert.Equal(new[] { Path.Combine(dir, "aCombined.3dml"), Path.Combine(dir, "aCombined1.3dml") }, MeshPaths());
                Assert.Empty(host.Items.OfType<IFeatureLayer66>());
                Assert.Empty(List.Items);
            });
        }

        [Fact]
        public void O3dml_IsWrittenAndLoadedInsteadOfThe3dml()
        {
            // With conversion allowed, the title and the checkbox mention o3DML, and the build is
            // expected to leave only the .o3dml, which this host fills with a copy of the 3dml
            // content.
            host.CanConvertToO3DML = true;
            AddLayer("a.shp");
            Run(() =>
            {
                Assert.Contains("o3DML", form.Text);
                Assert.Contains("o3DML", form.Controls["chkCombineAllSources"].Text);
                Build(DialogResult.No);
                Assert.Contains("models of a.shp", File.ReadAllText(Path.Combine(dir, "a.o3dml")));
                Assert.False(File.Exists(Path.Combine(dir, "a.3dml")));
                Assert.Equal(new[] { Path.Combine(dir, "a.o3dml") }, MeshPaths());
            });
        }

        [Fact]
        public void MissingDataFile_ShowsTheErrorAndBuildsTheOthers()
        {
            AddLayer("a.shp");
            AddLayer("b.shp");
            // The layer stays in the project while its data file is gone.
            File.Delete(Path.Combine(dir, "a.shp"));
            Run(() =>
            {
                Build(DialogResult.No);
                // Formatting Status_Error with an empty argument gives its fixed text, so the
                // status must start with that text and also name the missing file.
                Assert.StartsWith(string.Format(Resources.Status_Error, ""), Status(0));
                Assert.Contains("a.shp", Status(0));
                Assert.Equal(Resources.Status_Done, Status(1));
                Assert.True(File.Exists(Path.Combine(dir, "b.3dml")));
            });
        }

        [Fact]
        public void Abort_StopsTheBuild()
        {
            // a.shp is a pipe, so the build stalls while reading the first layer and is still
            // running when Abort is clicked.
            string fifo = AddBlockingLayer("a.shp");
            AddLayer("b.shp");
            Run(() =>
            {
                // Yes confirms the abort question; no replace question is expected, since this
                // build never finishes.
                answer = DialogResult.Yes;
                Click("btnCreate");
                Click("btnAbort");
                ((CheckBox)form.Controls["chkCombineAllSources"]).Checked = true; // re-enabled while the job winds down
                // The build can only see the abort once the blocked read returns, which needs the
                // pipe released.
                Release(fifo);
                WaitFor(() => form.Controls["btnCreate"].Enabled);
                // b never started, yet it is expected to be marked Aborted too.
                Assert.Equal(new[] { Resources.Status_Aborted, Resources.Status_Aborted }, new[] { Status(0), Status(1) });
            });
            Assert.Equal(new[] { Resources.AbortCreation }, messages);
            // Checked after Run, once the form is disposed: the stopped build must leave no .3dml
            // behind.
            Assert.Empty(Directory.GetFiles(dir, "*.3dml"));
        }

        [Fact]
        public void CloseDuringBuild_AbortsThenCloses()
        {
            string fifo = AddBlockingLayer("a.shp");
            Run(() =>
            {
                answer = DialogResult.Yes;
                Click("btnCreate");
                // Closing during a build asks the same abort question, and the form is expected to
                // close only after the released job ends.
                Click("btnClose");
                Release(fifo);
                WaitFor(() => form.IsDisposed);
            });
            Assert.Equal(new[] { Resources.AbortCreation }, messages);
        }
    }
}
