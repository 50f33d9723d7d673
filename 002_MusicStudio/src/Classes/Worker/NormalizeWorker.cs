/*
 * Normalizes each track of a project in two passes per file. First NormalizeAnalyzer measures the
 * source and returns the gain that reaches the project's target volume. Then the base class
 * WriteTrackListToFile re-encodes the file with that gain into the selected folder. A failure in
 * either pass is logged and recorded in FailedFiles and LastError, and the user is asked whether
 * to go on; declining rethrows, accepting moves to the next track. trackIndex, trackCount and
 * currentSourceFileName are shared with the two progress callbacks, which split each file's share
 * of progress 30 to 70 between analysis and encoding.
 */
using System;
using System.Collections.Generic;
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
    public class NormalizeWorker : WriteTrackListToFile
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private NormalizeProject project = null;

        /// <summary>
        /// Set once in the constructor from the project's track count; the progress callbacks
        /// divide overall progress by it.
        /// </summary>
        private int trackCount = 0;
        private String currentSourceFileName = "";

        /// <summary>
        /// Starts at -1 because it is incremented at the top of each iteration, so the first track
        /// is index 0 while it is processed.
        /// </summary>
        private int trackIndex = -1;
        private readonly String m_sAnalyzeProgressBase   = Lang.@_("MusicStudio.Classes.NormalizeWorker.Analyzing", "Analyzing: %FILE%");
        private readonly String m_sNormalizeProgressBase = Lang.@_("MusicStudio.Classes.NormalizeWorker.Normalizing", "Normalizing: %FILE%");

        public NormalizeWorker(NormalizeProject project)
        {
            // Turns off the base class option DoThrowExceptionsOnExecute; per-track errors are
            // handled inside DoExecute through DoAskForContinue.
            this.DoThrowExceptionsOnExecute = false;
            this.project = project;
            if (project != null)
            {
                this.trackCount = project.Tracks.Count;
            }
        }

        protected override void DoExecute()
        {
            if (project == null)
            {
                throw new System.ArgumentNullException("NormalizeWorker - project = null");
            }
            if (project.Codec == null)
            {
                throw new System.ArgumentNullException("NormalizeWorker - codec = null");
            }

            foreach (MusicTrack musicTrack in project.Tracks)
            {
                // Incremented before the abort check, so the progress callbacks always see the
                // index of the track being processed.
                trackIndex++;

                if (this.Aborted)
                {
                    break;
                }

                AudioSource inputSource = null;
                Track outputTrack = null;

                try
                {
                    // A null, empty or folder URI is turned into an exception, so it takes the
                    // same failed-file and continue-question path as any other error.
                    if (musicTrack.SourceURI == null || musicTrack.SourceURI.IsEmpty || musicTrack.SourceURI.IsFolder)
                    {
                        throw new ArgumentException("Track has no source file.");
                    }

                    currentSourceFileName = Common.Util.GetFilenameFromUriWithoutQuotes(musicTrack.SourceURI);

                    inputSource = new AudioSource(musicTrack.SourceURI, 44100, 2, 2, true);
                    // When the source cannot be opened, a missing file is raised as
                    // FileNotFoundException so the user question names that cause; otherwise the
                    // message lists the file and the codec for the log.
                    if (inputSource == null || inputSource.IsOk == false)
                    {
                        if (musicTrack.SourceURI != null && !Peru.System.FileExists(musicTrack.SourceURI))
                        {
                            throw new System.IO.FileNotFoundException("The file '" + Utils.PeruUriToString(musicTrack.SourceURI) + "' is missing.");
                        }

                        String message = "Could not create AudioSource";
                        if (musicTrack.SourceURI != null)
                        {
                            message += " for file:" + Utils.PeruUriToString(musicTrack.SourceURI);
                        }
                        if (project.Codec != null)
                        {
                            message += " for codec:\n" + Utils.printCodec(project.Codec);
                        }
                        throw new System.Exception(message);
                    }

                    NormalizeAnalyzer.NormalizeAnalyzerProgressCallback progressCallback = NormalizeAnalyzer_ProgressCallback;

                    // Returns only after the whole source has been analyzed, calling
                    // NormalizeAnalyzer_ProgressCallback along the way.
                    double amplificationdB = NormalizeAnalyzer.ProcessAudioSource(inputSource, project.TargetVolumeDB, progressCallback);
                    progressCallback = null;

                    // Checked again after the analysis, so an abort during it skips the encoding
                    // of this file.
                    if (this.Aborted)
                    {
                        break;
                    }

                    // The output track spans the whole source, from time 0 to the source's
                    // duration.
                    outputTrack = new Track(musicTrack.SourceURI, 0, inputSource.Duration);
                    TrackModifierFade modifier = new TrackModifierFade();
                    // Start and end values are equal, so the fade applies a constant gain: a
                    // returned 4.5 is 4.5 at the first sample and still 4.5 at the last.
                    modifier.StartValue = amplificationdB;
                    modifier.EndValue = amplificationdB;
                    modifier.Timestamp = outputTrack.SourceStartTime;
                    modifier.Duration = inputSource.Duration;
                    outputTrack.TrackModifier.Add(modifier);
                }
                catch (Exception e)
                {
                    // Clearing outputTrack makes the write stage below skip this track when the
                    // user chooses to continue.
                    outputTrack = null;

                    if (inputSource != null)
                    {
                        inputSource.Dispose();
                    }
                    // Set to null after disposing, so the finally block does not dispose it a
                    // second time.
                    inputSource = null;

                    // Forces a collection and waits for pending finalizers before the next file is
                    // opened; the finally block repeats this on the success path.
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();

                    if (musicTrack.SourceURI == null)
                    {
                        log.Info("NormalizeWorker - Error while analyzing");
                    }
                    else
                    {
                        log.Info("NormalizeWorker - Error while analyzing: " + musicTrack.SourceURI.ToString());
                    }
                    log.Exception(e);

                    if (musicTrack.SourceURI != null)
                    {
                        this.FailedFiles.Add(musicTrack.SourceURI.ToString());
                    }
                    this.LastError = e;
                    this.LastErrorUserMessage = Lang.@_("MusicStudio.Error.CouldNotProcessAllFiles.NormalizeWorker", "Could not normalize all files. Please check the Log for details.");

                    String question = "";

                    if (e is UnauthorizedAccessException)
                    {
                        question = Lang.@_("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.UnauthorizedAccessException", "Could not normalize the file '%FILENAME%', because the access was denied.\nContinue with the remaining files?");
                    }
                    else if (e is FileNotFoundException)
                    {
                        question = Lang.@_("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.FileNotFoundException", "Could not normalize the file '%FILENAME%', because it is missing.\nContinue with the remaining files?");
                    }
                    else
                    {
                        question = Lang.@_("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.GeneralException", "Could not normalize the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
                        question = question.Replace("%ERROR%", e.Message);
                    }
                    question = question.Replace("%FILENAME%", musicTrack.SourceURI.Filename);

                    // Declining rethrows the original exception and ends the run; accepting keeps
                    // looping with outputTrack null, so nothing is written for this track.
                    if (!this.DoAskForContinue(question + "\n", 30, true))
                    {
                        throw;
                    }
                }
                finally
                {
                    if (inputSource != null)
                    {
                        inputSource.Dispose();
                    }
                    inputSource = null;

                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }

                if (this.Aborted)
                {
                    break;
                }

                if (outputTrack != null)
                {
                    List<Track> oneTrackList = new List<Track>();
                    oneTrackList.Add(outputTrack);

                    Peru.Uri targetFile = null;

                    TrackFileTag tag = null;

                    try
                    {
                        // The output format is followed by the codec's first extension, or by the
                        // source file's own extension when the codec lists none.
                        String targetFilename = this.project.OutputFormat;
                        if (this.project.Codec.FileExtension.Length > 0)
                        {
                            targetFilename += this.project.Codec.FileExtension[0];
                        }
                        else
                        {
                            targetFilename += Pathes.GetFileExtension(musicTrack.SourceURI);
                        }

                        // The first Generate fills the name pattern from the track; the second
                        // places the result in the selected folder.
                        targetFilename = FilenameGenerator.Generate(musicTrack, targetFilename);

                        targetFile = FilenameGenerator.Generate(project.SelectedFolder, targetFilename, true);

                        // The one track goes through the multi-track path, so it is serialized to
                        // track XML before encoding.
                        this.DoWriteTrackListToFile(oneTrackList, this.project.Codec, targetFile);
                        oneTrackList = null;

                        // A break inside the try block still runs the finally block, so the tag is
                        // disposed before the loop ends.
                        if (this.Aborted)
                        {
                            break;
                        }

                        // Tags are stored only for formats FileTag supports; other targets are
                        // written without them.
                        if (FileTag.AreSupported(targetFile))
                        {
                            tag = new TrackFileTag(musicTrack, targetFile);
                            tag.Store(true);
                            tag.Dispose();
                            tag = null;
                        }
                    }
                    catch (FileTagException e)
                    {
                        // A tag failure does not mark the file failed: it is logged, noted in
                        // LogFileContent, and execution falls through to the deletion of the
                        // original and to DoneFiles.
                        oneTrackList = null;
                        outputTrack = null;

                        if (tag != null)
                        {
                            tag.Dispose();
                        }
                        tag = null;

                        System.GC.Collect();
                        System.GC.WaitForPendingFinalizers();

                        if (targetFile == null)
                        {
                            log.Info("NormalizeWorker - Error while writing file tags");
                        }
                        else
                        {
                            log.Info("NormalizeWorker - Error while writing file tags to: " + targetFile.ToString());
                        }
                        log.Exception(e);

                        this.LogFileContent += "Could not write file tags: " + e.Message + System.Environment.NewLine;
                    }
                    catch (Exception e)
                    {
                        oneTrackList = null;
                        outputTrack = null;

                        if (tag != null)
                        {
                            tag.Dispose();
                        }
                        tag = null;

                        System.GC.Collect();
                        System.GC.WaitForPendingFinalizers();

                        log.Info("NormalizeWorker - Error while writing file: \n    Source: " + musicTrack.SourceURI.ToString());
                        if (targetFile != null)
                        {
                            log.Info("\n    Target: " + targetFile.ToString());
                        }
                        log.Exception(e);

                        // Unlike a tag error, any other write error counts as a failed file and
                        // raises the same continue question as the analysis stage.
                        FailedFiles.Add(musicTrack.SourceURI.ToString());
                        this.LastError = e;
                        this.LastErrorUserMessage = Lang.@_("MusicStudio.Error.CouldNotProcessAllFiles.NormalizeWorker", "Could not normalize all files. Please check the Log for details.");

                        String question2 = "";

                        if (e is UnauthorizedAccessException)
                        {
                            question2 = Lang.@_("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.UnauthorizedAccessException", "Could not normalize the file '%FILENAME%', because the access was denied.\nContinue with the remaining files?");
                        }
                        else if (e is FileNotFoundException)
                        {
                            question2 = Lang.@_("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.FileNotFoundException", "Could not normalize the file '%FILENAME%', because it is missing.\nContinue with the remaining files?");
                        }
                        else
                        {
                            question2 = Lang.@_("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.GeneralException", "Could not normalize the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
                            question2 = question2.Replace("%ERROR%", e.Message);
                        }
                        question2 = question2.Replace("%FILENAME%", musicTrack.SourceURI.Filename);

                        if (!this.DoAskForContinue(question2 + "\n", 30, true))
                        {
                            throw;
                        }
                        else
                        { 
                            // Continuing here skips the deletion of the original and the DoneFiles
                            // entry for this track.
                            continue; // go to next file ...
                        }
                    }
                    finally
                    {
                        oneTrackList = null;
                        outputTrack = null;

                        if (tag != null)
                        {
                            tag.Dispose();
                        }
                        tag = null;
                    }

                    // The original is removed only when its path string differs from the target,
                    // so writing back to the same path never recycles the new file.
                    if (this.project.DeleteOriginalFiles == true && musicTrack.SourceURI.ToString() != targetFile.ToString())
                    {
                        if (Peru.System.FileExists(musicTrack.SourceURI))
                        {
                            Peru.System.DeleteFileToRecycleBin(musicTrack.SourceURI);
                        }
                        // The track now points at the new file and keeps that URI, so targetFile
                        // is cleared to keep it from being disposed below.
                        musicTrack.SourceURI = targetFile;
                        targetFile = null;
                    }

                    if (targetFile != null)
                    {
                        targetFile.Dispose();
                    }
                    targetFile = null;

                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();

                    // Records the target path when the original was replaced, and the source path
                    // otherwise.
                    this.DoneFiles.Add(musicTrack.SourceURI.ToString());
                }
            }
        }
        
        /// <summary>
        /// Analysis fills the first 30 percent of a file's share: a reported 0.5 becomes 0.15
        /// before calculateAllProgress combines it with trackIndex and trackCount. NaN is logged
        /// and treated as 0. The return value tells the analyzer whether the worker is still
        /// running.
        /// </summary>
        private Boolean NormalizeAnalyzer_ProgressCallback(double fProgress)
        {
            if (HasProgressListener())
            {
                String fileProgress = m_sAnalyzeProgressBase.Replace("%FILE%", currentSourceFileName);
                double progress = fProgress;

                if (Double.IsNaN(fProgress))
                {
                    log.Warning("NormalizeAnalyzer_ProgressCallback: parameter 'fProgress' of type double is 'NaN'");
                    progress = 0.0f;
                }

                fireProgress(Types.ProgressType.ANALYZING, fileProgress, Classes.Utils.calculateAllProgress(progress * 0.3, trackIndex, trackCount));
            }
            return !Aborted;
        }

        /// <summary>
        /// Encoding fills the remaining 70 percent of the file's share: a reported 0.5 becomes 0.3
        /// + 0.35 = 0.65 before it is combined with trackIndex and trackCount.
        /// </summary>
        protected override bool AudioConvert_CallbackFunc(double progress, int streamIndex)
        {
            if (this.HasProgressListener())
            {
                String fileProgress = m_sNormalizeProgressBase.Replace("%FILE%", currentSourceFileName);
                double tProgress = progress;

                if (Double.IsNaN(tProgress))
                {
                    log.Warning("AudioConvert_CallbackFunc: parameter 'progress' of type double is 'NaN'");
                    tProgress = 0.0f;
                }

                fireProgress(Types.ProgressType.ENCODING, fileProgress, Classes.Utils.calculateAllProgress(0.3 + tProgress * 0.7, trackIndex, trackCount));
            }
            return !Aborted;
        }
    }
}
