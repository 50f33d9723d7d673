/*
 * Extracts the audio from a video project into one file. The project's track XML is written with
 * its codec through the base class's DoWriteXmlTrackListToFile, to a file built from
 * SelectedFolder, Filename and the codec's first extension. The output URI goes to DoneFiles on
 * success or FailedFiles on failure. Failures get a user message for access-denied or missing
 * files and are rethrown. Encoder progress is passed on unscaled.
 */
using Ash_Inet;
using Ash_Lang2.Interop;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using Peru;
using System;
using System.Linq;
using System.Windows.Forms;

namespace MusicStudio.Classes.Worker
{
    public class Video2MusicWorker : WriteTrackListToFile
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private Video2MusicProject m_project;
        private readonly string m_sExtractingProgressText = Lang._("MusicStudio.Video2MusicWorker.ExtractingAudio", "Extracting audio data...");

        /// <summary>
        /// Starts the analytics feature for the codec type; any other codec, or a null codec,
        /// matches no branch and starts none.
        /// </summary>
        public Video2MusicWorker(Video2MusicProject project)
        {
            //analytics
            if (project.Codec is Codecs.MP3Codec)
                { AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_MP3); }
            else if (project.Codec is Codecs.WMACodec)
                { AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_WMA); }
            else if (project.Codec is Codecs.WAVCodec)
                { AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_WAV); }
            else if (project.Codec is Codecs.OGGCodec)
                { AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_OGG); }
            else if (project.Codec is Codecs.FLACCodec)
                { AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_FLAC); }
            m_project = project;
        }

        protected override void DoExecute()
        {
            // Project and codec are checked before any file name is built from them.
            if (m_project == null) { throw new ArgumentNullException("Video2MusicWorker - project = null"); }
            if (m_project.Codec == null) { throw new ArgumentNullException("Video2MusicWorker - codec = null"); }

            Peru.Uri targetUri = null;
            try
            {
                // mix
                String filename = m_project.Filename + m_project.Codec.FileExtension[0];
                targetUri = FilenameGenerator.Generate(m_project.SelectedFolder, filename, true);
                base.DoWriteXmlTrackListToFile(m_project.TrackXml, m_project.Codec, targetUri);
                // Added only after the write returns, so a failed write never appears in
                // DoneFiles.
                this.DoneFiles.Add(targetUri.ToString());
            }
            catch (Exception ex)
            {
                log.Info("Video2MusicWorker - Error while writing file: " + targetUri.ToString());
                log.Exception(ex);
                this.FailedFiles.Add(targetUri.ToString());
                // press error message with more details
                if (ex is UnauthorizedAccessException)
                    this.LastErrorUserMessage = Lang._("MusicStudio.Error.Video2MusicWorker.UnauthorizedAccessException", "Could not extract the audio stream from the video, because the access to a video file was denied.");
                else if (ex is System.IO.FileNotFoundException)
                    this.LastErrorUserMessage = Lang._("MusicStudio.Error.Video2MusicWorker.FileNotFoundException", "Could not extract the audio stream from the video, because the video file is missing. Maybe it was deleted or renamed.");
                throw;
            }
            finally
            {
                // Runs on success and on failure: disposes the target URI, then forces a
                // collection and waits for finalizers before returning.
                if (targetUri != null)
                {
                    targetUri.Dispose();
                }
                targetUri = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Unlike the mixer, progress is forwarded as is, from 0 to 1, under the RIPAUDIOCD type.
        /// NaN is logged and sent as 0. Returns false once Aborted is set.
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
                this.fireProgress(MusicStudio.Types.ProgressType.RIPAUDIOCD, m_sExtractingProgressText, sendProgress);
            }

            return (Aborted == false);
        }

    }
}
