/*
 * Lets the user browse a folder tree of logical drives, Desktop and Documents, and open a label
 * file from the chosen folder. Each folder node is filled lazily: it starts with a single
 * placeholder child so it shows an expander, and expanding it swaps that placeholder for its real
 * subfolders. On load the window tries to expand the tree down to the most recent directory from
 * FileManagerViewModel and select it. Selecting a node passes its path to LabelsViewModel.
 * Double-clicking a label records it as recent, then either opens it in AppViewModel or focuses
 * the copy already open, and closes the window.
 */
using Norlenex.ViewModels;
using Norlenex.ViewModels.Files;
using Norlenex.Views.MainWindows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using WPF.Windows;

namespace Norlenex.Views.Files
{
    /// <summary>
    /// SelectFileView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectFileView : SimpleWindow
    {
        /// <summary>
        /// Folder to reopen, read once at construction; a null or blank value leaves the tree
        /// collapsed with nothing selected.
        /// </summary>
        string _initialDirectory;
        LabelsViewModel labelsViewModel;
        /// <summary>
        /// Placeholder child put under every unloaded folder node; folder_Expanded treats a node
        /// whose single child equals it as not yet loaded.
        /// </summary>
        object dummyNode = null;

        public SelectFileView()
        {
            InitializeComponent();
            this.Loaded += SelectFileView_Loaded;
            labelsViewModel = new LabelsViewModel();
            this.DataContext = labelsViewModel;

            _initialDirectory = FileManagerViewModel.Instance.GetLatestDirectory();
        }

        private void SelectFileView_Loaded(object sender, RoutedEventArgs e)
        {            
            foreach (string drive in Directory.GetLogicalDrives())
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = drive;
                item.Tag = drive;
                item.FontWeight = FontWeights.Normal;
                item.Items.Add(dummyNode);
                item.Expanded += new RoutedEventHandler(folder_Expanded);
                foldersItem.Items.Add(item);
            }

            DestopTreeViewItem.Tag = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            DestopTreeViewItem.Expanded += new RoutedEventHandler(folder_Expanded);
            DestopTreeViewItem.Items.Add(dummyNode);

            DocumentsTreeViewItem.Tag = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            DocumentsTreeViewItem.Expanded += new RoutedEventHandler(folder_Expanded);
            DocumentsTreeViewItem.Items.Add(dummyNode);

            // The Desktop and Documents nodes are prepared before this early return, so they work
            // even without a recent folder.
            if (string.IsNullOrWhiteSpace(_initialDirectory))
            {
                return;
            }

            // Splits the path into its chain from the root, e.g. C:\Work\Labels gives ["C:\",
            // "Work", "Labels"]; the root's Name keeps its backslash, so it can match a drive Tag
            // from GetLogicalDrives.
            List<string> names = new List<string>();
            DirectoryInfo directory = new DirectoryInfo(_initialDirectory);
            names.Add(directory.Name);

            while (directory.Parent != null)
            {
                directory = directory.Parent;
                names.Insert(0, directory.Name);
            }

            // Only drive nodes are searched; the walk then descends one level per name by matching
            // child Headers and stops at the deepest folder found.
            foreach (TreeViewItem item in foldersItem.Items)
            {
                int index = 0;
                if (item.Tag.ToString() != names[index])
                {
                    continue;
                }

                // Setting IsExpanded raises Expanded, so folder_Expanded fills in the real
                // children before the inner loop enumerates them.
                item.IsExpanded = true;
                index += 1;

                TreeViewItem subItem = item;
                for (int i = index; i < names.Count; i++)
                {
                    string name = names[index];
                    bool isFind = false;

                    foreach (TreeViewItem subSubItem in subItem.Items)
                    {
                        if (subSubItem.Header.ToString() == name)
                        {
                            subSubItem.IsExpanded = true;
                            subItem = subSubItem;
                            index += 1;
                            isFind = true;
                            break;
                        }
                    }

                    // A level that is missing or could not be listed ends the descent; the last
                    // matched node is still scrolled to and selected.
                    if (!isFind)
                    {
                        break;
                    }
                }

                subItem.BringIntoView();
                // Selecting the node fires foldersItem_SelectedItemChanged, which loads that
                // folder into LabelsViewModel.
                subItem.IsSelected = true;
                break;
            }
        }

        private void folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            // Nodes that are already loaded keep their children, so collapsing and re-expanding
            // does not read the disk again.
            if (item.Items.Count != 1 || item.Items[0] != dummyNode)
            {
                return;
            }

            // The placeholder is removed before listing; if GetDirectories throws, the node stays
            // empty and is not listed again.
            item.Items.Clear();
            try
            {
                foreach (string subDir in Directory.GetDirectories(item.Tag.ToString()))
                {
                    TreeViewItem subitem = new TreeViewItem();
                    // Header is the last path segment, e.g. C:\Work\Labels becomes Labels.
                    subitem.Header = subDir.Substring(subDir.LastIndexOf("\\") + 1);
                    subitem.Tag = subDir;
                    subitem.FontWeight = FontWeights.Normal;
                    subitem.Items.Add(dummyNode);
                    subitem.Expanded += new RoutedEventHandler(folder_Expanded);
                    item.Items.Add(subitem);
                }
            }
            catch (Exception ex) { /*无权限检测*/ }
        }

        private void foldersItem_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Every node's Tag holds its full path as a string, so the selected node maps directly
            // to a directory.
            string selectedPath = (string)((TreeViewItem)((TreeView)sender).SelectedItem).Tag;
            labelsViewModel.SetDirectory(selectedPath);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Single clicks are ignored; only a double click opens the label.
            if (e.ClickCount != 2)
            {
                return;
            }

            LabelViewModel label = (sender as FrameworkElement).DataContext as LabelViewModel;
            if (!string.IsNullOrWhiteSpace(label.FilePath))
            {
                FileManagerViewModel.Instance.AddLatestFile(label.FilePath);
            }
            
            // Open labels are matched by FilePath, so the same file is focused rather than opened
            // a second time.
            LabelViewModel openedLabel = AppViewModel.Instance.GetOpenedLabels().FirstOrDefault(l => l.FilePath == label.FilePath);
            if (openedLabel == null)
            {
                // The list item is not reused; a new LabelViewModel is built over the same Model
                // and DataInfo and added to the app.
                LabelViewModel newLabel = new LabelViewModel(label.Model, label.DataInfo, false);
                AppViewModel.Instance.AddLabel(newLabel, true);

                // With no DataInfo, the Guid of the shared model is cleared and the new label is
                // marked changed, so it starts out as unsaved.
                if (label.DataInfo == null)
                {
                    label.Model.Guid = string.Empty;
                    newLabel.IsChanged = true;
                }
            }
            else
            {
                openedLabel.IsSelected = true;
            }

            // The window closes on both paths, whether the label was opened or only focused.
            this.Close();
        }
    }
}
