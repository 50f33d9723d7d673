/*
 * Burns the checked, readable tracks of a project onto an audio CD through AdavHelper, optionally
 * erasing the disc first. DoExecute checks that the project offers both a target drive and a track
 * list, registers writer_ProgressCallback on AdavHelper, erases if requested, then builds an
 * AudioCDDiscProject with a pause per track and burns it. In finally the callback is unregistered
 * and the disc project disposed. The eraseDisc flag, true only while erasing, selects both the
 * progress text and the wording of error logs.
 */
using System;

using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;

using Adav2.Interop;
using Adav2.Interop.Types;

namespace MusicStudio.Classes.Worker
{
    public class BurnAudioCDWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Disc project built for the current run; it is disposed and set to null in DoExecute's
        /// finally.
        /// </summary>
        private AudioCDDiscProject audioProject;
        private IProject project;
        private bool eraseDisc = false;
        /// <summary>
        /// Pause in seconds passed with each track. It is 2.0 unless the project is a
        /// BurnAudioCDProject, and DAO write mode forces it to 0.
        /// </summary>
        private double trackPauseSeconds = 2.0;

        /// <summary>
        /// Any other project type keeps the default pause. A null project is accepted here and
        /// rejected in DoExecute, because neither interface cast succeeds.
        /// </summary>
        public BurnAudioCDWorker(IProject project)
        {
            this.project = project;

            if (project != null && project is BurnAudioCDProject)
            {
                trackPauseSeconds = ((BurnAudioCDProject)project).TrackPauseSeconds;
            }
        }

        /// <summary>
        /// Maps the library's action to a progress type and localized text: buffering, erasing or
        /// burning. Any other action reports UNKNOWN with a generic wait text, and NaN progress
        /// becomes 0.0. Returns !Aborted even when no listener is attached, so an abort is passed
        /// back on every call.
        /// </summary>
        private bool writer_ProgressCallback(Actions action, double progress)
        {
            if (HasProgressListener())
            {
                Types.ProgressType progType = Types.ProgressType.UNKNOWN;
                string progText = Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");

                if (action == Actions.PREPARE_BUFFERING)
                {
                    progType = Types.ProgressType.BUFFERING;
                    progText = Lang._("MusicStudio.burnaudiocdworker.progresstext.buffering", "Buffering...");
                }
                else if (action == Actions.WRITING_PROJECT && eraseDisc)
                {
                    progType = Types.ProgressType.ERASEDISC;
                    progText = Lang._("MusicStudio.burnaudiocdworker.progresstext.erasedisc", "Erasing Disc...");
                }
                else if (action == Actions.WRITING_PROJECT && !eraseDisc)
                {
                    progType = Types.ProgressType.BURNAUDIOCD;
                    progText = Lang._("MusicStudio.burnaudiocdworker.progresstext.burnaudiocd", "Burning Audio CD...");
                }
                if (!Double.IsNaN(progress))
                {
                    fireProgress(progType, progText, progress);
                }
                else
                {
                    log.Warning("writer_ProgressCallback: parameter 'progress' of type double is 'NaN'");
                    fireProgress(progType, progText, 0.0);
                }
            }
            //return true to continue
            return !Aborted;
        }

        protected override void DoExecute()
        {
            //reset result
            audioProject = null;

            //chaeck project
            ISelectedTargetDrive driveProject = project as ISelectedTargetDrive;
            // The project has to implement both interfaces and have a selected drive; otherwise
            // DoExecute throws before any callback is registered or the disc is touched.
            IMusicTracks trackProject = project as IMusicTracks;
            if (driveProject == null)
                throw new ArgumentNullException("BurnAudioCDWorker - driveProject = null");
            if (trackProject == null)
                throw new ArgumentNullException("BurnAudioCDWorker - trackProject = null");

            //check drive 
            if (driveProject.SelectedTargetDrive == null)
                throw new ArgumentNullException("BurnAudioCDWorker - selected drive = null");

            //set callback
            AdavHelper.BurnProgressCallback = new ProgressCallbackHandler(writer_ProgressCallback);
                        
            try
            {
                // eraseDisc is reset only after the erase returns, so if the erase throws, the
                // catch below still logs the failure as an erase failure.
                if (driveProject.Erase)
                {
                    log.Info("BurnAudioCDWorker - Erasing: start");
                    eraseDisc = true;
                    AdavHelper.EraseAndReloadDisc(driveProject.SelectedTargetDrive.BaseDrive);

                    eraseDisc = false;
                    //check drive 
                    if (driveProject.SelectedTargetDrive == null)
                        throw new ArgumentNullException("BurnAudioCDWorker - Writing: selected drive = null");
                            
                    // The drive and disc are checked again after the erase and reload, before
                    // anything is written.
                    if (driveProject.SelectedTargetDrive.Disc == null)
                        throw new ArgumentNullException("BurnAudioCDWorker - Writing: disc = null");
                }
                
                //prepare project
                audioProject = new AudioCDDiscProject();
                // Disc-at-once mode writes the tracks without a pause, overriding the configured
                // one.
                if (project is BurnProjectBase) 
                {
                    audioProject.WriteMode = ((BurnProjectBase)project).ProjectWriteMode;
                    if (((BurnProjectBase)project).ProjectWriteMode == WriteModes.DAO)
                    {
                        trackPauseSeconds = 0.0;
                    }
                }

                int tIndex = 0;
                foreach (MusicTrack track in trackProject.Tracks)
                {
                    // Only checked tracks whose AudioSource opens with IsOk are added. Others are
                    // skipped without a message, so the disc can hold fewer tracks than were
                    // selected.
                    if (track.IsChecked)
                    {
                        AudioSource source = new AudioSource(track.SourceURI, 44100, 2, 2, false);
                        if (source.IsOk)
                        {
                            audioProject.AddTrack(source, trackPauseSeconds);
                            tIndex++; 
                        }
                    }
                }
            
                //burn project
                log.Info("BurnAudioCDWorker - Writing: start");
                AdavHelper.BurnProjectToTargetDisc(audioProject, driveProject);
              
            }
            catch (ADAVException e)
            {
                // A user abort is only logged, so the run ends without an error. Any other ADAV
                // error is logged with the library's log text, turned into LastErrorUserMessage
                // and rethrown.
                if (e.ErrorCode == Results.BURN_ABORTED)
                {
                    if (eraseDisc)
                    {
                        log.Info("BurnAudioCDWorker - Erasing: aborted by user");
                        //do not exit with error in that case!
                    }
                    else
                    {
                        log.Info("BurnAudioCDWorker - Writing: aborted by user");
                    }
                }
                else
                {
                    if (eraseDisc)
                    {
                        log.Info("BurnAudioCDWorker - Erasing exception");
                    }
                    else
                    {
                        log.Info("BurnAudioCDWorker - Writing exception");
                    }
                    log.Exception(e);
                    log.Info(ADAV.LogText);

                    LastErrorUserMessage = AdavHelper.GetUserErrorMessageForAdavException(e, ADAV.LogText);

                    throw;
                }
            }
            finally
            {
                // Runs on success, abort and error alike, so neither the disc project nor the
                // progress callback outlives this run.
                if (audioProject != null)
                    audioProject.Dispose();
                audioProject = null;

                //unset callback
                AdavHelper.BurnProgressCallback = null;
            }
        }//DoExecute

    }//classWorker
}//namespace
