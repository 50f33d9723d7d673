using System;
using Peru;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MusicStudio.Interop.Exceptions;
using Adav2.Interop.Types;
using Adav2.Interop;
using System.Windows;
using MusicStudio.Interop.Classes;
using MusicStudio.Classes.Projects;
using Ash_Lang2.Interop;
using MusicStudio.Interop;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// the worker to buffer the audio cd content and to burn it onto another audio cd. 
    /// </summary>
    public class CopyAudioCDWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// what to execute in the next step
        /// </summary>
        [Flags]
        public enum CopyWorkerAction { RipTracks, BurnCd };

        private WorkerBase currentWorker;

        private CopyAudioCDProject project;

        /// <summary>
        /// Each instance runs only one step: it either buffers the tracks or burns them. The caller
        /// creates a new worker for the next step.
        /// </summary>
        public CopyAudioCDWorker(CopyAudioCDProject project, CopyWorkerAction executionStep)
            : base()
        {
            this.ExecutionStep = executionStep;
            this.project = project;
        }

        /// <summary>
        /// defines what to execute in the next step
        /// </summary>
        public CopyWorkerAction ExecutionStep { get; protected set; }

        /// <summary>
        /// the callback for progress
        /// </summary>
        /// <param name="progressType"></param>
        /// <param name="progressText"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        private bool internalProgressCallback(Types.ProgressType progressType, string progressText, double progress)
        {
            if (HasProgressListener())
            {
                Types.ProgressType internalProgressType = progressType;
                string internalProgressText = progressText;
                // Ripping progress is shown as buffering because here the rip only fills the temp
                // buffer for the copy.
                if (internalProgressType == Types.ProgressType.RIPAUDIOCD)
                {
                    internalProgressType = Types.ProgressType.BUFFERING;
                    internalProgressText = Lang._("MusicStudio.copyaudiocdworker.progresstext.bufferingSelectedTracks", "Buffering selected tracks...");
                }
                if (!double.IsNaN(progress))
                {
                    fireProgress(internalProgressType, internalProgressText, progress);
                }
                else
                {
                    log.Warning("internalProgressCallback: parameter 'progress' of type double is 'NaN'");
                    fireProgress(internalProgressType, internalProgressText, 0.0);
                }
            }

            // A parent abort is passed on to the child worker from inside its own progress
            // callback.
            if (base.Aborted)
            {
                if (currentWorker != null)
                {
                    currentWorker.Aborted = true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes the child's question on; a "no" aborts the copy.
        /// </summary>
        private bool internalAskForContinue(string sMessage, int nSecondsToAutoContinue)
        {
            bool bContinue = DoAskForContinue(sMessage, nSecondsToAutoContinue);
            if (!bContinue)
            {
                Aborted = true;
            }
            return bContinue;
        }

        protected override void DoExecute()
        {
            // WARNING:
            //  the worker here is already in a thread!!!

            try
            {
                // only execute the track ripping 
                if (ExecutionStep == CopyWorkerAction.RipTracks)
                {
                    currentWorker = new RipAudioCDWorker(project);
                    currentWorker.Progress += internalProgressCallback;
                    currentWorker.OnAskForContinue += internalAskForContinue;
                    currentWorker.Execute();
                    // The rip worker keeps its errors instead of throwing them, so its message and
                    // log are passed on; a "no" to its question has aborted the copy.
                    LastErrorUserMessage = currentWorker.LastErrorUserMessage;
                    LogFileContent = currentWorker.LogFileContent;
                    // An abort during the rip restores the CD track URIs and removes partially
                    // buffered files.
                    if (base.Aborted)
                    {
                        // revert the tracks to the old state
                        RevertProjectTrackList();
                    }
                    else
                    {
                        // let the GUI know, that the files are ripped into the temp directory
                        project.AreTracksBuffered = true;
                    }
                }
                else
                {
                    currentWorker = new BurnAudioCDWorker(project);
                    currentWorker.Progress += internalProgressCallback;
                    currentWorker.Execute();
                    // The burn worker keeps an error that has a user message instead of throwing
                    // it, so it is thrown here for the catch below.
                    if (currentWorker.LastError != null)
                    {
                        throw currentWorker.LastError;
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
                // currentWorker is not null here unless its constructor threw, and is read before
                // it is cleared.
                LastErrorUserMessage = currentWorker.LastErrorUserMessage;
                currentWorker = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();

                RevertProjectTrackList();

                // just to make it abort, that it can be restarted by the user
                if (ExecutionStep == CopyWorkerAction.RipTracks)
                {
                    LastErrorUserMessage = Lang._("MusicStudio.Error.NotAllFilesBuffered", "Could not buffer all tracks. Please try again.");
                    base.Aborted = true;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                currentWorker = null;
            }
        }

        /// <summary>
        /// Returns every buffered track to its CD track URI and deletes the buffered file. Tracks
        /// already on a .cda URI are left alone.
        /// </summary>
        protected void RevertProjectTrackList()
        {
            if (project == null)
            {
                return;
            }
            if (project.SelectedSourceDrive == null)
            {
                return;
            }
            if (project.SelectedSourceDrive.BaseDrive == null)
            {
                return;
            }

            var tracks = project.Tracks;
            var driveURI = project.SelectedSourceDrive.BaseDrive.URI;

            foreach (var track in tracks)
            {
                if (track != null)
                {
                    if (track.SourceURI == null)
                    {
                        continue;
                    }
                    if (track.SourceURI.FileExtension.ToLower() == ".cda")
                    {
                        continue;
                    }

                    Peru.System.DeleteFile(track.SourceURI);
                    // int.Parse throws when TrackNumber is not numeric, which stops the revert for
                    // the remaining tracks.
                    int trackNumber = int.Parse(track.TrackNumber);
                    track.SourceURI = Utils.makeTrackURI(driveURI, trackNumber);
                }
            }

            project.AreTracksBuffered = false;
        }

        /// <summary>
        /// Setting Aborted also forwards it to the running child worker, so the rip or burn stops.
        /// </summary>
        public override bool Aborted
        {
            get
            {
                return base.Aborted;
            }
            set
            {
                base.Aborted = value;
                if (this.currentWorker != null)
                {
                    this.currentWorker.Aborted = value;
                }
            }
        }
    }
}
