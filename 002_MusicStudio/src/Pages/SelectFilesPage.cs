/*
 * Gathers audio tracks into the current project through a file dialog, a folder dialog or drag and
 * drop, and lets the user review, play, edit and delete them before moving on in the wizard.
 * Adding runs in two stages. First, a BackgroundWorker expands the chosen paths (recursing into
 * folders, filtering by extension, replacing playlists with their entries) into lists of files
 * keyed by parent folder. Then one folder at a time is handed to the project's AddFiles, and each
 * AddFilesFinished event starts the next. The project's TrackLoaded callback appends each accepted
 * track on the UI thread. While adding is in progress, a progress window blocks navigation, and
 * OnEnter and OnLeave subscribe and unsubscribe the project and main window events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Windows.Markup;
using Peru;
using MusicStudio;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Controls;
using System.Security.Permissions;
using MusicStudio.Interfaces;
using System.Collections.ObjectModel;
using MusicStudio.Dialogs;
using System.Security;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for SelectFilesPage.xaml
    /// </summary>
    public partial class SelectFilesPage : WizardPage
    {
        /// <summary>
        /// Shared class logger; it records path counts, parsed paths and folder-open failures
        /// during the add process.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Incremented by startNextPendingAddFilesProcess just before each AddFiles call and
        /// decremented in project_AddFilesFinished; the failed/refused report and the pending-queue
        /// step run only when it returns to 0.
        /// </summary>
        private int addFileThreadsOpen = 0; // should always be 0 or 1
        /// <summary>
        /// Copied from project.CanEditFileTags in the constructor; when true, project_TrackLoaded
        /// appends any non-empty genre not yet in AppInfo.GenreList.
        /// </summary>
        private bool addUnknownGenresOnTrackLoad = false;
        /// <summary>
        /// Chooses the extension source in getAllowedFileExtensions (plugin extensions versus codec
        /// extensions) and is also passed to the file dialog filter builder.
        /// </summary>
        private bool withPluginExtensions = true;
        /// <summary>
        /// When true, leaving this page backwards calls AppInfo.Project.CleanUp in OnLeave.
        /// </summary>
        private bool cleanProjectOnGoBack = true;
        /// <summary>
        /// Mirrors project.DoAddAllFiles, set on each OnEnter; when true the file dialog gets no
        /// filter and folder scans and dropped files skip the extension check.
        /// </summary>
        private bool _addAllFiles = false;
        /// <summary>
        /// Set by the progress window's abort button; project_AddFilesFinished then drops the
        /// remaining pending folders and resets it to false.
        /// </summary>
        private bool m_bIsAborted = false; // we're aborting the add file progress
        /// <summary>
        /// Set only by the Delete key command, so that DeleteButton_Click removes the selection
        /// without asking; DeleteButton_Click always resets it to false on exit.
        /// </summary>
        private bool m_bDeleteWithoutMessage = false;
        /// <summary>
        /// Reference track for the URI scheme and fragment comparison in project_TrackLoaded; it is
        /// replaced whenever it is null or the track list is empty.
        /// </summary>
        private MusicTrack firstMusicTrack = null;
        /// <summary>
        /// Failed and refused paths accumulate across every AddFiles call of one add run and are
        /// reported and cleared together once addFileThreadsOpen reaches 0.
        /// </summary>
        private List<String> cachedFailedFilesList = new List<string>();
        private List<String> cachedRefusedFilesList = new List<string>();
        /// <summary>
        /// Keyed by parent folder path (folders carry a trailing backslash), each value being the
        /// files to add from it; the worker's DoWork fills it and startNextPendingAddFilesProcess
        /// drains it one entry per AddFiles call.
        /// </summary>
        private Dictionary<String, List<String>> pendingFolderFilesMap = new Dictionary<string, List<string>>();
        /// <summary>
        /// Non-null exactly while a progress window is shown; CanLeavePage refuses navigation in
        /// either direction during that time.
        /// </summary>
        private ProgressWindow m_progressWindow = null;
        /// <summary>
        /// Besides suppressing message boxes, it makes the worker loop and the folder scan stop
        /// early, which shortens the wait in MainWindow_Closing.
        /// </summary>
        private bool m_bIsClosing = false; // if we're closing the window we don't want any message boxes from this page
        /// <summary>
        /// The handler delegates are created once in the constructor so that OnLeave removes the
        /// same instances OnEnter added.
        /// </summary>
        private MainWindow.OnKeyClickedHandler m_OnKeyClickedHandler = null;
        private System.ComponentModel.CancelEventHandler m_mainWindowClosing = null;
        /// <summary>
        /// Non-null while a path-expansion worker exists; DoWork's finally block clears it, which
        /// is what StartAddFilesAndFoldersWorker and MainWindow_Closing wait for.
        /// </summary>
        private BackgroundWorker m_startAddFilesAndFoldersWorker = null;

        public SelectFilesPage(bool withPluginExtensions, bool cleanProjectOnGoBack, bool preConvertAudio, String sPageTitle = null)
        {
            InitializeComponent();
            // A null title falls back to the localized default; any other value, including an
            // empty string, is used as given.
            if (sPageTitle == null)
            {
                PageTitle = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.SelectFilesPage.Title.Common", "Select audio files");
            }
            else
            {
                PageTitle = sPageTitle;
            }
            HelpTopic = Constants.HelpTopic_SelectFilesPage;
            TrackListView.DisplayAdornerOnReorder = false;
            m_bIsAborted = false;
            cachedFailedFilesList = new List<string>();
            cachedRefusedFilesList = new List<string>();
            pendingFolderFilesMap = new Dictionary<string, List<string>>();

            this.withPluginExtensions = withPluginExtensions;

            // empty the description, otherwise it will stay visible. 
            // Why? the animations don't take effect if they are the same as stored values!!!
            this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);

            this.cleanProjectOnGoBack = cleanProjectOnGoBack;

            // Starts with all tracks playable; TrackListView_SelectionChanged later turns this on
            // only while more than one item is selected.
            player.DoPlayCheckedTracksOnly = false;

            // connect the trackListView to the player (make the little speaker animation)
            player.PlayerChangedProjectTrack += new RoutedPropertyChangedEventHandler<int>(TrackListView.OnPlayerChangedTrack);

            // The extended settings button stays visible only when the project implements
            // IExtendedProjectSettings and reports HasExtendedSettings;
            // ExtendedSettingsButton_Click repeats the same check.
            IExtendedProjectSettings extProj = AppInfo.GetProjectAs<IExtendedProjectSettings>();
            if (extProj == null || !extProj.HasExtendedSettings)
            {
                ExtendedSettingsButton.Visibility = Visibility.Hidden;
            }

            // Only stored here; OnEnter attaches them to the main window and OnLeave detaches
            // them.
            m_mainWindowClosing = new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);
            m_OnKeyClickedHandler = new MainWindow.OnKeyClickedHandler(this.MainWindow_OnKeyClicked);

            // set the item style for the trackList
            TrackListView.ItemContainerStyle = (System.Windows.Style)Application.Current.Resources["MusicStudio.Style.TrackListViewItem"];
            // The page cannot work without IMusicTracks: the project becomes the DataContext for
            // the bindings and the player's source, and construction throws if the interface is
            // absent.
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                // Projects with no size estimate hide the size control entirely.
                if (project.EstimateType == EstimateType.NONE)
                    sizeControl.Visibility = Visibility.Hidden;
                player.Project = project;
                this.DataContext = project;
                // Projects that cannot edit tags neither extend the genre list on load nor show
                // the Edit button.
                addUnknownGenresOnTrackLoad = project.CanEditFileTags;

                // Disable Edit button if extended editing not supported
                if (!project.CanEditFileTags)
                {
                    EditTracksButton.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                throw new Exception("Interface missing in project: IMusicTracks");
            }
        }

        /// <summary>
        /// firstMusicTrack is replaced when a track loads into an empty list, so the scheme rule
        /// follows the first track of the current list.
        /// </summary>
        ~SelectFilesPage()
        {
            cachedFailedFilesList = null;
            cachedRefusedFilesList = null;
            pendingFolderFilesMap = null;
            firstMusicTrack = null;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // The flag is set before waiting so that a running worker sees it, leaves its path
            // loop and clears the field, ending the loop below.
            m_bIsClosing = true;
            while (m_startAddFilesAndFoldersWorker != null)
                Thread.Sleep(50);
        }

        void project_AddFilesFinished(object sender, AddFilesFinishedEventArgs e)
        {
            // Once at least one track is present, the project is told not to close the app
            // silently any more.
            IProject project = AppInfo.GetProjectAs<IProject>();
            if (project!= null)
            {
                if (TrackListView.Items.Count > 0 && project.CloseAppWithoutMessage)
                    project.CloseAppWithoutMessage = false;
            }

            log.Info("TrackListView.Items.Count: "+TrackListView.Items.Count);

            // decrement open threads
            addFileThreadsOpen--;

            // store values
            cachedFailedFilesList.AddRange(e.FailedFiles);
            cachedRefusedFilesList.AddRange(e.RefusedFiles);
            
            string message;
            // Summary step runs only when the last outstanding AddFiles call has finished.
            if (addFileThreadsOpen == 0)
            {
                // continue with next pending worker
                if (pendingFolderFilesMap.Count > 0 && m_bIsAborted == false)
                {
                    if (startNextPendingAddFilesProcess())
                        return;
                    else
                        pendingFolderFilesMap.Clear();
                }
                else
                {
                    pendingFolderFilesMap.Clear();
                    m_bIsAborted = false;
                }

                // free memory
                Interop.MusicStudio.ClearTempDataMemoryManager();

                // The progress window is closed before the report, so the message box appears over
                // the restored main window.
                HideAddFilesProgress();
                
                // show user information about failed/refused files, if they are
                message = "";
                if (cachedFailedFilesList.Count > 0)
                {
                    message += Ash_Lang2.Interop.Lang._("MusicStudio.Pages.SelectFilesPage.Message.FailedFilesInfo", "Could not add %NUM% files, because they has an error or unsupported format.");
                    message = message.Replace("%NUM%", cachedFailedFilesList.Count.ToString());
                }
                if (cachedRefusedFilesList.Count > 0)
                {
                    message += "\n"+Ash_Lang2.Interop.Lang._("MusicStudio.Pages.SelectFilesPage.Message.RefusedFilesInfo", "Could not add %NUM% files, because they are already in the list or does not support the function you want to perform.");
                    message = message.Replace("%NUM%", cachedRefusedFilesList.Count.ToString());
                }
                cachedFailedFilesList.Clear();
                cachedRefusedFilesList.Clear();
                message = message.Trim();
                if (message.Length > 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"), message, false);
                }
            }
            // Set SelectedIndex and player current track if it was just loaded
            if (player.Visibility != Visibility.Collapsed && TrackListView.Items.Count > 0 && TrackListView.SelectedIndex < 0)
            {
                TrackListView.SelectedIndex = 0;
                int newIndex = TrackListView.SelectedIndex;
                if (newIndex >= 0 && player != null)
                {
                    player.SetProjectTrack(newIndex);
                }
            }
        }

        //
        // UI delagates
        //

        private void TrackListView_OnItemEdit(TrackListView list, int itemIndex)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            // Out-of-range indices and a missing project end the edit chain silently.
            if ( project == null || itemIndex < 0 || itemIndex >= project.Tracks.Count )
                return;
            MusicTrack track = project.Tracks[itemIndex];
            if ( track == null )
                return;

            // True for every track except the last. Example: with 5 tracks, index 2 gives true and
            // index 4 gives false. The dialog receives it by ref, and only its value after the
            // dialog returns decides whether editing continues.
            bool bHasNext = itemIndex < project.Tracks.Count - 1;
            bool bWasSaved = EditFileTagsDialog.UpdateTrack(AppInfo.MainWindow, ref track, ref bHasNext, EditFileTagsDialog.EditableTagsEnum.FLAG_ALL, EditFileTagsDialog.EditableTagsEnum.FLAG_None );
            if (bWasSaved)
            {
                if (bHasNext)
                {
                    // The next track's dialog is queued on the dispatcher rather than opened by a
                    // direct recursive call, so the current dialog has fully returned before the
                    // next one opens. Cancelling (not saved) ends the chain.
                    this.Dispatcher.BeginInvoke((Action<Int32>)((_index) =>
                    {
                        this.TrackListView_OnItemEdit(this.TrackListView, _index);
                    }), ++itemIndex);
                }
            }
        }

        private void TrackListView_OnItemDoubleClick(TrackListView list, int itemIndex)
        {
            // While the list is in edit mode, a double-click is left to editing and does not start
            // playback.
            if (TrackListView.AllowEditTracks)
                return;

            if (player.Visibility == Visibility.Collapsed)
                return;

            // Play uses the player's current track, which selection changes keep in step through
            // SetProjectTrack.
            if (player != null && itemIndex >= 0 && itemIndex < list.Items.Count)
            {
                player.Play();
            }	
        }

        /// <summary>
        /// Handles single-item deletion requested by the list itself; unlike DeleteButton_Click, it
        /// always asks for confirmation.
        /// </summary>
        private void TrackListView_OnItemDelete(TrackListViewItem item)
        {
            if (item == null)
                return;

            // get the item
            MusicTrack track = item.Content as MusicTrack;
            if (track == null)
                return;

            // get the project
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project == null)
                return;

            // show messagebox
            if (MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTrack.Caption", "Delete track"), Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTrack.Text", "Remove the selected track from the list?"), true) == true)
            {
                // delete it
                player.DeselectTrackIfSelected(track);
                project.Tracks.Remove(track);

                // An empty list brings the description box back, matching the state of a page with
                // no tracks.
                if (project.Tracks.Count == 0)
                {
                    this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
                }
            }
        }

        private void TrackListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While on this page, IsChecked mirrors the selection: newly selected tracks become
            // checked and deselected ones unchecked. OnLeave overrides this by checking all
            // tracks.
            foreach (MusicTrack track in e.AddedItems)
            {
                track.IsChecked = true;
            }

            foreach (MusicTrack track in e.RemovedItems)
            {
                track.IsChecked = false;
            }

	        player.DoPlayCheckedTracksOnly = (TrackListView.SelectedItems.Count > 1);
            // Delete and Edit need at least one selected track.
            DeleteButton.IsEnabled = TrackListView.SelectedItems.Count > 0;
            EditTracksButton.IsEnabled = TrackListView.SelectedItems.Count > 0;


            // set player's current track
            int newIndex = TrackListView.SelectedIndex;
            if (newIndex >= 0 && player != null)
            {
                player.SetProjectTrack(newIndex);
            }
        }

        /// <summary>
        /// Called by the project for each loaded track; returning false keeps the track out of the
        /// list, and true means it was appended. It throws when the project lacks IMusicTracks.
        /// </summary>
        bool project_TrackLoaded(MusicTrack newTrack)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                ISelectedPlaylistExtension _plext = AppInfo.GetProjectAs<ISelectedPlaylistExtension>();
                if (_plext != null)
                {
                    // The scheme rule applies only to projects with ISelectedPlaylistExtension,
                    // and the reference track restarts whenever the list is empty.
                    if (firstMusicTrack == null || project.Tracks.Count == 0)
                    {
                        firstMusicTrack = newTrack;
                    }
                    else
                    {
                        // compare scheme, so files to cd scheme
                        String schemeF = firstMusicTrack.SourceURI.Scheme;
                        String schemeNT = newTrack.SourceURI.Scheme;
                        // Different schemes: "file" or "shellid" lists accept anything except
                        // "wmd" and "wpd"; any other first scheme refuses all other schemes.
                        // Examples: first "file", new "wmd" is refused; first "wmd", new "file" is
                        // refused; first "file", new "shellid" passes.
                        if (schemeF.Equals(schemeNT) == false)
                        {
                            if (schemeF == "file" || schemeF == "shellid")
                            {
                                if (schemeNT == "wmd" || schemeNT == "wpd")
                                {
                                    return false;
                                }
                            }
                            else 
                            {
                                return false;
                            }
                        }
                        // compare fragment, so windows-phone:// to windows-mobile:// scheme
                        String fragmentF = firstMusicTrack.SourceURI.Fragment;
                        String fragmentNT = newTrack.SourceURI.Fragment;
                        // Equal schemes must also have equal fragments. Example: two "wpd" tracks
                        // whose fragments differ are refused.
                        if (schemeF.Equals(schemeNT) && fragmentF.Equals(fragmentNT) == false)
                        {
                            return false;
                        }
                    }
                }

                // Dispatcher.Invoke runs the add on the page's UI thread and waits for the result,
                // so the bound Tracks collection and the genre list change on the dispatcher
                // thread. New tracks start unchecked because nothing selects them yet.
                return (Boolean)this.Dispatcher.Invoke(new Func<MusicTrack, Boolean>((_newTrack) =>
                    {
                        _newTrack.IsChecked = false;
                        (AppInfo.Project as IMusicTracks).Tracks.Add(_newTrack);

                        if (addUnknownGenresOnTrackLoad)
                        {
                            // check if the new track has an unknown genre
                            if (_newTrack.Genre != null && _newTrack.Genre.Length > 0 && (AppInfo.GenreList.Contains(_newTrack.Genre) == false))
                            {
                                // yes: add it to the genre list
                                AppInfo.GenreList.Add(_newTrack.Genre);
                            }
                        }

                        // Any loaded track hides the description box shown over an empty list.
                        this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);

                        return true;
                    }
                    ), newTrack);
            }
            else
            {
                throw new Exception("Interface missing in project: IMusicTracks");
            }
        }

        void MainWindow_OnKeyClicked(object sender, System.Windows.Input.RoutedCommand command)
        {
            // Only the "Delete" command is handled; the flag makes DeleteButton_Click skip its
            // confirmation for the key press.
            switch (command.Name)
            {
                case "Delete":
                    m_bDeleteWithoutMessage = true;
                    DeleteButton_Click(null, null);
                    break;
            }
        }

        //
        // WizardPage implementation
        //
        public override bool CanLeavePage(bool nextPage)
        {
            // The base page gets the first veto; after that, a shown progress window blocks both
            // directions.
            if (!base.CanLeavePage(nextPage))
                return false;

            // return false, if we are adding files
            if (m_progressWindow != null)
            {
                return false;
            }
                
            // Going back is always allowed here and does not consult the project; only forward
            // navigation checks the tracks.
            if (nextPage == false)
                return true;
            else
            {
                // check if there are files in the project, if not: do not allow navigation to next page!
                if (nextPage == true)
                {
                    IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
                    if (project != null)
                    {
                        // The project may still be adding files even after the progress window is
                        // gone.
                        if (project.IsAddingFiles)
                        {
                            // the add files process is still running
                            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"), Ash_Lang2.Interop.Lang._("MusicStudio.Pages.SelectFilesPage.Message.WaitForFiles.text", "Please wait while your files are being added."), false);
                            return false;
                        }

                        if (project.Tracks.Count == 0)
                        {
                            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"), Ash_Lang2.Interop.Lang._("MusicStudio.Pages.SelectFilesPage.Message.NoFilesAdded.Text", "Please add files."), false);
                            return false;
                        }
                    }
                }
            }

            // After the local checks pass, the project has the final say.
            return AppInfo.Project.CanLeavePage(nextPage, this);
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // Subscriptions made here are undone in OnLeave; entering again without leaving would
            // attach the handlers a second time.
            AppInfo.MainWindow.MainWindowClosing += m_mainWindowClosing;

            m_bDeleteWithoutMessage = false; 
            if (m_OnKeyClickedHandler != null)
                AppInfo.MainWindow.OnKeyClicked += m_OnKeyClickedHandler;

            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                project.TrackLoaded += this.project_TrackLoaded;
                project.AddFilesFinished += this.project_AddFilesFinished;

                // Add-all mode hides the player and the list info, since arbitrary files need not
                // be playable.
                if (project.DoAddAllFiles)
                {
                    _addAllFiles = true;
                    player.Visibility = Visibility.Hidden;
                    listInfoGrid.Visibility = Visibility.Hidden;
                }
                else
                {
                    _addAllFiles = false;
                    player.Visibility = Visibility.Visible;
                    listInfoGrid.Visibility = Visibility.Visible;
                }

                // hide description box if we did go to back a page to change something
                if (project.Tracks.Count > 0)
                {
                    if (project.EstimateType == EstimateType.CODEC)
                        project.updateEstimatedSize();
                    this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);
                }
                else
                {
                    // With an empty list, the description box fades in only if the project
                    // supplies a description, and its text is set first.
                    if (project.TracklistDescription == null)
                    {
                        this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);
                    }
                    else
                    {
                        DescriptionBoxLabel.Content = project.TracklistDescription;
                        this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
                    }
                }
            }
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // Both main window handlers are removed on every leave, matching the additions in
            // OnEnter.
            AppInfo.MainWindow.MainWindowClosing -= m_mainWindowClosing;
            AppInfo.MainWindow.OnKeyClicked -= m_OnKeyClickedHandler;

            // clean up resources if we leave the project
            if (nextPage == false && cleanProjectOnGoBack)
            {
                AppInfo.Project.CleanUp();
            }

            player.ReleasePlayer();

            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                project.TrackLoaded -= this.project_TrackLoaded;
                project.AddFilesFinished -= this.project_AddFilesFinished;

                // Every track is checked so the following page sees the whole list, whatever was
                // selected here.
                foreach (MusicTrack track in project.Tracks)
                {
                    track.IsChecked = true; // check all tracks for next page
                }
            }
        }

        private void AddFilesButton_Click(Object sender, EventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
            {
                // create window
                dialog.Title = Ash_Lang2.Interop.Lang._("MusicStudio.pages.selectfiles.dialogs.addfiles.title", "Add Files");
                dialog.Multiselect = true;

                // Own formats count as enabled unless the project is a BurnFormatProject in mixed
                // mode; other project types always pass true.
                bool ownFormatMixedModeEnabled = true;
                BurnFormatProject project = AppInfo.GetProjectAs<BurnFormatProject>();
                if (project != null)
                {
                    ownFormatMixedModeEnabled = !project.IsMixedMode;
                }

                // Without a filter, the dialog lists every file, which matches add-all mode
                // skipping extension checks.
                if (!_addAllFiles)
                {
                    dialog.Filter = Utils.makeFilterStringForDialog(CodecFactory.Codecs, ownFormatMixedModeEnabled, withPluginExtensions, true);
                }

                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // All chosen files go to one worker run, which groups them by parent folder.
                    var list = new List<string>(dialog.FileNames);
                    StartAddFilesAndFoldersWorker(list);
                }
                dialog.Dispose();
            }
        }

        /// <summary>
        /// Builds the lookup list used to accept files by extension; duplicates are not removed,
        /// which does not affect the Contains checks that use it.
        /// </summary>
        List<String> getAllowedFileExtensions()
        {
            List<String> extensions = new List<string>();

            if (withPluginExtensions)
            {
                // retrieve all formats allowed by plugins
                // for this, we first need to init the plugin system
                Interop.Classes.PluginExtensions pluginExt = new Interop.Classes.PluginExtensions(Interop.Classes.PluginExtensions.TypeEnum.FILEEXTENSION);
                for (int i = 0; i < pluginExt.Count; i++)
                {
                    String ext = pluginExt[i];
                    // Plugin extensions are normalised to start with a dot. Example: "mp3" becomes
                    // ".mp3". Codec extensions are added as the codecs report them.
                    if (!ext.StartsWith("."))
                        ext = "." + ext;
                    extensions.Add(ext);
                }
                pluginExt.Dispose();
            }
            else
            {
                // use all codecs allowed for normal burns
                ReadOnlyCollection<ICodec> codecs = CodecFactory.Codecs;
                foreach (var codec in codecs)
                    foreach (var ext in codec.FileExtension)
                        extensions.Add(ext);
            }

            return extensions;
        }

        /// <summary>
        /// Recursively lists files under the folder for the worker. It returns an empty list when
        /// the app is closing or any exception occurs, and in the latter case it shows a message
        /// unless the app is closing.
        /// </summary>
        private List<String> GetAllFilesInNativePath(String folder, List<String> extensions, List<String> allowedPlayListExtensions)
        {
            List<String> files = new List<String>();

            // we are closing the app, no need to add the files
            if (m_bIsClosing)
                return files;

            try
            {
                // EnumerateFiles and the Where filter are lazy; enumeration and any access error
                // happen at ToList below, which still lies inside this try.
                var allFiles = Directory.EnumerateFiles(folder, "*.*", System.IO.SearchOption.AllDirectories)
                .Where(file =>
                {
                    FileAttributes attr = FileAttributes.Normal;
                    try
                    {
                        attr = File.GetAttributes(file);
                    }
                    catch (Exception)
                    {
                        // If attributes cannot be read, the file is treated as normal and is still
                        // judged by its extension.
                        attr = FileAttributes.Normal;
                    }

                    // any "hidden" or "system" file or folder should not be added
                    if ((attr & FileAttributes.Hidden) == FileAttributes.Hidden ||
                        (attr & FileAttributes.System) == FileAttributes.System)
                    {
                        // this is a system file, hide it.
                        return false;
                    }

                    if (_addAllFiles)
                    {
                        // if we add ALL files, then we don't need to check for extensions!
                        return true;
                    }
                    else
                    {
                        // Files without an extension are skipped. Only the file's side is
                        // lowercased, so the list entries must already be lowercase to match.
                        string fileExtension = Utils.getFileExtensionFromFilePath(file);
                        if (fileExtension == null || fileExtension.Length < 1)
                            return false;
                        fileExtension = fileExtension.ToLower();
                        // Playlists are kept here only so that replacePlaylistFilesInFileList can
                        // swap them for their entries.
                        return extensions.Contains(fileExtension) || allowedPlayListExtensions.Contains(fileExtension);
                    }
                });

                List<String> allFilesList = allFiles.ToList();

                // we are closing the app, no need to add the files
                if (m_bIsClosing)
                    return files;

                if (allowedPlayListExtensions != null && allowedPlayListExtensions.Count > 0)
                {
                    // Playlists found in the folder are expanded in place, keeping their position
                    // in the list.
                    replacePlaylistFilesInFileList(ref allFilesList, extensions, allowedPlayListExtensions);
                }
                files.AddRange(allFilesList);
            }
            catch (DirectoryNotFoundException ex)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(ex);
                string description = Ash_Lang2.Interop.Lang._("MusicStudio.pages.selectfiles.dialogs.notfound.message", "The folder does not exist anymore or is not accessible.");
                string caption =  Ash_Lang2.Interop.Lang._("MusicStudio.pages.selectfiles.dialogs.notfound.caption", "Could not add folder");
                if (!m_bIsClosing)
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, description, false);
            }
            catch (SecurityException ex)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(ex);
                string description = Ash_Lang2.Interop.Lang._("MusicStudio.pages.selectfiles.dialogs.noaccess.message", "You don't have the permission to open that folder.");
                string caption = Ash_Lang2.Interop.Lang._("MusicStudio.pages.selectfiles.dialogs.noaccess.caption", "Could not add folder");
                if (!m_bIsClosing)
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, description, false);
            }
            catch (UnauthorizedAccessException ex)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(ex);
                string description = Ash_Lang2.Interop.Lang._("MusicStudio.pages.selectfiles.dialogs.noaccess.message", "You don't have the permission to open that folder.");
                string caption =  Ash_Lang2.Interop.Lang._("MusicStudio.pages.selectfiles.dialogs.noaccess.caption", "Could not add folder");
                if (!m_bIsClosing)
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, description, false);
            }
            catch (Exception ex)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(ex);
                string description = Ash_Lang2.Interop.Lang._("MusicStudio.pages.selectfiles.dialogs.openfolderfailed.message", "An error occurred while opening the folder.");
                string caption =  Ash_Lang2.Interop.Lang._("MusicStudio.pages.selectfiles.dialogs.openfolderfailed.caption", "Could not add folder");
                if (!m_bIsClosing)
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, description, false);
            }

            // On any caught exception, AddRange is never reached, so the folder contributes no
            // files.
            return files;
        }

        private void AddFolderButton_Click(Object sender, EventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // A single folder is passed on, and its whole subtree is scanned by the worker.
                dialog.ShowNewFolderButton = false;
                dialog.Description = Ash_Lang2.Interop.Lang._("MusicStudio.pages.selectfiles.dialogs.addfolder.title", "Add Folder");
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    List<String> list = new List<String>();
                    list.Add(dialog.SelectedPath);
                    StartAddFilesAndFoldersWorker(list);
                }
                dialog.Dispose();
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // show messagebox
            if (TrackListView.SelectedItems.Count > 0)
            {
                // The Delete key path skips the confirmation; the button path asks first.
                bool bDoDelete = m_bDeleteWithoutMessage;
                if ( m_bDeleteWithoutMessage == false )
                    bDoDelete =  MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTracks.Caption", "Delete tracks"), Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTracks.Text", "Remove the selected tracks from the list?"), true);
                if (bDoDelete == true)
                {
                    IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
                    if (project != null)
                    {
                        // delete all tracks after the dialog... 
                        // note: this is necessary because the LayoutUpdated event occurs when we are deleting the tracks
                        // what would result in resetting the SelectedItems in the TrackListview.
                        List<MusicTrack> selectedTracksList = new List<MusicTrack>();
                        foreach (MusicTrack track in TrackListView.SelectedItems)
                        {
                            selectedTracksList.Add(track);
                        }
                        foreach (MusicTrack track in selectedTracksList)
                        {
                            // check if the track is the current track
                            player.DeselectTrackIfSelected(track);
                            project.Tracks.Remove(track);
                        }

                        // Removing the last track shows the description box again.
                        if (project.Tracks.Count == 0)
                        {
                            this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
                        }
                    }
                }
            }

            // Reset on every exit, so a key-triggered delete never carries over to the next button
            // click.
            m_bDeleteWithoutMessage = false;
        }

        private void EditTracksButton_Click(object sender, EventArgs e)
        {
            // The selection is copied so the count check and the single-track lookup work on a
            // stable list.
            List<MusicTrack> selectedTracks = new List<MusicTrack>();

            foreach (MusicTrack track in TrackListView.SelectedItems)
            {
                selectedTracks.Add(track);
            }

            // return if nothing is selected
            if (selectedTracks.Count <= 0)
                return;
            else if (selectedTracks.Count == 1)
            {
                // get the track
                MusicTrack track = selectedTracks[0];
                if (track == null)
                {
                    log.Warning("EditTracksButton_Click: selected track is null.");
                    return;
                }

                // get the project
                IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
                if (project == null)
                    return;

                // find the track index in all items
                Int32 trackIndex = -1;
                // Searches by reference rather than by SelectedIndex, giving the track's position
                // in project.Tracks for the edit chain.
                for (Int32 i = 0; i < project.Tracks.Count; i++)
                {
                    if (project.Tracks[i] == track)
                    {
                        trackIndex = i;
                        break;
                    }
                }
                if (trackIndex < 0)
                {
                    log.Warning("EditTracksButton_Click: Could not find track index for: " + track.Title);
                    return;
                }

                // iniate editing for this track (or track following) using the custom method
                this.Dispatcher.BeginInvoke((Action<Int32>)((_index) =>
                    {
                        TrackListView_OnItemEdit(TrackListView, _index);
                    }), trackIndex);
            }
            else
            {
                // Several selected tracks are edited together in one dialog instead of one by one.
                EditFileTagsDialog.UpdateMultipleTracks(AppInfo.MainWindow, ref selectedTracks, EditFileTagsDialog.EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS);
            }
        }

        //
        // Remaining UI event handlers
        //

        private void TrackListView_OnFileDrop(object sender, TrackListView.FileDropRoutedEventArgs e)
        {
            // Dropped files and folders follow the same path as the dialogs.
            StartAddFilesAndFoldersWorker(e.DroppedPaths);
        }

        //
        // Other methods
        //

        // the add file methods
        private void StartAddFilesAndFoldersWorker(IEnumerable<String> aPaths)
        {
            // wait until all background operations are finished
            while (m_startAddFilesAndFoldersWorker != null)
                Thread.Sleep(50);

            // create new background operation
            m_startAddFilesAndFoldersWorker = new BackgroundWorker();

            // specify the events, report attributes and launch the thread
            m_startAddFilesAndFoldersWorker.DoWork += new DoWorkEventHandler(m_startAddFilesAndFoldersWorker_DoWork);
            m_startAddFilesAndFoldersWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_startAddFilesAndFoldersWorker_RunWorkerCompleted);
            // Progress and cancellation are not used; closing is signalled through m_bIsClosing
            // instead.
            m_startAddFilesAndFoldersWorker.WorkerReportsProgress = false;
            m_startAddFilesAndFoldersWorker.WorkerSupportsCancellation = false;

            // show the progress bar (workers show it after each iteration, but here we don't have a loop)
            ShowAddFilesProgress(false);

            //  launch the thread...
            m_startAddFilesAndFoldersWorker.RunWorkerAsync(aPaths);
        }

        /// <summary>
        /// Runs on a worker thread. It turns each path into files grouped under a parent-folder key
        /// in pendingFolderFilesMap. The finally block always disposes the worker and clears the
        /// field, including on the early return for an empty or null argument.
        /// </summary>
        private void m_startAddFilesAndFoldersWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
            IEnumerable<String> paths = e.Argument as IEnumerable<String>;
            if (paths == null || paths.Count() < 1)
                return;

            // Both extension lists are built once per run and shared by every path.
            List<String> extensions = getAllowedFileExtensions();
            List<String> allowedPlayListExtensions = Utils.getSupportedPlaylistFileExtensions();

            log.Info("aPaths.Count(): " + paths.Count());
            foreach (String nativeDropPath in paths)
            {
                if (m_bIsClosing)
                    break;

                if (nativeDropPath != null && nativeDropPath.Length >= 1)
                {
                    log.Debug("Parse: " + nativeDropPath);
                    String parentFolderNativePath = nativeDropPath;

                    List<String> allowedFilePaths = new List<String>();
                    // Existing directories get a trailing backslash before conversion, and that
                    // string is also the map key for their files.
                    if (System.IO.Directory.Exists(parentFolderNativePath) && !parentFolderNativePath.EndsWith("\\"))
                    {
                        parentFolderNativePath += "\\";
                    }

                    Peru.Uri nativeDropUri = Utils.PeruUriFromString(parentFolderNativePath);
                    // Paths that produce an empty URI are skipped, with the URI disposed first.
                    if (nativeDropUri.IsEmpty)
                    {
                        nativeDropUri.Dispose();
                        continue;
                    }

                    // drop is a folder?
                    if (nativeDropUri.IsFolder)
                    {
                        // load all files in this folder
                        var allFiles = this.GetAllFilesInNativePath(parentFolderNativePath, extensions, allowedPlayListExtensions);
                        log.Info("allFiles.Count(): " + allFiles.Count);
                        if (allFiles != null && allFiles.Count > 0)
                        {
                            foreach (var file in allFiles)
                            {
                                log.Debug("Add file: " + file);
                                allowedFilePaths.Add(file);
                            }
                        }

                    }
                    else if (nativeDropUri.HasFileExtension) // single file dropped
                    {
                        // A single file's key is its parent folder. Example: two files dropped
                        // from the same folder share one key and end up in one AddFiles call.
                        parentFolderNativePath = Pathes.UriToNativePath(nativeDropUri.ParentFolderURI);

                        // is the drop a file with an allowed extension?
                        String fileExtension = nativeDropUri.FileExtension.ToLower();
                        if (extensions.Contains(fileExtension))
                        {
                            log.Debug("Add single file: " + nativeDropPath);
                            allowedFilePaths.Add(nativeDropPath);
                        }
                        else if (allowedPlayListExtensions.Contains(fileExtension))
                        {
                            log.Debug("Add playlist file: " + nativeDropPath);
                            allowedFilePaths.Add(nativeDropPath);
                            replacePlaylistFilesInFileList(ref allowedFilePaths, extensions, allowedPlayListExtensions);
                        }
                        else if (_addAllFiles)
                        {
                            log.Debug("Add all files: " + nativeDropPath);
                            allowedFilePaths.Add(nativeDropPath);
                        }
                        else
                        {
                            log.Debug("Refuse file (invalid ext): " + nativeDropPath);
                        }
                    }
                    else
                    {
                        log.Debug("Refuse file (no ext): " + nativeDropUri.ToString());
                    }
                    nativeDropUri.Dispose();
                    nativeDropUri = null;

                    // Entries are only created for a non-empty key with at least one file; an
                    // existing key has the new files appended.
                    if (parentFolderNativePath != null && parentFolderNativePath.Length >= 1 && allowedFilePaths.Count >= 1)
                    {
                        if (pendingFolderFilesMap.ContainsKey(parentFolderNativePath))
                        {
                            pendingFolderFilesMap[parentFolderNativePath].AddRange(allowedFilePaths);
                        }
                        else
                        {
                            pendingFolderFilesMap[parentFolderNativePath] = allowedFilePaths;
                        }
                    }
                }
            }

            }
            finally
            {
            m_startAddFilesAndFoldersWorker.Dispose();
            m_startAddFilesAndFoldersWorker = null;
            }
        }

        private void m_startAddFilesAndFoldersWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // While closing, the progress window is closed without starting any AddFiles call.
            if (m_bIsClosing)
            {
                HideAddFilesProgress();
                return;
            }

            // tell the GC to release the unused memory. Otherwise we would have too much memory
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // An empty map means no usable file was found in any path, so the user is told and
            // nothing starts.
            if (pendingFolderFilesMap.Count < 1)
            {
                HideAddFilesProgress();

                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"), Ash_Lang2.Interop.Lang._("MusicStudio.Projects.SelectFilesPage.Message.NoTracks.Text", "The dropped paths does not contain any valid music files."), false);
                return;
            }

            // show the progress bar
            ShowAddFilesProgress();

            // The progress is closed at once if the first entry could not be started; otherwise
            // project_AddFilesFinished closes it after the last folder.
            if (startNextPendingAddFilesProcess() == false || addFileThreadsOpen <= 0)
            {
                HideAddFilesProgress();
            }
        }

        /// <summary>
        /// Hands the next queued folder to the project. It returns false when the map is empty or
        /// the entry has no path or files, and true once AddFiles was called.
        /// </summary>
        private Boolean startNextPendingAddFilesProcess()
        {
            if (pendingFolderFilesMap.Count <= 0)
                return false;

            String folderPath = null;
            List<String> pendingFiles = null;
            try
            {
                // Takes whichever entry First() returns; Dictionary gives no ordering promise, so
                // folders may not be added in drop order.
                KeyValuePair<String, List<String>> kvp = pendingFolderFilesMap.First();
                folderPath = kvp.Key;
                pendingFiles = kvp.Value;
            }
            catch (Exception)
            {
                folderPath = null;
                pendingFiles = null;
            }
            if (folderPath == null || folderPath.Length < 1 || pendingFiles == null || pendingFiles.Count < 1)
                return false;

            // Removed before AddFiles so a finished event arriving for it cannot start the same
            // folder twice.
            pendingFolderFilesMap.Remove(folderPath);

            // Counted before the call so the decrement in project_AddFilesFinished always has a
            // matching increment.
            ++addFileThreadsOpen;

            // add files in background thread
            (AppInfo.Project as IMusicTracks).AddFiles(folderPath, pendingFiles.ToArray());
            return true;
        }

        private void ExtendedSettingsButton_Click(Object sender, EventArgs e)
        {
            // Same availability check that hid the button in the constructor.
            IExtendedProjectSettings extProj = AppInfo.GetProjectAs<IExtendedProjectSettings>();
            if (extProj == null || !extProj.HasExtendedSettings)
                return;
            extProj.ShowExtendedSettingsDialog();
        }

        /// <summary>
        /// Opens a modal-looking progress window and disables wizard navigation, help and home
        /// until HideAddFilesProgress. A second call replaces the window but blurs the background
        /// only once, matching the single RevertBackground in HideAddFilesProgress.
        /// </summary>
        private void ShowAddFilesProgress(bool bAbortable = true)
        {
            bool bShowBlurBg = true;
            if (m_progressWindow != null)
            {
                // hide the window but dont release the blur over background
                bShowBlurBg = false;
                m_progressWindow.HideWindow();
            }

            m_progressWindow = new ProgressWindow(AppInfo.MainWindow);

            AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
            AppInfo.MainWindowTitleControl.IsHelpButtonEnabled = false;
            AppInfo.MainWindowTitleControl.IsHomeButtonEnabled = false;

            // Playback is stopped before files are added.
            player.ReleasePlayer();

            m_progressWindow.IsIndeterminate = true;
            // Only the abortable window wires the abort button; the non-abortable one shows
            // preparation text and no hover effect.
            if (bAbortable)
            {
                // we can abort the add file progress: set text and enable button
                m_progressWindow.Text = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.SelectFilesPage.Test.AddingFiles", "Adding Files...");
                m_progressWindow.AbortClick += new EventHandler(progressWindow_abortClick);
            }
            else
            {
                m_progressWindow.Text = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.SelectFilesPage.Test.PrepareFileList", "Preparing file list...");
                m_progressWindow.HasHoverEffect = false;
            }
            m_progressWindow.CenterOnParent(AppInfo.MainWindow);
            m_progressWindow.ShowWindow();
            if (bShowBlurBg)
                AppInfo.MainWindow.BlurBackground();
        }

        /// <summary>
        /// Marks the run as aborted and asks the project to cancel. project_AddFilesFinished then
        /// skips the queued folders and resets the flag.
        /// </summary>
        private void progressWindow_abortClick(object sender, EventArgs e)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                m_bIsAborted = true;
                project.CancelAddFilesProgress();
            }
        }

        private void HideAddFilesProgress()
        {
            // Does nothing when no window is shown, so repeated calls after the first have no
            // effect.
            if (m_progressWindow == null)
                return;

            m_progressWindow.HideWindow();
            AppInfo.MainWindow.RevertBackground();

            AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;
            AppInfo.MainWindowTitleControl.IsHelpButtonEnabled = true;
            AppInfo.MainWindowTitleControl.IsHomeButtonEnabled = true;

            // Clearing the field lets CanLeavePage allow navigation again.
            m_progressWindow = null;

            // The main window regains focus and activation after the progress window closes.
            if (!AppInfo.MainWindow.IsFocused && AppInfo.MainWindow.Focusable)
                AppInfo.MainWindow.Focus();
            if (!AppInfo.MainWindow.IsActive)
                AppInfo.MainWindow.Activate();
        }


        private void TrackListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // open add files dialog by clicking onto the track list if it's empty
            if (!TrackListView.HasItems)
            {
                // Clicking an empty list opens the Add Files dialog; marking the event handled
                // stops the list from processing the click further.
                e.Handled = true;
                AddFilesButton_Click(null, null);
            }
        }

        /// <summary>
        /// Replaces each playlist path in the list, in place, with its entries whose extension is
        /// allowed (a null allowedExtensions accepts every entry with an extension). Example:
        /// [a.mp3, list.m3u, b.mp3] with the playlist holding x.mp3, y.wav and z.mp3, where only
        /// .mp3 is allowed, becomes [a.mp3, x.mp3, z.mp3, b.mp3].
        /// </summary>
        void replacePlaylistFilesInFileList(ref List<String> files, List<String> allowedExtensions, List<String> allowedPlayListExtensions)
        {
            if (allowedPlayListExtensions != null && allowedPlayListExtensions.Count > 0)
            {
                // loop through the gathered files
                for (int i = 0; i < files.Count; ++i)
                {
                    String path = files[i];
                    if (path != null && path.Length >= 1)
                    {
                        // check if we found a playlist file
                        String extension = Utils.getFileExtensionFromFilePath(path);
                        if (extension != null && extension.Length >= 1 && allowedPlayListExtensions.Contains(extension.ToLower()))
                        {
                            // replace the playlist file with the actual contained audio files
                            files.RemoveAt(i);
                            log.Debug("Replace playlist file: " + path);
                            List<String> playlistFilePaths = Utils.getPlaylistPathsForFile(path);
                            // Inserting in reverse at the same index keeps the playlist order. i
                            // is stepped back afterwards, so the loop looks at index i again: the
                            // first inserted track, or the next path when none was accepted.
                            for (int j = playlistFilePaths.Count - 1; j >= 0; --j)
                            {
                                // check the containing file extension if it is allowed to add to project
                                String playlistPath = playlistFilePaths[j];
                                String playlistPathExt = Utils.getFileExtensionFromFilePath(playlistPath);
                                if (playlistPathExt != null && playlistPathExt.Length >= 1)
                                {
                                    // Entries without an extension are dropped silently; others
                                    // must match the allowed list after lowercasing.
                                    if ( allowedExtensions == null || allowedExtensions.Contains(playlistPathExt.ToLower()) )
                                    {
                                        // add file to list
                                        log.Debug("Add playlist file: " + playlistPath);
                                        files.Insert(i, playlistPath);
                                    }
                                    else
                                    {
                                        log.Debug("Refuse playlist file: " + playlistPath);
                                    }
                                }
                            }
                            // Example from above: i goes from 1 back to 0, and the loop's
                            // increment makes it revisit index 1, now x.mp3.
                            --i;
                        }
                    }
                }
            }
        }


    }
}
