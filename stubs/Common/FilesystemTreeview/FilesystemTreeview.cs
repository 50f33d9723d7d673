// Replacement for the maker's Common library: a tree of the real folders, expanded on demand.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.FilesystemTreeview
{
    /// <summary>
    /// Told about clicks on and selection of folders.
    /// </summary>
    public interface ITreeviewEventListener
    {
        void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx);
        void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx);
    }

    /// <summary>
    /// Selects folders in a folder tree.
    /// </summary>
    public interface IFolderTreeControl
    {
        /// <summary>
        /// Expands down to <paramref name="folder"/> and selects it; false when it is not in the tree.
        /// </summary>
        bool SelectFolder(Peru.Uri folder);
        void SelectFirstFolder();

        /// <summary>
        /// Reads the folders again.
        /// </summary>
        void Refresh();
    }

    /// <summary>
    /// The tree view a <see cref="FolderTreeControl"/> fills.
    /// </summary>
    public class FilesystemTreeview : TreeView
    {
    }

    /// <summary>
    /// One folder of the tree; its subfolders are read when it is first expanded.
    /// </summary>
    public class TreeViewItemEx : TreeViewItem
    {
        #region Fields

        private bool m_filled;

        #endregion

        #region Construction

        /// <summary>
        /// <paramref name="path"/> is a full path ending with a separator.
        /// </summary>
        public TreeViewItemEx(string path, string header)
        {
            FolderPath = path;
            Header = header;
            // Placeholder that gives the item its expander until the subfolders are read.
            Items.Add(string.Empty);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The folder as a URI (a new instance on every call).
        /// </summary>
        public Peru.Uri uri
        {
            get { return Peru.Pathes.NativePathToUri(FolderPath); }
        }

        internal string FolderPath { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the subfolders (hidden and system folders left out) once.
        /// </summary>
        internal void Fill()
        {
            if (m_filled)
                return;
            m_filled = true;
            Items.Clear();
            string[] folders;
            try
            {
                folders = Directory.GetDirectories(FolderPath, "*", new EnumerationOptions());
            }
            catch (IOException)
            {
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            Array.Sort(folders, StringComparer.CurrentCultureIgnoreCase);
            foreach (string folder in folders)
                Items.Add(new TreeViewItemEx(folder + Path.DirectorySeparatorChar, Path.GetFileName(folder)));
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            Fill();
            base.OnExpanded(e);
        }

        #endregion
    }

    /// <summary>
    /// Fills a <see cref="FilesystemTreeview"/> with the user's folder for the given use followed by the
    /// ready drives, and reports clicks and selection to a listener.
    /// </summary>
    public class FolderTreeControl : IFolderTreeControl
    {
        #region Fields

        private readonly FilesystemTreeview m_tree;
        private readonly ITreeviewEventListener m_listener;
        private readonly string m_userFolder;

        #endregion

        #region Construction

        public FolderTreeControl(FilesystemTreeview tree, ITreeviewEventListener listener, Peru.System.UserFilesFolderTypes folderType)
        {
            m_tree = tree;
            m_listener = listener;
            m_userFolder = Environment.GetFolderPath(folderType == Peru.System.UserFilesFolderTypes.Output ? Environment.SpecialFolder.MyMusic : Environment.SpecialFolder.MyDocuments);

            m_tree.SelectedItemChanged += tree_SelectedItemChanged;
            m_tree.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(tree_MouseLeftButtonUp), true);
            Refresh();
        }

        #endregion

        #region Methods

        public void Refresh()
        {
            m_tree.Items.Clear();
            if (m_userFolder.Length > 0 && Directory.Exists(m_userFolder))
                m_tree.Items.Add(new TreeViewItemEx(normalize(m_userFolder), Path.GetFileName(m_userFolder)));
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.IsReady))
                m_tree.Items.Add(new TreeViewItemEx(drive.RootDirectory.FullName, drive.Name));
        }

        public void SelectFirstFolder()
        {
            if (m_tree.Items.Count > 0)
                ((TreeViewItemEx)m_tree.Items[0]).IsSelected = true;
        }

        public bool SelectFolder(Peru.Uri folder)
        {
            string target = normalize(Peru.Pathes.UriToNativePath(folder));
            foreach (TreeViewItemEx root in m_tree.Items)
            {
                TreeViewItemEx item = root;
                while (item != null && target.StartsWith(item.FolderPath, StringComparison.OrdinalIgnoreCase))
                {
                    if (target.Equals(item.FolderPath, StringComparison.OrdinalIgnoreCase))
                    {
                        item.IsSelected = true;
                        item.BringIntoView();
                        return true;
                    }
                    item.Fill();
                    item.IsExpanded = true;
                    item = item.Items.OfType<TreeViewItemEx>().FirstOrDefault(child => target.StartsWith(child.FolderPath, StringComparison.OrdinalIgnoreCase));
                }
            }
            return false;
        }

        /// <summary>
        /// Full path ending with a separator.
        /// </summary>
        private static string normalize(string path)
        {
            path = Path.GetFullPath(path);
            return Path.EndsInDirectorySeparator(path) ? path : path + Path.DirectorySeparatorChar;
        }

        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItemEx item = e.NewValue as TreeViewItemEx;
            if (item != null)
                m_listener.onTreeViewItemSelected(item);
        }

        private void tree_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TreeViewItemEx item = ItemsControl.ContainerFromElement(null, e.OriginalSource as DependencyObject) as TreeViewItemEx;
            if (item != null)
                m_listener.onTreeViewItemClicked(item);
        }

        #endregion
    }
}
