/*
 * Runs one pass of audio-file analysis for an AnalyzeAudioFilesProject. ExecutionStep may select
 * one fix step first: either renaming files to their detected extension, or saving tags through a
 * nested EditFileTagsWorker. After that, every track waiting in Tracks_ForAnalysis is analyzed.
 * None of the steps edits the project's result lists itself; each queues UpdateResultAction
 * entries (remove by index, add by track), and DoExecute hands the queue to the
 * UpdateAnalyzeProject subscribers after the fix step and again after the analysis. Lists are
 * walked from the last index down, so each queued removal index is lower than the ones before it
 * and stays valid when the queue is applied in order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using Amf2_Mediainfo.Interop;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using Peru;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// The work is in the DoExecute override; progress goes out through the inherited fireProgress
    /// and abort state through the overridden Aborted property.
    /// </summary>
    public class AnalyzeAudioFilesWorker : WorkerBase
    {
        /// <summary>
        /// Nested worker that is currently running, which is the EditFileTagsWorker during a
        /// tag-save step. It is kept so that setting Aborted here also reaches it, and it is null
        /// at all other times.
        /// </summary>
        private IWorker currentWorker;
        private AnalyzeAudioFilesProject project;

        /// <summary>
        /// Number of tracks in the extension-correction loop; MoveFileProgressCallback reads it to
        /// scale one file's copy progress into overall progress.
        /// </summary>
        private int trackCount;
        /// <summary>
        /// 0-based position of the track being renamed; it starts at -1 so the first increment in
        /// the loop makes it 0.
        /// </summary>
        private int trackIndex = -1;
        /// <summary>
        /// Subscribers of UpdateAnalyzeProject; changed only through the lock-free add and remove
        /// accessors and read in DoExecute before each hand-off.
        /// </summary>
        private AnalyzeResultActionHandler m_updateAnalyzeProjectHandler;
        /// <summary>
        /// Actions queued by the current step, in the order they are to be applied; emptied at the
        /// start of DoExecute and after the first hand-off.
        /// </summary>
        private List<UpdateResultAction> updateAnalyzeProjectActions = new List<UpdateResultAction>();

        /// <summary>
        /// Localized rename progress text; %FILE% is replaced by currentTargetFile in
        /// MoveFileProgressCallback.
        /// </summary>
        private readonly string sMoveProgressMsg    = Lang._("MusicStudio.AnalyzeAudioFilesWorker.Progress.Renaming", "Renaming file: %FILE%");
        /// <summary>
        /// Filename of the file being moved, shown in the rename progress message.
        /// </summary>
        private string currentTargetFile = "";

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// ExecutionStep decides which fix step DoExecute runs before the analysis; any other value
        /// runs the analysis only.
        /// </summary>
        public AnalyzeAudioFilesWorker(AnalyzeAudioFilesProject project, AnalyzeAudioFilesProject.WorkerActions executionStep)
		{
            ExecutionStep = executionStep;
            this.project = project;
            this.updateAnalyzeProjectActions = new List<AnalyzeAudioFilesWorker.UpdateResultAction>();
		}

        public AnalyzeAudioFilesProject.WorkerActions ExecutionStep { get; protected set; }

        /// <summary>
        /// Progress handler for the nested tag worker and for the analysis loop. It forwards
        /// progress, logs a NaN value and replaces it with 0.0, and returns !Aborted, which the
        /// nested worker receives as its continue flag; the analysis loop ignores the result.
        /// </summary>
        private bool internalProgressCallback(Types.ProgressType progressType, string progressText, double progress)
        {
            if (!Double.IsNaN(progress))
            {
                this.fireProgress(progressType, progressText, progress);
            }
            else
            {
                log.Warning("internalProgressCallback (analyze): parameter 'progress' of type double is 'NaN'");
                this.fireProgress(progressType, progressText, 0.0);
            }
            return !Aborted;
        }

        /// <summary>
        /// Answers every continue warning of the nested tag worker with yes, so the save never
        /// waits on a prompt; the message and timeout are ignored.
        /// </summary>
        private bool currentworker_OnAskForContinue(string sMessage, int nSecondsToAutoContinue)
        {
            return true;
        }

        /// <summary>
        /// Runs at most one fix step, publishes what it queued, then always runs the analysis and
        /// publishes again.
        /// </summary>
        protected override void DoExecute()
        {
            // Start from an empty queue so that actions of a previous run are not sent again.
            this.updateAnalyzeProjectActions.Clear();

            // Correct file extensions
            if (ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectFileExtension)
            {
                ExecuteCorrectExtensions();
            }
            else if (ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_SaveUpdatedFileTags)
            {
                ExecuteSaveFileTags();
            }
            else if (ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongCoverArts
                   || ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongSignsInFileTags)
            {
                // Cover-art and wrong-character corrections are also done by writing tags;
                // ExecuteSaveFileTags picks which result list to remove from by ExecutionStep.
                ExecuteSaveFileTags();
            }

            // Publish the fix step's actions before the analysis runs, then empty the queue so it
            // holds only analysis actions afterwards. Nothing is sent if the step queued nothing
            // or no one subscribed.
            if (this.updateAnalyzeProjectActions.Count > 0 && m_updateAnalyzeProjectHandler != null)
            {
                m_updateAnalyzeProjectHandler(this.updateAnalyzeProjectActions, true);
                this.updateAnalyzeProjectActions.Clear();
            }

            // Analyze
            ExecuteAnalysis();
            // Cleared again after the analysis so that a later Aborted set no longer forwards to
            // any nested worker.
            currentWorker = null;

            // Reduce "Working Set" of the process by garbage collection
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Second hand-off, carrying the analysis results. Unlike the first, it runs even when
            // the queue is empty, and the queue is not cleared afterwards.
            if (m_updateAnalyzeProjectHandler != null)
                m_updateAnalyzeProjectHandler(this.updateAnalyzeProjectActions, true);
            return;
        }

        /// <summary>
        /// Renames each track in Tracks_WrongExtension to its CorrectFileExtension and queues
        /// moving it from LIST_WRONG_EXTENSION to LIST_ANALYZE. An exception ends the whole loop
        /// and is only logged; actions queued before it are kept.
        /// </summary>
        private void ExecuteCorrectExtensions()
        {
            try
            {
                log.Info("AnalyzeAudioFilesWorker: Start correcting file extensions");

                trackCount = project.Tracks_WrongExtension.Count;
                // Reset for MoveFileProgressCallback; it is counted up only for non-null tracks.
                trackIndex = -1;

                // Start with the last track in list to correctly update elements in project lists
                for (int i = (trackCount - 1); i > -1 ; i--)
                {
                    MusicTrack track = project.Tracks_WrongExtension[i];
                    if (track == null)
                    {
                        log.Warning("AnalyzeAudioFilesWorker (Ext): missing track");
                        continue;
                    }
                    // Incremented before the abort check and the skip checks, so skipped tracks
                    // still advance the progress position.
                    ++trackIndex;

                    // Abort Check
                    if (Aborted)
                        break;

                    // Reduce "Working Set" of the process by garbage collection
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    string newFileExt = track.CorrectFileExtension;
                    // A missing or empty CorrectFileExtension, or a source URI that is null, empty
                    // or a folder, skips the track without queuing anything, so it stays in the
                    // wrong-extension list.
                    if (newFileExt == null || newFileExt.Length < 1)
                    {
                        log.Warning("AnalyzeAudioFilesWorker (Ext): missing new extension for: " + track.Title);
                        continue;
                    }

                    Peru.Uri oldFileURI = track.SourceURI;
                    if (oldFileURI == null || oldFileURI.IsEmpty || oldFileURI.IsFolder)
                    {
                        log.Warning("AnalyzeAudioFilesWorker (Ext): missing source uri for: " + track.Title);
                        continue;
                    }

                    string fileName = oldFileURI.Filename;
                    if (oldFileURI.HasFileExtension)
                    {
                        int extSepPos = oldFileURI.Filename.LastIndexOf('.');

                        // A dot at index 0 to 2 in a name longer than 3 characters is not treated
                        // as an extension separator, and the whole name is kept. For example,
                        // "ab.c" has its dot at 2, so it becomes "ab.c" plus the new extension,
                        // while "Song.wav" has its dot at 4 and becomes "Song" plus the new
                        // extension.
                        if (extSepPos < 3 && oldFileURI.Filename.Length > 3)
                        {
                            log.Info("AnalyzeAudioFilesWorker (Ext): Handle as missing file extension: " + oldFileURI.Filename);
                        }
                        else
                        {
                            fileName = Pathes.GetFileNameWithoutExtension(oldFileURI);
                        }
                    }
                    // newFileExt is appended exactly as stored; no separator is added here.
                    fileName += newFileExt;

                    // Set before the move so that MoveFileProgressCallback can name the file while
                    // the copy runs.
                    currentTargetFile = oldFileURI.Filename;
                    Peru.Uri oldFolderURI = oldFileURI.FolderURI;
                    // The target is generated in the source file's own folder; the folder URI is
                    // needed only for this call and is disposed right after.
                    Peru.Uri newFileURI = FilenameGenerator.Generate(oldFolderURI, fileName, true);
                    oldFolderURI.Dispose();

                    // A null, empty or folder result gives no usable target, so nothing is moved
                    // or queued for this track.
                    if (newFileURI == null || newFileURI.IsEmpty || newFileURI.IsFolder)
                    {
                        log.Warning("AnalyzeAudioFilesWorker (Ext): Could not create new uri (with " + newFileExt + ") for: " + oldFileURI.ToString());
                        continue;
                    }

                    // Identical URI strings mean there is nothing to rename; no file is moved and
                    // no action is queued.
                    if (newFileURI.ToString() != oldFileURI.ToString())
                    {
                        // MoveFileProgressCallback reports byte progress during the move and
                        // returns !Aborted to it.
                        Peru.System.CopyFileProgressCallback p = new Peru.System.CopyFileProgressCallback(MoveFileProgressCallback);
                        Peru.System.MoveFile(oldFileURI, newFileURI, true, p);
                        p = null;

                        // The track is repointed to the new file only when that file exists after
                        // the move; the two list actions below are queued either way once the URIs
                        // differ.
                        if (Peru.System.FileExists(newFileURI))
                        {
                            track.SourceURI = newFileURI;
                            track.Filename = newFileURI.Filename;
                        }

                        // Move track entry from list of tracks with wrong extension to track list for analyze
                        this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_WRONG_EXTENSION, UpdateResultAction.ListActions.LIST_ACTION_REMOVE, i));
                        // The removal carries index i in Tracks_WrongExtension, and the add
                        // carries the track object itself.
                        this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_ANALYZE, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                    }
                    else
                    {
                        log.Warning("AnalyzeAudioFilesWorker (Ext): new uri equals old for: " + oldFileURI.ToString());
                    }

                    newFileURI.Dispose();
                }

            }
            catch (Exception e)
            {
                // Logged and swallowed, so DoExecute still publishes the actions queued before the
                // failure and goes on to the analysis.
                log.Info("Error while correcting file extensions");
                log.Exception(e);
            }
            finally
            {
                // Reduce "Working Set" of the process by garbage collection
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Turns a byte position into overall progress. For example, position 500 of 1000 bytes
        /// gives 0.5 for this file, which Utils.calculateAllProgress combines with trackIndex and
        /// trackCount. Nothing is reported without a listener or at position 0, and maxBytes of 0
        /// or less reports 0. Returns false once Aborted is set.
        /// </summary>
        private bool MoveFileProgressCallback(long position, long maxBytes)
        {
            if (HasProgressListener() && position != 0)
            {
                double pos = 0;
                if (maxBytes > 0)
                    pos = ((double)position) / ((double)(maxBytes));

                if (Double.IsNaN(pos))
                {
                    log.Warning("MoveFileProgressCallback: parameter 'progress' of type double is 'NaN'");
                    pos = 0.0;
                }

                fireProgress(Types.ProgressType.RENAMEFILE, sMoveProgressMsg.Replace("%FILE%", currentTargetFile), Utils.calculateAllProgress(pos, trackIndex, trackCount));
            }
            return !Aborted;
        }

        /// <summary>
        /// Lets an EditFileTagsWorker write the project's tags. Then, for each track whose source
        /// URI string is among that worker's DoneFiles, it queues removal from the list matching
        /// ExecutionStep and an add to LIST_ANALYZE. DoExecute always calls it with the default
        /// bDoAutoRepair of true, which is passed on to the nested worker.
        /// </summary>
        private void ExecuteSaveFileTags(bool bDoAutoRepair=true)
        {
            log.Info("Save file tags in execution step: " + Enum.GetName(typeof(AnalyzeAudioFilesProject.WorkerActions), ExecutionStep));
            HashSet<string> handledFiles = null;

            try
            {
                EditFileTagsWorker w = new EditFileTagsWorker(project, bDoAutoRepair);
                // Any exception that still escapes Execute is logged below and leaves handledFiles
                // null, which skips the list updates.
                w.DoThrowExceptionsOnExecute = false;
                w.OnAskForContinue += new Types.WorkerContinueWarningHandler(currentworker_OnAskForContinue);
                w.Progress += new Types.ProgressHandler(internalProgressCallback);
                // Stored before Execute so that an abort set on this worker during the save is
                // forwarded to the nested one.
                this.currentWorker = w;
                this.currentWorker.Execute();

                // DoneFiles entries are later matched against track.SourceURI.ToString(), so both
                // must use the same string form of the URI.
                handledFiles = new HashSet<string>(w.DoneFiles);
            }
            catch (Exception e)
            {
                log.Info("Error while storing file tags");
                log.Exception(e);
            }
            finally
            {
                currentWorker = null;

                // Reduce "Working Set" of the process by garbage collection
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // A failed save, or one that finished no files, leaves all result lists as they are.
            if (handledFiles == null || handledFiles.Count < 1)
                return;

            try
            {
                // ACTION_SaveUpdatedFileTags keeps this default of LIST_MISSING_TAGS.
                UpdateResultAction.TargetLists targetList = UpdateResultAction.TargetLists.LIST_MISSING_TAGS;
                if (ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongCoverArts)
                {
                    targetList = UpdateResultAction.TargetLists.LIST_WRONG_COVERS_IN_TAGS;
                }
                else if (ExecutionStep == AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongSignsInFileTags)
                {
                    targetList = UpdateResultAction.TargetLists.LIST_WRONG_SIGNS_IN_TAGS;
                }

                // Start with the last track in list to correctly update elements in project lists
                for (int i = project.Tracks.Count - 1; i > -1; i--)
                {
                    MusicTrack track = project.Tracks[i];
                    // The index queued for removal is the track's position in project.Tracks,
                    // walked from the end like the other loops.
                    if (handledFiles.Contains(track.SourceURI.ToString()))
                    {
                        // Move track entry from list of tracks with missing tags to track list for analyze
                        this.updateAnalyzeProjectActions.Add(new UpdateResultAction(targetList, UpdateResultAction.ListActions.LIST_ACTION_REMOVE, i));
                        this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_ANALYZE, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                    }
                }
            }
            catch (Exception e)
            {
                log.Info("Error while storing file tags");
                log.Exception(e);
            }
            finally
            {
                // Reduce "Working Set" of the process by garbage collection
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Classifies each track of Tracks_ForAnalysis. For each track it queues a removal from
        /// LIST_ANALYZE and one add to a result list: missing file, unsupported (image, video or
        /// not taggable), wrong extension, wrong covers, wrong signs, OK or missing tags. Abort is
        /// checked only after a track is fully queued. Any exception ends the whole loop, and
        /// MediaInfoHelper.UnloadDll runs in every case.
        /// </summary>
        private void ExecuteAnalysis()
        {
            try
            {
                log.Info("AnalyzeAudioFilesWorker: Start analyzing");
                string analyzingProgressMsg = Lang._("MusicStudio.AnalyzeAudioFilesWorker.Progress.Analyzing", "Analyzing file: %FILE%");

                // This local count shadows the field used by the rename progress.
                int trackCount = project.Tracks_ForAnalysis.Count;
                // Start with the last track in list to correctly update elements in project lists
                for (int i = trackCount - 1; i > -1; i--)
                {
                    // Get track
                    MusicTrack track = project.Tracks_ForAnalysis[i];
                    // Queued first for every track, including missing files, so the track leaves
                    // LIST_ANALYZE whatever it is classified as. Tracks not reached because of an
                    // abort get no removal and stay there.
                    this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_ANALYZE, UpdateResultAction.ListActions.LIST_ACTION_REMOVE, i));

                    // 0-based position in processing order: with 5 tracks, i = 4 gives 0 and i = 0
                    // gives 4.
                    int trackIdx = trackCount - (i + 1);

                    string fileName = track.Filename;
                    // Used only in the progress messages.
                    if (fileName == null || fileName.Length < 1)
                        fileName = "...";

                    //Check Playability
                    bool bIsAudio = track.IsPlayable;

                    // bIsAudio starts from the stored IsPlayable value and keeps it when the
                    // extension check below skips all probing.
                    bool bIsVideo    = false;
                    bool bIsImage    = false;
                    bool bCoverError = false;

                    // A missing file gets LIST_MISSING_FILE and skips everything else for this
                    // track, including the Dirty reset and the abort check at the end of the loop.
                    if (!File.Exists(Pathes.UriToNativePath(track.SourceURI)))
                    {
                        log.Info("File is missing: " + track.SourceURI);
                        this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_MISSING_FILE, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                        continue; // Missing file
                    }

                    // Probing runs only when the file has no extension or its lowercase extension
                    // equals CorrectFileExtension. Otherwise the track goes straight to
                    // classification, where the mismatch sends it to LIST_WRONG_EXTENSION.
                    if (!track.SourceURI.HasFileExtension || track.SourceURI.FileExtension.ToLower() == track.CorrectFileExtension)
                    {
                        //Check Audio Playability + Length
                        try
                        {
                            // Opens the file with the same fixed arguments the CD burn worker
                            // uses. A source that is not IsOk leaves IsPlayable and Length
                            // unchanged, an exception sets IsPlayable to false, and Duration is
                            // cast to int, which cuts off any fraction.
                            using (AudioSource src = new AudioSource(track.SourceURI, 44100, 2, 2, false))
                            {
                                if (src != null && src.IsOk)
                                {
                                    track.IsPlayable = true;
                                    track.Length = (int)src.Duration;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            log.Info("AnalyzeAudioFilesWorker: Could not create audio source for: " + track.SourceURI.ToString());
                            log.Exception(e);
                            track.IsPlayable = false;
                        }

                        // Tags are loaded only for playable files whose format supports tags. A
                        // FileTagException marks the file as not audio; any other exception ends
                        // the whole analysis through the outer catch.
                        if (track.IsPlayable && track.SupportsFileTags)
                        {
                            using (TrackFileTag fileTag = new TrackFileTag(track, track.SourceURI))
                            {
                                try
                                {
                                    fileTag.Load();
                                    bIsAudio = true;
                                }
                                catch (FileTagException e)
                                {
                                    bIsAudio = false;
                                    log.Info("AnalyzeAudioFilesWorker: Error loading file tags for: " + track.SourceURI.ToString()); log.Exception(e);
                                }
                            }//using
                        }//if
                        else
                            bIsAudio = false;

                        // Check Cover Art
                        if (bIsAudio)
                        {
                            // A cover that loaded fine but has WasCorrected set counts as a cover
                            // error; one such cover is enough.
                            foreach (KeyValuePair<CoverArtWork.Types, TrackCoverArtWork> o in track.CoverArts)
                            {
                                if (o.Value != null && o.Value.IsOk)
                                {
                                    if (o.Value.WasCorrected)
                                    {
                                        bCoverError = true;
                                        break;
                                    }
                                }
                            }
                        }

                        GC.Collect();
                        // Reports this track as half done before MediaInfo is queried; the second
                        // report at 1.0 follows after classification.
                        internalProgressCallback(Types.ProgressType.ANALYZING, analyzingProgressMsg.Replace("%FILE%", fileName), Utils.calculateAllProgress(0.5, trackIdx, trackCount));
                        //Check Video Stream via MediaInfo
                        MediaFile mediaFile = MediaInfoHelper.GetMediaFileInfo(track.SourceURI);
                        // MediaInfo can override earlier results. When it finds an audio stream,
                        // CorrectFileExtension is reset to MediaInfo's common extension, and
                        // IsPlayable stays true only if that matches the file's actual lowercase
                        // extension.
                        if (mediaFile != null)
                        {
                            if (mediaFile.AudioStreamCount > 0)
                            {
                                // Set Correct Extension (OGG ...)
                                track.CorrectFileExtension = mediaFile.CommonFileExtension;
                                track.IsPlayable = (track.IsPlayable && track.CorrectFileExtension == track.SourceURI.FileExtension.ToLower());

                                // If file tags could not be loaded we extract the tags via mediainfo
                                if (!bIsAudio)
                                {
                                    // Fallback tags, used only when the tag library failed. Each
                                    // value is trimmed, and an empty or missing title falls back
                                    // to the file name.
                                    track.Title = mediaFile.TrackName;
                                    if (track.Title != null)
                                        track.Title = track.Title.Trim();
                                    if (track.Title == null || track.Title.Length < 1)
                                    {
                                        track.Title = track.SourceURI.Filename;
                                    }

                                    track.Artist = mediaFile.ArtistName;
                                    if (track.Artist != null)
                                        track.Artist = track.Artist.Trim();

                                    track.Album = mediaFile.AlbumName;
                                    if (track.Album != null)
                                        track.Album = track.Album.Trim();

                                    track.Genre = mediaFile.Genre;
                                    if (track.Genre != null)
                                        track.Genre = track.Genre.Trim();

                                    track.Length = (int)mediaFile.Duration;

                                    // A track position that does not parse as an integer,
                                    // including an empty or missing one, stores "00" instead.
                                    int tnum = 0;
                                    if (int.TryParse(mediaFile.TrackPosition, out tnum))
                                    {
                                        track.SetTrackNumber(tnum);
                                    }
                                    else
                                    {
                                        track.TrackNumber = "00";
                                    }
                                }
                            }

                            // Any video stream marks the file as video even if it also has audio,
                            // and video outranks every audio list in the classification below.
                            if (mediaFile.VideoStreamCount > 0)
                            {
                                log.Info("AnalyzeAudioFilesWorker: Found video file: " + track.SourceURI.ToString());
                                bIsVideo = true;
                            }

                            Image img = null;
                            // A file with neither audio nor video streams is test-loaded with
                            // System.Drawing. Success marks it as an image; any exception is
                            // logged and leaves it unmarked.
                            if (mediaFile.AudioStreamCount < 1 && mediaFile.VideoStreamCount < 1)
                            {
                                // Check if really not image
                                log.Info("AnalyzeAudioFilesWorker: Check is Image file: " + track.SourceURI.ToString());
                                try
                                {
                                    img = Image.FromFile(Pathes.UriToNativePath(track.SourceURI));
                                    if (img != null)
                                        bIsImage = true;
                                }
                                catch (Exception e) { log.Info("Is another format"); log.Exception(e); }
                            }
                            // The image is opened only as a test and is disposed right away.
                            if (img != null)
                                img.Dispose();
                            img = null;

                            mediaFile.Dispose();
                            mediaFile = null;
                        }
                    }

                    // Set Handled (independent of FileExtOk or IsPlayable) to prevent "re-editing" of the track
                    // and showing this track under UncheckedTracks-Node
                    track.Dirty = false;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    // Add to list of tracks to edit
                    internalProgressCallback(Types.ProgressType.ANALYZING, analyzingProgressMsg.Replace("%FILE%", fileName), Utils.calculateAllProgress(1.0, trackIdx, trackCount));
                    // Order matters here: image and video come first, then an extension mismatch,
                    // then the audio checks from most to least specific. Each track reaching this
                    // point gets exactly one add.
                    if (bIsImage)
                    {
                        // Move track entry from list of tracks with missing tags to list of image files
                        this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_UNSUPPORTED, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                    }
                    else if (bIsVideo)
                    {
                        // Move track entry from list of tracks with missing tags to list of video files
                        this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_UNSUPPORTED, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                    }
                    else if (track.SourceURI.FileExtension.ToLower() != track.CorrectFileExtension)
                    {
                        // The extension mismatch overrides any IsPlayable value set above. This
                        // branch is also taken for tracks whose probing was skipped.
                        track.IsPlayable = false; // IsPlayable indicates "OK" state
                        track.Dirty = false;
                        // Missing file extension or wrong file extension
                        this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_WRONG_EXTENSION, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                    }
                    else if (bIsAudio)
                    {
                        // Among readable audio files, a corrected cover wins over control
                        // characters, which win over missing tags.
                        if (bCoverError)
                        {
                            this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_WRONG_COVERS_IN_TAGS, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                        }
                        else if (HasTrackTagsWithControlCharacters(track))
                        {
                            this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_WRONG_SIGNS_IN_TAGS, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                        }
                        else if (HasTrackAllNeededTags(track))
                        {
                            this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_OK, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                        }
                        else
                        {
                            // Move track entry from list of tracks with missing tags to track list for edit
                            this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_MISSING_TAGS, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                        }
                    }
                    else if (!bIsAudio && !track.SupportsFileTags)
                    {
                        // This branch and the final else both queue LIST_UNSUPPORTED, covering
                        // non-audio files with or without tag support.
                        this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_UNSUPPORTED, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                    }
                    else
                    {
                        // Move track entry from list of tracks with missing tags to list of unsupported files
                        this.updateAnalyzeProjectActions.Add(new UpdateResultAction(UpdateResultAction.TargetLists.LIST_UNSUPPORTED, UpdateResultAction.ListActions.LIST_ACTION_ADD, track));
                    }

                    // Abort Check
                    if (Aborted)
                        break;
                }//for
            }
            catch (Exception e)
            {
                // Logged only; actions queued up to the failing track stay in the list and are
                // still published by DoExecute.
                log.Info("Error while analyzing");
                log.Exception(e);
            }
            finally
            {
                // Runs after every analysis pass, whether it ended normally, by abort or by
                // exception.
                MediaInfoHelper.UnloadDll();
            }
        }

        /// <summary>
        /// Returns true when every field the track's tag format can hold is non-empty: title,
        /// artist (with album artist as fallback), album, cover art, genre and track number. Fields
        /// the format cannot hold are not required, so a format without genre support passes with
        /// an empty genre. The TrackFileTag is created only to query capabilities and is disposed
        /// on return.
        /// </summary>
        private bool HasTrackAllNeededTags(MusicTrack track)
        {
            if (track == null)
                return false;

            string val = String.Empty;
            using (TrackFileTag fileTag = new TrackFileTag(track, track.SourceURI))
            {
                if (fileTag.canHave(FileTag.Caps.Title))
                {
                    val = track.Title;
                    if (val == null || val.Length < 1)
                        return false;
                }
                if (fileTag.canHave(FileTag.Caps.Artist))
                {
                    val = track.Artist;
                    if (val == null || val.Length < 1)
                    {
                        val = track.AlbumArtist;
                        if (val == null || val.Length < 1)
                            return false;
                    }
                }
                if (fileTag.canHave(FileTag.Caps.Album))
                {
                    val = track.Album;
                    if (val == null || val.Length < 1)
                        return false;
                }
                if (fileTag.canHave(FileTag.Caps.CoverArt))
                {
                    if (track.CoverArt == null)
                        return false;
                }
                if (fileTag.canHave(FileTag.Caps.Genre))
                {
                    val = track.Genre;
                    if (val == null || val.Length < 1)
                        return false;
                }
                if (fileTag.canHave(FileTag.Caps.TrackNo))
                {
                    val = track.TrackNumber;
                    if (val == null || val.Length < 1)
                        return false;
                }
            }//using
            return true;
        }

        /// <summary>
        /// Returns true on the first of title, artist (album artist when artist is empty), album,
        /// genre or track number that Utils.StringContainsControlCharacters flags. Unlike the
        /// completeness check, it does not ask which fields the format can hold.
        /// </summary>
        private bool HasTrackTagsWithControlCharacters(MusicTrack track)
        {
            if (track == null)
                return false;

            string val = track.Title;
            if (Utils.StringContainsControlCharacters(val))
                return true;

            val = track.Artist;
            if (val == null || val.Length < 1)
                val = track.AlbumArtist;
            if (Utils.StringContainsControlCharacters(val))
                return true;

            val = track.Album;
            if (Utils.StringContainsControlCharacters(val))
                return true;

            val = track.Genre;
            if (Utils.StringContainsControlCharacters(val))
                return true;

            val = track.TrackNumber;
            if (Utils.StringContainsControlCharacters(val))
                return true;

            return false;
        }

        /// <summary>
        /// Setting Aborted also sets it on the nested worker while one is running, so a tag save in
        /// progress is told to abort too.
        /// </summary>
        public override bool Aborted
        {
            get { return base.Aborted; }
            set 
            { 
                base.Aborted = value; 
                if (currentWorker != null)
                    currentWorker.Aborted = value;
            }
        }
        /// <summary>
        /// One queued change to a result list. In this class Object is a boxed int index for
        /// LIST_ACTION_REMOVE and a MusicTrack for LIST_ACTION_ADD, so its type depends on
        /// ListAction.
        /// </summary>
        public class UpdateResultAction
        {
            public enum TargetLists
            {
                LIST_ANALYZE,
                LIST_MISSING_TAGS,
                LIST_WRONG_EXTENSION,
                LIST_WRONG_SIGNS_IN_TAGS,
                LIST_WRONG_COVERS_IN_TAGS,
                LIST_OK,
                LIST_UNSUPPORTED,
                LIST_MISSING_FILE
            }
            public enum ListActions
            {
                LIST_ACTION_REMOVE,
                LIST_ACTION_ADD
            }
            public TargetLists TargetList { get; protected set; }
            public ListActions ListAction { get; protected set; }
            public object Object { get; protected set; }

            public UpdateResultAction(TargetLists targetList, ListActions action, object obj)
            {
                TargetList = targetList;
                ListAction = action;
                Object = obj;
            }
        }
        /// <summary>
        /// This class always passes true for bUpdateNow and passes its own list instance, not a
        /// copy. DoExecute clears that list right after the first call, so a receiver has to use
        /// the entries before returning.
        /// </summary>
        public delegate void AnalyzeResultActionHandler(List<UpdateResultAction> actionList, bool bUpdateNow);
        /// <summary>
        /// The accessors swap the handler with Interlocked.CompareExchange in a loop. Each pass
        /// reads the current delegate, builds the combined or reduced one, and retries if another
        /// thread changed the field in between, so concurrent subscribe and unsubscribe calls are
        /// not lost without a lock.
        /// </summary>
        public event AnalyzeResultActionHandler UpdateAnalyzeProject
        {
            add
            {
                AnalyzeResultActionHandler comb;
                AnalyzeResultActionHandler prev;
                do
                {
                    prev = m_updateAnalyzeProjectHandler;
                    comb = (AnalyzeResultActionHandler)Delegate.Combine(prev, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref m_updateAnalyzeProjectHandler, comb, prev) != prev);
            }
            remove
            {
                AnalyzeResultActionHandler prev;
                AnalyzeResultActionHandler after;
                do
                {
                    prev = m_updateAnalyzeProjectHandler;
                    after = (AnalyzeResultActionHandler)Delegate.Remove(prev, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref m_updateAnalyzeProjectHandler, after, prev) != prev);
            }
        }

    }//class
}//namespace
