/*
 * Burns a BurnFormatProject's tracks onto the selected drive's disc as a data disc. When the
 * project is not mixed mode and has a codec, each track is first converted into a temp file in
 * that codec's format and tagged. Otherwise its target name comes from the track's own filename
 * and its source is used unchanged. Each track is then added to a DataDiscProject. Only if at
 * least one was added is the disc optionally erased and the project burned through AdavHelper. The
 * trackIndex and trackCount fields let trackConverter_Progress turn per-track progress into
 * overall progress, and writer_ProgressCallback reads eraseDisc to label erase versus burn
 * progress.
 */
using System;
using System.Linq;
using Peru;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MusicStudio.Interop.Exceptions;
using Adav2.Interop;
using Adav2.Interop.Types;
using System.Windows;
using MusicStudio.Interop.Classes;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using Uri = Peru.Uri;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// Worker for burning audio files in a target format onto a disc. 
    /// </summary>
    internal class BurnFormatWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Created in DoExecute and set back to null on each exit after the track loop: the aborted
        /// branch, the no-files branch and the finally around the burn.
        /// </summary>
        private MusicStudio.Interop.Classes.DataDiscProject dataProject;

        // the project data for burning an audio cd
        private BurnFormatProject project;

        /// <summary>
        /// Zero-based index of the track being processed; it starts at -1 because DoExecute
        /// increments it at the top of each loop pass, so the first track is 0.
        /// </summary>
        private int trackIndex = -1;
        /// <summary>
        /// Set once from the project in the constructor; it stays 0 when the project is null, which
        /// DoExecute then rejects.
        /// </summary>
        private int trackCount;

        /// <summary>
        /// flag, if the audio cd gets erased only
        /// </summary>
        private bool eraseDisc;

        public BurnFormatWorker(BurnFormatProject project)
            : base()
        {
            this.project = project;
            // A null project is accepted here; the ArgumentNullException is thrown only when
            // DoExecute runs.
            if (project != null)
            {
                trackCount = project.Tracks.Count;
            }
        }

        /// <summary>
        /// Progress handler registered with AdavHelper for erasing and burning. The return value is
        /// false once the worker has been aborted, and it is computed even when no listener is
        /// attached.
        /// </summary>
        private bool writer_ProgressCallback(Actions action, double progress)
        {
            if (HasProgressListener())
            {
                Types.ProgressType progressType = Types.ProgressType.UNKNOWN;
                string progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");

                // Any action other than PREPARE_BUFFERING or WRITING_PROJECT keeps the UNKNOWN type and the generic
                // "Please wait" text.
                if (action == Actions.PREPARE_BUFFERING)
                {
                    progressType = Types.ProgressType.BUFFERING;
                    progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.buffering", "Buffering...");
                }
                else if (action == Actions.WRITING_PROJECT && eraseDisc)
                {
                    progressType = Types.ProgressType.ERASEDISC;
                    progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.erasedisc", "Erasing Disc...");
                }
                else if (action == Actions.WRITING_PROJECT && !eraseDisc)
                {
                    progressType = Types.ProgressType.BURNAUDIOCD;
                    progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.burnaudiofiles", "Burning Audio Files...");
                }

                // NaN progress is logged and reported as 0.0 so listeners always get a number.
                if (!double.IsNaN(progress))
                {
                    fireProgress(progressType, progressText, progress);
                }
                else
                {
                    log.Warning("writer_ProgressCallback: parameter 'progress' of type double is 'NaN'");
                    fireProgress(progressType, progressText, 0.0);
                }
            }

            return !base.Aborted;
        }

        protected override void DoExecute()
        {
            // Preconditions: a project, at least one track, a target drive and a disc; each
            // missing one throws before any file is touched.
            if (project == null)
            {
                throw new ArgumentNullException("BurnFormatWorker - project = null");
            }
            if (project.Tracks.Count < 1)
            {
                throw new ArgumentException("BurnFormatWorker - No files to burn");
            }
            if (project.SelectedTargetDrive == null)
            {
                throw new ArgumentNullException("BurnFormatWorker - target drive = null");
            }
            if (project.SelectedTargetDrive.Disc == null)
            {
                throw new ArgumentNullException("BurnFormatWorker - target disc = null");
            }
            dataProject = new MusicStudio.Interop.Classes.DataDiscProject();
            if (dataProject == null)
            {
                throw new ArgumentNullException("BurnFormatWorker - data project = null");
            }

            // iterate over all tracks in project and validate the target format
            ICodec codec = project.Codec;
            // Example: a mixed-mode project with a codec gives false, as does any project without
            // a codec; in both cases the tracks' own sources are added unchanged.
            bool makeBuffer = !project.IsMixedMode && codec != null;

            string progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");
            // just to reset the progressbar
            if (!makeBuffer)
            {
                // Runs before the loop, while trackIndex is still -1.
                trackConverter_Progress(Types.ProgressType.BUFFERING, progressText, 0.0);
            }

            foreach (MusicTrack track in project.Tracks)
            {
                // Incremented before the abort check, so an abort leaves trackIndex on the skipped
                // track.
                trackIndex++;
                if (base.Aborted)
                {
                    // aborted, go to the end
                    return;
                }
                if (makeBuffer)
                {
                    // if it is not the output file format
                    string ext = codec.FileExtension[0];
                    // This temp file is among those CleanUpTempTrackFiles removes through
                    // DeleteAllCreatedTempFiles.
                    Uri tempFilename = Peru.System.CreateTempFile("ms", ext);
                    // The pattern is the placeholder plus the codec's first extension;
                    // FilenameGenerator turns it into the name the track gets inside the data
                    // project.
                    string targetFilename = "%FILENAME%" + codec.FileExtension[0];
                    track.TargetFilename = FilenameGenerator.Generate(track, targetFilename);

                    // generate the files
                    TrackConverter converter = null;
                    try
                    {
                        // The final true argument differs from ConvertAudioWorker's false; after
                        // conversion the loop prefers track.TempSourceURI when it is set.
                        converter = new TrackConverter(track, codec, tempFilename, true);
                        converter.Progress += new Types.ProgressHandler(trackConverter_Progress);
                        converter.Execute();
                        converter = null;
                    }
                    catch (Exception ex)
                    {
                        converter = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        log.Info("BurnFormatWorker - Error while converting");
                        log.Exception(ex);

                        // The track is recorded by its source URI. Because this catch ends in
                        // continue or break, the track is never added to the data project.
                        FailedFiles.Add(track.SourceURI.ToString());
                        if (Peru.System.FileExists(tempFilename))
                        {
                            Peru.System.DeleteFile(tempFilename);
                        }
                        // reset the format specific track URI, because this is standard format
                        track.TempSourceURI = null;

                        // update the log file content
                        string logMessage = "Could not convert the file '%FILENAME%' to '%FORMAT%'.";
                        // Only the log gets this untranslated text; the question below uses the
                        // translated text with the same placeholders.
                        LogFileContent += logMessage.Replace("%FILENAME%", track.SourceURI.Filename).Replace("%FORMAT%", codec.Name);

                        // if continue automatically
                        if (DoAskForContinue(Lang._("MusicStudio.Error.AskForContinue.FileNotConverted.Burn", "Could not convert the file '%FILENAME%' to '%FORMAT%'.\nDo you want to continue without this file?").Replace("%FILENAME%", track.SourceURI.Filename).Replace("%FORMAT%", codec.Name), 30, true))
                        {
                            // A yes, or the automatic continue, skips to the next track. A no sets
                            // Aborted and leaves the loop, so the aborted branch after the loop
                            // drops the data project and cleans up temp files. The finally below
                            // runs on both paths.
                            tempFilename.Dispose();
                            continue;
                        }
                        else
                        {
                            Aborted = true;
                            tempFilename.Dispose();
                            break;
                        }
                    }
                    finally
                    {
                        // Runs after success and after the continue or break in the catch alike.
                        converter = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    // write the tags to the temp file
                    if (FileTag.AreSupported(track.TargetFilename))
                    {
                        TrackFileTag trackFileTag = null;
                        try
                        {
                            // save the file tags in the target file
                            trackFileTag = new TrackFileTag(track, tempFilename);
                            trackFileTag.Store(true);
                            trackFileTag.Dispose();
                            trackFileTag = null;
                        }
                        catch (Exception ex)
                        {
                            log.Info("BurnFormatWorker - Error while writing file tags");
                            log.Exception(ex);

                            // just continue to add the file, because the audio data is fine, what we need here
                            // update the log file content
                            LogFileContent += "Could not write file tags: " + ex.Message + System.Environment.NewLine;
                        }
                        finally
                        {
                            if (trackFileTag != null)
                            {
                                trackFileTag.Dispose();
                            }
                            trackFileTag = null;
                            // cleanup the temp file
                            tempFilename.Dispose();

                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    }
                }
                else
                {
                    // a standard output format is selected, or the project is a mixed-mode project
                    track.TargetFilename = FilenameGenerator.Generate(track, track.Filename);
                    // correct the progress bar
                    trackConverter_Progress(Types.ProgressType.BUFFERING, progressText, 1.0);
                }

                // The converted temp file is used when TempSourceURI is set; otherwise the
                // original source is used, as in the non-buffered case.
                Uri sourceFile = track.SourceURI;
                if (track.TempSourceURI != null)
                {
                    sourceFile = track.TempSourceURI;
                }
                // add the ripped file to the project
                bool wasAdded = dataProject.AddFileFromAudioSource(sourceFile, track.FullTargetFilename);
                // A track counts as done only when AddFileFromAudioSource reports it as added.
                if (wasAdded)
                {
                    // Both lists are keyed by the source URI string, not by the target name.
                    DoneFiles.Add(track.SourceURI.ToString());
                }
                else
                {
                    log.Info("BurnFormatWorker - Could not add file to data project");
                    FailedFiles.Add(track.SourceURI.ToString());
                }
            }

            // we don't need it any longer
            MusicStudio.Interop.MusicStudio.ClearTempDataMemoryManager();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // An abort from the user question or from the progress callbacks ends here, without
            // burning.
            if (Aborted)
            {
                dataProject = null;
                CleanUpTempTrackFiles();
                return;
            }
            // look, if files where added
            if (DoneFiles.Count < 1)
            {
                // Returns without throwing; the empty burn is reported only through
                // LastErrorUserMessage, for example when every conversion failed and the user
                // continued each time.
                LastErrorUserMessage = Lang._("MusicStudio.BurnFormatWorker.NoFilesToBurn", "There are no files to burn. Please check the Log for Details.");
                dataProject = null;
                CleanUpTempTrackFiles();
                return;
            }

            if (project != null)
            {
                dataProject.WriteMode = project.ProjectWriteMode;
            }
            dataProject.VirtualDisc.Title = project.DiscTitle;

            // register for write progress
            AdavHelper.BurnProgressCallback = writer_ProgressCallback;

            try
            {
                // eraseDisc is true only around EraseAndReloadDisc, so writer_ProgressCallback
                // labels that progress as erasing. If the erase throws, the flag stays true and
                // the catch logs an erase failure.
                if (project.Erase)
                {
                    // erase the target disc before proceeding
                    log.Info("BurnFormatWorker - Erasing: start");
                    this.eraseDisc = true;
                    AdavHelper.EraseAndReloadDisc(project.SelectedTargetDrive.BaseDrive);
                    this.eraseDisc = false;
                    // Drive and disc are checked again because the erase reloads the disc.
                    if (project.SelectedTargetDrive == null)
                    {
                        throw new ArgumentNullException("BurnFormatWorker - Writing: selected drive = null");
                    }
                    if (project.SelectedTargetDrive.Disc == null)
                    {
                        throw new ArgumentNullException("BurnFormatWorker - Writing: disc = null");
                    }
                }
                // burn all files now
                log.Info("BurnFormatWorker - Writing: start");
                // Progress during the burn arrives through writer_ProgressCallback.
                AdavHelper.BurnProjectToTargetDisc(dataProject, project);
            }
            catch (ADAVException ex)
            {
                // aborted by user
                if (ex.ErrorCode == Adav2.Interop.Types.Results.BURN_ABORTED)
                {
                    // A user abort is only logged and swallowed, so DoExecute returns normally.
                    if (eraseDisc)
                    {
                        log.Info("BurnFormatWorker - Erasing: aborted by user");
                    }
                    else
                    {
                        log.Info("BurnFormatWorker - Writing: aborted by user");
                    }
                }
                else
                {
                    if (eraseDisc)
                    {
                        log.Info("BurnFormatWorker - Erasing exception");
                    }
                    else
                    {
                        log.Info("BurnFormatWorker - Writing exception");
                    }
                    log.Exception(ex);
                    log.Info(ADAV.LogText);
                    // The user message is built from the exception and the library's log text
                    // before the exception is rethrown unchanged.
                    LastErrorUserMessage = AdavHelper.GetUserErrorMessageForAdavException(ex, ADAV.LogText);

                    throw;
                }
            }
            finally
            {
                // Runs on success, abort and error: it clears the data project, unregisters the
                // static callback and removes the temp track files.
                dataProject = null;
                AdavHelper.BurnProgressCallback = null;
                CleanUpTempTrackFiles();
            }
        }

        /// <summary>
        /// Undoes the buffering step. It returns early under the same condition that made DoExecute
        /// skip conversion; otherwise it clears every track's TempSourceURI and deletes the temp
        /// files created through Peru.System.
        /// </summary>
        private void CleanUpTempTrackFiles()
        {
            if (project.IsMixedMode || project.Codec == null)
            {
                // the project is in mixed mode or the target format is a standard format

                return;
            }

            foreach (MusicTrack track in project.Tracks)
            {
                track.TempSourceURI = null;
            }

            Peru.System.DeleteAllCreatedTempFiles();
        }

        /// <summary>
        /// Progress handler for TrackConverter and for the buffering resets. It passes the track's
        /// own progress with trackIndex and trackCount to Utils.calculateAllProgress to get the
        /// overall value, and returns false once aborted.
        /// </summary>
        private bool trackConverter_Progress(Types.ProgressType progressType, string progressText, double progress)
        {
            if (HasProgressListener())
            {
                fireProgress(progressType, progressText, Utils.calculateAllProgress(progress, trackIndex, trackCount));
            }

            return !base.Aborted;
        }
    }
}
