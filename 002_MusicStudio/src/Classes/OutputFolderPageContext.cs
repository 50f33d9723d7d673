/*
 * Backs the output folder page with values kept in the project's IOutputFormat: the target folder
 * and whether to create subfolders. It also builds a preview tree of the subfolders that the
 * checked tracks would produce. The pattern and a local copy of the subfolder flag live here. Each
 * change to either raises "Folders", and every read of Folders builds a new tree. That tree
 * expands the pattern per track with FilenameGenerator and merges the resulting path segments, so
 * shared prefixes appear once.
 */
namespace MusicStudio.Classes {
    using MusicStudio.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;

    public class OutputFolderPageContext : BaseBindingItem {
        /// <summary>
        /// This is the value returned when the project lacks IOutputFormat, and it is also the flag
        /// that Folders tests. The tree therefore follows what was last set through
        /// DoCreateSubFolder, not the project's stored flag.
        /// </summary>
        private bool m_bDoCreateSubFolder;
        private String m_sSubFolderFormat;
        private IProject m_project;

        public OutputFolderPageContext() {
            if (BaseBindingItem.IsInDesignMode) {
                m_bDoCreateSubFolder = false;
                m_sSubFolderFormat = "%ARTIST%\\%YEAR%\\%ALBUM%";
            }
        }
        
        public void SetProject(IProject project) {
            if (project == m_project) { return; }
            m_project = project;
            this.OnPropertyChanged("SelectedOutputFolder");
            this.OnPropertyChanged("ProjectHasMusicTracks");
            this.OnPropertyChanged("Folders");
        }

        public void TriggerUpdateForProperty(string sPropertyName) {
            try {
                if (this.GetType().GetProperty(sPropertyName) != null) {
                    this.OnPropertyChanged(sPropertyName);
                }
            } catch (Exception) {
                // ignore
            }
        }

        /// <summary>
        /// Returns "" when there is no project folder or it no longer exists on disk. Otherwise it
        /// returns the display form built by Utils.PeruUriToDisplayPath.
        /// </summary>
        public String SelectedOutputFolder {
            get {
                if (BaseBindingItem.IsInDesignMode) {
                    return "C:\\The currently\\selected\\Path\\";
                }
                IOutputFormat fnf = m_project as IOutputFormat;
                if (fnf == null || fnf.SelectedFolder == null || !Peru.System.FolderExists(fnf.SelectedFolder)) {
                    return "";
                }
                return Utils.PeruUriToDisplayPath(fnf.SelectedFolder, true, true);
            }
            set {
                IOutputFormat fnf = m_project as IOutputFormat;
                if (fnf == null || BaseBindingItem.IsInDesignMode) { return; }
                fnf.SetSelectedFolder(value);
                this.OnPropertyChanged("SelectedOutputFolder");
            }
        }

        /// <summary>
        /// The early-exit check compares against the getter, which reads the project when one is
        /// present. The new value goes to both the project and the local field, and Folders is
        /// raised so the preview is rebuilt.
        /// </summary>
        public bool DoCreateSubFolder {
            get {
                IOutputFormat fnf = m_project as IOutputFormat;
                if (fnf != null) {
                    return fnf.CreateSubfolder;
                }
                return m_bDoCreateSubFolder;
            }
            set {
                if (DoCreateSubFolder == value) { return; }
                IOutputFormat fnf = m_project as IOutputFormat;
                if (fnf != null) {
                    fnf.CreateSubfolder = value;
                }
                m_bDoCreateSubFolder = value;
                this.OnPropertyChanged("DoCreateSubFolder");
                this.OnPropertyChanged("Folders");
            }
        }

        public String SubFolderFormat {
            get { return m_sSubFolderFormat; }
            set {
                if (m_sSubFolderFormat == value) { return; }
                m_sSubFolderFormat = value;
                this.OnPropertyChanged("SubFolderFormat");
                this.OnPropertyChanged("Folders");
            }
        }

        /// <summary>
        /// This is an in-between value, which gets set on every typing action
        /// inside the textarea-box.
        /// </summary>
        public void UpdateSubFolderFormatWhileTyping(string newValue) {
            if (m_sSubFolderFormat == newValue) { return; }
            m_sSubFolderFormat = newValue;
            this.OnPropertyChanged("Folders");
        }

        public bool ProjectHasMusicTracks {
            get {
                if (BaseBindingItem.IsInDesignMode) {
                    return true; // Just to see the page design
                }
                IMusicTracks trackProject = m_project as IMusicTracks;
                return trackProject != null && trackProject.Tracks != null && trackProject.Tracks.Count > 0;
            }
        }

        /// <summary>
        /// Built fresh on every read, and always a list rather than null. It is empty when
        /// subfolders are off, the pattern is empty, or there are no tracks. Unchecked and null
        /// tracks contribute nothing.
        /// </summary>
        public List<TreeFolderItem> Folders {
            get {
                var list = new List<TreeFolderItem>();
                if (BaseBindingItem.IsInDesignMode) {
                    list.Add(new TreeFolderItem("Artist", new TreeFolderItem("Year", "Album")));
                    list.Add(new TreeFolderItem("Artist1", new TreeFolderItem("Year", "Album")));
                    list.Add(new TreeFolderItem("Artist2", new TreeFolderItem("Year", "Album")));
                    list.Add(new TreeFolderItem("Artist3", new TreeFolderItem("Year", "Album")));
                    list.Add(new TreeFolderItem("Artist4", new TreeFolderItem("Year", "Album")));
                    list.Add(new TreeFolderItem("Artist5", new TreeFolderItem("Year", "Album")));
                    return list;
                }
                if (!m_bDoCreateSubFolder || m_project == null || m_sSubFolderFormat == null || m_sSubFolderFormat.Length < 1) {
                    return list;
                }
                IMusicTracks mtl = m_project as IMusicTracks;
                if (mtl == null || mtl.Tracks == null || mtl.Tracks.Count < 1) {
                    return list;
                }
                ObservableCollection<MusicTrack> tracks = mtl.Tracks;
                foreach (MusicTrack track in tracks) {
                    if (track != null && track.IsChecked) {
                        String sNewFolderName = FilenameGenerator.Generate(track, m_sSubFolderFormat);
                        AddPathToListIfNeeded(sNewFolderName, list);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Adds full path to list. Only adds new TreeFolderItems for
        /// path elements which do not yet exist
        /// The path to add must look like this:
        /// ELEM1\ELEM2\ELEMS-N
        /// </summary>
        /// <param name="path">
        /// The path that contains sub paths (which get created for each separate one)
        /// </param>
        /// <param name="list">The list the path elements get added to</param>
        private static void AddPathToListIfNeeded(String path, List<TreeFolderItem> list) {
            if (list == null || path == null || path.Length < 1) {
                return;
            }
            string cleanedPath = path.Replace("\\", "/").Replace("//", "/").Trim('/');
            if (cleanedPath == null || cleanedPath.Length < 1) {
                return;
            }
            string[] splittedPath = cleanedPath.Split('/');

            List<TreeFolderItem> currentSubList = list;
            for (int i = 0, c = splittedPath.Length - 1; i <= c; ++i) {
                string curElem = splittedPath[i];
                if(curElem == null || curElem.Length < 1) {
                    continue;
                }
                if (currentSubList == null) {
                    return; // should never happen!
                }
                TreeFolderItem foundExisting = null;
                foreach (TreeFolderItem currentElement in currentSubList) {
                    if (currentElement != null && currentElement.Text.Equals(curElem)) {
                        foundExisting = currentElement;
                        break;
                    }
                }
                if (foundExisting == null) {
                    foundExisting = new TreeFolderItem(curElem);
                    currentSubList.Add(foundExisting);
                }
                // Descends into the matched or new node's children, so the next segment is looked
                // up one level deeper.
                currentSubList = foundExisting.Folders;
            }
        }
    }
}
