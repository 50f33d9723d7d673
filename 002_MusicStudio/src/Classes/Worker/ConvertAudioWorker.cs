/*
 * Converts every track of a ConvertAudioProject into the project's codec. Each result is written
 * into the selected folder, or into the first track's source folder when none is set. The
 * constructor records an analytics feature for the codec type and binds AudioConvertCallbackFunc,
 * which reads trackIndex, trackCount and currentTargetFile to report overall progress while
 * TrackConverter runs. For each track DoExecute builds the target name, converts, writes file tags
 * when the format supports them and, if requested, moves the original to the recycle bin and
 * points the track at the new file. Failures go into FailedFiles and the user is asked whether to
 * go on; a no rethrows the exception.
 */
using System;
using System.Linq;
using Peru;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MusicStudio.Interop.Exceptions;
using MusicStudio.Codecs;
using MusicStudio.Interop.Classes;
using System.Windows;
using MusicStudio.Classes.Projects;
using Ash_Lang2.Interop;
using MusicStudio.Interop;
using Ash_Inet;
using Uri = Peru.Uri;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// Worker for converting audio tracks. 
    /// </summary>
    public class ConvertAudioWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private ConvertAudioProject project;
        /// <summary>
        /// Held in a field so one delegate instance is handed to every TrackConverter, and also
        /// called directly to fill the bar after a failure.
        /// </summary>
        private MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback progressCallback;
        /// <summary>
        /// Generated file name of the current track, shown in the progress text; empty until the
        /// first track.
        /// </summary>
        private string currentTargetFile = "";

        /// <summary>
        /// Starts at -1 because it is incremented at the top of each pass, so the first track is 0.
        /// </summary>
        private int trackIndex = -1;
        private int trackCount;

        public ConvertAudioWorker(ConvertAudioProject project)
            : base()
        {
            // each time the user converts tracks, we count it as a feature being used
            if (project.Codec is MP3Codec)
            {
                // Only these five codec types are counted; a project with any other codec records
                // no feature.
                AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO_MP3);
            }
            else if (project.Codec is WMACodec)
            {
                AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO_WMA);
            }
            else if (project.Codec is WAVCodec)
            {
                AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO_WAV);
            }
            else if (project.Codec is OGGCodec)
            {
                AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO_OGG);
            }
            else if (project.Codec is FLACCodec)
            {
                AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO_FLAC);
            }

            this.DoThrowExceptionsOnExecute = false;
            this.project = project;
            this.progressCallback = AudioConvertCallbackFunc;
            if (project != null)
            {
                trackCount = project.Tracks.Count;
            }
        }

        protected override void DoExecute()
        {
            if (project == null)
            {
                throw new ArgumentNullException("ConvertAudioWorker - project = null");
            }
            if (project.Codec == null)
            {
                throw new ArgumentNullException("ConvertAudioWorker - codec = null");
            }

            foreach (MusicTrack track in project.Tracks)
            {
                trackIndex++;
                if (Aborted)
                {
                    return;
                }

                // OutputFormat plus the codec's first extension is filled in per track by
                // FilenameGenerator; the result is only a file name, and the folder is added
                // below.
                currentTargetFile = project.OutputFormat + project.Codec.FileExtension[0];
                currentTargetFile = FilenameGenerator.Generate(track, currentTargetFile);

                Uri selectedFolder = Utils.ClonePeruUri(project.SelectedFolder);
                // With no folder set, the first track's parent folder is taken and stored into the
                // project, so the following tracks are written next to the first track's source.
                if (selectedFolder == null || selectedFolder.IsEmpty)
                {
                    selectedFolder = track.SourceURI.ParentFolderURI;
                    project.SetSelectedFolder(Pathes.UriToNativePath(selectedFolder));
                }
                Uri targetFile = FilenameGenerator.Generate(selectedFolder, currentTargetFile, true);

                // now do the converting from a source file to into the target file

                if (selectedFolder != null)
                {
                    // Only the clone is disposed; targetFile was already built from it.
                    selectedFolder.Dispose();
                }
                selectedFolder = null;

                TrackConverter converter = null;
                try
                {
                    // convert the file and set additional effects, if needed, but not update the ID3 tags
                    converter = new TrackConverter(track, project.Codec, targetFile, false);
                    // Progress comes through ConvertCallback rather than through the Progress
                    // event that BurnFormatWorker uses.
                    converter.ConvertCallback = this.progressCallback;
                    converter.Execute();
                    converter = null;
                }
                catch (MusicStudio.Interop.Exceptions.MusicStudioInteropException ex)
                {
                    // Interop errors are logged and stored as LastError, but the track goes into
                    // neither DoneFiles nor FailedFiles and no question is asked; the loop moves
                    // on.
                    log.Exception(ex);
                    LastError = ex;
                    LastErrorUserMessage = ex.Message;
                    continue;
                }
                catch (Exception ex)
                {
                    converter = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    log.Info("ConvertAudioWorker - Error while converting");
                    log.Exception(ex);
                    // if there was a problem, invoke the callback for a full progress bar
                    if (progressCallback != null)
                    {
                        // Reports 1.0 for this track so the overall bar moves past it.
                        progressCallback(1.0d, 0);
                    }

                    FailedFiles.Add(track.SourceURI.ToString());
                    // delete the unconverted file
                    if (Peru.System.FileExists(targetFile))
                    {
                        // A partly written target is removed so that no broken file is left
                        // behind.
                        Peru.System.DeleteFile(targetFile);
                    }
                    LastError = ex;
                    LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.ConvertAudioWorker", "Could not convert all files. Please check the Log for details.");

                    // When already aborted, no question is asked; the loop continues and returns
                    // at the abort check of the next pass.
                    if (!Aborted)
                    {
                        string s = "";

                        if (ex is UnauthorizedAccessException)
                        {
                            s = Lang._("MusicStudio.ContinueOnErrorQuestion.ConvertAudioWorker.UnauthorizedAccessException", "Could not convert the file '%FILENAME%', because the access was denied.\nContinue with the remaining files?");
                        }
                        else if (ex is System.IO.FileNotFoundException)
                        {
                            s = Lang._("MusicStudio.ContinueOnErrorQuestion.ConvertAudioWorker.FileNotFoundException", "Could not convert the file '%FILENAME%', because it is missing.\nContinue with the remaining files?");
                        }
                        else
                        {
                            s = Lang._("MusicStudio.ContinueOnErrorQuestion.ConvertAudioWorker.GeneralException", "Could not convert the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
                            s = s.Replace("%ERROR%", ex.Message);
                        }
                        s = s.Replace("%FILENAME%", track.SourceURI.Filename);
                        // do not abort mission, if user wants to continue
                        if (!DoAskForContinue(s + "\n", 30, true))
                        {
                            // A no rethrows the original exception and ends the whole run, with
                            // LastError and the message set above kept.
                            throw;
                        }
                    }

                    // go to next file
                    targetFile.Dispose();
                    continue;
                }
                finally
                {
                    converter = null;
                    // doing the garbage collection here again, because of possible FileNotFound exception, that is thrown while renaming the temp file
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                // try to write the file tags
                if (FileTag.AreSupported(currentTargetFile))
                {
                    TrackFileTag trackFileTag = null;
                    try
                    {
                        // save the file tags in the target file
                        trackFileTag = new TrackFileTag(track, targetFile);
                        trackFileTag.Store(true);
                        trackFileTag.Dispose();
                        trackFileTag = null;
                    }
                    catch (Exception ex)
                    {
                        log.Info("ConvertAudioWorker - Error while writing file tags");
                        log.Exception(ex);

                        // just continue to add the file, because the audio data is fine, what we need here
                        FailedFiles.Add(track.SourceURI.ToString());
                        // A tag failure counts the track as failed and skips the rest of the pass,
                        // so the original is not deleted and the track is not added to DoneFiles,
                        // though the converted file stays on disk.
                        LogFileContent += "Could not write file tags: " + ex.Message + System.Environment.NewLine;

                        // go to next file
                        targetFile.Dispose();
                        continue;
                    }
                    finally
                    {
                        if (trackFileTag != null)
                        {
                            trackFileTag.Dispose();
                        }
                        trackFileTag = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }

                // The original is removed only when the target path differs from it, so a
                // conversion written back to the same path never deletes its own result.
                if (project.DeleteOriginalFiles && track.SourceURI.ToString() != targetFile.ToString())
                {
                    if (Peru.System.FileExists(track.SourceURI))
                    {
                        Peru.System.DeleteFileToRecycleBin(track.SourceURI);
                    }

                    // From here on the track refers to the converted file.
                    track.SourceURI = targetFile;
                }

                if (targetFile != null)
                {
                    targetFile.Dispose();
                }
                targetFile = null;

                // Reached only when the conversion and any tag write succeeded.
                DoneFiles.Add(track.SourceURI.ToString());
            }
        }

        /// <summary>
        /// Converter progress callback; streamIndex is not used. NaN progress is logged and treated
        /// as 0.0, and the return value is false once the worker is aborted.
        /// </summary>
        private bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            if (HasProgressListener())
            {
                string progressText = Lang._("MusicStudio.trackconverting.progresstext.converting", "Converting: %TRACKNAME%");
                progressText = progressText.Replace("%TRACKNAME%", currentTargetFile);

                if (double.IsNaN(progress))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    fireProgress(Types.ProgressType.CONVERTING, progressText, Utils.calculateAllProgress(0.0, trackIndex, trackCount));
                }
                else
                {
                    fireProgress(Types.ProgressType.CONVERTING, progressText, Utils.calculateAllProgress(progress, trackIndex, trackCount));
                }
            }

            // allow abort here
            return !Aborted;
        }
    }
}
