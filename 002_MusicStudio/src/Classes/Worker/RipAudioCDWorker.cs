/*
 * Rips the checked tracks of a project's audio CD into one file per track through TrackConverter
 * and the project's codec, then writes tags, can write a playlist and can eject the disc.
 * DoExecute makes two passes over the project's tracks. The first pass counts the checked tracks
 * and appends the chosen read speed to each source URI. The second pass converts and tags each
 * track and records it in DoneFiles or FailedFiles. trackIndex, trackCount and currentTargetFile
 * are shared with AudioConvertCallbackFunc, which is handed to each converter to report progress.
 */
using Ash_Lang2.Interop;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Ash_Inet;
using Peru;
using Playlist.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using Uri = Peru.Uri;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// Both constructors end in init. The project is held only as IProject and is cast to its
    /// capability interfaces when DoExecute runs.
    /// </summary>
    public class RipAudioCDWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Raised in DoExecute's first pass for checked tracks only, so it is the total used for
        /// overall progress.
        /// </summary>
        private int trackCount; // number of selected audio tracks ot rip
        /// <summary>
        /// Starts at -1 and is raised before each checked track is converted, so the first track
        /// converts with index 0 and the progress text shows index + 1.
        /// </summary>
        private int trackIndex = -1; // index(!) of selected audio track to rip
        private IProject project; //RipAudioCDProject or CopyAudioCDProject
        /// <summary>
        /// Output file name of the track being converted. It is set before each conversion, shown
        /// in progress text and passed to FileTag.AreSupported to decide whether tags are written.
        /// </summary>
        private String currentTargetFile = "";
        private ICodec codec;
        bool changeTrackSourceUriToTargetUri; //true, when it's a CopyAudioCDProject
        /// <summary>
        /// Created once in init and handed to every TrackConverter, so one delegate instance stays
        /// referenced by the worker for its whole life.
        /// </summary>
        private AudioEncoder.AudioEncoderCallback progressCallback; // for libmusicstudio audio converter callback
        /// <summary>
        /// Filled only when a playlist is requested, and only with tracks that were both ripped and
        /// tagged. It is keyed by a clone of the output URI, so a repeated key replaces the earlier
        /// title.
        /// </summary>
        private Dictionary<Uri, String> aTracksForPlaylist; // uri of track => track title

        /// <summary>
        /// Starts the analytics feature that matches the codec type. A codec other than the five
        /// listed starts none.
        /// </summary>
        public RipAudioCDWorker(RipAudioCDProject project)
            : base()
        {
            //analytics
            if (project.Codec is Codecs.MP3Codec)
                { AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RIPAUDIOCD_MP3); }
            else if (project.Codec is Codecs.WMACodec)
                { AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RIPAUDIOCD_WMA); }
            else if (project.Codec is Codecs.WAVCodec)
                { AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RIPAUDIOCD_WAV); }
            else if (project.Codec is Codecs.OGGCodec)
                { AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RIPAUDIOCD_OGG); }
            else if (project.Codec is Codecs.FLACCodec)
                { AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RIPAUDIOCD_FLAC); }
            this.project = project;
            init(project.Codec, false);
        }

        /// <summary>
        /// Copy-project variant: besides the base flag set below, init is told to point each ripped
        /// track's SourceURI at its output file.
        /// </summary>
        public RipAudioCDWorker(CopyAudioCDProject project)
            : base()
        {      
            DoThrowExceptionsOnExecute = false;
            //analytics are set in the place from where this worker gets called
            this.project = project;
            init(project.Codec, true);
        }

        ~RipAudioCDWorker()
        {
            aTracksForPlaylist = null;
        }

        /// <summary>
        /// Setup shared by both constructors: an empty playlist map, the codec to encode with, the
        /// copy-mode flag and the progress delegate.
        /// </summary>
        private void init(ICodec codec, bool changeTrackSourceUriToTargetUri)
        {
            aTracksForPlaylist = new Dictionary<Uri, string>();
            this.codec = codec;
            this.changeTrackSourceUriToTargetUri = changeTrackSourceUriToTargetUri;
            //use the callback func for progress report
            progressCallback = new AudioEncoder.AudioEncoderCallback(AudioConvertCallbackFunc);
        }

        /// <summary>
        /// The text uses the checked-track ordinal, not the disc's track number: for the third
        /// checked track trackIndex is 2, so %NUM% becomes 3. A NaN progress is only logged and is
        /// still passed to calculateAllProgress. Returns false once Aborted is set and true
        /// otherwise, even when there is no progress listener.
        /// </summary>
        public bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            if (this.HasProgressListener())
            {
                // index only increases after track ripped (so not set to track num-1 here)
                string sProgressText = Lang._("MusicStudio.RipAudioCDWorker.progresstext.WritingTrack", "Writing track %NUM% to: %FILENAME%");
                sProgressText = sProgressText.Replace("%NUM%", string.Format("{0}", trackIndex + 1));
                sProgressText = sProgressText.Replace("%FILENAME%", currentTargetFile);

                if (double.IsNaN(progress))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                }
                this.fireProgress(MusicStudio.Types.ProgressType.RIPAUDIOCD, sProgressText, MusicStudio.Classes.Utils.calculateAllProgress(progress, trackIndex, trackCount));
            }

            return (Aborted == false);
        }

        /// <summary>
        /// Throws if the project lacks IMusicTracks, ISelectedSourceDrive or IOutputFormat.
        /// IPlaylistSettings is optional and only enables the playlist. Returns with nothing
        /// written when aborted during the first pass or when no track is checked.
        /// </summary>
        protected override void DoExecute()
        {
            //FailedFiles --> list of all failed checked source track files, for checked tracks only
            //DoneFiles --> list of all successfully converted source track files, for checked tracks only
            aTracksForPlaylist.Clear();
            // Project should implement IMusicTracks, ISelectedSourceDrive, IOutputFormat
            IMusicTracks projectIMusicTracks = this.project as IMusicTracks;
            ISelectedSourceDrive projectISelectedSourceDrive = this.project as ISelectedSourceDrive;
            IOutputFormat projectIOutputFormat = this.project as IOutputFormat;
            IPlaylistSettings projectIPlaylistSettings = this.project as IPlaylistSettings;

            if (projectIMusicTracks == null)
            {
                throw new ArgumentNullException("Project does not implement IMusicTracks");
            }
            if (projectISelectedSourceDrive == null)
            {
                throw new ArgumentNullException("Project does not implement ISelectedSourceDrive");
            }
            if (projectIOutputFormat == null)
            {
                throw new ArgumentNullException("Project does not implement IOutputFormat");
            }
            // A playlist needs both the optional interface and its DoCreatePlaylist flag.
            // projectIPlaylistSettings is only dereferenced later, behind this flag.
            bool bMakePlaylist = (projectIPlaylistSettings != null && projectIPlaylistSettings.DoCreatePlaylist);
            DriveSpeed sourceDriveSpeed = null;
            // The read speed is applied only when a drive and a drive speed are both selected and
            // the speed is above zero.
            if (projectISelectedSourceDrive.SelectedSourceDrive != null
                && projectISelectedSourceDrive.SelectedSourceDrive.SelectedDriveSpeed != null)
            {
                sourceDriveSpeed = projectISelectedSourceDrive.SelectedSourceDrive.SelectedDriveSpeed;
            }

            // get all checked, track num>0 tracks --> check that isChecked does not count in the following loop
            foreach (MusicTrack track in projectIMusicTracks.Tracks)
            {
                if (Aborted)
                { return; }

                if (track.IsChecked)
                {
                    // Each checked track is counted and its source URI gets the speed as a query.
                    // For example, speed 8.5 printed as 8,5 in the current culture becomes
                    // ?readspeed=8.5 once the comma is replaced.
                    this.trackCount += 1;
                    //set selected read speed on source uri
                    if (sourceDriveSpeed != null && sourceDriveSpeed.Speed > 0.0)
                    {
                        //get sourceURI as string
                        track.SourceURI = new Uri(track.SourceURI.ToString() + "?readspeed="
                            + sourceDriveSpeed.Speed.ToString().Replace(",", "."));
                    }
                }
            }
            sourceDriveSpeed = null;

            // With nothing checked, return before any file, playlist or eject step.
            if (this.trackCount < 1)
            { return; }

            // the ripped file is the final output, not a temp file
            const bool cIsTempFile = false;

            // convert checked tracks / ignore unchecked ones / ignore hidden ones
            foreach (MusicTrack track in projectIMusicTracks.Tracks)
            {
                if (Aborted)
                { return; }

                if (track.IsChecked)
                {
                    // Raised before conversion so the callback reports this track's zero-based
                    // ordinal.
                    this.trackIndex += 1;

                    // set current input and output filename for progress status
                    this.currentTargetFile = projectIOutputFormat.OutputFormat + this.codec.FileExtension[0];
                    // OutputFormat followed by the codec's first extension is turned by
                    // FilenameGenerator into this track's file name. The full target URI is then
                    // built under SelectedFolder.
                    this.currentTargetFile = FilenameGenerator.Generate(track, this.currentTargetFile);
                    Uri targetUri = FilenameGenerator.Generate(projectIOutputFormat.SelectedFolder, this.currentTargetFile, true);
                    TrackConverter converter = null;
                    try
                    {
                        // convert file (single file)
                        converter = new TrackConverter(track, this.codec, targetUri, cIsTempFile);
                        converter.ConvertCallback = this.progressCallback;
                        converter.Execute();
                        converter = null;
                    }
                    catch (Exception ex)
                    {
                        // On failure the partial output is deleted and the source goes to
                        // FailedFiles. LastError and the generic LastErrorUserMessage are set even
                        // if the user chooses to continue, and that message later suppresses the
                        // eject.
                        converter = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        log.Info("RipAudioCDWorker - Error while ripping");
                        log.Exception(ex);
                        this.FailedFiles.Add(track.SourceURI.ToString());
                        // delete all broken tracks
                        if (Peru.System.FileExists(targetUri))
                        {
                            Peru.System.DeleteFile(targetUri);
                        }
                        this.LastError = ex;
                        // default error message when the thrown exception is not an FileNotFoundException or a UnauthorizedAccessException (see below)
                        this.LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.RipAudioCDWorker", "Could not rip all files from the disc. Please check the Log for details.");
                        // The prompt is chosen by exception type, and only the general case
                        // includes the exception message. %NUMBER% takes the disc's TrackNumber
                        // and %FILENAME% takes the source file's name, not the output file's.
                        string sAskForContinue = "";
                        if (ex is UnauthorizedAccessException)
                            sAskForContinue = Lang._("MusicStudio.ContinueOnErrorQuestion.RipAudioCDWorker.UnauthorizedAccessException", "Could not rip track %NUMBER% to file '%FILENAME%', because the access was denied.\nContinue with the remaining tracks?");
                        else if (ex is System.IO.FileNotFoundException)
                            sAskForContinue = Lang._("MusicStudio.ContinueOnErrorQuestion.RipAudioCDWorker.FileNotFoundException", "Could not rip track %NUMBER% to file '%FILENAME%', because it's missing.\nContinue with the remaining tracks?");
                        else
                        {
                            sAskForContinue = Lang._("MusicStudio.ContinueOnErrorQuestion.RipAudioCDWorker.GeneralException", "Could not rip track %NUMBER% to file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining tracks?");
                            sAskForContinue = sAskForContinue.Replace("%ERROR%", ex.Message);
                        }
                        sAskForContinue = sAskForContinue.Replace("%NUMBER%", track.TrackNumber);
                        sAskForContinue = sAskForContinue.Replace("%FILENAME%", track.SourceURI.Filename);
                        // A refusal rethrows the original exception out of DoExecute and ends the
                        // run; the finally block still runs first. On continue, targetUri is
                        // disposed and the loop moves to the next checked track, so this track
                        // never reaches DoneFiles or the playlist.
                        if (!DoAskForContinue(sAskForContinue + "\n", 30, true))
                        {
                            throw; //exit all - do not continue with other tracks
                        }
                        targetUri.Dispose();
                        continue; //continue with next track
                    }
                    finally
                    {
                        // Runs on success, skip and rethrow alike. Forcing a collection and
                        // waiting for finalizers lets objects dropped with the converter be
                        // finalized before the next track starts.
                        converter = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    // if aborted, delete target file
                    if (Aborted)
                    {
                        // An abort noticed after conversion removes the file just written, so an
                        // aborted track is neither kept nor listed.
                        if (Peru.System.FileExists(targetUri))
                        {
                            Peru.System.DeleteFile(targetUri);
                        }
                        return;
                    }

                    // store file tags
                    // store tags if codec supports it
                    if (MusicStudio.Interop.Classes.FileTag.AreSupported(this.currentTargetFile))
                    {
                        // Tags are written only for file types that FileTag.AreSupported accepts.
                        // If tagging fails, the audio file stays on disk but the track goes to
                        // FailedFiles and LogFileContent. It then skips DoneFiles, the playlist
                        // and, for copy projects, the SourceURI change.
                        TrackFileTag fileTag = null;
                        try
                        {
                            // create class for writing track file tags
                            fileTag = new TrackFileTag(track, targetUri);
                            // write tags to disc
                            fileTag.Store(true);
                            // Setting fileTag to null right after Dispose keeps the finally block
                            // from disposing it a second time.
                            fileTag.Dispose();
                            fileTag = null;
                        }
                        catch (Exception ex)
                        {
                            log.Info("RipAudioCDWorker - Error while writing file tags");
                            log.Exception(ex);
                            this.FailedFiles.Add(track.SourceURI.ToString());
                            this.LogFileContent = this.LogFileContent + "Could not write file tags: " + ex.Message + Environment.NewLine;
                            // don't stop -> no exception is thrown
                            targetUri.Dispose();
                            // conversion was successfull
                            continue; //with next track
                        }
                        finally
                        {
                            if (fileTag != null)
                            { fileTag.Dispose(); }
                            fileTag = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    }

                    // if aborted, delete target file
                    if (Aborted)
                    {
                        // Second abort check: an abort during tagging also deletes the file.
                        if (Peru.System.FileExists(targetUri))
                        {
                            Peru.System.DeleteFile(targetUri);
                        }
                        return;
                    }

                    // Reached only after conversion, tagging (when supported) and both abort
                    // checks have passed.
                    this.DoneFiles.Add(track.SourceURI.ToString());
                    if (bMakePlaylist)   // DoCreatePlaylist
                    {
                        // A clone is stored because targetUri itself is disposed at the end of
                        // this iteration.
                        this.aTracksForPlaylist[Utils.ClonePeruUri(targetUri)] = track.Title;
                    }
                    //for RipAudioCDProject targetURI can be null
                    // for CopyAudioCDProject, change source URI to target URI
                    // because CopyAudioCDWorker starts burning on or after DoneFiles event
                    if (changeTrackSourceUriToTargetUri)
                    {
                        // Cloned for the same reason as the playlist key.
                        track.SourceURI = Utils.ClonePeruUri(targetUri);
                    }
                    if (targetUri != null)
                    {
                        targetUri.Dispose();
                    }
                    targetUri = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            } // for each track (previous loop) - ends here

            // create playlist

            if (!Aborted && bMakePlaylist) // DoCreatePlaylist
            {
                // Progress is reported as 1.0 of the last checked track while the playlist file is
                // built from the collected URIs and titles.
                string progressText = Lang._("MusicStudio.RipAudioCDWorker.progresstext.CreatingPlaylistFile", "Creating playlist...");
                PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist();
                String filename = projectIPlaylistSettings.PlaylistFileName + projectIPlaylistSettings.PlaylistExtension.FileExtension;
                Uri targetUri = FilenameGenerator.Generate(projectIOutputFormat.SelectedFolder, filename, true);
                this.fireProgress(MusicStudio.Types.ProgressType.RIPAUDIOCD, progressText, Utils.calculateAllProgress(1.0, this.trackIndex, this.trackCount));
                if (playlist != null && targetUri != null)
                {
                    foreach (KeyValuePair<Uri, String> kvp in this.aTracksForPlaylist)
                    {
                        playlist.AddItem(kvp.Key, kvp.Value);
                    }
                    // A failed save disposes and nulls the playlist, so the check below treats it
                    // the same as a missing playlist.
                    if (!PlaylistFactory.SavePlaylist(playlist, targetUri))
                    {
                        if (playlist != null)
                        {
                            playlist.Dispose();
                        }
                        playlist = null;
                    }
                }
                // LastError is always replaced here, but a LastErrorUserMessage already set by a
                // failed track is kept.
                if (playlist == null || targetUri == null)
                {
                    LastError = new Exception("Could not create the playlist for the extracted tracks!");
                    if (LastErrorUserMessage == null)
                    {
                        LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotCreatePlaylist.RipAudioCDWorker", "Could not create the playlist for the ripped files.");
                    }
                }
                if (targetUri != null)
	            {
                    targetUri.Dispose();
	            }
                targetUri = null;
                if (playlist != null)
                {
                    playlist.Dispose();
                }
                playlist = null;
            }

			// automatically eject after (all) tracks ripped (only this variable is used; IAudioCDDrive has own variable, but set's this variable)
            if (LastErrorUserMessage == null && projectISelectedSourceDrive.EjectSourceDiscAfterReading)
			{
                // Ejecting runs only when no user-facing error message was set by a failed track
                // or by the playlist. A failure to open the tray is logged and leaves the result
                // unchanged.
                try
                {
                    projectISelectedSourceDrive.SelectedSourceDrive.OpenTray();
                }
                catch (Exception ex)
                {
                    log.Info("RipAudioCDWorker - Error while open drive");
                    log.Exception(ex);
                    //for ripping LastError and LastErrorUserMessage are not set here
                }
			}
        }
        
    } // class RipAudioCDWorker
}
