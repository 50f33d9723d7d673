/*
 * Copies an audio CD in two passes. The first worker rips the source disc's tracks as WAV files
 * into a temporary folder, and the second burns those buffered files to a blank CD.
 * AreTracksBuffered decides which of the two passes CreateWorker returns. The wizard hooks switch
 * every drive between read and write mode and lock the source drive once the reading page is left
 * forward. Going back to that page, or calling CleanUp, discards the buffered rip and releases the
 * lock. The temporary folder is created on first access to SelectedFolder and is deleted by
 * CleanUp.
 */
namespace MusicStudio.Classes.Projects
{
    using Adav2.Interop;
    using Ash_Inet;
    using Common;
    using MusicStudio;
    using MusicStudio.Classes;
    using MusicStudio.Classes.Worker;
    using MusicStudio.Interfaces;
    using MusicStudio.Pages;
    using Peru;
    using System;
    using System.Windows;
    using static MusicStudio.Types;

    public class CopyAudioCDProject : BurnProjectBase, ISelectedSourceDrive, ISelectedDrive, ISelectedCodec, IOutputFormat, IAlbumInformation
    {
        private string albumName = "";
        private string artist = "";
        /// <summary>
        /// Temporary folder that holds the ripped tracks. It stays null until SelectedFolder is
        /// first read, and CleanUp sets it back to null so the next access creates a new folder.
        /// </summary>
        private Peru.Uri m_selectedFolder;
        private string genre = "";
        private string year = "";

        public CopyAudioCDProject()
        {
            AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_COPYAUDIOCD);
            // Starts unbuffered, so the first worker created rips rather than burns. Track order
            // and tag editing are fixed, and the source disc is ejected after reading.
            this.AreTracksBuffered = false;
            this.canReorderTracks = false;
            // The cast with as yields null if the resource is missing or is not a Style.
            this.TrackListViewItemStyle = Application.Current.Resources["MusicStudio.Style.TrackListViewItem.RipAudioCd"] as Style;
            this.editFileTags = false;
            this.m_bExcludeDrivesOfSourceTracks = false;
            this.EjectSourceDiscAfterReading = true;
        }

        public override void CleanUp()
        {
            base.CleanUp();
            if (this.m_selectedFolder != null)
            {
                // An empty Uri has no folder on disk to delete, but it is still disposed below.
                if (!this.m_selectedFolder.IsEmpty)
                {
                    Peru.System.DeleteNonEmptyFolder(this.m_selectedFolder);
                }
                this.m_selectedFolder.Dispose();
            }
            this.m_selectedFolder = null;
            // Resets the phase so that a later CreateWorker starts with ripping again.
            this.AreTracksBuffered = false;
            if (this.SelectedSourceDrive != null)
            {
                // Releases the lock taken in OnLeavePage when the user moved forward from the
                // reading page.
                this.SelectedSourceDrive.UnLock();
            }
            this.SelectedSourceDrive = null;
        }

        public override IWorker CreateWorker()
        {
            // Chooses the pass from AreTracksBuffered: false rips the tracks, true burns the
            // already buffered ones.
            if (!this.AreTracksBuffered)
            {
                return new CopyAudioCDWorker(this, CopyAudioCDWorker.CopyWorkerAction.RipTracks);
            }
            return new CopyAudioCDWorker(this, CopyAudioCDWorker.CopyWorkerAction.BurnCd);
        }

        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            // Moving back is always allowed, and in that case the base checks are skipped.
            if (!nextPage)
            {
                return true;
            }
            if (!base.CanLeavePage(nextPage, page))
            {
                return false;
            }
            DriveSelectionPage drivePage = page as DriveSelectionPage;
            // The reading page needs an audio CD in the source drive, and the writing page needs a
            // CD-R type disc in the target drive. Any other page passes once the base check
            // agrees.
            if (((drivePage != null) && (drivePage.Mode == DriveType.READ)) && !AdavHelper.IsProjectSourceDriveAnAudioCd())
            {
                return false;
            }
            if (((drivePage != null) && (drivePage.Mode == DriveType.WRITE)) && !AdavHelper.IsProjectTargetDriveDiscTypeCdR())
            {
                return false;
            }
            return true;
        }

        public override void OnEnterPage(bool nextPage, IWizardPage page)
        {
            base.OnEnterPage(nextPage, page);
            if (page is DriveSelectionPage)
            {
                if (this.SelectedSourceDrive != null)
                {
                    // Drops any lock left from an earlier forward pass before the drives are shown
                    // again.
                    this.SelectedSourceDrive.UnLock();
                }
                DriveType mode = ((DriveSelectionPage) page).Mode;
                // Each drive is switched to the page's mode and reloaded, so its disc information
                // matches reading or writing.
                foreach (AdavDrive drive in base.Drives)
                {
                    drive.SpeedTypeToRead = mode;
                    drive.TriggerReload(false);
                }
                if (mode == DriveType.READ)
                {
                    // Returning to the reading page discards the previous rip. Reading
                    // SelectedFolder here also creates the temporary folder if none exists yet.
                    this.AreTracksBuffered = false;
                    if (Peru.System.FolderExists(this.SelectedFolder))
                    {
                        Peru.System.DeleteNonEmptyFolder(this.SelectedFolder);
                    }
                }
            }
        }

        public override void OnLeavePage(bool nextPage, IWizardPage page)
        {
            base.OnLeavePage(nextPage, page);
            DriveSelectionPage drivePage = page as DriveSelectionPage;
            // The lock is taken only when moving forward from the reading page with a drive
            // selected. OnEnterPage and CleanUp release it.
            if (((drivePage != null) && (drivePage.Mode == DriveType.READ)) && (nextPage && (this.SelectedSourceDrive != null)))
            {
                this.SelectedSourceDrive.Lock();
            }
        }

        public override bool IsDriveOk(object driveToCheck, DriveType driveMode)
        {
            AdavDrive drive = driveToCheck as AdavDrive;
            // A drive without a disc is rejected in both modes.
            if ((drive == null) || (drive.HasDisc == false))
            {
                return false;
            }
            if (driveMode == DriveType.WRITE)
            {
                // Writing needs the base check plus a CD-R or CD-RW medium; any other medium type
                // returns false.
                if (!base.IsDriveOk(driveToCheck, driveMode))
                {
                    return false;
                }
                if ((drive.Disc.MediumType != Adav2.Interop.Types.MediumType.CD_R) && (drive.Disc.MediumType != Adav2.Interop.Types.MediumType.CD_RW))
                {
                    return false;
                }
                return true;
            }
            if (drive.Disc == null)
            {
                return false;
            }
            // Reading accepts only audio discs and mixed-mode discs.
            if ((drive.Disc is AudioCDDisc) == false && (drive.Disc is MixedModeDisc) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Nothing in this project is persisted, so Load and Store do nothing.
        /// </summary>
        public override void Load(string baseID)
        {
        }

        public override void Store(string baseID)
        {
        }

        public string AlbumName
        {
            get
            {
                return this.albumName;
            }
            set
            {
                this.albumName = value;
                base.OnPropertyChanged("AlbumName");
            }
        }

        public string Artist
        {
            get
            {
                return this.artist;
            }
            set
            {
                this.artist = value;
                base.OnPropertyChanged("Artist");
            }
        }

        public string Genre
        {
            get
            {
                return this.genre;
            }
            set
            {
                this.genre = value;
                base.OnPropertyChanged("Genre");
            }
        }

        public string Year
        {
            get
            {
                return this.year;
            }
            set
            {
                this.year = value;
                base.OnPropertyChanged("Year");
            }
        }

        public void Reset()
        {
            // Goes through the setters, so each of the four fields raises its own change
            // notification.
            this.AlbumName = "";
            this.Artist = "";
            this.Genre = "";
            this.Year = "";
        }

        public override string ID
        {
            get
            {
                return "copyaudiocd";
            }
        }

        public bool AreTracksBuffered { get; set; }

        public AdavDrive SelectedSourceDrive { get; set; }

        public bool EjectSourceDiscAfterReading { get; set; }

        public override long DesiredSize
        {
            get
            {
                // Pads the duration by 10, then multiplies by 44100 and by 4, which matches the
                // fixed WAV codec's rate and its 2 channels of 2 bytes. The result is scaled by
                // 2048/2353 with integer division. Example: completeDuration 60 gives 70 × 44100 ×
                // 4 = 12,348,000, and 12,348,000 × 2048 / 2353 = 10,747,430.
                long num = (base.completeDuration + 10L) * ((long) 0xac44);
                num *= 4L;
                return ((num * 0x800L) / 0x931L);
            }
        }

        public override object TracklistDescription
        {
            get
            {
                return null;
            }
        }

        public override string DiscTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Rips are always written as 44100 Hz, 2-channel, 2-byte WAV. Each get calls the factory
        /// again, and the setter ignores the value.
        /// </summary>
        public ICodec Codec
        {
            get
            {
                ICodec wavCodec = CodecFactory.FindCodecByName("WAV");
                wavCodec.SampleRate = 44100;
                wavCodec.Channels = 2;
                wavCodec.BytesPerSample = 2;
                return wavCodec;
            }
            set
            {
            }
        }

        /// <summary>
        /// The rip file name pattern is fixed, and the setters below discard any value, so output
        /// naming cannot be changed for this project.
        /// </summary>
        public string OutputFormat
        {
            get
            {
                return "%TRACK%";
            }
        }

        public bool CreateSubfolder
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public string OutputFileFormat
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public string CustomSubfolder
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public Peru.Uri SelectedFolder
        {
            get
            {
                // Lazily creates the temporary folder from the application name and this project's
                // ID.
                if (this.m_selectedFolder == null)
                {
                    this.m_selectedFolder = Peru.System.CreateTempFolder(Codeman.ApplicationNameNoSpace, this.ID);
                }
                return this.m_selectedFolder;
            }
        }

        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            // Always returns false, because the output location is the fixed temporary folder.
            return false;
        }
    }
}
