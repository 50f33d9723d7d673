/*
 * Tree node for a bindable folder view. It holds display text, a list of child nodes and expanded
 * and selected flags, and raises change notifications through BaseBindingItem. Each constructor
 * allows at most one initial child, and nodes start expanded and unselected.
 */
using System.Collections.Generic;

namespace MusicStudio.Classes
{
    public class TreeFolderItem : BaseBindingItem
    {
        private string m_sText;
        private List<TreeFolderItem> m_children;
        private bool _isSelected;
        private bool _isExpanded = true;

        public TreeFolderItem(string sText)
        {
            init(sText, null);
        }
        public TreeFolderItem(string sText, string sChildName)
        {
            // A null or empty child name creates no child.
            if (sChildName != null && sChildName.Length > 0) init(sText, new TreeFolderItem(sChildName));
            else init(sText, null);
        }
        public TreeFolderItem(string sText, TreeFolderItem child)
        {
            init(sText, child);
        }
        private void init(string sText, TreeFolderItem child)
        {
            m_sText = sText;
            m_children = new List<TreeFolderItem>();
            if (child != null) m_children.Add(child);
        }

        public string Text
        {
            get { return m_sText; }
            // Text notifies on every assignment, even an unchanged one, unlike IsExpanded and
            // IsSelected.
            set { m_sText = value; OnPropertyChanged("Text"); }
        }
        /// <summary>
        /// Returns the live List, so adding or removing children raises no change notification.
        /// </summary>
        public List<TreeFolderItem> Folders
        {
            get { return m_children; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { if (value != _isExpanded) { _isExpanded = value; OnPropertyChanged("IsExpanded"); } }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { if (value != _isSelected) { _isSelected = value; OnPropertyChanged("IsSelected"); } }
        }

        public override string ToString()
        {
            // Returns Text directly, which may be null.
            return this.Text;
        }
    }
}
