/*
 * Fills Items with label previews for every template file in a directory. Each call clears the
 * list and starts a new background thread that reads, upgrades and converts each file. Each
 * resulting item is added on the UI thread. A scan stops, and its pending adds are ignored, once
 * _thread no longer refers to it, so only the newest directory's labels reach Items.
 */
using Avalonia.Threading;
using Norlenex.Document.Views.Documents;
using Norlenex.Templates;
using Norlenex.Templates.Mobile;
using norlenex.Util;
using Norlenex.Templates.Cloud;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;

namespace norlenex.Editor.ViewModels
{
    public class LabelsViewModel
    {
        /// <summary>
        /// Holds the current scan worker; a newer call replaces it, which tells the older worker to
        /// stop.
        /// </summary>
        private Thread _thread;
        public LabelsViewModel()
        {
            Items = new ObservableCollection<LabelViewModel>();
        }

        public void SetDirectory(string directory)
        {
            if (_thread != null)
            {
                try
                {
                    // A failed abort is logged, and the method goes on to replace the worker,
                    // which is what the worker's own identity checks respond to.
                    _thread.Abort();
                }
                catch (System.Exception e)
                {
                    Log.Error($"Error:{e}");
                }
            }

            // Items is cleared on the calling thread before the new scan starts, so no entries
            // from the previous directory remain.
            Items.Clear();

            _thread = new Thread(() =>
                            {
                                try
                                {
                                    if (!Directory.Exists(directory))
                                    {
                                        return;
                                    }

                                    DirectoryInfo parentDir = new DirectoryInfo(directory);
                                    foreach (var item in parentDir.GetFiles($"*.{AppViewModel.Instance.LabelFileExtension}"))
                                    {
                                        // Checked before each file, so a worker replaced by a
                                        // later SetDirectory call stops at its next file.
                                        if (_thread != Thread.CurrentThread)
                                        {
                                            return;
                                        }

                                        try
                                        {
                                            string json = File.ReadAllText(item.FullName, System.Text.Encoding.UTF8);
                                            if (string.IsNullOrWhiteSpace(json))
                                            {
                                                continue;
                                            }

                                            var temp = JsonUtil.Deserialize<Template>(json);

                                            bool upgrade = false;
                                            // The upgrade flag is recorded before conversion so
                                            // ToLabelInfo knows whether the template was changed
                                            // after loading.
                                            if (TemplateUpgrade.isNeedUpgrade(temp))
                                            {
                                                upgrade = true;
                                                TemplateUpgrade.Upgrade(temp);
                                            }

                                            temp.FilePath = item.FullName;

                                            LabelInfo labelInfo = TemplateConvert.ToLabelInfo(temp, upgrade);
                                            if (labelInfo == null)
                                            {
                                                continue;
                                            }

                                            // The label name is the file name without its
                                            // extension, so a file named "Box" plus the label
                                            // extension gives "Box".
                                            labelInfo.Name = item.Name.Substring(0, item.Name.Length - item.Extension.Length);

                                            // Captured here because inside the UI callback
                                            // Thread.CurrentThread would be the UI thread, not
                                            // this worker.
                                            Thread scanThread = Thread.CurrentThread;
                                            // Invoke waits for the UI thread, so this worker adds
                                            // its items one at a time and in file order.
                                            Dispatcher.UIThread.Invoke(()=>
                                            {
                                                // A scan that was replaced after queuing this
                                                // callback must not add its label to the list that
                                                // now belongs to the newer directory.
                                                if (_thread != scanThread)
                                                {
                                                    return;
                                                }

                                                var info = AppViewModel.Instance.PrivateTemplateList.TryGetInfo(temp);
                                                if (info == null)
                                                {
                                                    // The Guid is cleared when the template has no
                                                    // matching entry in the private template list.
                                                    labelInfo.Guid = string.Empty;
                                                }

                                                LabelViewModel labelViewModel = new LabelViewModel(labelInfo, info, true);
                                                labelViewModel.LayoutScale = 8;
                                                Items.Add(labelViewModel);
                                            });
                                            
                                        }
                                        catch (System.Exception e)
                                        {
                                            // A file that cannot be read or converted is logged
                                            // and skipped, and the scan continues with the next
                                            // one.
                                            Log.Error($"Error:{e}");
                                        }

                                    }
                                }
                                catch (System.Exception e)
                                {
                                    Log.Error($"Error:{e}");
                                }
                                // Clears the field only if it still points at this worker, so
                                // finishing an old scan never clears a newer scan's reference.
                                Interlocked.CompareExchange(ref _thread, null, Thread.CurrentThread);
                });
            // As a background thread, the scan does not keep the process alive on exit.
            _thread.IsBackground = true;
            _thread.Start();
        }
        public ObservableCollection<LabelViewModel> Items { get; private set; }
    }
}
