/*
 * Holds the settings for editing a single track: an output file name, an output folder, a codec
 * and one track XML string, which are handed to the worker from CreateWorker. Load and Store
 * persist only the file name and the folder. Each key is built by replacing the %SETTING%
 * placeholder in baseID. The folder Uri is owned by this object and is disposed whenever it is
 * replaced and in CleanUp. Dispose and the finalizer both go through DisposeInstance, so CleanUp
 * runs at most once.
 */
namespace MusicStudio.Classes.Projects
{
    using Ash_Inet;
    using Ash_Lang2.Interop;
    using Common;
    using MusicStudio;
    using MusicStudio.Classes;
    using MusicStudio.Classes.Worker;
    using MusicStudio.Interfaces;
    using Peru;
    using System;
    using System.Runtime.CompilerServices;

    public class EditTracksProject : IProject, IDisposable, ISelectedFilename, ISelectedCodec
    {
        private bool m_bIsDisposed;
        private Peru.Uri m_selectedFolder;

        public EditTracksProject()
        {
            AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_EDITTRACKS);
            this.CloseAppWithoutMessage = true;
        }

        public void CleanUp()
        {
            if (this.m_selectedFolder != null)
            {
                this.m_selectedFolder.Dispose();
            }
            this.m_selectedFolder = null;
            this.Codec = null;
            this.TrackXml = null;
        }

        public bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            return true;
        }

        public IWorker CreateWorker()
        {
            return new EditTracksWorker(this);
        }

        ~EditTracksProject()
        {
            // If Dispose was never called, the finalizer runs it. Dispose then suppresses further
            // finalization.
            this.Dispose();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
            // The check and the flag together make repeated Dispose calls harmless. Synchronized
            // locks on the instance, so concurrent calls cannot both run CleanUp.
            if (!this.m_bIsDisposed)
            {
                this.CleanUp();
            }
            this.m_bIsDisposed = true;
        }

        /// <summary>
        /// Virtual so that a subclass can extend disposal. It still has to reach DisposeInstance so
        /// that CleanUp runs.
        /// </summary>
        public virtual void Dispose()
        {
            this.DisposeInstance();
            GC.SuppressFinalize(this);
        }

        public void Load(string baseID)
        {
            // When no value is stored, the file name defaults to the localized "My new output".
            // The folder is rebuilt from the stored string, which may be empty.
            this.Filename = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), Lang._("MusicStudio.Classes.EditTracksProject.MyNewOutput", "My new output"));
            string str = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            this.SetSelectedFolder(str);
        }

        public void OnEnterPage(bool nextPage, IWizardPage page)
        {
        }

        public void OnLeavePage(bool nextPage, IWizardPage page)
        {
        }

        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), this.Filename);
            // A null or empty folder is stored as an empty string rather than a Uri.
            if ((this.SelectedFolder != null) && (this.SelectedFolder.IsEmpty == false))
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), this.SelectedFolder.ToString());
            }
            else
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }
        }

        public string ID
        {
            get
            {
                return "edittracks";
            }
        }

        public string Filename { get; set; }

        public Peru.Uri SelectedFolder
        {
            get
            {
                return this.m_selectedFolder;
            }
        }

        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            // Disposes the old Uri before taking ownership of the new one. The call always returns
            // true.
            if (this.m_selectedFolder != null)
            {
                this.m_selectedFolder.Dispose();
            }
            this.m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
            return true;
        }

        public string TrackXml { get; set; }

        public ICodec Codec { get; set; }

        public bool CloseAppWithoutMessage { get; set; }
    }
}
