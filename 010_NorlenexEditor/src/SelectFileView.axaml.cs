/*
 * Lets the user browse folders and open a label file from them. The constructor reads the
 * last-used directory, and on load the tree is built from the drive roots plus the Desktop and
 * Documents nodes, then expanded down to that directory. Folder nodes list their subfolders
 * lazily, the first time they are expanded. Selecting a folder passes its path to the labels view
 * model. Double-clicking a label opens it in the app, or selects it if it is already open, and
 * then closes the window.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Norlenex.Document.Views.Documents;
using norlenex.Editor.Controls;
using norlenex.Editor.ViewModels;
using norlenex.Editor.ViewModels.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace norlenex.Editor
{
    public partial class SelectFileView : SimpleWindow
    {
        /// <summary>
        /// Last directory recorded by the file manager, read once in the constructor and used on
        /// load to expand the tree down to it.
        /// </summary>
        private string _initialDirectory;
        private LabelsViewModel labelsViewModel;
        /// <summary>
        /// Null placeholder child. While it is a node's only item, that node's subfolders have not
        /// been listed yet, but the node still shows as expandable.
        /// </summary>
        private object dummyNode = null;

        public SelectFileView()
        {
            InitializeComponent();
            Loaded += SelectFileView_Loaded;
            labelsViewModel = new LabelsViewModel();
            DataContext = labelsViewModel;
            _initialDirectory = FileManagerViewModel.Instance.GetLatestDirectory();
        }

        private void SelectFileView_Loaded(object? sender, RoutedEventArgs e)
        {
            // One root node per logical drive, tagged with the drive's root path and seeded with
            // the placeholder so folder_Expanded fills it on demand.
            var logicalDrives = Directory.GetLogicalDrives();
            for (int i = 0; i < logicalDrives.Length; i++)
            {
                var rootItem = new TreeViewItem();
                rootItem.Header = logicalDrives[i];
                rootItem.Tag = logicalDrives[i];
                rootItem.FontWeight = FontWeight.Regular;
                rootItem.Items.Add(dummyNode);
                rootItem.Expanded += folder_Expanded;
                foldersItem.Items.Add(rootItem);
            }
            // Desktop and Documents get the same lazy loading, keyed by their special-folder
            // paths.
            DestopTreeViewItem.Tag = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            DestopTreeViewItem.Expanded += folder_Expanded;
            DestopTreeViewItem.Items.Add(dummyNode);
            DocumentsTreeViewItem.Tag = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            DocumentsTreeViewItem.Expanded += folder_Expanded;
            DocumentsTreeViewItem.Items.Add(dummyNode);
            if (!string.IsNullOrWhiteSpace(_initialDirectory))
            {
                // Builds the path parts from root to leaf. For example, C:\Work\Labels gives [C:\,
                // Work, Labels], because DirectoryInfo.Name of a root is the root path itself,
                // which matches a drive node's Tag.
                List<string> folders = new List<string>();
                DirectoryInfo dir = new DirectoryInfo(_initialDirectory);
                folders.Add(dir.Name);
                while (dir.Parent != null)
                {
                    dir = dir.Parent;
                    folders.Insert(0, dir.Name);
                }

                // Only the first drive whose Tag equals the root part is walked. Expanding a node
                // runs folder_Expanded, which replaces the placeholder with real subfolders before
                // they are searched below.
                foreach (TreeViewItem subitem in foldersItem.Items)
                {
                    int folderIndex = 0;
                    if (subitem.Tag.ToString() == folders[folderIndex])
                    {
                        subitem.IsExpanded = true;
                        folderIndex++;
                        var currentItem = subitem;
                        // Each step matches the next path part against the child headers. The walk
                        // stops at the first part with no matching child, so a missing folder
                        // leaves the deepest match as the result.
                        for (int i = folderIndex; i < folders.Count; i++)
                        {
                            var folder = folders[folderIndex];
                            bool isFinded = false;
                            foreach (TreeViewItem item in currentItem.Items)
                            {
                                if (item.Header.ToString() == folder)
                                {
                                    item.IsExpanded = true;
                                    currentItem = item;
                                    folderIndex++;
                                    isFinded = true;
                                    break;
                                }
                            }
                            if (!isFinded)
                            {
                                break;
                            }
                        }
                        // The deepest matched node is scrolled into view and selected.
                        currentItem.BringIntoView();
                        currentItem.IsSelected = true;
                        break;
                    }
                }
            }
        }

        private void folder_Expanded(object? sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            // Runs only on the first expansion, while the placeholder is still the sole child.
            // Later expansions keep the children already listed.
            if (item.Items.Count == 1 && item.Items[0] == dummyNode)
            {
                item.Items.Clear();
                try
                {
                    // Each subfolder becomes a node labelled with the text after its last
                    // backslash and tagged with its full path, plus a placeholder so loading stays
                    // one level at a time. If listing throws, the exception is discarded and the
                    // node stays empty.
                    foreach (string s in Directory.GetDirectories(item.Tag.ToString()))
                    {
                        TreeViewItem subitem = new TreeViewItem();
                        subitem.Header = s.Substring(s.LastIndexOf("\\") + 1);
                        subitem.Tag = s;
                        subitem.FontWeight = FontWeight.Regular;
                        subitem.Items.Add(dummyNode);
                        subitem.Expanded += folder_Expanded;
                        item.Items.Add(subitem);
                    }
                }
                catch (Exception) { }
            }
        }

        private void foldersItem_SelectedItemChanged(object? sender, SelectionChangedEventArgs e)
        {
            // The selected node's Tag holds the full folder path, which becomes the labels view
            // model's current directory.
            var path = ((sender as TreeView)!.SelectedItem as TreeViewItem)!.Tag as string;
            labelsViewModel.SetDirectory(path);
        }

        private void Grid_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only a double click opens a label.
            if (e.ClickCount == 2)
            {
                var label = (sender as Control)!.DataContext as LabelViewModel;
                if (!string.IsNullOrWhiteSpace(label.FilePath))
                {
                    FileManagerViewModel.Instance.AddLatestFile(label.FilePath);
                }
                // A label already open with the same path is just selected. Otherwise a new view
                // model is built from the clicked label's model and data info and added to the
                // app.
                LabelViewModel existingLabel = AppViewModel.Instance.GetOpenedLabels().FirstOrDefault(l => l.FilePath == label.FilePath);
                if (existingLabel == null)
                {
                    LabelViewModel newLabel = new LabelViewModel(label.Model, label.DataInfo, false, null);
                    AppViewModel.Instance.AddLabel(newLabel, true);
                    // With no data info, the shared model's Guid is cleared and the new label is
                    // marked as changed.
                    if (label.DataInfo == null)
                    {
                        label.Model.Guid = string.Empty;
                        newLabel.IsChanged = true;
                    }
                }
                else
                {
                    existingLabel.IsSelected = true;
                }
                // The window closes after either branch.
                this.Close();
            }
        }
    }
}
