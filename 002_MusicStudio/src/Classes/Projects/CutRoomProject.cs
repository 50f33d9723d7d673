/*
 * Holds the settings for a cut-room editing pass: an output file name, an output folder, a codec,
 * a source Uri and a list of track XML strings, which are handed to the worker from CreateWorker.
 * Load and Store persist only the file name and the folder. Each key is built by replacing the
 * %SETTING% placeholder in baseID. The folder Uri is owned by this object. It is disposed whenever
 * it is replaced and in CleanUp, and Dispose runs CleanUp at most once.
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
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class CutRoomProject : IProject, IDisposable, ISelectedFilename, ISelectedCodec
    {
        private bool m_bIsDisposed;
        private Peru.Uri m_selectedFolder;

        public CutRoomProject()
        {
            // Set to true here and not changed anywhere else in this class.
            this.CloseAppWithoutMessage = true;
        }

        public void CleanUp()
        {
            if (this.m_selectedFolder != null)
            {
                this.m_selectedFolder.Dispose();
            }
            this.m_selectedFolder = null;
            // Clears references only; the codec and list objects themselves are not disposed here.
            this.Codec = null;
            this.TrackXmlList = null;
        }

        public bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            return true;
        }

        public IWorker CreateWorker()
        {
            return new CutRoomWorker(this);
        }

        public void Dispose()
        {
            this.DisposeInstance();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Synchronized locks on the instance, so concurrent Dispose calls cannot both run CleanUp.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
            if (!this.m_bIsDisposed)
            {
                this.CleanUp();
            }
            // The flag is set after CleanUp, so any later call skips the cleanup.
            this.m_bIsDisposed = true;
        }

        public void Load(string baseID)
        {
            // When no value is stored, the file name defaults to the localized "My new output".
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
            // A null or empty folder is stored as an empty string, and Load passes that string
            // back through SetSelectedFolder.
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
                return "cutroom";
            }
        }

        public List<string> TrackXmlList { get; set; }

        public string Filename { get; set; }

        public Peru.Uri SourceUri { get; set; }

        public Peru.Uri SelectedFolder
        {
            get
            {
                return this.m_selectedFolder;
            }
        }

        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            // Disposes the previous Uri before replacing it, because this object owns it. The call
            // always returns true.
            if (this.m_selectedFolder != null)
            {
                this.m_selectedFolder.Dispose();
            }
            this.m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
            return true;
        }

        public ICodec Codec { get; set; }

        public bool CloseAppWithoutMessage { get; set; }
    }
}
