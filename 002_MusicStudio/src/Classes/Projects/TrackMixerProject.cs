/*
 * Models a wizard project that mixes a user-ordered list of tracks into one output file, and
 * creates a TrackMixerWorker to do the work. It holds flags for a first fade-in and a last
 * fade-out plus a fade length. The fade length is bounded by MaxFadeDuration, which starts at 30
 * and is lowered to a track's length whenever a shorter track loads; lowering the bound also
 * lowers FadeDuration when needed. Filename and output folder are persisted through Load and
 * Store. The extended settings dialog writes its fade values back only when it closes with a true
 * result.
 */
using System;
using System.Windows;
using Common;

using Common.Logging;
using Ash_Lang2.Interop;
using Ash_Inet;
using Peru;
using Peru.Types;
using MusicStudio.Interfaces;
using MusicStudio.Dialogs;
using MusicStudio.Classes.Worker;

namespace MusicStudio.Classes.Projects
{
    public class TrackMixerProject : MusicTracksProject, IProject, IDisposable, ISelectedCodec, ISelectedFilename, IExtendedProjectSettings
    {
        private bool m_bDoFirstFadeIn;
        private bool m_bDoLastFadeOut;
        private double m_fFadeDuration;
        private double m_fMaxFadeDuration;
        private Peru.Uri m_selectedFolder;


        public TrackMixerProject()
            : base()
        {
            AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_TRACKMIXER);

            // Inherited flag, set so that tracks in this project can be reordered.
            canReorderTracks = true;

            m_bDoFirstFadeIn = false;
            m_bDoLastFadeOut = false;
            // The fade length starts at 10 and its upper bound at 30. Both use the same units as
            // MusicTrack.Length, which OnTrackLoaded compares against.
            m_fFadeDuration = 10;
            m_fMaxFadeDuration = 30;
        }


        #region ---------- Properties ----------

        public override string ID
        {
            get { return "trackmixer"; }
        }

        #endregion



        public override void CleanUp()
        {
            base.CleanUp();

            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();
            m_selectedFolder = null;

            Codec = null;
        }

        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            if (!base.CanLeavePage(nextPage, page))
                return false;

            return true;
        }

        public override IWorker CreateWorker()
        {
            return new TrackMixerWorker(this);
        }


        /// <summary>
        /// The extra step runs only when the base accepts the track. Example: with a max of 30 and
        /// a fade of 10, loading a track of length 8 sets the max to 8, and the MaxFadeDuration
        /// setter then lowers the fade to 8. The bound is only ever lowered here, so it follows the
        /// shortest track loaded so far.
        /// </summary>
        protected override bool OnTrackLoaded(MusicTrack track)
        {
            bool result = base.OnTrackLoaded(track);
            if (result)
            {
                if (MaxFadeDuration > track.Length)
                    MaxFadeDuration = track.Length;

                return true;
            }

            return false;
        }


        #region ---------- IExtendedProjectSettings ----------

        public bool DoFirstFadeIn
        {
            get { return m_bDoFirstFadeIn; }
            set
            {
                m_bDoFirstFadeIn = value;
                OnPropertyChanged("DoFirstFadeIn");
            }
        }

        /// <summary>
        /// Unlike DoFirstFadeIn, this setter returns early for an unchanged value, so no
        /// notification is raised in that case.
        /// </summary>
        public bool DoLastFadeOut
        {
            get { return m_bDoLastFadeOut; }
            set
            {
                if (m_bDoLastFadeOut == value)
                    return;

                m_bDoLastFadeOut = value;
                OnPropertyChanged("DoLastFadeOut");
            }
        }

        public double FadeDuration
        {
            get { return m_fFadeDuration; }
            // Stores the value as given; the check against MaxFadeDuration happens only when
            // MaxFadeDuration itself is set.
            set
            {
                m_fFadeDuration = value;
                OnPropertyChanged("FadeDuration");
            }
        }

        public double MaxFadeDuration
        {
            get { return m_fMaxFadeDuration; }
            set
            {
                m_fMaxFadeDuration = value;

                // Keeps FadeDuration at or below the new bound. That assignment raises its own
                // notification before this one.
                if (FadeDuration > m_fMaxFadeDuration)
                    FadeDuration = m_fMaxFadeDuration;

                OnPropertyChanged("MaxFadeDuration");
            }
        }

        #endregion


        #region ---------- ISelectedCodec ----------

        public ICodec Codec
        {
            get;
            set;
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
            get { return m_selectedFolder; }
        }

        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();

            m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
            return true;
        }

        #endregion



        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.classes.TrackMixerProject.TracklistDescription", "Please add files to your track mix"); }
        }


        /// <summary>
        /// Reads the filename, with a localized default, and the output folder. The fade settings
        /// are neither loaded here nor stored by Store.
        /// </summary>
        public override void Load(string baseID)
        {
            // Output settings ------
            Filename = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), Lang._("MusicStudio.Classes.TrackMixerProject.DefaultFilename", "My new Trackmix"));

            string sPath = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            SetSelectedFolder(sPath);
        }

        public override void Store(string baseID)
        {
            // Output settings ------
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), Filename);

            // A null or empty folder is stored as an empty string.
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            else
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
        }


        #region ---------- IExtendedProjectSettings -------

        public bool HasExtendedSettings
        {
            get { return true; }
        }


        public void ShowExtendedSettingsDialog()
        {
            TrackMixerExtendedSettingsDialog dialog = new TrackMixerExtendedSettingsDialog(AppInfo.MainWindow, this);

            // Values are copied back only when the dialog returns true; otherwise the project
            // keeps its previous fade settings. FadeDuration is assigned directly, so it is not
            // checked against MaxFadeDuration here.
            if (dialog.HandleShowModal())
            {
                FadeDuration = dialog.FadeDuration;
                DoFirstFadeIn = dialog.DoFirstFadeIn;
                DoLastFadeOut = dialog.DoLastFadeOut;
            }
            dialog = null;
        }
        #endregion ------- IExtendedProjectSettings -------

    }
}
