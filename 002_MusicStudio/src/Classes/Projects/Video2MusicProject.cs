/*
 * Models the video-to-music wizard project. It implements IProject directly instead of using the
 * shared tracks base class, so it supplies its own page hooks, which accept every navigation and
 * do nothing on enter or leave. It holds the codec, the filename, the output folder and a TrackXml
 * string, and it creates a Video2MusicWorker with itself. Only the output folder is persisted.
 * Dispose and the finalizer both go through one guarded path that runs CleanUp once.
 */
using System;
using Common.Logging;
using Ash_Inet;
using Peru;
using Common;
using MusicStudio.Interfaces;
using MusicStudio.Classes.Worker;

namespace MusicStudio.Classes.Projects
{
    public class Video2MusicProject : IProject, IDisposable, ISelectedFilename, ISelectedCodec
    {
        private Peru.Uri m_selectedFolder;
        private bool m_bIsDisposed = false;


        public Video2MusicProject()
            : base()
        {
            AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC);

            // Switched on for this project type; the property itself only stores the value.
            this.CloseAppWithoutMessage = true;
        }


        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization. It
        /// goes through the same guarded DisposeInstance.
        /// </summary>
        ~Video2MusicProject()
        {
            Dispose();
        }

        #region ---------- IProject ----------

        public string ID
        {
            get { return "video2music"; }
        }

        /// <summary>
        /// Releases the folder URI and clears the codec and TrackXml. It can be called directly and
        /// then again through Dispose, and a second run does nothing harmful because the folder is
        /// null-checked and the rest are plain assignments.
        /// </summary>
        public void CleanUp()
        {
            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();
            m_selectedFolder = null;

            Codec = null;

            TrackXml = null;
        }

        public bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            return true;
        }

        public void OnEnterPage(bool nextPage, IWizardPage page)
        {
        }

        public void OnLeavePage(bool nextPage, IWizardPage page)
        {
        }
        
        public IWorker CreateWorker()
        {
            return new Video2MusicWorker(this);
        }



        #endregion


        #region ---------- ISelectedFilename ----------

        public string Filename
        {
            get;
            set;
        }

        public Peru.Uri SelectedFolder
        {
            get
            {
                return m_selectedFolder;
            }
        }

        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();

            m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
            return true;
        }

        #endregion



        #region ---------- ISelectedCodec ----------

        public ICodec Codec
        {
            get;
            set;
        }

        #endregion



        public string TrackXml
        {
            get;
            set;
        }


        public void Load(string baseID)
        {
            string sPath = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            SetSelectedFolder(sPath);
        }

        public void Store(string baseID)
        {
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            else
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
        }


        /// <summary>
        /// Actually disposes this object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
            // The Synchronized attribute locks on the instance, so concurrent calls run one at a
            // time and only the first runs CleanUp. The flag is set after CleanUp returns.
            if (!m_bIsDisposed)
            {
                CleanUp();
            }

            m_bIsDisposed = true;
        }

        public virtual void Dispose()
        {
            DisposeInstance();
            // Tells the runtime to skip the finalizer, since clean-up has already run.
            GC.SuppressFinalize(this);
        }


        #region ---------- IProject ----------

        public bool CloseAppWithoutMessage
        {
            get;
            set;
        }

        #endregion

    }
}
