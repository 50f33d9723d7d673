/*
 * Backs the single-output-file page through the project's ISelectedFilename view, which holds the
 * chosen folder and file name. If the project does not implement that interface, the stored
 * reference is null and every getter returns null or "" while every setter does nothing. A folder
 * that no longer exists on disk reads as no folder. Setters raise the names of the dependent
 * properties so the folder text, the folder URI and HasSelectedFolder stay in step.
 */
namespace MusicStudio.Classes {
    using MusicStudio.Interop.Classes;
    using Peru;
    using System.IO;

    public class OutputPageContext : BaseBindingItem {
        private MusicStudio.Interfaces.ISelectedFilename m_project;

        public OutputPageContext() {
        }

        public void SetProject(MusicStudio.Interfaces.IProject project) {
            if (project == m_project) { return; }
            m_project = project as MusicStudio.Interfaces.ISelectedFilename;
            this.OnPropertyChanged("SelectedOutputFolder");
            this.OnPropertyChanged("EnteredFileName");
        }

        public Uri CurrentOutputFolder {
            get {
                if (m_project == null || m_project.SelectedFolder == null  || !Peru.System.FolderExists(m_project.SelectedFolder)) {
                    return null;
                }
                return m_project.SelectedFolder;
            }
            set {
                // A null or empty URI is passed on as a null folder. Otherwise its string form is
                // passed to the SelectedOutputFolder setter, which raises the change events.
                if (value == null || value.IsEmpty) {
                    SelectedOutputFolder = null;
                    return;
                }
                SelectedOutputFolder = value.ToString();
            }
        }

        public string SelectedOutputFolder {
            get {
                if (BaseBindingItem.IsInDesignMode) {
                    return "C:\\The currently\\selected\\Path\\";
                }
                if (m_project == null || m_project.SelectedFolder == null || !Peru.System.FolderExists(m_project.SelectedFolder)) {
                    return "";
                }
                return Utils.PeruUriToDisplayPath(m_project.SelectedFolder, true, true);
            }
            set {
                if (m_project == null || BaseBindingItem.IsInDesignMode) { return; }
                m_project.SetSelectedFolder(value);
                this.OnPropertyChanged("SelectedOutputFolder");
                this.OnPropertyChanged("CurrentOutputFolder");
                this.OnPropertyChanged("HasSelectedFolder");
            }
        }

        /// <summary>
        /// True whenever the display path is non-empty, which includes the designer's sample path.
        /// </summary>
        public bool HasSelectedFolder {
            get { return this.SelectedOutputFolder.Length > 0; }
        }

        public string EnteredFileName {
            get {
                if (BaseBindingItem.IsInDesignMode) {
                    return "target-filename.ext";
                }
                if (m_project == null || m_project.Filename == null) {
                    return "";
                }
                return m_project.Filename;
            }
            // Raises SelectedOutputFolder rather than EnteredFileName.
            set {
                if (m_project == null || BaseBindingItem.IsInDesignMode) { return; }
                m_project.Filename = value;
                this.OnPropertyChanged("SelectedOutputFolder");
            }
        }

        /// <summary>
        /// Re-reads both values from the project, for use after the project has changed them
        /// directly.
        /// </summary>
        public void UpdateEnteredFilenameControl() {
            this.OnPropertyChanged("SelectedOutputFolder");
            this.OnPropertyChanged("EnteredFileName");
        }
    }
}
