using System.Linq;
using Peru;
using Adav2.Interop;
using Adav2.Interop.Types;
using MusicStudio.Classes.Worker;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using Ash_Lang2.Interop;
using MusicStudio.Pages;
using Ash_Inet;

namespace MusicStudio.Classes.Projects
{
    /// <summary>
    /// Concrete project class to burn an audio cd
    /// </summary>
    public class BurnAudioCDProject : BurnProjectBase
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public BurnAudioCDProject()
        {
            Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_BURNAUDIOCD);

            canReorderTracks = true;
            ProjectWriteMode = (WriteModes)(-1);
            // Two seconds of pause between tracks is the default; the extended settings dialog may
            // change it.
            TrackPauseSeconds = 2.0;
        }

        public override string ID
        {
            get { return "burnaudiocd"; }
        }

        public override IWorker CreateWorker()
        {
            return new BurnAudioCDWorker(this);
        }

        public override bool CanLeavePage(bool nextPage, Common.IWizardPage page)
        {
            // Going back is always allowed without checks.
            if (nextPage == false)
                return true;

            if (!base.CanLeavePage(nextPage, page))
                return false;

            if (page is SelectFilesPage)
            {
                // Ein Audio CD muss wenigstens ein Track haben
                if (tracks.Count == 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Projects.BurnAudioCDProject.Message.NoTracks.Text", "To create an audio CD you must add at least one track."), false);
                    return false;
                }
                // Ein Audio CD kann maximal 99 Tracks haben
                if (tracks.Count > 99)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Projects.BurnAudioCDProject.Message.TooManyTracks.Text", "An Audio CDs supports maximum 99 Tracks. Please remove some tracks of your compilation."), false);
                    return false;
                }
                // CompleteDuration is in seconds: 4800 s is 80 minutes.
                if (CompleteDuration > 4800 /* max 80min */ )
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Projects.BurnAudioCDProject.Message.80MinutesError.Text", "The duration of the audio CDs exceeds 80 Minutes. Please remove some Tracks of your compilation."), false);
                    return false;
                }
            }

            // The wizard stays on the drive page until the target disc is a CD-R type.
            if ( ( page is DriveSelectionPage ) && ( AdavHelper.IsProjectTargetDriveDiscTypeCdR() == false ) )
                return false;

            return true;
        }

        public override bool IsDriveOk(object driveToCheck, Types.DriveType driveMode)
        {
            if (!base.IsDriveOk(driveToCheck, driveMode))
                return false;

            if (driveMode == Types.DriveType.WRITE)
            {
                var chkDrive = driveToCheck as AdavDrive;
                if (chkDrive == null || chkDrive.Disc == null)
                    return false;

                // Check only if the disc type is corectly - it's not check that a CD-R may overwriten - that's not problem here because we burn normaly from beginning
                if ( ( chkDrive.Disc.MediumType != MediumType.CD_R ) && ( chkDrive.Disc.MediumType != MediumType.CD_RW ) )
                    return false;
            }
            return true;
        }

        public override string DiscTitle
        {
            get
            {
                // An audio CD carries no title, so the value is always empty and the setter
                // ignores input.
                return "";
            }
            set
            {
                /* Nothing because Audio CD does not have a name */
            }
        }

        public override long DesiredSize
        {
            get 
            {
                /* 44100 samples per second, stereo => *2, 16 bits for each sample => *2; +10 seconds for over the rim settings;
                 * scaled by the ratio of 2048 data bytes to 2353 bytes per burned sector */
                long DesiredSize = ( completeDuration + 10 ) * 44100 * 2 * 2;
                // Multiply before dividing so integer division does not lose the fraction.
                DesiredSize = DesiredSize * 2048L / 2353L;
                return DesiredSize;
            }
        }

        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.pages.driveselectionpage.message.burnaudiocd.TracklistDescription", "Please add files to burn as Audio CD."); }
        }

        public override void Load(string baseID)
        {
            /* Nothing to do for Audio CD project */
        }

        public override void Store(string baseID)
        {
            /* Nothing to do for Audio CD project */
        }

        /// <summary>
        /// Gets or sets the track pause seconds.
        /// </summary>
        /// <value>The track pause seconds.</value>
        public double TrackPauseSeconds
        {
            get;
            set;
        }

        public override void ShowExtendedSettingsDialog()
        {
            var dlg = new BurnAudioCdExtendedSettingsDialog(AppInfo.MainWindow, this);

            if (dlg.HandleShowModal())
            {
                ProjectWriteMode = dlg.ProjectWriteMode;
                TrackPauseSeconds = dlg.TrackPauseSeconds;
            }
        }
    }
}
