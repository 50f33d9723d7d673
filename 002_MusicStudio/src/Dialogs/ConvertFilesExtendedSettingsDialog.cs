/*
 * Dialog for the extra settings of a convert project: a flag that says whether the source files
 * are deleted. The flag is copied from the project when the dialog opens and bound with the dialog
 * as its own data context. It is written back to the project only when OK passes through the
 * CanClose handler; Cancel leaves the project untouched.
 */
using System.Windows;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using MusicStudio.Classes.Projects;


namespace MusicStudio.Dialogs
{
    public partial class ConvertFilesExtendedSettingsDialog : NotifyPropertyChangedDialog
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private ConvertAudioProject m_project;

        /// <summary>
        /// Shown as true when no project is given.
        /// </summary>
        private bool m_DeleteOriginalFiles = true;

        public bool DeleteOriginalFiles
        {
            get { return m_DeleteOriginalFiles; }
            set 
            { 
                m_DeleteOriginalFiles = value;
                firePropertyChanged("DeleteOriginalFiles");
            }
        }




        public ConvertFilesExtendedSettingsDialog(Window owner, ConvertAudioProject baseProject)
        {

            InitializeComponent();

            this.Owner = owner;
            m_project = baseProject;
            this.CanClose += new BaseDialogCanCloseHandler(ConvertFilesExtendedSettingsDialog_CanClose);

            this.DataContext = this;

            if (m_project != null)
            {
                this.DeleteOriginalFiles = m_project.DeleteOriginalFiles;
            }
        }

        bool ConvertFilesExtendedSettingsDialog_CanClose(bool bIsAborted)
        {
            // Cancel closes without copying anything back.
            if (bIsAborted)
                return true;
            
            // Save settings to the project.
            if (null != m_project)
            {
                m_project.DeleteOriginalFiles = this.DeleteOriginalFiles;
            }

            return true;
        }
    }
}
