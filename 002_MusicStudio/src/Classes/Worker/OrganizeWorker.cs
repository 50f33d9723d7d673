/*
 * Moves or renames each track's file to a name built from the project's output format, in the
 * selected folder or, when none is set, beside the source. For each track it reads file tags where
 * the format supports them, generates the target path and creates the target folder. It asks
 * before overwriting, moves the file while CopyFileProgressCallback reports progress, and then
 * verifies the result. Errors are logged and recorded in FailedFiles and LastError, and the user
 * is asked whether to continue; declining rethrows. trackIndex, trackCount and currentProgressURI
 * are shared with the progress callback.
 */
using System;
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
    internal class OrganizeWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private OrganizeProject project = null;

        /// <summary>
        /// Built once in the constructor and kept in a field, so the same delegate instance is
        /// passed to every MoveFile call.
        /// </summary>
        private Peru.System.CopyFileProgressCallback copyFileCallback = null;

        private int trackCount = 0;
        private int trackIndex = -1;

        private String currentProgressURI;
        private readonly String m_sProgressBaseText = Lang.@_("MusicStudio.OrganizeWorker.Organizing", "Organizing: %FILE%");

        public OrganizeWorker(OrganizeProject project)
        {
            this.DoThrowExceptionsOnExecute = false;
            this.project = project;
            this.copyFileCallback = new Peru.System.CopyFileProgressCallback(this.CopyFileProgressCallback);
            if (project != null)
            {
                this.trackCount = project.Tracks.Count;
            }
        }

        /// <summary>
        /// Reports the copied fraction of the current file: 512 of 2048 bytes gives 0.25, which
        /// calculateAllProgress combines with trackIndex and trackCount. A zero position sends no
        /// event, and a size of 0 reports 0 instead of dividing by zero.
        /// </summary>
        private Boolean CopyFileProgressCallback(long position, long maxBytes)
        {
            if (HasProgressListener() && position != 0)
            {
                double progress = 0;
                if (maxBytes > 0)
                {
                    progress = (double)position / (double)maxBytes;
                }
                if (Double.IsNaN(progress))
                {
                    log.Warning("CopyFileProgressCallback: parameter 'progress' of type double is 'NaN'");
                    progress = 0.0f;
                }

                this.fireProgress(Types.ProgressType.COPYFILE, m_sProgressBaseText.Replace("%FILE%", currentProgressURI), Classes.Utils.calculateAllProgress(progress, trackIndex, trackCount));
            }
            return !this.Aborted;
        }

        protected override void DoExecute()
        {
            if (project == null)
            {
                throw new System.ArgumentNullException("OrganizeWorker - project = null");
            }

            foreach (MusicTrack track in project.Tracks)
            {
                // Incremented before any skip or abort check, so skipped tracks still advance the
                // progress index.
                trackIndex++;

                if (this.Aborted)
                {
                    break;
                }

                if (track == null)
                {
                    log.Info("OrganizeWorker - Skip no track");
                }
                else
                {
                    Peru.Uri sourceURI = track.SourceURI;
                    // A non-empty temporary source takes precedence over the track's own source
                    // URI.
                    if (track.TempSourceURI != null && !track.TempSourceURI.IsEmpty)
                    {
                        sourceURI = track.TempSourceURI;
                    }

                    if (sourceURI == null || sourceURI.IsEmpty || sourceURI.IsFolder)
                    {
                        log.Info("OrganizeWorker - Skip track without source uri");
                    }
                    else
                    {
                        // Tags are loaded before the target name is generated from the track; a
                        // tag error is only logged and noted in LogFileContent, and the file is
                        // still moved.
                        if (FileTag.AreSupported(sourceURI))
                        {
                            TrackFileTag tag = null;
                            try
                            {
                                tag = new TrackFileTag(track, sourceURI);
                                if (tag != null)
                                {
                                    tag.Load();
                                }
                            }
                            catch (Exception e)
                            {
                                log.Info("OrganizeWorker - Error on loading file tags for: " + sourceURI.ToString());
                                log.Exception(e);
                                this.LogFileContent += "Could not load file tags: " + e.Message + System.Environment.NewLine;
                            }
                            finally
                            {
                                if (tag != null)
                                {
                                    tag.Dispose();
                                }
                                tag = null;
                                System.GC.Collect();
                            }
                        }

                        // The target keeps the source file's extension; only the name part comes
                        // from the output format.
                        String targetFilename = project.OutputFormat + Pathes.GetFileExtension(sourceURI);
                        targetFilename = FilenameGenerator.Generate(track, targetFilename);

                        Peru.Uri targetFile = null;
                        try
                        {
                            // create target file
                            Peru.Uri folderURI = Utils.ClonePeruUri(project.SelectedFolder);
                            // An empty or missing selected folder makes the source's parent folder
                            // the destination, so the file is renamed in place.
                            if (folderURI == null || folderURI.IsEmpty)
                            {
                                folderURI = sourceURI.ParentFolderURI;
                            }
                            targetFile = FilenameGenerator.Generate(folderURI, targetFilename, true);
                            if (folderURI != null)
                            {
                                folderURI.Dispose();
                            }
                            folderURI = null;

                            if (targetFile == null)
                            {
                                throw new Exception("Missing target file path for '" + targetFilename + "' (" + Utils.PeruUriToString(sourceURI) + ").");
                            }

                            // get folder uri
                            folderURI = targetFile.FolderURI;

                            // create target folder, if it is not existing
                            if (Peru.System.FolderExists(folderURI) == false)
                            {
                                Peru.System.CreateFolder(folderURI, false);
                            }
                            folderURI.Dispose();

                            // Set before the move, so the progress text names the file being
                            // moved.
                            this.currentProgressURI = Common.Util.GetFilenameFromUriWithoutQuotes(sourceURI);

                            // remove existing target file ?
                            if (Peru.System.FileExists(targetFile))
                            {
                                String question = Lang.@_("MusicStudio.OrganizeWorker.OverwriteFileQuestion", "The file '%FILE%' does already exist.\nOverwrite this file?");
                                question = question.Replace("%FILE%", Utils.PeruUriToDisplayPath(targetFile, true, true));

                                if (this.DoAskForContinue(question, 30, true) == false)
                                {
                                    // Abort was pressed
                                    this.FailedFiles.Add(sourceURI.ToString());
                                    // Declining the overwrite marks the source failed and moves
                                    // on; the finally block still disposes both URIs.
                                    continue;
                                }
                            }

                            // move file
                            Peru.System.MoveFile(sourceURI, targetFile, true, this.copyFileCallback);

                            // An abort during the move ends the loop right away, without checking
                            // the target.
                            if (this.Aborted)
                            {
                                break;
                            }

                            // A move that returns without a target file is reported as an access
                            // denial, so the user gets that question.
                            if (Peru.System.FileExists(targetFile) == false)
                            {
                                throw new System.UnauthorizedAccessException("Could not move file '" + sourceURI.Filename 
                                                                            + "' to: " + Utils.PeruUriToString(targetFile) 
                                                                            + ". Maybe the access to the target path is denied.");
                            }

                            // If the source still exists under a different path after the move, it
                            // is deleted; the case-insensitive comparison keeps a rename that
                            // changes only letter case from deleting the moved file.
                            if (Peru.System.FileExists(sourceURI)
                                && !String.Equals(sourceURI.ToString(), targetFile.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                Peru.System.DeleteFile(sourceURI);
                            }

                            this.DoneFiles.Add(sourceURI.ToString());
                        }
                        catch (Exception e)
                        {
                            log.Info("OrganizeWorker - Error on moving: " + sourceURI.ToString() + "\nTarget: " + (targetFile != null ? targetFile.ToString() : ""));
                            log.Exception(e);

                            FailedFiles.Add(sourceURI.ToString());

                            this.LastError = e;
                            this.LastErrorUserMessage = Lang.@_("MusicStudio.Error.CouldNotProcessAllFiles.OrganizeWorker", "Could not organize all files. Please check the Log for details.");

                            String question = "";

                            // The question text is picked by exception type, and %ERROR% is filled
                            // in only for the general case.
                            if (e is UnauthorizedAccessException)
                            {
                                question = Lang.@_("MusicStudio.ContinueOnErrorQuestion.OrganizeWorker.UnauthorizedAccessException", "Could not organize the file '%FILENAME%', because the access was denied.\nContinue with the remaining files?");
                            }
                            else if (e is FileNotFoundException)
                            {
                                question = Lang.@_("MusicStudio.ContinueOnErrorQuestion.OrganizeWorker.FileNotFoundException", "Could not organize the file '%FILENAME%', because it is missing.\nContinue with the remaining files?");
                            }
                            else
                            {
                                question = Lang.@_("MusicStudio.ContinueOnErrorQuestion.OrganizeWorker.GeneralException", "Could not organize the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
                                question = question.Replace("%ERROR%", e.Message);
                            }
                            question = question.Replace("%FILENAME%", sourceURI.Filename);

                            // Declining rethrows and ends the run; accepting continues with the
                            // next track.
                            if (!this.DoAskForContinue(question + "\n", 30, true))
                            {
                                throw;
                            }
                        }
                        finally
                        {
                            // Both URIs are disposed and a collection is forced after every track,
                            // including declined overwrites and errors.
                            if (targetFile != null)
                            {
                                targetFile.Dispose();
                            }
                            if (sourceURI != null)
                            {
                                sourceURI.Dispose();
                            }
                            targetFile=null;
                            sourceURI=null;
                            System.GC.Collect();
                            System.GC.WaitForPendingFinalizers();
                        }
                    }
                }
            }
        }
    }
}
