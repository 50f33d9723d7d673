/*
 * Models a wizard project that rips an audio CD. It holds the drive list, the chosen source drive,
 * codec, output folder, naming pattern, album tags and playlist options, and it hands itself to a
 * RipAudioCDWorker when CreateWorker is called. The page hooks lock the chosen drive when the user
 * moves forward from the drive-selection page and unlock it when that page is entered again.
 * Moving forward from that page is refused unless the source drive holds an audio CD. CleanUp
 * unregisters the drive-change callback, unlocks the source drive and disposes every drive in the
 * list.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace MusicStudio.Classes.Projects
{
    using Common.Logging;
    using Ash_Lang2.Interop;
    using Ash_Inet;
    using Peru;
    using Peru.Types;
    using Common;
    using MusicStudio.Interfaces;
    using MusicStudio.Dialogs;
    using MusicStudio.Classes.Worker;
    using MusicStudio.Pages;

    public class RipAudioCDProject : MusicTracksProject, IProject, IDisposable, ISelectedSourceDrive, ISelectedDrive, ISelectedCodec, IOutputFormat, IAlbumInformation, IExtendedProjectSettings, IPlaylistSettings, ISelectedPlaylistExtension
    {
        /// <summary>
        /// This class never adds drives itself; it only disposes and clears them in CleanUp.
        /// </summary>
        private ObservableCollection<AdavDrive> m_driveList;
        /// <summary>
        /// The last callback that the native registration accepted; see the DriveChangedCallback
        /// setter.
        /// </summary>
        private Adav2.Interop.ADAV.DriveChangedCallback _driveChangedCallback;
        private Peru.Uri m_selectedFolder;

        /// <summary>
        /// Album fields start as empty strings rather than null, and Reset returns them to that
        /// state.
        /// </summary>
        private string albumName = "";
        private string artist = "";
        private string genre = "";
        private string year = "";
        private bool variousArtists;


        public RipAudioCDProject()
            : base()
        {
            AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RIPAUDIOCD);

            this.m_driveList = new ObservableCollection<AdavDrive>();

            // Default naming pattern with placeholders for track number, artist and title. Load
            // overwrites it with the stored value or with its own default.
            OutputFileFormat = "%TRACK%. %ARTIST% - %TITLE%";

            CustomSubfolder = "";
            CreateSubfolder = false;

            // Looked up by key in the application resources. The as-cast leaves the style null if
            // the key is missing or holds something other than a Style.
            TrackListViewItemStyle = global::System.Windows.Application.Current.Resources["MusicStudio.Style.TrackListViewItem.RipAudioCd"] as global::System.Windows.Style;

            // Inherited field, switched on for this project type.
            editFileTags = true;

            EjectSourceDiscAfterReading = true;

            //Playlist settings
            DoCreatePlaylist = false;
            // PlaylistExtension is not set here, so it stays null until something assigns it.
            PlaylistFileName = "My playlist";
        }


        #region ---------- Properties ----------

        public override string ID
        {
            get { return "ripaudiocd"; }
        }


        #endregion



        /// <summary>
        /// Order matters here. The callback setter passes null to the native layer, and the source
        /// drive is unlocked, while the drive objects still exist; only after that is every drive
        /// disposed and the list emptied. SelectedSourceDrive is cleared but is not disposed
        /// separately.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();

            DriveChangedCallback = null;

            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();
            m_selectedFolder = null;

            Codec = null;

            if (SelectedSourceDrive != null)
                SelectedSourceDrive.UnLock();
            SelectedSourceDrive = null;

            foreach (AdavDrive drive in m_driveList)
                drive.Dispose();
            m_driveList.Clear();
        }

        public override IWorker CreateWorker()
        {
            return new RipAudioCDWorker(this);
        }

        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            // Going back is never blocked, and the base check is skipped for that direction.
            if (!nextPage)
                return true;

            if (!base.CanLeavePage(nextPage, page))
                return false;


            // Forward from the drive page is allowed only when AdavHelper reports that the
            // project's source drive holds an audio CD.
            if (page is DriveSelectionPage && !AdavHelper.IsProjectSourceDriveAnAudioCd())
                return false;

            return true;
        }

        public override void OnEnterPage(bool nextPage, IWizardPage page)
        {
            base.OnEnterPage(nextPage, page);

            // Entering the drive page, from either direction, releases the lock set in
            // OnLeavePage, so a different drive can be chosen.
            if (page is DriveSelectionPage)
            {
                // Unlock last drive
                if (SelectedSourceDrive != null)
                    SelectedSourceDrive.UnLock();
            }
        }

        public override void OnLeavePage(bool nextPage, IWizardPage page)
        {
            base.OnLeavePage(nextPage, page);
            // Only a forward move locks the drive; leaving backwards keeps it unlocked. The lock
            // is held until the drive page is entered again or CleanUp runs.
            if (page is DriveSelectionPage)
            {
                // Lock current drive
                if (nextPage == true)
                {
                    if (SelectedSourceDrive != null)
                        SelectedSourceDrive.Lock();
                }
            }
        }


        #region ---------- IOutputFormat ----------

        public string OutputFormat
        {
            // Recomputed on every read from CustomSubfolder and OutputFileFormat, so it always
            // reflects their current values.
            get { return Utils.CombineSubFolderAndFileFormatToSubPath(CustomSubfolder, OutputFileFormat); }
        }

        #endregion

        #region ---------- IOutputFormat ----------

        public string OutputFileFormat
        {
            get;
            set;
        }

        #endregion

        #region ---------- IOutputFormat ----------

        public string CustomSubfolder
        {
            get;
            set;
        }

        #endregion

        #region ---------- IOutputFormat ----------

        public bool CreateSubfolder
        {
            get;
            set;
        }

        #endregion


        #region ---------- ISelectedSourceDrive ----------

        public AdavDrive SelectedSourceDrive
        {
            get;
            set;
        }

        public bool EjectSourceDiscAfterReading
        {
            get;
            set;
        }

        #endregion


        #region ---------- ISelectedDrive ----------

        public Adav2.Interop.ADAV.DriveChangedCallback DriveChangedCallback
        {
            get
            {
                return _driveChangedCallback;
            }
            // The field changes only when the new value differs and the native registration
            // accepts it. If the registration fails, the old callback stays recorded.
            set
            {
                if (_driveChangedCallback != value)
                    if (Adav2.Interop.ADAV.SetDriveChangedCallback(value))
                        this._driveChangedCallback = value;
            }
        }


        public ObservableCollection<AdavDrive> Drives
        {
            get { return m_driveList; }
        }


        #endregion

        #region ------- ISelectedDrive ----------

        /// <summary>
        /// Accepts only an AdavDrive that has a disc present, where that disc is an audio CD or a
        /// mixed-mode disc. Any other object, a drive without a disc, or any other disc type
        /// returns false. driveMode is not used. The method is virtual, so subclasses can change
        /// the rule.
        /// </summary>
        public virtual bool IsDriveOk(object driveToCheck, Types.DriveType driveMode)
        {
            AdavDrive drive = driveToCheck as AdavDrive;
            if (drive == null || !drive.HasDisc || drive.Disc == null)
                return false;

            if (drive.Disc is Adav2.Interop.AudioCDDisc || drive.Disc is Adav2.Interop.MixedModeDisc)
                return true;

            return false;
        }

        #endregion ------- ISelectedDrive ----------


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


        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.classes.RipAudioCDProject.TracklistDescription", "Please insert an Audio CD."); }
        }


        /// <summary>
        /// Reads the naming pattern, output path and subfolder flag. CustomSubfolder, the playlist
        /// settings and the album fields are not read here and keep their current values.
        /// </summary>
        public override void Load(string baseID)
        {
            // Output settings ------
            OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%TRACK%.) %ARTIST% - %TITLE%");

            string sPath = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            SetSelectedFolder(sPath);

            CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
        }

        public override void Store(string baseID)
        {
            // Output settings ------
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), OutputFileFormat);

            // A null or empty folder is stored as an empty string.
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            else
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");

            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), CreateSubfolder);
        }


        #region ---------- IAlbumInformation -------

        public string AlbumName
        {
            get { return albumName; }
            // Each album setter raises PropertyChanged on every assignment, even when the value
            // has not changed.
            set
            {
                albumName = value;
                OnPropertyChanged("AlbumName");
            }
        }

        public string Artist
        {
            get { return artist; }
            set
            {
                artist = value;
                OnPropertyChanged("Artist");
            }
        }

        public string Genre
        {
            get { return genre; }
            set
            {
                genre = value;
                OnPropertyChanged("Genre");
            }
        }

        public string Year
        {
            get { return year; }
            set
            {
                year = value;
                OnPropertyChanged("Year");
            }
        }

        public bool IsVariousArtists
        {
            get { return variousArtists; }
            set
            {
                variousArtists = value;
                OnPropertyChanged("IsVariousArtists");
            }
        }

        /// <summary>
        /// Clears all five album fields through their setters, so bound views get one notification
        /// per field.
        /// </summary>
        public void Reset()
        {
            AlbumName = "";
            Artist = "";
            Genre = "";
            Year = "";
            IsVariousArtists = false;
        }

        #endregion ------- IAlbumInformation -------

        #region ---------- IPlaylistSettings -------

        public bool DoCreatePlaylist
        {
            get;
            set;
        }

        public string PlaylistFileName
        {
            get;
            set;
        }

        public IExtension PlaylistExtension
        {
            get;
            set;
        }

        #endregion ------- IPlaylistSettings -------

        #region ---------- IExtendedProjectSettings -------

        public bool HasExtendedSettings
        {
            get { return true; }
        }


        /// <summary>
        /// Opens the dialog modally with this project. The result of HandleShowModal is not used
        /// and nothing is copied back here, unlike in TrackMixerProject, so any change reaches the
        /// project only through what the dialog does with the reference it receives.
        /// </summary>
        public void ShowExtendedSettingsDialog()
        {
            RipAudioCdExtendedSettingsDialog dialog = new RipAudioCdExtendedSettingsDialog(AppInfo.MainWindow, this);

            if (dialog != null)
                dialog.HandleShowModal();
            dialog = null;
        }
        #endregion ------- IExtendedProjectSettings -------


    }
}
