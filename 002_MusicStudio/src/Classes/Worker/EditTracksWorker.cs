/*
 * Renders one edited track list, which the project already holds as track XML, into a single audio
 * file in the project's codec, and reports encoding progress. DoExecute builds the target name and
 * lets the base class WriteTrackListToFile decode the XML and encode it. It then records the
 * target in DoneFiles, or in FailedFiles on error. Every caught exception is logged, given a user
 * message where its type is recognized, and rethrown. AudioConvert_CallbackFunc is the progress
 * hook that the base class hands to the converter.
 */
using System;
using System.Linq;
using System.IO;

using Peru;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Ash_Lang2.Interop;

using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;


namespace MusicStudio.Classes.Worker
{
    public class EditTracksWorker : WriteTrackListToFile
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();


        private EditTracksProject m_project = null;

        /// <summary>
        /// Label for every progress event; it is translated once, when the worker is constructed.
        /// </summary>
        readonly String sProgressText = Lang.@_("MusicStudio.Classes.EditTracksWorker.Creating", "Creating file");

        public EditTracksWorker(EditTracksProject project)
        {
            this.m_project = project;
        }

        /// <summary>
        /// Both null checks run before any file name is made, so a missing project or codec throws
        /// outside the try block and leaves DoneFiles and FailedFiles untouched.
        /// </summary>
        protected override void DoExecute()
        {
            if (m_project == null)
            {
                throw new ArgumentNullException("EditTracksWorker - m_project = null");
            }
            if (m_project.Codec == null)
            {
                throw new ArgumentNullException("EditTracksWorker - codec = null");
            }

            Peru.Uri targetFile = null;
            try
            {
                // Only the first extension the codec lists is used: a project named Mix with a
                // codec listing .mp3 first gives Mix.mp3.
                String targetFilename = m_project.Filename + m_project.Codec.FileExtension[0];
                targetFile = FilenameGenerator.Generate(m_project.SelectedFolder, targetFilename, true);

                // TrackXml is passed on as it is, so no track list is serialized here.
                this.DoWriteXmlTrackListToFile(m_project.TrackXml, m_project.Codec, targetFile);

                this.DoneFiles.Add(targetFile.ToString());
            }
            catch (System.UnauthorizedAccessException e)
            {
                // targetFile is still null if the name generation threw; the access to the target
                // location was then denied.
                log.Info("EditTracksWorker - Error while writing file: " + Convert.ToString(targetFile));
                log.Exception(e);

                if (targetFile != null)
                {
                    this.FailedFiles.Add(targetFile.ToString());
                }
                // The target is blamed when its name appears in the exception message or it was
                // never generated; any other denial is reported as a source file problem.
                if (targetFile == null || e.Message.Contains(targetFile.Filename))
                {
                    this.LastErrorUserMessage = Lang.@_("MusicStudio.Error.EditTracksWorker.UnauthorizedAccessException.Destination", "Could not create the new file, because the access to the target location was denied.");
                }
                else
                {
                    this.LastErrorUserMessage = Lang.@_("MusicStudio.Error.EditTracksWorker.UnauthorizedAccessException.Source", "Could not create the new file, because the access to a source file was denied.");
                }
                throw;
            }
            catch (FileNotFoundException e)
            {
                log.Info("EditTracksWorker - Error while writing file: " + targetFile.ToString());
                log.Exception(e);

                this.FailedFiles.Add(targetFile.ToString());
                this.LastErrorUserMessage = Lang.@_("MusicStudio.Error.EditTracksWorker.FileNotFoundException", "Could not create the new file, because a file is missing. Maybe it was deleted or renamed.");
                throw;
            }
            catch (Exception e)
            {
                log.Info("EditTracksWorker - Error while writing file: " + Convert.ToString(targetFile));
                log.Exception(e);

                if (targetFile != null)
                {
                    this.FailedFiles.Add(targetFile.ToString());
                }
                throw;
            }
            finally
            {
                // Runs on success and on every rethrow, so a generated target URI is disposed
                // either way.
                if (targetFile != null)
                {
                    targetFile.Dispose();
                }
                targetFile = null;
            }
        }

        /// <summary>
        /// Forwards the converter's progress unscaled, because this worker writes a single file; a
        /// NaN value is logged and shown as 0. The return value is the negated Aborted flag,
        /// telling the converter whether the worker is still running.
        /// </summary>
        protected override bool AudioConvert_CallbackFunc(double progress, int streamIndex)
        {
            if (this.HasProgressListener())
            {
                if (Double.IsNaN(progress))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    this.fireProgress(Types.ProgressType.MIXING, sProgressText, 0.0f);
                }
                else
                {
                    this.fireProgress(Types.ProgressType.MIXING, sProgressText, progress);
                }
            }
            return !this.Aborted;
        }
    }
}
