/*
 * Lists the compatible feature layers whose sources are shapefile, SQLite or GeoPackage files,
 * builds 3DML output from the checked ones, then offers to load the results or swap them in for
 * the source layers. The constructor fills the list from a background task that uses its own
 * TEAdapter. Create runs either one combined job or a chain of per-row jobs. Each job is started
 * on the UI thread, and its continuation runs on a task and returns to the UI thread through
 * ExecuteOnUIThread. CurrentJob is the shared state: timer1 reads it for progress, Abort and Close
 * act on it, and CreationFinished clears it and carries out any pending close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using ThreeDML;
using ThreeDMLTool.Properties;
using UIBase;

namespace ThreeDMLTool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs once before any Form1 is built, so the UI culture is in place before the form loads
        /// its resources. A missing registry key leaves key null, and the resulting exception is
        /// swallowed, as is a bad value, so the thread keeps its default culture.
        /// </summary>
        static Form1()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Skyline\TerraExplorer Globals"))
                {
                    CultureInfo cultureInfo = new CultureInfo(int.Parse(key.GetValue("LanguageId", "1033").ToString()));
                    Thread.CurrentThread.CurrentUICulture = cultureInfo;
                }
            }
            catch { }
        }

        public Form1()
        {
            // for designer form
            InitializeComponent();
            // Replace changes only captions that contain that exact substring.
            if (new TEAdapter().CanConvertToO3DML())
            {
                Text = Text.Replace("3DML", "o3DML");
                chkCombineAllSources.Text = chkCombineAllSources.Text.Replace("3DML", "o3DML");
            };

            // The wait cursor and the disabled Create button stay until the list arrives. The
            // continuation restores the cursor in every case but enables Create only on the
            // success path.
            Cursor = Cursors.WaitCursor;
            btnCreate.Enabled = false;
            CreateHandle(); // the task's continuation invokes on it, even when the host answers at once
            // Note: The following task is started on a synchronous context where the TEAdapter is already
            // present. However, the ThreeDML library is using the asynchronous version of the API. This task
            // initiates its own dedicated TEAdapter that runs on a thread-bound queue, thus preventing dead
            // locks while onitializing (and using) the TEAdapter.
            Task.Factory.StartNew(() =>
            {
                // The TEAdapter property is assigned here, on the background thread, and every
                // handler reads it later. Without a pro license the task returns null instead of a
                // list.
                TEAdapter = new TEAdapter();
                if (!TEAdapter.IsPro()) return null;
                return TEAdapter.GetCompatibleLayers().ToList();
            }).ContinueWith(t =>
            {
                // The rest touches controls, so it must run on the UI thread; Invoke needs the
                // window handle created above.
                this.Invoke(new MethodInvoker(() =>
                {
                    Cursor = Cursors.Arrow;
                    // On a fault, Create stays disabled after the flattened exception is shown.
                    if (t.IsFaulted)
                    {
                        Program.ShowError(t.Exception.Flatten());
                        return;
                    }

                    // Close is requested without returning here; the null check below still stops
                    // the list from filling, because the task returned null in this case.
                    if (!TEAdapter.IsPro())
                    {
                        Program.ShowError(Resources.NoLicense);
                        Close();
                    }

                    if (t.Result == null)
                        return;

                    foreach (var layer in t.Result)
                    {
                        var path = TEAdapter.GetFeatureLayerPath(layer);
                        // Only paths ending in .shp, .sqlite or .gpkg, in any letter case, are
                        // listed; other layers are skipped without notice.
                        if (!path.EndsWith(".shp", StringComparison.InvariantCultureIgnoreCase) &&
                            !path.EndsWith(".sqlite", StringComparison.InvariantCultureIgnoreCase) &&
                            !path.EndsWith(".gpkg", StringComparison.InvariantCultureIgnoreCase)) continue;
                        var item = listView1.Items.Add(layer.TreeItem.Name);
                        item.SubItems.Add(path);
                        item.SubItems.Add(Resources.Status_None);
                        // The tag keeps the layer and an output path that each job fills in later.
                        // Every listed row starts checked, with the None status.
                        item.Tag = new LayerTag { layer = layer, outFile = "" };
                        item.Checked = true;
                    }

                    btnCreate.Enabled = true;
                }));
            });
        }

        /// <summary>
        /// Null until the constructor's task assigns it; Create stays disabled until then.
        /// </summary>
        private TEAdapter TEAdapter { get; set; }

        /// <summary>
        /// Holds the running job, or the last one until CreationFinished sets it to null. The
        /// timer, Close, Abort and FormClosing all test it for null.
        /// </summary>
        private ThreeDML.Create3DML CurrentJob { get; set; }

        /// <summary>
        /// Number of rows counted into the combined job. UpdateDummyWorkItemProgress splits 100
        /// percent between them, and CreationFinished resets it to zero.
        /// </summary>
        private int checkedItems;

        /// <summary>
        /// Next progress threshold step in combined mode: row statuses advance when progress passes
        /// 100 / checkedItems * dummyWorkItemIndex.
        /// </summary>
        private int dummyWorkItemIndex;

        /// <summary>
        /// True while a finished 3DML still waits for o3DML conversion; timer1_Tick then caps the
        /// bar at 90.
        /// </summary>
        private bool bConvertToO3dmlState = false;

        /// <summary>
        /// Set when the window is asked to close during a job. CreationFinished clicks Close once
        /// the job has wound down, and a No in the abort prompt clears it.
        /// </summary>
        private bool CloseRequested { get; set; }

        private class LayerTag
        {
            public TerraExplorerX.IFeatureLayer66 layer;
            public string outFile;
        }

        private class Columns
        {
            public const int Name = 0;
            public const int Path = 1;
            public const int Status = 2;
        }

        /// <summary>
        /// Every row's status is reset, checked or not. timer1 is enabled only after the chosen
        /// path has been started.
        /// </summary>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            btnCreate.Enabled = false;
            btnAbort.Enabled = true;
            chkCombineAllSources.Enabled = false;
            foreach (ListViewItem item in listView1.Items)
            {
                item.SubItems[Columns.Status].Text = Resources.Status_None;
            }
            if (chkCombineAllSources.Checked)
            {
                ProcessCombineItems();
            }
            else
            { ProcessItem(0);
            }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Returns pathName itself when no file exists there. Otherwise it tries name1, name2 and
        /// so on in the same folder: with aCombined.3dml and aCombined1.3dml present, it returns
        /// aCombined2.3dml. Once the counter passes 100 it falls back to the original path, which
        /// the combined path then deletes before writing.
        /// </summary>
        private string GetUniqeOutputFileName(string pathName) {
            int fileNameNum = 1;
            string fileName = Path.GetFileNameWithoutExtension(pathName);
            string ouputName = pathName;
            while (File.Exists(ouputName))
            {
                ouputName = Path.Combine(Path.GetDirectoryName(pathName), fileName + fileNameNum + Path.GetExtension(pathName));
                fileNameNum++;
                if (fileNameNum > 100) return pathName;
            }
            return ouputName;
        }

        // Create the combined 3DML file
        private void ProcessCombineItems()
        {
            // Preserve all the layers that were on the earth
            Dictionary<TerraExplorerX.IFeatureLayer66, Object> dictGroundObjectsLayer = new Dictionary<TerraExplorerX.IFeatureLayer66, object>();
            // Builds one Create3DML from the first checked row, then adds every checked row's data
            // source to it and hides that layer's ground objects. The returned state is kept per
            // layer so that both the continuation and the catch can restore it.
            try
            {
                bool first = true;
                foreach (ListViewItem listItem in listView1.Items)
                {
                    if (listItem.Checked)
                    {
                        checkedItems++;
                        var filePath = listItem.SubItems[Columns.Path].Text;
                        var projectName = listItem.SubItems[Columns.Name].Text;
                        // The first checked row names the output, e.g. roads.shp becomes
                        // roadsCombined.3dml, or a numbered variant, in the same folder. Only this
                        // row gets outFile and the Creating status; later rows stay None until
                        // progress advances them.
                        if (first)
                        {
                            first = false;
                            // Starting at 1 makes the first status step happen once progress
                            // exceeds 100 / checkedItems percent.
                            dummyWorkItemIndex = 1;
                            progressBar1.Value = 0;
                            string destPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "Combined.3dml");
                            CurrentJob = new Create3DML
                            {
                                Description = filePath,
                                ProjectName = projectName,
                                Projection = new Projection(TEAdapter.MptProjection),
                                TargetFile = GetUniqeOutputFileName(destPath)
                            };
                            ((LayerTag)listItem.Tag).outFile = CurrentJob.TargetFile;
                            listItem.SubItems[Columns.Status].Text = Resources.Status_Creating;
                            if (File.Exists(CurrentJob.TargetFile))
                                File.Delete(CurrentJob.TargetFile);
                        }
                        var layer = ((LayerTag)listItem.Tag).layer;
                        ThreeDML.DataSourceModels dataSource = TEAdapter.GetDataSourceModels(projectName, filePath,layer);
                        CurrentJob.ModelsLayersSources.Add(dataSource);
                        object state = TEAdapter.DisableGroundObject(layer);
                        // Each layer is recorded right after it is disabled, so a failure partway
                        // through restores exactly the layers handled so far.
                        dictGroundObjectsLayer.Add(layer, state);
                    }
                }
                // With nothing checked, no job is created and CreationFinished only resets the
                // controls.
                if (checkedItems == 0)
                {
                    CreationFinished();
                    return;
                }
                // if you need to convert to O3DML, do it after you combine everything. Therefore
                // - always combine to 3DML and then convert 
                if (TEAdapter.CanConvertToO3DML())
                    bConvertToO3dmlState = true;
                else
                    bConvertToO3dmlState = false;
                // Execute the job asynchronously. The calling thread (main/UI thread) is suspected.
                CurrentJob.ExecuteAsync().ContinueWith((t) =>
                {
                    // re-enable all display layers that were on the earth
                    foreach (var dictGroundObject in dictGroundObjectsLayer)
                    {
                        // Ground objects are restored on the continuation's thread before any
                        // conversion, whether or not the job faulted.
                        TEAdapter.RestoreGroundObject(dictGroundObject.Key, dictGroundObject.Value);
                    }
                    // Convert using the standard using the o3dml TerraExporer API (Performance boost)
                    if (TEAdapter.CanConvertToO3DML() && TEAdapter.ConvertToO3DML(CurrentJob.TargetFile))
                    {
                        // After a successful conversion the 3DML is deleted and TargetFile points
                        // at the .o3dml file, so CreationFinished loads that file. Clearing the
                        // flag lets the bar reach 100.
                        File.Delete(CurrentJob.TargetFile);
                        CurrentJob.TargetFile = Path.ChangeExtension(CurrentJob.TargetFile, ".o3dml");
                        bConvertToO3dmlState = false;
                        System.Threading.Thread.Sleep(1000); //wait 1 sec until the o3dml will be ready (fast job) in TE 
                    }
                    // udpate the UI thread that the job has finished
                    ExecuteOnUIThread(() =>
                    {
                        // Only the innermost exception's message is shown. CreationFinished
                        // receives false on a fault and true otherwise, which sets Done or Error
                        // on every checked row.
                        if (t.IsFaulted)
                            MessageBox.Show(string.Format(Resources.Status_Error, t.Exception.Flatten().InnerException.Message));

                        CreationFinished(!t.IsFaulted);
                    });
                });
            }
            catch (Exception ex)
            {
                // A failure while building or starting the job also restores the ground objects
                // and ends the run as failed.
                foreach (var dictGroundObject in dictGroundObjectsLayer)
                    TEAdapter.RestoreGroundObject(dictGroundObject.Key, dictGroundObject.Value);
                MessageBox.Show(string.Format(Resources.Status_Error, ex.Message));
                CreationFinished(false);
            }
        }

        // Create a 3DML file for each item
        private void ProcessItem(int index)
        {
            // Handles one row per call. An unchecked row recurses to the next index at once; a
            // checked row starts a job whose UI-thread continuation calls ProcessItem(index + 1).
            // The chain ends when the index passes the last row and CreationFinished runs.
            ListViewItem listItem;
            TerraExplorerX.IFeatureLayer66 layer;
            object isGroundObject;
            try
            {
                if (index >= listView1.Items.Count)
                {
                    CreationFinished();
                    return;
                }

                listItem = listView1.Items[index];
                if (!listItem.Checked)
                {
                    // Each run of unchecked rows adds one stack frame per row.
                    ProcessItem(index + 1);
                    return;
                }

                var filePath = listItem.SubItems[Columns.Path].Text;
                var projectName = listItem.SubItems[Columns.Name].Text;
                listItem.SubItems[Columns.Status].Text = Resources.Status_Creating;
                progressBar1.Value = 0;
                // The output sits beside the source with the extension changed, e.g.
                // data\roads.shp gives data\roads.3dml. An existing file with that name is deleted
                // first.
                CurrentJob = new Create3DML
                {
                    Description = filePath,
                    ProjectName = projectName,
                    Projection = new Projection(TEAdapter.MptProjection),
                    TargetFile = Path.ChangeExtension(filePath, "3dml")
                };
                ((LayerTag)listItem.Tag).outFile = CurrentJob.TargetFile;
                if (File.Exists(CurrentJob.TargetFile))
                    File.Delete(CurrentJob.TargetFile);
                 layer = ((LayerTag)listItem.Tag).layer;
                ThreeDML.DataSourceModels dataSource
                    = TEAdapter.GetDataSourceModels(projectName, filePath, layer);
                CurrentJob.ModelsLayersSources.Add(dataSource);

                // Convert to o3dml afterwards. - lets make 3dml and then convert if needed
                if (TEAdapter.CanConvertToO3DML())
                    bConvertToO3dmlState = true;
                else
                    bConvertToO3dmlState = false;
                // The continuation captures the returned state and passes it back to
                // RestoreGroundObject after the job and any conversion.
                isGroundObject = TEAdapter.DisableGroundObject(layer);

                // Execute the job asynchronously. The calling thread (main/UI thread) is suspected. 
                CurrentJob.ExecuteAsync()
                    .ContinueWith((t) =>
                    {
                        // convert the 3dml to o3dml using the convert function in AE
                        if (TEAdapter.CanConvertToO3DML() && TEAdapter.ConvertToO3DML(CurrentJob.TargetFile))
                        {
                            
                            // outFile is updated as well, because CreationFinished loads each row
                            // from its own outFile rather than from CurrentJob.
                            File.Delete(CurrentJob.TargetFile);
                            CurrentJob.TargetFile = System.IO.Path.ChangeExtension(CurrentJob.TargetFile, ".o3dml");
                            ((LayerTag)listItem.Tag).outFile = CurrentJob.TargetFile;
                            bConvertToO3dmlState = false;
                            System.Threading.Thread.Sleep(1000); //wait 1 sec until the o3dml will be ready (fast job) in TE 
                        }
                        TEAdapter.RestoreGroundObject(layer, isGroundObject);
                        // Update the file item status
                        ExecuteOnUIThread(() =>
                        {
                            // UpdateDummyWorkItemProgress acts only while the combine box is
                            // checked and checkedItems is positive.
                            UpdateDummyWorkItemProgress(100);
                            if (t.IsFaulted)
                                listItem.SubItems[Columns.Status].Text =
                                    string.Format(Resources.Status_Error, t.Exception.Flatten().InnerException.Message);
                            else
                                listItem.SubItems[Columns.Status].Text = Resources.Status_Done;

                            // After an abort, this row and every later one are marked Aborted. The
                            // loop leaves index at the item count, so the next call ends the chain
                            // through CreationFinished.
                            if (CurrentJob.SynchronizationToken.CancelationRequested)
                                for (; index < listView1.Items.Count; index++)
                                    listView1.Items[index].SubItems[Columns.Status].Text = Resources.Status_Aborted;

                            // Proceed to the next file -
                            // Note: This shouldn't run synchronously if the total amount of source files is too large.
                            // Instead, perhaps a leveled approach whereby we run a/synchronously, say, by intervals.
                            ProcessItem(index + 1);
                        });
                    });
            }
            catch (Exception ex)
            {
                // A failure before the job starts marks this row with the message and moves on to
                // the next row.
                listView1.Items[index].SubItems[Columns.Status].Text =
                    string.Format(Resources.Status_Error, ex.Message);
                ProcessItem(index + 1);
            }
        }

        /// <summary>
        /// Resets the controls and counters. Then, unless the job was cancelled, it offers to
        /// replace the source layers. In combined mode, success is null when no failure was
        /// reported, so null and true both count as success; per-file mode reads each row's Done
        /// status instead. CurrentJob is cleared last, and a pending close is then carried out.
        /// </summary>
        private void CreationFinished(bool? success = null)
        {
            timer1.Enabled = false;
            progressBar1.Value = 0;
            btnCreate.Enabled = true;
            btnAbort.Enabled = false;
            chkCombineAllSources.Enabled = true;
            checkedItems = 0;
            dummyWorkItemIndex = 0;
            if (CurrentJob != null)
            { if (!CurrentJob.SynchronizationToken.CancelationRequested)
                {
                    // Iterating a copy lets rows be removed from listView1 inside the loops.
                    List<ListViewItem> items = listView1.Items.Cast<ListViewItem>().ToList();
                    bool add = false;
                    bool remove = false;
                    // if the user selected combine all layers we should have just one file - therefore we'll have just one project/mesh layer
                    if (chkCombineAllSources.Checked)
                    {
                        { if (!success.HasValue || success.Value)
                                add = true;
                            // All checked rows went into one file, so they all get the same
                            // outcome.
                            foreach (ListViewItem item in items)
                            { if (item.Checked == true)
                                    item.SubItems[Columns.Status].Text = add ? Resources.Status_Done : Resources.Status_Error;
                            }
                            bool shouldReplace = false;
                            if (add)
                            {
                                shouldReplace = MessageBox.Show(Resources.ReplaceFeatureLayers, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                                            == DialogResult.Yes;
                                // The combined file is loaded once, with no source layer, whatever
                                // the answer. A Yes only decides whether the source layers are
                                // removed below.
                                TEAdapter.LoadMeshLayer(null, CurrentJob.TargetFile);
                            }
                            foreach (ListViewItem item in items)
                            {
                                if (item.SubItems[Columns.Status].Text == Resources.Status_Done)
                                {
                                    item.Checked = false;
                                    if (shouldReplace)
                                    {
                                        // A row leaves the list only when removing its layer
                                        // reports success.
                                        if (TEAdapter.RemoveLayer(((LayerTag)item.Tag).layer))
                                            listView1.Items.Remove(item);
                                    }
                                }
                            }
                        }
                    }
                    else
                    { foreach (ListViewItem item in items)
                        { if (item.SubItems[Columns.Status].Text == Resources.Status_Done)
                            {
                                // One Done row is enough to ask the question once for all rows.
                                add = true;
                                break;
                            }
                        }
                        {
                            bool shouldReplace = false;
                            if (add)
                            {
                                shouldReplace = MessageBox.Show(Resources.ReplaceFeatureLayers, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                                            == DialogResult.Yes;
                            }
                            foreach (ListViewItem item in items)
                            { if (item.SubItems[Columns.Status].Text == Resources.Status_Done)
                                {
                                    item.Checked = false;
                                    if (shouldReplace)
                                    {
                                        // With Yes, each Done row's layer is replaced by its own
                                        // output. With No, the output is loaded alongside the
                                        // source layer.
                                        if (TEAdapter.ReplaceWithMeshLayer(((LayerTag)item.Tag).layer, ((LayerTag)item.Tag).outFile))
                                            listView1.Items.Remove(item);
                                    }
                                    else
                                        TEAdapter.LoadMeshLayer(((LayerTag)item.Tag).layer, ((LayerTag)item.Tag).outFile);
                                }
                            }
                        }
                    }
                }
            }
            CurrentJob = null;
            // This runs after CurrentJob is null, so btnClose_Click closes the form instead of
            // aborting again.
            if (CloseRequested)
                btnClose.PerformClick();
        }

        /// <summary>
        /// Approximates per-row progress in combined mode, where only one overall job exists. Each
        /// call takes at most one step: the first Creating row becomes Done and the next None row
        /// becomes Creating.
        /// </summary>
        private void UpdateDummyWorkItemProgress(int newValue)
        {
            // Update UI within a safe context
            ExecuteOnUIThread(() =>
            {
                if (chkCombineAllSources.Checked && checkedItems > 0) // the box is enabled again on abort, while a per-file job winds down
                {
                    // The share uses integer division. With 4 rows the share is 25, so steps fire
                    // above 25, 50 and 75, and 100 never passes the fourth threshold. With 3 rows
                    // the share is 33, giving 33, 66 and 99.
                    if (100 / checkedItems * dummyWorkItemIndex < newValue)
                    {
                        dummyWorkItemIndex++;
                        foreach (ListViewItem item in listView1.Items)
                        { if (item.Checked) // can be unchecked by a different forked process
                            {
                                if (item.SubItems[Columns.Status].Text == Resources.Status_Creating)
                                {
                                    item.SubItems[Columns.Status].Text = Resources.Status_Done;
                                }
                                else if (item.SubItems[Columns.Status].Text == Resources.Status_None)
                                {
                                    item.SubItems[Columns.Status].Text = Resources.Status_Creating;
                                    break;
                                }
                            }
                        }
                    }
                }
            });
        }

        // used for updating progress bar
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Progress is elapsed time divided by elapsed plus estimated remaining time. For
            // example, 30 s elapsed with 90 s left gives 30 * 100 / 120 = 25 percent, clamped to 0
            // to 100.
            if (CurrentJob == null) return;

            TimeSpan estimatedTimeLeft = CurrentJob.SynchronizationToken.BuildProgressStatus.GetEstimatedTimeLeft();

            // With no estimate yet, or no start time, the bar stays as it is.
            if (estimatedTimeLeft == TimeSpan.MaxValue || CurrentJob.SynchronizationToken.BuildProgressStatus.StartTime == DateTime.MinValue)
                return;

            TimeSpan timeSpanSinceStart = DateTime.Now.Subtract(CurrentJob.SynchronizationToken.BuildProgressStatus.StartTime);
            double estimatedTotalTime = estimatedTimeLeft.TotalSeconds + timeSpanSinceStart.TotalSeconds;

            int newValue = Math.Max(0, Math.Min((int)((timeSpanSinceStart.TotalSeconds * 100) / estimatedTotalTime), 100));

            if (bConvertToO3dmlState)
                newValue = Math.Min(newValue, 90); // If there's still more progress to make (conversion to O3DML), then make sure its below 100%.

            // The bar never moves backward within a job, even when the estimate grows. Each new
            // job, and CreationFinished, resets it to 0.
            progressBar1.Value = Math.Max(newValue, progressBar1.Value);

            UpdateDummyWorkItemProgress(newValue);
        }

        private void ExecuteOnUIThread(Action action)
        {
            // Invoke blocks the caller until the action has run on the UI thread. When called from
            // the UI thread, it runs the action directly.
            Invoke(action);
        }

        /// <summary>
        /// With no job running, the form closes at once. Otherwise the close is deferred: the flag
        /// is set, abort is offered, and CreationFinished clicks Close again after the job ends.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            if (CurrentJob == null)
            {
                Close();
                return;
            }

            CloseRequested = true;
            btnAbort.PerformClick();
        }

        /// <summary>
        /// Only sets the job's cancel flag; the job's own continuation then ends the run and calls
        /// CreationFinished.
        /// </summary>
        private void btnAbort_Click(object sender, EventArgs e)
        {
       
            if (CurrentJob != null)
            {
                // Answering No also withdraws any pending close request, so the form stays open.
                if (MessageBox.Show(Resources.AbortCreation, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                    == DialogResult.Yes)
                {
                    CurrentJob.SynchronizationToken.CancelationRequested = true;
                    // User can cause a situation whereby the abort button is clicked. Before the process
                    // wraps up, another job request is made. Then, each new job itertion will reject the
                    // cancellation request (by resetting the cancellation flag). To avoid this situation
                    // the abort button is disabled.
                    btnAbort.Enabled = false;
                    chkCombineAllSources.Enabled = true;
                }
                else
                    CloseRequested = false;
            }
        }

        /// <summary>
        /// While a job runs, closing the window is cancelled and turned into the same
        /// abort-then-close sequence as the Close button.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (CurrentJob != null)
            {
                e.Cancel = true;
                CloseRequested = true;
                btnAbort.PerformClick();
            }
        }
    }
}
