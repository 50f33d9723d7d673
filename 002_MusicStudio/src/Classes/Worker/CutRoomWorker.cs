/*
 * Cuts one source file into pieces, one per entry in the project's TrackXmlList, and encodes each
 * piece with the project's codec into the selected folder. It first builds a MusicTrack from the
 * source to read its duration and file tags. Then, for each entry, it builds an AudioSource from
 * the XML string, converts it through TrackConverter and stores the source's tags into the new
 * file with title and track number cleared. Errors inside set a user message and are rethrown to
 * the outer catch, which only logs them and stores LastError, so DoExecute itself does not throw.
 * Progress goes through AudioConvertCallbackFunc using trackIndex, trackCount and curTargetFile.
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
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using Uri = Peru.Uri;

namespace MusicStudio.Classes.Worker
{
    public class CutRoomWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private CutRoomProject m_project;
        /// <summary>
        /// File name of the piece being written, shown in the progress text.
        /// </summary>
        private string curTargetFile = "";

        /// <summary>
        /// Starts at -1 and is incremented at the top of each pass, so the first piece is 0.
        /// </summary>
        private int trackIndex = -1;
        private int trackCount;
        private MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback progressCallback;

        public CutRoomWorker(CutRoomProject project)
            : base()
        {
            this.DoThrowExceptionsOnExecute = false;
            this.m_project = project;
            this.progressCallback = AudioConvertCallbackFunc;
            if (project != null)
            {
                // Counted from TrackXmlList, so progress runs per piece, not per source file.
                trackCount = project.TrackXmlList.Count;
            }
        }

        protected override void DoExecute()
        {
            try
            {
                // These exceptions land in the outer catch, so a null project or codec ends up as
                // LastError rather than as an exception to the caller.
                if (m_project == null)
                {
                    throw new ArgumentNullException("EditTracksWorker - m_project = null");
                }
                if (m_project.Codec == null)
                {
                    throw new ArgumentNullException("EditTracksWorker - codec = null");
                }

                // Declared outside the try so the catch can name the failed file and the finally
                // can dispose it; it holds the latest piece's target.
                Uri targetURI = null;

                try
                {
                    string completeTargetFile = m_project.Filename + m_project.Codec.FileExtension[0];
                    ICodec codec = m_project.Codec;
                    AudioSource audioSource = null;
                    TrackConverter converter = null;
                    try
                    {
                        MusicTrack mt = new MusicTrack();
                        mt.SourceURI = m_project.SourceUri;
                        mt.Filename = m_project.SourceUri.Filename;
                        mt.FileSize = Peru.System.GetFileSize(m_project.SourceUri);

                        // create the audio source to read the duration of the source file
                        AudioSource source = null;
                        try
                        {
                            // Opened with the values that the later call takes from
                            // codec.SampleRate, Channels and BytesPerSample: 44100, 2 and 2. Only
                            // the duration is read here, and the cast drops its fraction.
                            source = new AudioSource(mt.SourceURI, 44100, 2, 2, false);
                            if (source != null && source.IsOk)
                            {
                                mt.IsPlayable = true;
                                mt.Length = (int)source.Duration;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An unreadable source only marks the track as not playable; the cut
                            // still goes on.
                            if (source != null)
                            {
                                source.Dispose();
                            }
                            source = null;
                            log.Info("AddFile: Could not create audio source");
                            log.Exception(ex);
                            mt.IsPlayable = false;
                        }
                        finally
                        {
                            if (source != null)
                            {
                                source.Dispose();
                            }
                            source = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }

                        // we need to read the track file tags from the source file
                        TrackFileTag trackFileTag = null;
                        // There is no catch here; a failing tag load goes to the catch below with
                        // targetURI still null, so the source is recorded as failed.
                        try
                        {
                            trackFileTag = new TrackFileTag(mt, mt.SourceURI);
                            trackFileTag.Load();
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

                        foreach (string trackXmlSource in m_project.TrackXmlList)
                        {
                            trackIndex++;
                            // The previous piece's source is disposed before the next one is
                            // created; the last one is disposed in the finally.
                            if (audioSource != null)
                            {
                                audioSource.Dispose();
                            }

                            // create audio source from track xml
                            audioSource = new AudioSource(trackXmlSource, codec.SampleRate, codec.Channels, codec.BytesPerSample);
                            // One bad entry stops the run, and the later entries are not cut.
                            if (audioSource == null || !audioSource.IsOk)
                            {
                                throw new Exception("could not create audio source from trackxml: " + trackXmlSource);
                            }
                            // Every piece starts from the same base name, the project's Filename
                            // plus the codec's first extension.
                            targetURI = FilenameGenerator.Generate(m_project.SelectedFolder, completeTargetFile, true);
                            curTargetFile = targetURI.Filename;

                            converter = new TrackConverter(audioSource, codec, targetURI, false);
                            converter.ConvertCallback = progressCallback;

                            // convert the final file 
                            converter.Execute();
                            // The piece is counted as done before its tags are written, so a tag
                            // failure leaves it in DoneFiles.
                            DoneFiles.Add(targetURI.ToString());

                            try
                            {
                                // Title and track number are cleared on the shared track, so each
                                // piece carries the source's other tags but neither of these.
                                mt.Title = mt.TrackNumber = "";
                                new TrackFileTag(mt, targetURI).Store(false);
                            }
                            catch (Exception ex)
                            {
                                // A tag failure sets the message and LastError, but the loop goes
                                // on to the next piece.
                                LastErrorUserMessage = Lang._("MusicStudio.Error.CutRoomWorker.TrackFileTag.Source", "The metadata could not be saved.");
                                this.LastError = ex;
                            }
                        }
                    }
                    finally
                    {
                        converter = null;
                        if (audioSource != null)
                        {
                            audioSource.Dispose();
                        }
                        audioSource = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                }
                catch (Exception ex)
                {
                    // targetURI is still null when the failure happens before the first target is
                    // generated; the source is recorded then.
                    string failedFile = targetURI != null ? targetURI.ToString() : Convert.ToString(m_project.SourceUri);
                    log.Info("EditTracksWorker - Error while writing file: " + failedFile);
                    log.Exception(ex);

                    FailedFiles.Add(failedFile);

                    if (ex is UnauthorizedAccessException)
                    {
                        // An access error is attributed to the target when its message contains
                        // the target filename, otherwise to a source file.
                        if (targetURI != null && ex.Message.Contains(targetURI.Filename))
                        {
                            LastErrorUserMessage = Lang._("MusicStudio.Error.EditTracksWorker.UnauthorizedAccessException.Destination", "Could not create the new file, because the access to the target location was denied.");
                        }
                        else
                        {
                            LastErrorUserMessage = Lang._("MusicStudio.Error.EditTracksWorker.UnauthorizedAccessException.Source", "Could not create the new file, because the access to a source file was denied.");
                        }
                    }
                    else if (ex is System.IO.FileNotFoundException)
                    {
                        LastErrorUserMessage = Lang._("MusicStudio.Error.EditTracksWorker.FileNotFoundException", "Could not create the new file, because a file is missing. Maybe it was deleted or renamed.");
                    }

                    // Rethrown to the outer catch after FailedFiles and the message have been set.
                    throw;
                }
                finally
                {
                    if(targetURI != null)
                    {
                        targetURI.Dispose();
                    }
                    targetURI = null;
                }
            }
            catch (Exception ex)
            {
                // LastError is replaced with the exception, while LastErrorUserMessage keeps
                // whatever the inner catch set.
                log.Exception(ex);
                this.LastError = ex;
            }
        }

        /// <summary>
        /// NaN progress is logged and treated as 0.0; the return value is false once the worker is
        /// aborted.
        /// </summary>
        private bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            if (HasProgressListener())
            {
                string progressText = Lang._("MusicStudio.trackconverting.progresstext.converting", "Converting: %TRACKNAME%");
                progressText = progressText.Replace("%TRACKNAME%", curTargetFile);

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
