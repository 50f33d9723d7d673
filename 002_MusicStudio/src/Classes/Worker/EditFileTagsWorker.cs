/*
 * Writes each track's in-memory file tags back into its source file, one track at a time. Progress
 * is reported before each track. A failure records the track, sets a general user message and asks
 * the user whether to continue; a no rethrows the exception.
 */
using System;
using MusicStudio.Classes.Projects;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Ash_Lang2.Interop;
using MusicStudio.Interfaces;
using Peru;

namespace MusicStudio.Classes.Worker
{
    public class EditFileTagsWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private IMusicTracks project = null;

        /// <summary>
        /// Counts tracks already handled; it starts at 0 and is incremented at the end of each
        /// pass.
        /// </summary>
        private int trackIndex = 0;
        private int trackCount = 0;
        /// <summary>
        /// Passed to TrackFileTag.Store; the constructor's default is true.
        /// </summary>
        private bool bAutoRepair = false;

        public EditFileTagsWorker(IMusicTracks project, bool bAutoRepair = true)
        {
            DoThrowExceptionsOnExecute = false;
            this.project = project;
            this.bAutoRepair = bAutoRepair;
            if (project != null)
            {
                trackCount = project.Tracks.Count;
            }
        }

        protected override void DoExecute()
        {
            // Also covers a null project, since trackCount stays 0 then.
            if (trackCount <= 0)
            {
                return;
            }

            foreach (MusicTrack track in project.Tracks)
            {
                // Reported before the work, with 1.0 at the current index; for example, with 3
                // tracks the reports come for indexes 0, 1 and 2, and none follows the last track.
                fireProgress(Types.ProgressType.WRITEFILETAG, Utils.PeruUriToDisplayPath(track.SourceURI, true, true), Utils.calculateAllProgress(1.0, trackIndex, trackCount));

                if (Aborted)
                {
                    // aborted, go to the end
                    return;
                }

                TrackFileTag trackFileTag = null;
                try
                {
                    trackFileTag = new TrackFileTag(track, track.SourceURI);
                    trackFileTag.Store(bAutoRepair);

                    // Counted only after Store returns.
                    DoneFiles.Add(track.SourceURI.ToString());
                }
                catch (Exception ex)
                {
                    log.Info("EditFileTagsWorker exception");
                    log.Exception(ex);

                    FailedFiles.Add(track.SourceURI.ToString());

                    LastError = ex;
                    LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.EditFileTagsWorker", "Could not update the file tags of all files. Please check the Log for details.");

                    string s = "";

                    if (ex is UnauthorizedAccessException)
                    {
                        s = Lang._("MusicStudio.ContinueOnErrorQuestion.EditFileTagsWorker.UnauthorizedAccessException", "Could not write the file tags to file '%FILENAME%', because the access was denied.\nContinue with the remaining files?");
                    }
                    else if (ex is System.IO.FileNotFoundException)
                    {
                        s = Lang._("MusicStudio.ContinueOnErrorQuestion.EditFileTagsWorker.FileNotFoundException", "Could not write the file tags to file '%FILENAME%', because it is missing.\nContinue with the remaining files?");
                    }
                    else
                    {
                        s = Lang._("MusicStudio.ContinueOnErrorQuestion.EditFileTagsWorker.GeneralException", "Could not write the file tags to file '%FILENAME%'.\nContinue with the remaining files?");
                    }
                    s = s.Replace("%FILENAME%", track.SourceURI.Filename);
                    // do not abort mission, if user wants to continue
                    if (!DoAskForContinue(s, 30, true))
                    {
                        // A no rethrows and ends the run; the finally still disposes the tag.
                        throw;
                    }
                }
                finally
                {
                    if (trackFileTag != null)
                    {
                        trackFileTag.Dispose();
                    }
                    trackFileTag = null;
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                
                // Not reached when the exception is rethrown.
                trackIndex++;
            }
        }
    }
}
