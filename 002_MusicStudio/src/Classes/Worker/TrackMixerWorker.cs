/*
 * Mixes a project's track list into one file with crossfades. Each source URI becomes an editor
 * Track placed on a shared timeline with fade-in and fade-out modifiers. The list is then written
 * with the project's codec through the base class's DoWriteTrackListToFile. Progress is 0 and 0.1
 * while tracks are prepared, and AudioConvert_CallbackFunc then maps encoder progress into 0.1 to
 * 1.0. Write errors are logged, given a user message for access-denied or missing files, and
 * rethrown.
 */
using Ash_Lang2.Interop;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Codecs;
using MusicStudio.Controls;
using MusicStudio.Interop.Classes;
using Peru;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Uri = Peru.Uri;

namespace MusicStudio.Classes.Worker
{
    public class TrackMixerWorker : WriteTrackListToFile
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private TrackMixerProject m_project;
        private readonly string m_sMixingProgressText = Lang._("MusicStudio.TrackMixerWorker.Mixing", "Mixing tracks");

        public TrackMixerWorker(TrackMixerProject project)
        {
            m_project = project;
        }

        protected override void DoExecute()
        {
            if (m_project == null) { throw new ArgumentNullException("TrackMixerWorker - project = null"); }

            // One fade length serves every fade in and fade out and is also the overlap between
            // neighbouring tracks.
            double fadeDuration = m_project.FadeDuration;

            if (this.HasProgressListener() == true)
            {
                this.fireProgress(MusicStudio.Types.ProgressType.BUFFERING, Lang._("MusicStudio.TrackMixerWorker.Initializing", "Initializing..."), 0);
            }

            // set start times to crossfade tracks
            List<Classes.Editor.Track> tracks = new List<Classes.Editor.Track>();
            // Start position of the next track. With fade 2 and tracks of 180, 200 and 150, the
            // starts are 0, 178 and 376: each track that fades out is shortened by the fade
            // length, so the next track begins inside that fade.
            double trackStart = 0.0;

            // create tracks
            for (int i = 0; i < m_project.Tracks.Count; i++)
            {
                // A URI that yields no Track is skipped, but i still counts project positions. So
                // if the last project track is skipped, the one before it keeps its fade out.
                Classes.Editor.Track track = Classes.Editor.TrackUtils.createTrackFromUri(m_project.Tracks[i].SourceURI, false, null);
                if (track != null)
                { 
                    // track start time
                    track.TrackStart = (trackStart < 0) ? 0 : trackStart;
                    // fade in
                    if (i > 0 || m_project.DoFirstFadeIn == true)
                    {
                        TrackModifierFade modFadeIn = new TrackModifierFade();
                        modFadeIn.Timestamp = track.SourceStartTime; // apply immediately after start of audio content
                        modFadeIn.StartValue = 0.0f;
                        modFadeIn.EndValue = 1.0f;
                        modFadeIn.Duration = fadeDuration;
                        track.TrackModifier.Add(modFadeIn);
                    }
                    bool hasAudioContentFadeOut = false;
                    // fade out
                    if (i + 1 < m_project.Tracks.Count || m_project.DoLastFadeOut == true)
                    {
                        TrackModifierFade modFadeOut = new TrackModifierFade();
                        modFadeOut.Timestamp = track.SourceStartTime + (track.Duration - fadeDuration); // to end of source audio - fade-out time = end of audio in track
                        modFadeOut.StartValue = 1.0f;
                        modFadeOut.EndValue = 0.0f;
                        modFadeOut.Duration = fadeDuration;
                        track.TrackModifier.Add(modFadeOut);
                        hasAudioContentFadeOut = true;
                    }
                    // Only tracks that fade out overlap the next one.
                    if (hasAudioContentFadeOut == true) 
                    {
                        trackStart += track.Duration - fadeDuration;
                    }
                    else 
                    {
                        trackStart += track.Duration;
                    }
                    tracks.Add(track);
                }
            }

            if (this.HasProgressListener() == true)
            {
                this.fireProgress(MusicStudio.Types.ProgressType.BUFFERING, Lang._("MusicStudio.TrackMixerWorker.Initializing", "Initializing..."), 0.1);
            }

            // ok, all tracks prepared. do mixing...
            if (Aborted) { return; }
            // check if there is at least one track
            if (tracks.Count < 1) { return; }

            // mix
            String filename = m_project.Filename + m_project.Codec.FileExtension[0];
            Uri targetUri = FilenameGenerator.Generate(m_project.SelectedFolder, filename, true);
            try
            {
                // The target check throws inside the try, so it is logged and rethrown like any
                // other write failure.
                if (targetUri == null || targetUri.IsEmpty || targetUri.IsFolder == true)
                {
                    throw new ArgumentException("TrackMixerWorker - invalid targetURI");
                }
                base.DoWriteTrackListToFile(tracks, m_project.Codec, targetUri);
            }
            catch (Exception ex)
            {
                if (targetUri != null)
                {
                    log.Info("TrackMixerWorker - Error while writing file: " + targetUri.ToString());
                }
                else
                {
                    log.Info("TrackMixerWorker - Error while writing file");
                }
                log.Exception(ex);
                // press error message with more details
                if (ex is UnauthorizedAccessException)
                    this.LastErrorUserMessage = Lang._("MusicStudio.Error.TrackMixerWorker.UnauthorizedAccessException", "Could not create the mix, because the access to a file from the track list was denied.");
                else if (ex is System.IO.FileNotFoundException)
                    this.LastErrorUserMessage = Lang._("MusicStudio.Error.TrackMixerWorker.FileNotFoundException", "Could not create the mix, because a file from the track list is missing. Maybe it was deleted or renamed.");
                throw;
            }
            finally
            {
                tracks = null;
                if (targetUri != null)
                {
                    targetUri.Dispose();
                }
                targetUri = null;
            }
        }

        /// <summary>
        /// Maps encoder progress p to 0.1 + 0.9 * p, so 0.5 becomes 0.55. NaN is logged and treated
        /// as 0, which gives 0.1. Returns false once Aborted is set.
        /// </summary>
        protected override bool AudioConvert_CallbackFunc(double progress, int streamIndex)
        {
            if (this.HasProgressListener() == true)
            {
                double sendProgress = progress;
                if (double.IsNaN(progress))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    sendProgress = 0;
                }
                this.fireProgress(MusicStudio.Types.ProgressType.MIXING, m_sMixingProgressText, 0.1 + sendProgress * 0.9);
            }

            return (Aborted == false);
        }

    }
}
