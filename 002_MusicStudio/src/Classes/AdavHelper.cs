using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Adav2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Manages the access to an inserted disc using ADAV.
    /// </summary>
    public static class AdavHelper
    {
        #region Members

        // Logging Helper
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        // Write Burn Progress Callback
        public static Adav2.Interop.Types.ProgressCallbackHandler BurnProgressCallback = null;

        // Erasing members
        private static EraseProject eraserProject = null;
        private static DiscEraser eraser = null;

        // Writing members
        private static DiscWriter writer = null;

        #endregion

        #region Methods

        /// <summary>
        /// Reads the metadata of audio tracks of a given ADAV audio cd drive 
        /// and returns the track list with information of the found audio tracks.
        /// </summary>
        /// <param name="drive">The selected drive.</param>
        /// <returns>A list of tracks.</returns>
        public static List<AdavHelper.TrackOnCd> GetTrackListFromDrive(AdavDrive drive)
        {
            // Result
            List<TrackOnCd> results = new List<TrackOnCd>();

            // Drive ok and contains a disc?
            if (drive != null && drive.BaseDrive != null && drive.BaseDrive.HasDisc)
            {
                // Mixed-mode discs are tested before plain audio CDs and use the ...Audio
                // accessors, whose indices run over the audio tracks only.
                if (drive.BaseDrive.Disc is Adav2.Interop.MixedModeDisc)
                {
                    // Read and fill tracks into lsit
                    MixedModeDisc cd = drive.BaseDrive.Disc as MixedModeDisc;
                    // Indices are zero-based for the disc calls; the stored track number is nIndex
                    // + 1, so index 0 becomes track "01".
                    for (int nIndex = 0; nIndex < cd.TrackCountAudio; nIndex++)
                    {
                        AudioCDTrackMetaData oMetaData = cd.GetMetaDataAudio(nIndex);
                        // The drive URI plus the one-based number builds the track's SourceURI, so
                        // the two must stay in step with the index used for the block queries.
                        AdavHelper.TrackOnCd track = new AdavHelper.TrackOnCd(oMetaData, nIndex + 1, cd.URI);
                        track.StartBlock = cd.GetStartBlockAudio(nIndex);
                        track.LengthBlocks = cd.GetLengthBlocksAudio(nIndex);
                        track.Pregap = cd.GetPregapAudio(nIndex);
                        track.Length = cd.GetLengthSecondsAudio(nIndex);
                        results.Add(track);
                    }
                }
                else if (drive.BaseDrive.Disc is Adav2.Interop.AudioCDDisc)
                {
                    // Read and fill tracks into lsit
                    Adav2.Interop.AudioCDDisc cd = drive.BaseDrive.Disc as Adav2.Interop.AudioCDDisc;
                    // Any other disc type, or an empty or missing drive, returns an empty list
                    // rather than null.
                    for (int nIndex = 0; nIndex < cd.TrackCount; nIndex++)
                    {
                        AudioCDTrackMetaData oMetaData = cd.GetMetaData(nIndex);
                        AdavHelper.TrackOnCd track = new AdavHelper.TrackOnCd(oMetaData, nIndex + 1, cd.URI);
                        track.StartBlock = cd.GetStartBlock(nIndex);
                        track.LengthBlocks = cd.GetLengthBlocks(nIndex);
                        track.Pregap = cd.GetPregap(nIndex);
                        track.Length = cd.GetLengthSeconds(nIndex);
                        results.Add(track);
                    }
                }
            }

            // Result
            return results;
        }

        /// <summary>
        /// Checks whether the '<see cref="MusicStudio.Interfaces.ISelectedSourceDrive"/>' project
        /// includes an ADAV audio cd or not and will show messageboxes with explanations if not.
        /// </summary>
        /// <returns>True for a AdavAudioCd. False for errors, no projects, no drives or wrong discs.</returns>
        public static bool IsProjectSourceDriveAnAudioCd()
        {
            // Is there the reading project?
            ISelectedSourceDrive project = AppInfo.GetProjectAs<ISelectedSourceDrive>();
            // No message is shown when there is no project or drive selected; only an empty drive
            // or a wrong disc gets a message box.
            if (project == null || project.SelectedSourceDrive == null)
            {
                return false;
            }

            // When the drive is empty, the user should insert a medium
            AdavDrive drive = project.SelectedSourceDrive;
            // The drive null check is repeated here although the project check above already
            // rejected a null SelectedSourceDrive.
            if (drive == null || drive.BaseDrive == null || !drive.BaseDrive.HasDisc)
            {
                MusicStudioMessagebox.ShowMessage(
                    AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsEmpty.Text", "The drive is empty. Please insert a disc."),
                    false);
                return false;
            }

            // When the drive does not contain an audio cd, the user should insert one
            Disc disc = drive.BaseDrive.Disc;
            // Mixed-mode discs count as audio CDs, matching the two disc types that
            // GetTrackListFromDrive can read.
            if (!(disc is AudioCDDisc) && !(disc is MixedModeDisc))
            {
                MusicStudioMessagebox.ShowMessage(
                    AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.DriveSelectionPage.Message.PleaseInsertAnAudioCD.Text", "Please insert an audio CD."),
                    false);
                return false;
            }

            // Ok!
            return true;
        }

        /// <summary>
        /// Checks whether the '<see cref="MusicStudio.Interfaces.ISelectedTargetDrive"/>' project
        /// includes an ADAV cd-r or cd-rw disc or not and will show messageboxes with explanations if not.
        /// </summary>
        /// <returns>True for a CD-R or CD-RW disc. False for errors, no projects, no drives or wrong discs.</returns>
        public static bool IsProjectTargetDriveDiscTypeCdR()
        {
            // Is there the reading project?
            ISelectedTargetDrive project = AppInfo.GetProjectAs<ISelectedTargetDrive>();
            // A missing project or target drive fails silently, the same as the source drive
            // check.
            if (project == null || project.SelectedTargetDrive == null)
            {
                return false;
            }

            // When the drive is empty, the user should insert a medium
            AdavDrive drive = project.SelectedTargetDrive;
            if (drive == null || drive.BaseDrive == null || !drive.BaseDrive.HasDisc)
            {
                MusicStudioMessagebox.ShowMessage(
                    AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsEmpty.Text", "The drive is empty. Please insert a disc."),
                    false);
                return false;
            }

            // When the drive does not contain a cdr or cdrw disc, the user should insert one
            Adav2.Interop.Disc disc = drive.BaseDrive.Disc;
            // Only the medium type is checked, so a CD-R or CD-RW that already holds data still
            // passes.
            if (disc.MediumType != Adav2.Interop.Types.MediumType.CD_R && disc.MediumType != Adav2.Interop.Types.MediumType.CD_RW)
            {
                MusicStudioMessagebox.ShowMessage(
                    AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Projects.DriveSelectionPage.Message.InvalidMediumType.CdrOrCdRw.Text", "Please insert a valid CD-R or CD-RW disc."),
                    false);
                return false;
            }

            // Ok!
            return true;
        }

        /// <summary>
        /// Erases a given disc in the drive.
        /// </summary>
        /// <param name="targetDrive">The drive instance.</param>
        public static void EraseAndReloadDisc(Drive targetDrive)
        {
            // Target disc OK?
            if (targetDrive == null)
            {
                // Only a null drive is rejected here; a drive with no disc is passed on to
                // SetDestDisc.
                throw new ArgumentNullException("Missing target drive");
            }

            // Erase disc from the selected drive
            log.Info("AdavHelper - Erasing: start");
            // The try has no catch, so erase errors reach the caller, while finally always clears
            // the static eraser fields.
            try
            {
                // Create Erase Project
                eraserProject = new EraseProject();
                eraserProject.SetDestDisc(targetDrive.Disc);

                // Create Disc Eraser with project
                eraser = new DiscEraser(eraserProject);
                if (BurnProgressCallback != null)
                {
                    // Register callback for an event
                    eraser.ProgressCallback += BurnProgressCallback;
                }
                // The tray stays closed so that Reload below can read the same disc again.
                eraser.OpenTray = false;

                // Erase tracks of disc in the target drive
                eraser.Erase();
                log.Info("AdavHelper - Erasing: done");

                // Signal that we have done with erasing
                if (BurnProgressCallback != null)
                {
                    // A_NONE with 0 tells progress listeners that the erase phase is over, before
                    // the reload starts.
                    BurnProgressCallback(Adav2.Interop.Types.Actions.A_NONE, 0);
                }

                // Reload the disc (Read TOC!)
                log.Info("AdavHelper - Erasing: reload drive");
                // The table of contents changes after erasing, so the disc is reloaded before any
                // later write or type check sees it.
                targetDrive.Reload();
            }
            finally
            {
                // The callback was added to this eraser instance, so dropping the instance also
                // drops that registration for the next run.
                eraser = null;
                eraserProject = null;
            }
        }

        /// <summary>
        /// Burns a given project onto the given target disc project
        /// </summary>
        /// <param name="burnProject">The project with burn settings and file list</param>
        /// <param name="targetDiscProject">The target disc project</param>
        public static void BurnProjectToTargetDisc(Adav2.Interop.ProjectBase burnProject, ISelectedTargetDrive targetDiscProject)
        {
            // Check arguments
            if (burnProject == null)
            {
                throw new ArgumentNullException("Missing burn project");
            }

            // Get the target drive
            if (targetDiscProject == null)
            {
                // The target drive project is checked one level at a time so that each missing
                // piece raises its own exception.
                throw new ArgumentNullException("Missing project");
            }

            // Target disc OK?
            if (targetDiscProject.SelectedTargetDrive == null)
            {
                throw new ArgumentNullException("Missing target drive");
            }

            // Target disc OK?
            if (targetDiscProject.SelectedTargetDrive.Disc == null)
            {
                throw new ArgumentNullException("Missing target disc");
            }

            // Write files to the target drive
            log.Info("AdavHelper - Writing: start");
            try
            {
                burnProject.SetDestDisc(targetDiscProject.SelectedTargetDrive.Disc);
                // SelectedDriveSpeed is not null-checked; a drive with no chosen speed fails here,
                // inside the try.
                burnProject.SetWriteSpeed(targetDiscProject.SelectedTargetDrive.SelectedDriveSpeed.Speed, targetDiscProject.SelectedTargetDrive.SelectedDriveSpeed.DriveSpeedUnits);
                writer = new DiscWriter(burnProject);
                // The disc is finalized after writing, so it cannot be appended to later.
                writer.FinalizePolicy = true;
                if (BurnProgressCallback != null)
                {
                    // Register callback for an event
                    writer.ProgressCallback += BurnProgressCallback;
                }
                // Write errors propagate to the caller, and GetUserErrorMessageForAdavException
                // can turn them into text.
                writer.Write();
                log.Info("AdavHelper - Writing: done");
            }
            finally
            {
                // Only the writer is cleared; the burn project stays owned by the caller.
                writer = null;
            }
        }

        /// <summary>
        /// Gets a user readable error message for an ADAV exception
        /// </summary>
        /// <param name="e">The exception</param>
        /// <param name="sAdavLogText">The exception body</param>
        /// <returns>A user readable message</returns>
        public static string GetUserErrorMessageForAdavException(ADAVException e, string sAdavLogText)
        {
            // Device Error
            if (e.ErrorCode == Adav2.Interop.Types.Results.DEVICE)
            {
                // For DEVICE errors the log text is searched, ignoring case, to choose a more
                // specific message; sAdavLogText must not be null.
                if (sAdavLogText.IndexOf("ILLEGAL REQUEST - ILLEGAL MODE FOR THIS TRACK", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    // Read message
                    string sIllegalModeMessage = Lang._("MusicStudio.Error.ADAVException.DEVICE.IllegalModeForTrack.Text", "The device does not support the write mode (%MODE%) for this kind of data. Please try again and select another write mode in the 'Extended Settings'.");
                    // The write mode shown comes from the log text: "Disk At Once:1" selects
                    // disc-at-once, and anything else is reported as track-at-once.
                    if (sAdavLogText.IndexOf("Disk At Once:1", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        // Disk at once mode selected
                        sIllegalModeMessage = sIllegalModeMessage.Replace("%MODE%", Lang._("MusicStudio.BurnBaseExtendedSettingsDialog.WriteModes.DiscAtOnce", "Disc at once"));
                    }
                    else
                    {
                        // Otherwise
                        sIllegalModeMessage = sIllegalModeMessage.Replace("%MODE%", Lang._("MusicStudio.BurnBaseExtendedSettingsDialog.WriteModes.TrackAtOnce", "Track at once"));
                    }
                    return sIllegalModeMessage;
                }
                else if (sAdavLogText.IndexOf("MEDIUM ERROR - ", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    return Lang._("MusicStudio.Error.ADAVException.DEVICE.MediumError.Text", "The inserted disc is corrupted or not supported by the drive. Please try another disc type or vendor. Or try a different drive.");
                }
                else
                {
                    // Any other DEVICE error returns here, so the format and incompatible-medium
                    // checks below are never reached for DEVICE codes.
                    return Lang._("MusicStudio.Error.ADAVException.DEVICE.Text", "The device returned an general error. Maybe the drive is too hot or the disc is corrupted.");
                }
            }

            // Device cannot write
            if (e.ErrorCode == Adav2.Interop.Types.Results.DEVICE_CANNOT_WRITE)
            {
                return Lang._("MusicStudio.Error.ADAVException.DEVICECANNOTWRITE.Text", "The selected drive can not write to the disc.");
            }

            // Disc contents are in use
            if (e.ErrorCode == Adav2.Interop.Types.Results.DISC_CONTENTS_IN_USE)
            {
                return Lang._("MusicStudio.Error.ADAVException.DISCCONTENTSINUSE.Text", "The content of the disc is currently used by another application.");
            }

            // Disc is empty
            if (e.ErrorCode == Adav2.Interop.Types.Results.DISC_EMPTY)
            {
                return Lang._("MusicStudio.Error.ADAVException.DISCEMPTY.Text", "The disc is empty.");
            }

            // Disc is not empty
            if (e.ErrorCode == Adav2.Interop.Types.Results.DISC_NOT_EMPTY)
            {
                return Lang._("MusicStudio.Error.ADAVException.DISCNOTEMPTY.Text", "The disc is not empty.");
            }

            // Disc is not erasable
            if (e.ErrorCode == Adav2.Interop.Types.Results.DISC_NOT_ERASABLE)
            {
                return Lang._("MusicStudio.Error.ADAVException.DISCNOTERASABLE.Text", "The disc is not erasable.");
            }

            // Disc is not writable
            if (e.ErrorCode == Adav2.Interop.Types.Results.DISC_NOT_WRITABLE)
            {
                return Lang._("MusicStudio.Error.ADAVException.DISCNOTWRITABLE.Text", "The disc is not writable.");
            }

            // No disc in the drive
            if (e.ErrorCode == Adav2.Interop.Types.Results.NO_DISC_IN_DRIVE)
            {
                return Lang._("MusicStudio.Error.ADAVException.NODISCINDRIVE.Text", "There is no disc in the drive.");
            }

            // Not enough space on target disc
            if (e.ErrorCode == Adav2.Interop.Types.Results.NOT_ENOUGH_SPACE_ON_DEST_DISC)
            {
                return Lang._("MusicStudio.Error.ADAVException.NOTENOUGHSPACEONDESTDISC.Text", "There is not enough space on the disc to write the selected data. Please remove one or more files.");
            }

            // The device is not prepared
            if (e.ErrorCode == Adav2.Interop.Types.Results.NOT_PREPARED)
            {
                return Lang._("MusicStudio.Error.ADAVException.NOTPREPARED.Text", "The disc or device is not ready to use.");
            }

            // The given medium is not supported
            if (e.ErrorCode == Adav2.Interop.Types.Results.NOT_SUPPORTED)
            {
                return Lang._("MusicStudio.Error.ADAVException.NOTSUPPORTED.Text", "The device does not support the given disc or data type.");
            }

            // Could not write complete project data to disc
            if (e.ErrorCode == Adav2.Interop.Types.Results.PROJECT_NOT_WRITTEN)
            {
                return Lang._("MusicStudio.Error.ADAVException.PROJECTNOTWRITTEN.Text", "Could not write the data to the disc.");
            }

            // Unsupported disc type
            if (e.ErrorCode == Adav2.Interop.Types.Results.UNSUPPORTED_DISC_TYPE)
            {
                return Lang._("MusicStudio.Error.ADAVException.UNSUPPORTEDDISCTYPE.Text", "The device does not support the given disc type.");
            }

            // Disc is lost
            if (e.ErrorCode == Adav2.Interop.Types.Results.DISC_LOST)
            {
                return Lang._("MusicStudio.Error.ADAVException.DISCLOST.Text", "The disc has been lost. This may happens if the disc was ejected manually or automatically by the device driver.");
            }

            // Source disc is lost
            if (e.ErrorCode == Adav2.Interop.Types.Results.SOURCE_DISC_LOST)
            {
                return Lang._("MusicStudio.Error.ADAVException.SOURCEDISCLOST.Text", "The source disc has been lost. This may happens if the disc was ejected manually or automatically by the device driver.");
            }

            // Destination disc is lost
            if (e.ErrorCode == Adav2.Interop.Types.Results.DEST_DISC_LOST)
            {
                return Lang._("MusicStudio.Error.ADAVException.DESTDISCLOST.Text", "The destination disc has been lost. This may happens if the disc was ejected manually or automatically by the device driver.");
            }

            // A buffer underrun occurred
            if (e.ErrorCode == Adav2.Interop.Types.Results.BUFFER_UNDERRUN)
            {
                return Lang._("MusicStudio.Error.ADAVException.BUFFERUNDERRUN.Text", "The buffer was emptied, because it could not be filled fast enough. Please try again at a lower speed.");
            }

            // A format media error occurred
            if (sAdavLogText.IndexOf("CANNOT FORMAT MEDIUM - ", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                // These log text checks run only for error codes not matched above, before the
                // fallback message.
                return Lang._("MusicStudio.Error.ADAVException.Special.FormatMediumError.Text", "Could not format the inserted disc. Please try another disc type or vendor. Or try a different drive.");
            }

            // A incompatible medium error occurred
            if (sAdavLogText.IndexOf("INCOMPATIBLE MEDIUM", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                return Lang._("MusicStudio.Error.ADAVException.Special.IncompatibleMediumError.Text", "The inserted disc is incompatible. Please try another disc type or vendor. Or try a different drive.");
            }

            // Otherwise return the fallback message
            return Lang._("MusicStudio.Error.ADAVException.FallBackErrorText", "An error occurred while accessing a disc drive. Maybe there is something wrong with the disc. Please try another drive or another disc. If this error happens again using another drive or disc, ask the user support for further assistance.");
        }

        #endregion

        /// <summary>
        /// Describe a track on an audio CD in Adav related.
        /// </summary>
        public class TrackOnCd : TrackBase
        {
            /// <summary>
            /// Creates a new instance.
            /// </summary>
            /// <param name="metaData">The metadata of the cd track.</param>
            /// <param name="trackNumber">The track number.</param>
            /// <param name="driveUri">The URI of the drive.</param>
            public TrackOnCd(AudioCDTrackMetaData metaData, int trackNumber, Peru.Uri driveUri)
            {
                // Title and artist are trimmed but keep null when the metadata value is null.
                this.Title = metaData.Title;
                if (this.Title != null)
                {
                    this.Title = this.Title.Trim();
                }

                this.Artist = metaData.Performer;
                if (this.Artist != null)
                {
                    this.Artist = this.Artist.Trim();
                }

                this.SetTrackNumber(trackNumber);

                // SourceURI goes through the TrackBase setter, which stores a clone and disposes
                // any earlier URI.
                this.SourceURI = Utils.makeTrackURI(driveUri, trackNumber);
            }

            /// <summary>
            /// Creates a new instance.
            /// </summary>
            public TrackOnCd()
                : base()
            {
            }

            /// <summary>
            /// Gets or sets the start block of this track.
            /// </summary>
            public Int64 StartBlock { get; set; }

            /// <summary>
            /// Gets or sets the length of this track in blocks.
            /// </summary>
            public Int64 LengthBlocks { get; set; }

            /// <summary>
            /// Gets or sets the pregap of this track.
            /// </summary>
            public Int64 Pregap { get; set; }
        }
    }
}
