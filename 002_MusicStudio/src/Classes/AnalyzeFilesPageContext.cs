using System;
using Interfaces = MusicStudio.Interfaces;
using System.Windows;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Classes
{
    /// <summary>
    /// The binding class for the '<see cref="Pages.AnalyzeFilesPage"/>'.
    /// </summary>
    class AnalyzeFilesPageContext : BaseBindingItem
    {
        #region Members

        // The project to show
        private AnalyzeAudioFilesProject m_project = null;

        #endregion

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AnalyzeFilesPageContext()
        {
            // Reset members
            this.m_project = null;
        }

        /// <summary>
        /// Sets the project to show.
        /// </summary>
        /// <param name="project">The project to show.</param>
        public void SetProject(Interfaces.IProject project)
        {
            // Setting the same project again is a no-op and raises no change notifications.
            if (project == this.m_project)
            {
                return;
            }

            // A project that is not an AnalyzeAudioFilesProject becomes null, so every count reads
            // as 0.
            this.m_project = project as AnalyzeAudioFilesProject;

            // All derived properties depend on the project, so they are all re-announced.
            this.TriggerUpdate();
        }

        /// <summary>
        /// Triggers all bindings.
        /// </summary>
        public void TriggerUpdate()
        {
            // Tracks
            OnPropertyChanged("NumTracks");
            // The Has and Text properties are computed from the counts, so each must be raised
            // alongside its count.
            OnPropertyChanged("HasTracks");
            OnPropertyChanged("NumTracksOk");
            OnPropertyChanged("HasTracksOk");
            OnPropertyChanged("FilesOkCaption");
            OnPropertyChanged("FilesOkText");

            // Tracks with missing tags
            OnPropertyChanged("NumTracksWithMissingTags");
            OnPropertyChanged("HasTracksWithMissingTags");
            OnPropertyChanged("FilesWithMissingTagsText");

            // Tracks with wrong extension
            OnPropertyChanged("NumTracksWithWrongExtension");
            OnPropertyChanged("HasTracksWithWrongExtension");
            OnPropertyChanged("FilesWithWrongExtensionText");

            // Covers wrong tagged tracks
            OnPropertyChanged("NumTracksWithWrongCoversInTags");
            OnPropertyChanged("HasTracksWithWrongCoversInTags");
            OnPropertyChanged("FilesWithWrongCoversInTagsText");

            // Tags wrong tagged tracks
            OnPropertyChanged("NumTracksWithControlCharactersInTags");
            OnPropertyChanged("HasTracksWithControlCharactersInTags");
            OnPropertyChanged("FilesWithControlCharactersInTagsText");

            // Unsupported files
            OnPropertyChanged("NumUnsupportedFiles");
            OnPropertyChanged("HasUnsupportedFiles");
            OnPropertyChanged("UnsupportedFilesText");
        }

        /// <summary>
        /// Gets the project to show.
        /// </summary>
        public AnalyzeAudioFilesProject Project
        {
            get
            {
                return this.m_project;
            }
        }

        /// <summary>
        /// Gets whether there are tracks in the project.
        /// </summary>
        public bool HasTracks
        {
            get
            {
                return this.NumTracks > 0;
            }
        }

        /// <summary>
        /// Gets whether there are OK tracks in the project.
        /// </summary>
        public bool HasTracksOk
        {
            get
            {
                return this.NumTracksOk > 0;
            }
        }

        /// <summary>
        /// Gets the xaml binding caption for the OK tracks.
        /// </summary>
        public string FilesOkCaption
        {
            get
            {
                int nTrackOkCount = this.NumTracksOk;

                // Check
                if (nTrackOkCount > 0)
                {
                    // Success only when every track is OK. Example: 7 OK out of 18 gives "Partial
                    // Success!", and 0 OK, including an empty project, gives "Failed!".
                    if (nTrackOkCount == this.NumTracks)
                    {
                        return Lang._("MusicStudio.Pages.AnalyzeFilesPage.Caption.FilesOk.Success", "Success!");
                    }
                    else
                    {
                        return Lang._("MusicStudio.Pages.AnalyzeFilesPage.Caption.FilesOk.PartialSuccess", "Partial Success!");
                    }
                }
                else
                {
                    return Lang._("MusicStudio.Pages.AnalyzeFilesPage.Caption.FilesOk.Failed", "Failed!");
                }
            }
        }

        /// <summary>
        /// Gets the xaml binding text for the OK tracks.
        /// </summary>
        public string FilesOkText
        {
            get
            {
                int nTrackOkCount = this.NumTracksOk;

                string sResult = "";

                // Check
                if (nTrackOkCount <= 0)
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesOkText.NoTrack", "No file has passed all tests successfully.");
                }
                else
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesOkText.Tracks", "%NUMFILES% of %NUMALLFILES% files have passed all tests successfully.");
                    sResult = sResult.Replace("%NUMFILES%", nTrackOkCount.ToString());
                    // In design mode this gives "7 of 18 files...", since the sample counts add up
                    // to 18.
                    sResult = sResult.Replace("%NUMALLFILES%", this.NumTracks.ToString());
                }

                return sResult;
            }
        }

        /// <summary>
        /// Gets whether there are track's with missing file tags in the project.
        /// </summary>
        public bool HasTracksWithMissingTags
        {
            get
            {
                return this.NumTracksWithMissingTags > 0;
            }
        }

        /// <summary>
        /// Gets the xaml binding text for the tracks with missing file tags in project.
        /// </summary>
        public string FilesWithMissingTagsText
        {
            get
            {
                int nCurTrackCount = this.NumTracksWithMissingTags;

                string sResult = "";

                // Check
                if (nCurTrackCount <= 0)
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithMissingTagsText.NoTrack", "None of the analyzed files is missing an important file tag.");
                }
                else if (nCurTrackCount == 1)
                {
                    // The singular text is a separate string with no placeholder, so it is not run
                    // through Replace.
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithMissingTagsText.OneTrack", "One file does not include all important file tags.");
                }
                else
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithMissingTagsText.Tracks", "%NUMFILES% files do not include all important file tags.");
                    sResult = sResult.Replace("%NUMFILES%", nCurTrackCount.ToString());
                }

                return sResult;
            }
        }

        /// <summary>
        /// Gets whether there are track's with damaged cover file tags in the project.
        /// </summary>
        public bool HasTracksWithWrongCoversInTags
        {
            get
            {
                return this.NumTracksWithWrongCoversInTags > 0;
            }
        }

        /// <summary>
        /// Gets the xaml binding text for the tracks with broken cover tags in project.
        /// </summary>
        public string FilesWithWrongCoversInTagsText
        {
            get
            {
                int nCurTrackCount = this.NumTracksWithWrongCoversInTags;

                string sResult = "";

                // Check
                if (nCurTrackCount <= 0)
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongCoversInTagsText.NoTrack", "None of the analyzed files have damaged cover images.");
                }
                else if (nCurTrackCount == 1)
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongCoversInTagsText.OneTrack", "One file has damaged cover images.");
                }
                else
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongCoversInTagsText.Tracks", "%NUMFILES% files have damaged cover images.");
                    sResult = sResult.Replace("%NUMFILES%", nCurTrackCount.ToString());
                }

                return sResult;
            }
        }

        /// <summary>
        /// Gets whether there are track's with control characters in their file tags in the project.
        /// </summary>
        public bool HasTracksWithControlCharactersInTags
        {
            get
            {
                return this.NumTracksWithControlCharactersInTags > 0;
            }
        }

        /// <summary>
        /// Gets the xaml binding text for the tracks with control characters in their file tags in project.
        /// </summary>
        public string FilesWithControlCharactersInTagsText
        {
            get
            {
                int nCurTrackCount = this.NumTracksWithControlCharactersInTags;

                string sResult = "";

                // Check
                if (nCurTrackCount <= 0)
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithControlCharactersInTagsText.NoTrack", "None of the analyzed files have a file tag with hidden or not allowed signs.");
                }
                else if (nCurTrackCount == 1)
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithControlCharactersInTagsText.OneTrack", "One file does include file tags with hidden or not allowed signs.");
                }
                else
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithControlCharactersInTagsText.Tracks", "%NUMFILES% files do include file tags with hidden or not allowed signs.");
                    sResult = sResult.Replace("%NUMFILES%", nCurTrackCount.ToString());
                }

                return sResult;
            }
        }

        /// <summary>
        /// Gets whether there are track's with wrong extension in the project.
        /// </summary>
        public bool HasTracksWithWrongExtension
        {
            get
            {
                return this.NumTracksWithWrongExtension > 0;
            }
        }

        /// <summary>
        /// Gets the xaml binding text for the tracks with a wrong file extension.
        /// </summary>
        public string FilesWithWrongExtensionText
        {
            get
            {
                int nCurTrackCount = this.NumTracksWithWrongExtension;

                string sResult = "";

                // Check
                if (nCurTrackCount <= 0)
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongExtensionText.NoTrack", "All analyzed files have the right file extension.");
                }
                else if (nCurTrackCount == 1)
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongExtensionText.OneTrack", "For one file, the file extension does not match with the included music.");
                }
                else
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongExtensionText.Tracks", "For %NUMFILES% files, the file extension does not match with the included music.");
                    sResult = sResult.Replace("%NUMFILES%", nCurTrackCount.ToString());
                }

                return sResult;
            }
        }

        /// <summary>
        /// Gets whether there are unsupported files in the project.
        /// </summary>
        public bool HasUnsupportedFiles
        {
            get
            {
                return this.NumUnsupportedFiles > 0;
            }
        }

        /// <summary>
        /// Gets the xaml binding text for the unsupported files in project.
        /// </summary>
        public string UnsupportedFilesText
        {
            get
            {
                int nCurTrackCount = this.NumUnsupportedFiles;

                string sResult = "";

                // Check
                if (nCurTrackCount <= 0)
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.UnsupportedFilesText.NoTrack", "No analyzed file has an error or unsupported format.");
                }
                else if (nCurTrackCount == 1)
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.UnsupportedFilesText.OneTrack", "One analyzed file has an unsupported format, is missing or an error we can not solve yet.");
                }
                else
                {
                    sResult = Lang._("MusicStudio.Pages.AnalyzeFilesPage.UnsupportedFilesText.Tracks", "%NUMFILES% analyzed files have an unsupported format, are missing or an error we can not solve yet.");
                    sResult = sResult.Replace("%NUMFILES%", nCurTrackCount.ToString());
                }

                return sResult;
            }
        }

        /// <summary>
        /// Gets the number of tracks of this project.
        /// </summary>
        public int NumTracks
        {
            get
            {
                // The total is the sum of all category counts. It equals the real number of files
                // only if every file falls into exactly one category list.
                return this.NumTracksOk + this.NumTracksWithMissingTags + this.NumTracksWithWrongCoversInTags + this.NumTracksWithControlCharactersInTags + this.NumTracksWithWrongExtension + this.NumUnsupportedFiles;
            }
        }

        /// <summary>
        /// Gets the number of all OK files in this project.
        /// </summary>
        public int NumTracksOk
        {
            get
            {
                // Designtime
                if (IsInDesignMode)
                {
                    // The fixed counts here and in the getters below are designer sample values
                    // only; at run time the project lists are used.
                    return 7;
                }

                // No project
                if (this.m_project == null)
                {
                    return 0;
                }

                // The list is assumed non-null when a project is set; the same holds for the other
                // category lists.
                return this.m_project.Tracks_Ok.Count;
            }
        }

        /// <summary>
        /// Gets the number of all tracks with missing tags in the project.
        /// </summary>
        public int NumTracksWithMissingTags
        {
            get
            {
                // Designtime
                if (IsInDesignMode)
                {
                    return 5;
                }

                // No project
                if (this.m_project == null)
                {
                    return 0;
                }

                return this.m_project.Tracks_MissingTags.Count;
            }
        }

        /// <summary>
        /// Gets the number of all tracks we found covers in tags with a bad header in the project.
        /// </summary>
        public int NumTracksWithWrongCoversInTags
        {
            get
            {
                // Designtime
                if (IsInDesignMode)
                {
                    return 2;
                }

                // No project
                if (this.m_project == null)
                {
                    return 0;
                }

                return this.m_project.Tracks_TagsWithWrongCovers.Count;
            }
        }

        /// <summary>
        /// Gets the number of all tracks we found tags with control characters in the project.
        /// </summary>
        public int NumTracksWithControlCharactersInTags
        {
            get
            {
                // Designtime
                if (IsInDesignMode)
                {
                    return 1;
                }

                // No project
                if (this.m_project == null)
                {
                    return 0;
                }

                return this.m_project.Tracks_TagsWithWrongSigns.Count;
            }
        }

        /// <summary>
        /// Gets the number of all tracks we found with a wrong file extension in the project.
        /// </summary>
        public int NumTracksWithWrongExtension
        {
            get
            {
                // Designtime
                if (IsInDesignMode)
                {
                    return 3;
                }

                // No project
                if (this.m_project == null)
                {
                    return 0;
                }

                return this.m_project.Tracks_WrongExtension.Count;
            }
        }

        /// <summary>
        /// Gets the number of all unsupported files in the project.
        /// </summary>
        public int NumUnsupportedFiles
        {
            get
            {
                // Designtime
                if (IsInDesignMode)
                {
                    return 0;
                }

                // No project
                if (this.m_project == null)
                {
                    return 0;
                }

                return this.m_project.UnsupportedFiles.Count;
            }
        }
    }
}
