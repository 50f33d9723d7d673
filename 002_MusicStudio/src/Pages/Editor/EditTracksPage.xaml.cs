/*
 * Hosts an audio track editor page that loads media files into a multi-row editor, edits
 * selections, plays them back and saves or reopens project files as XML. Files from the open
 * dialog or from a drop go through loadTrack to a background worker, which decodes them one by one
 * and reports progress through worker_loadItemsBackgroundProgress; the completion handler then
 * places the tracks, creates an undo point and refreshes the page. Project files follow a parallel
 * path that reloads only the waveform amplitudes of saved tracks. After most edits
 * updateEditTracksPageMenuItemDataContext recomputes the button flags and rebuilds the player's
 * audio source. The page hooks main-window key and closing events in OnEnter and OnEntered, and
 * removes them in OnLeave, which also writes the track XML into the current project when moving
 * forward.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Media;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Ash_Lang2.Interop;
using MusicStudio.Interop.Classes;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using Track = MusicStudio.Classes.Editor.Track;
using Range = MusicStudio.Classes.Editor.Range;
using MusicStudio.Classes.Projects;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Pages.Editor.Dialogs;
using Peru;

namespace MusicStudio.Pages.Editor
{
    /// <summary>
    /// Interaktionslogik für EditTracksPage.xaml
    /// </summary>
    public partial class EditTracksPage : WizardPage
    {
        #region Members
        /// <summary>
        /// Set when the main window tries to close while a load is running; each completion handler
        /// then calls Application.Current.Shutdown, so the postponed close happens once the worker
        /// has finished.
        /// </summary>
        bool shutDown = false;
        /// <summary>
        /// A single static logger shared by every instance of the page.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Binding source shared by the edit buttons and the cursor text box; its flags are
        /// recomputed in updateEditTracksPageMenuItemDataContext.
        /// </summary>
        private EditTracksPageMenuItemDataContext m_menuItemDataContext;
        /// <summary>
        /// Assigned when a file or project load starts and set back to null by the matching
        /// completion handler; MainWindow_Closing treats null as "no load running".
        /// </summary>
        private AshBackgroundWorker m_loadItemsBackgroundWorker;
        /// <summary>
        /// Abort flag, set by the progress window's abort click or by a postponed close. The worker
        /// polls it before and after each file, and the progress callback returns its negation.
        /// showProgress resets it at the start of each load.
        /// </summary>
        private bool m_bAborted;
        /// <summary>
        /// Project path opened once on the first OnEntered and then cleared, so returning to the
        /// page does not reload it.
        /// </summary>
        private string m_sAutoOpenPrj;
        /// <summary>
        /// Kept in a field so that OnEnter and OnLeave add and remove the same delegate instance.
        /// </summary>
        private MainWindow.OnKeyClickedHandler m_OnKeyClickedHandler = null;
        /// <summary>
        /// Chooses the layout: NormalEditorMode gives the full multi-row editor, and every other
        /// value gives the single-row video-extraction layout.
        /// </summary>
        private DialogModeEnum m_dialogMode = DialogModeEnum.Undefined;
        /// <summary>
        /// Created once in the constructor, attached in OnEntered and detached in OnLeave.
        /// </summary>
        private CancelEventHandler mainWindowClosing;
        /// <summary>
        /// The progress window currently shown, or null when none is shown; showProgress replaces
        /// it and hideProgress clears it.
        /// </summary>
        private MusicStudio.Dialogs.ProgressWindow m_progressWindow;
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public EditTracksPage(DialogModeEnum dialogMode, String sAutoLoadProjectFile)
        {
            // Must run first, because every named control used below is created here.
            InitializeComponent();
            this.HelpTopic = Constants.HelpTopic_EditTracksPage;

            // Only NormalEditorMode gets the editing title; Undefined and Video2AudioMode both get
            // the video-extraction title.
            if (dialogMode == DialogModeEnum.NormalEditorMode)
            {
                this.PageTitle = Lang._("MusicStudio.Editor.EditTracksPage.Title.EditFiles", "Edit your audio files");
            }
            else
            {
                this.PageTitle = Lang._("MusicStudio.Editor.EditTracksPage.Title.Video2Music", "Extract audio from your video files");
            }

            // The handlers are built once here so the later subscribe and unsubscribe calls refer
            // to identical delegates.
            this.mainWindowClosing = new CancelEventHandler(this.MainWindow_Closing);
            
            this.m_OnKeyClickedHandler = new MainWindow.OnKeyClickedHandler(MainWindow_OnKeyClicked);
            this.m_dialogMode = dialogMode;
            this.m_menuItemDataContext = new EditTracksPageMenuItemDataContext();
            this.m_menuItemDataContext.IsSelectionRangeEnabled = false;
            // The cursor text box and the edit buttons below share one data context, so a single
            // refresh updates all of them.
            this.SetCursorText.DataContext = this.m_menuItemDataContext;
            
            // Dropped files are inserted at the editor's current timestamp; see TracksEditor_Drop.
            this.TracksEditor.AllowDrop = true;
            this.TracksEditor.Drop += TracksEditor_Drop;

            this.UndoButton.DataContext = this.m_menuItemDataContext;
            this.RedoButton.DataContext = this.m_menuItemDataContext;
            this.CopyButton.DataContext = this.m_menuItemDataContext;
            this.CutButton.DataContext = this.m_menuItemDataContext;
            this.PasteButton.DataContext = this.m_menuItemDataContext;
            this.PerformFadeInOutButton.DataContext = this.m_menuItemDataContext;
            this.ReplaceWithSilenceButton.DataContext = this.m_menuItemDataContext;
            this.ChangeVolumeButton.DataContext = this.m_menuItemDataContext;
            this.DeleteButton.DataContext = this.m_menuItemDataContext;

            // The description box starts faded out; updateVideo2MusicDescriptionLabel fades it in
            // only in video mode while the track list is empty.
            this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);

            // The player starts with no source; the refresh at the end of the constructor builds
            // the first one from the empty track list.
            this.Player.AudioSource = null;
            this.Player.DoAllowTracklistNavigation = false;
            this.Player.SetTitleAndAlbumVisibility(false);
            this.Player.SetTitleAndAlbum(null, null);
            // Position updates move the editor's playback marker and stop playback at the
            // selection end; the play click sets the start offset to the selection start.
            this.Player.PlayerPosition += this.Player_PlayerPosition;
            this.Player.PlayButtonClick += this.Player_PlayButtonClick;

            // Only selection-range changes trigger a refresh; see TracksEditor_PropertyChanged.
            this.TracksEditor.PropertyChanged += TracksEditor_PropertyChanged;
            this.TracksEditor.OnlySingleRow = false;

            // The video layout is limited to one row and hides the project and insert buttons; the
            // description box becomes a clickable prompt that opens the file dialog.
            if (this.m_dialogMode != DialogModeEnum.NormalEditorMode)
            {
                this.TracksEditor.OnlySingleRow = true;
                this.OpenProjectButton.Visibility = System.Windows.Visibility.Collapsed;
                this.SaveProjectButton.Visibility = System.Windows.Visibility.Collapsed;
                this.InsertFileButton.Visibility = System.Windows.Visibility.Collapsed;
                this.Video2MusicPanel.Visibility = this.Visibility = this.Visibility;
                this.DescriptionBox.Cursor = Cursors.Hand;
                this.DescriptionBox.MouseDown += DescriptionBox_MouseDown;

                // The list is still empty at this point, so in this layout the prompt fades in.
                this.updateVideo2MusicDescriptionLabel();
            }
            else
            {
                this.Video2MusicPanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Loading is deferred until OnEntered, when the page is shown and the closing handler
            // is attached.
            this.m_sAutoOpenPrj = sAutoLoadProjectFile;

            // This first refresh also assigns the player an audio source built from the empty
            // track list.
            this.updateEditTracksPageMenuItemDataContext();
        }

        ~EditTracksPage()
        {
        }
        #endregion

        #region Dropping files
        /// <summary>
        /// Accepts only file-drop payloads and marks the event handled. Every dropped path is
        /// logged and queued in drop order, then the whole list is loaded with no fades at the
        /// editor's current timestamp. openFile instead inserts at the selection start.
        /// </summary>
        void TracksEditor_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                e.Handled = true;

                string[] filePaths = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
                // GetData returns null through the cast when the payload is not a string array; an
                // empty drop also loads nothing.
                if (filePaths == null || filePaths.Length == 0) {
                    return;
                }

                String parentPath = String.Empty;
                List<string> uris = new List<string>();

                foreach (var path in filePaths)
                {
                    log.Info("CutRoomPage.openFile - Add to load: " + path);
                    uris.Add(path);

                    if (!String.IsNullOrWhiteSpace(parentPath))
                    {
                        continue;
                    }

                    Peru.Uri uri = Pathes.NativePathToUri(path);
                    if (uri.ParentFolderURI != null)
                    {
                        parentPath = uri.ParentFolderURI.ToString();
                    }
                }

                double fInsertPosition = this.TracksEditor.GetCurrentTimestamp();
                this.loadTrack(uris, fInsertPosition, 0, 0);
            }
        }
        #endregion

        /// <summary>
        /// Playback starts at the selection start, so with a point selection it begins at the
        /// cursor. The handler returns true in every case.
        /// </summary>
        private bool Player_PlayButtonClick(Player sender)
        {
            this.Player.PlayStartOffset = this.TracksEditor.SelectedRange.From;
            return true;
        }

        /// <summary>
        /// Only sets the flag; the worker notices it at its next check or through the progress
        /// callback's return value.
        /// </summary>
        private void m_progressWindow_AbortClick(object sender, EventArgs e)
        {
            this.m_bAborted = true;
        }

        #region MainWindow Events

        /// <summary>
        /// With no load running the close proceeds unchanged. Otherwise the close is cancelled, the
        /// shutdown and abort flags are raised, and the worker is asked to cancel; its completion
        /// handler then shuts the application down.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.m_loadItemsBackgroundWorker == null) {
                return;
            }

            e.Cancel = true;               
            shutDown = true;
            m_bAborted = true;
         
            if( this.m_loadItemsBackgroundWorker != null)
            {
               this.m_loadItemsBackgroundWorker.CancelAsync();
            }
        }
        #endregion

        
        /// <summary>
        /// Attached only in the video layout, where clicking the prompt opens the file dialog.
        /// </summary>
        private void DescriptionBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.openFile();
        }

        /// <summary>
        /// Localized prompt text, with English as the fallback.
        /// </summary>
        string Video2MusicOpenVideoText
        {
            get
            {
                return Lang._("MusicStudio.Pages.Editor.EditTracksPage.Video2MusicDescription", "Click here to open a video file");
            }
        }

        /// <summary>
        /// In video mode the prompt fades in when there are no tracks and out otherwise, and the
        /// text is reassigned each time. In normal mode the box is left untouched, so it stays
        /// faded out from the constructor.
        /// </summary>
        private void updateVideo2MusicDescriptionLabel()
        {
            if (m_dialogMode != DialogModeEnum.NormalEditorMode)
            {
                if (this.TracksEditor.TrackList.Count == 0)
                {
                    this.showToolTip(this.Video2MusicOpenVideoText, true);
                }
                else
                {
                    this.showToolTip(this.Video2MusicOpenVideoText, false);
                }
            }
        }

        /// <summary>
        /// Copies the player position to the editor's marker. Playback stops once the position
        /// reaches the selection end, but only when the selection has positive length. For example,
        /// with a selection from 2.0 to 5.0 a position of 5.0 stops playback; with a point
        /// selection at 3.0 to 3.0 the length is 0 and playback continues.
        /// </summary>
        private void Player_PlayerPosition(Player sender, double fCurrentPosition, double fDuration)
        {
            this.TracksEditor.PlayerMarker = fCurrentPosition;

            double fSelectionEndRange = this.TracksEditor.SelectedRange.To;
            bool bHasSelectionRange = (fSelectionEndRange - this.TracksEditor.SelectedRange.From) > 0 ? true : false;

            if (bHasSelectionRange)
            {
                if (fCurrentPosition >= fSelectionEndRange)
                {
                    this.Player.Stop();
                }
            }
         }

        /// <summary>
        /// Serializes the editor's TrackList to XML and wraps it in a new AudioSource. The player
        /// is stopped and given the new source inside AppInfo.PlayerLock, the same lock OnLeave
        /// takes when clearing the source. Because each refresh calls this method, any selection
        /// change or edit stops playback. The result is true in every case.
        /// </summary>
        private bool updateAudioSource()
        {
            ObservableCollection<Track> trackList = this.TracksEditor.TrackList;
            Range range = this.TracksEditor.SelectedRange;

            // A copy of the observable list is passed, so the writer works on a plain List
            // snapshot.
            String xml = TrackXmlWriter.createXmlFromTracklist(new List<Track>(trackList));

            AudioSource audioSource = new AudioSource(xml, 44100, 2, 2);
            lock (AppInfo.PlayerLock)
            {
                this.Player.Stop();
                this.Player.AudioSource = audioSource;
            }

            return true;
        }
        
        /// <summary>
        /// Other editor property changes are ignored; selection changes drive the button flags and
        /// the audio rebuild.
        /// </summary>
        private void TracksEditor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(EditTracksEditor.SelectionRangePropertyName))
            {
                this.updateEditTracksPageMenuItemDataContext();
            }
        }

        /// <summary>
        /// Central refresh, called from the constructor, after loads, edits, undo and redo, and on
        /// selection changes. It derives the enable flags from the editor's undo, redo, paste and
        /// selection state, updates the cursor box and zoom buttons, and ends by rebuilding the
        /// player's source.
        /// </summary>
        private void updateEditTracksPageMenuItemDataContext()
        {
            this.updateVideo2MusicDescriptionLabel();

            bool bHasSelectedTrack = this.TracksEditor.SelectedTrack != null ? true : false;

            // Only Video2AudioMode with an empty list clears this flag; in the other modes it
            // stays true even without tracks.
            bool bHasTracksPresent = true;
            if (m_dialogMode == DialogModeEnum.Video2AudioMode)
            {
                if (this.TracksEditor.TrackList.Count == 0)
                {
                    bHasTracksPresent = false;
                }
            }

            // assume that one row is selected when a exactly one track is found => only possible in Video2Audio mode
            if (m_dialogMode == DialogModeEnum.Video2AudioMode)
            {
                // The single row holds the tracks, so any track counts as selected here and the
                // editor's SelectedTrack is not consulted.
                bHasSelectedTrack = this.TracksEditor.TrackList.Count > 0 ? true : false;
            }
            
            this.m_menuItemDataContext.IsRedoEnabled            = this.TracksEditor.CanDoRedo && bHasTracksPresent;
            this.m_menuItemDataContext.IsUndoEnabled            = this.TracksEditor.CanDoUndo && bHasTracksPresent;
            // Range editing requires a non-point range, tracks present, a selected track and
            // exactly one selected row. For example, a selection from 1.0 to 4.0 on one row with a
            // track selected gives true; the same range over two rows gives false.
            this.m_menuItemDataContext.IsSelectionRangeEnabled  = !this.TracksEditor.SelectedRange.IsPoint && bHasTracksPresent && bHasSelectedTrack && (this.TracksEditor.SelectedRows.Count == 1);
            // The cut and copy handlers return early while this flag is set, which also blocks the
            // X and C shortcuts for point selections.
            this.m_menuItemDataContext.IsSinglePointRangeEnabled = this.TracksEditor.SelectedRange.IsPoint && bHasTracksPresent;
            this.m_menuItemDataContext.IsPasteEnabled           = this.TracksEditor.CanPaste && bHasTracksPresent;

            // The cursor text box mirrors the selection start.
            this.m_menuItemDataContext.CursorTimestamp = TracksEditor.SelectedRange.From;

            // set cursor timestamp enabled
            bool bHasTrackAvailable = TracksEditor.TrackList.Count > 0;
            // Cursor entry and zoom are enabled whenever the list has at least one track,
            // regardless of mode.
            this.SetCursorText.IsEnabled = bHasTrackAvailable;

            bool onlyTrackAvailable = TracksEditor.TrackList.Count > 0;
            this.ZoomInButton.IsEnabled = onlyTrackAvailable;
            this.ZoomOutButton.IsEnabled = onlyTrackAvailable;

            // Placed last, so every refresh ends by stopping the player and swapping in a source
            // built from the current tracks.
            this.updateAudioSource();
        }

        /// <summary>
        /// Does nothing when no window is shown. Otherwise it hides the window, removes the
        /// background blur, re-enables wizard navigation and the help and home buttons, and clears
        /// the field so a later showProgress blurs again.
        /// </summary>
        private void hideProgress()
        {
            if (m_progressWindow == null) {
                return;
            }

            this.m_progressWindow.HideWindow();
            AppInfo.MainWindow.RevertBackground();
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;
            AppInfo.MainWindowTitleControl.IsHelpButtonEnabled = true;
            AppInfo.MainWindowTitleControl.IsHomeButtonEnabled = true;
            m_progressWindow = null;
        }
        /// <summary>
        /// Opens a new progress window for each load and disables wizard navigation and the help
        /// and home buttons until hideProgress runs. If a window is already shown, it is hidden and
        /// replaced without blurring again, because the background is still blurred.
        /// </summary>
        private void showProgress()
        {
            bool bBlur = true;
            if (m_progressWindow != null) {
                bBlur = false;
                m_progressWindow.HideWindow();
            }
            this.m_progressWindow = new MusicStudio.Dialogs.ProgressWindow(AppInfo.MainWindow);                    
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
            AppInfo.MainWindowTitleControl.IsHelpButtonEnabled = false;
            AppInfo.MainWindowTitleControl.IsHomeButtonEnabled = false;
               
            // A determinate bar, driven by worker_loadItemsBackgroundProgress.
            this.m_progressWindow.IsIndeterminate = false;
            this.m_progressWindow.Text = Lang._("MusicStudio.Pages.Editor.ProgressWindow.Abortlabel", "Click here to abort");
            this.m_progressWindow.AbortClick += m_progressWindow_AbortClick;

            this.m_progressWindow.CenterOnParent(AppInfo.MainWindow);
            this.m_progressWindow.ShowWindow();
            // Blurring only on the first window keeps a single blur, which one RevertBackground
            // call in hideProgress undoes.
            if (bBlur)
            {
                AppInfo.MainWindow.BlurBackground();
            }
            // Reset here, so an abort from an earlier load does not cancel this one.
            this.m_bAborted = false;
        }

        /// <summary>
        /// Shows progress and starts a new worker for the given paths, replacing any earlier value
        /// in the worker field. Insert position and fade durations are packed into the input
        /// object, and the worker copies them into its result.
        /// </summary>
        private void loadTrack(List<string> tracks, double fInsertPosition, double fFadeInDuration, double fFadeOutDuration)
        {
            this.showProgress();

            this.m_loadItemsBackgroundWorker = new AshBackgroundWorker();
            // Cancellation must be supported because MainWindow_Closing calls CancelAsync.
            this.m_loadItemsBackgroundWorker.WorkerSupportsCancellation = true;
            this.m_loadItemsBackgroundWorker.DoWork += worker_loadItemsBackground;
            this.m_loadItemsBackgroundWorker.RunWorkerCompleted += worker_loadItemsBackgroundCompleted;

            LoadItemsBackgroundWorkerInput input = new LoadItemsBackgroundWorkerInput();
            input.InputUris = tracks;
            input.InsertPosition = fInsertPosition;
            input.FadeInDuration = fFadeInDuration;
            input.FadeOutDuration = fFadeOutDuration;

            this.m_loadItemsBackgroundWorker.RunWorkerAsync(input);
        }

        /// <summary>
        /// Runs when file decoding ends, whether it completed or was cancelled. On completion it
        /// reports failed files, places the decoded tracks, clears the project's close flag when
        /// tracks exist, zooms on the first load, creates an undo point and refreshes. Progress is
        /// hidden and the worker field cleared in both cases.
        /// </summary>
        void worker_loadItemsBackgroundCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // Carries out a close that MainWindow_Closing postponed.
            if (shutDown) {
                Application.Current.Shutdown();
            }

            log.Info("worker_loadItemsBackgroundCompleted");
            // For RunWorkerCompletedEventArgs, reading Result throws when Cancelled is true. On
            // cancel, any tracks decoded so far are discarded.
            if (!e.Cancelled)
            {
                LoadItemsBackgroundWorkerResult result = (LoadItemsBackgroundWorkerResult)e.Result;
                // Lists failed files by name. Six names at most are appended; the counter starts
                // at 5, and after the sixth name it drops below 0 and ends the loop. When that
                // happens, "..." and the last failed name are added. With 8 failures the message
                // shows names 1 to 6, "..." and name 8.
                if (result.ErrorUris != null && result.ErrorUris.Count > 0)
                {
                    String strFiles = String.Empty;
                    bool bShortList = false;

                    int maxTrackShow = 5;
                    foreach (String uri in result.ErrorUris)
                    {
                        Peru.Uri peruUri = MusicStudio.Classes.Utils.PeruUriFromString(uri);
                        String filename = Util.GetFilenameFromUriWithoutQuotes(peruUri);
                        // Each Uri object is disposed as soon as its file name has been read.
                        peruUri.Dispose();

                        if (strFiles != String.Empty)
                        {
                            strFiles += "\n";
                        }

                        strFiles += filename;
                        
                        maxTrackShow--;
                        if (maxTrackShow < 0)
                        {
                            bShortList = true;
                            break;
                        }
                    }

                    if (bShortList)
                    {
                        String uri = result.ErrorUris[result.ErrorUris.Count-1];
                        Peru.Uri peruUri = MusicStudio.Classes.Utils.PeruUriFromString(uri);
                        String filename = Util.GetFilenameFromUriWithoutQuotes(peruUri);
                        peruUri.Dispose();
                        
                        strFiles += "\n";
                        strFiles += "...\n";
                        strFiles += filename;
                    }

                    String caption = Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Caption", "Could not open files");
                    // The %FILES% placeholder in the localized text is replaced with the assembled
                    // name list.
                    String text = Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Message", "Error loading:\n%FILES%\nEither the files are unsupported or corrupted or your system is missing required codecs.").Replace("%FILES%", strFiles);

                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, text, false);
                }

                // Make first row selected if no track in tracklist before opening files
                bool makeTracklistSelectedRange = this.TracksEditor.TrackList.Count == 0;

                // Every track from one load gets the same start: InsertPosition, or 0 in
                // single-row mode. How overlapping starts are laid out is left to
                // TrackManager.AddTrack.
                for (int i = 0; i < result.Tracks.Count; i++ ) {
                    Track track = result.Tracks[i];

                    double newTrackStart = result.InsertPosition;
                    if( this.TracksEditor.OnlySingleRow == true )
                    {
                        newTrackStart = 0;
                    }
                    track.TrackStart = newTrackStart;
                    
                    // Without three-track support, silence is inserted into the selected track
                    // over the new track's span, widened by 0.01 on each side. For example, a
                    // track starting at 10.0 with duration 30.0 gets silence from 9.99 with length
                    // 30.02, which ends at 40.01.
                    if (!AppInfo.Features.EditThreeTrackSupport)
                    {
                        Track selectedTrack = this.TracksEditor.SelectedTrack;
                        this.TracksEditor.TrackManager.InsertSilence(selectedTrack, track.TrackStart - 0.01, track.Duration + 0.02);
                    }

                    this.TracksEditor.TrackManager.AddTrack(track);
                }

                {

                    // Once the manager holds at least one track, the project's
                    // CloseAppWithoutMessage flag is cleared; nothing here sets it back to true.
                    IProject project = AppInfo.GetProjectAs<IProject>();

                    if (project != null)
                    {
                        if (this.TracksEditor.TrackManager.TrackCount() > 0)
                        {
                            if (project.CloseAppWithoutMessage == true)
                            {
                                project.CloseAppWithoutMessage = false;
                            }
                        }
                    }

                    // The view is zoomed to fit only when the list was empty before this load.
                    if (makeTracklistSelectedRange)
                    {
                        this.TracksEditor.ZoomAll();
                    }

                    // A single undo point follows all insertions, so undo reverts the whole load
                    // in one step.
                    this.TracksEditor.CreateUndoPoint();
                    this.updateEditTracksPageMenuItemDataContext();
                }
            }

            // Clearing the field tells MainWindow_Closing that no load is running any more.
            this.hideProgress();
            this.m_loadItemsBackgroundWorker = null;
        }
        
        /// <summary>
        /// Progress callback for TrackUtils.createTrackFromUri, used by both the file and the
        /// project workers. The bar update is queued with BeginInvoke, so the worker does not wait
        /// for the UI. The progress value is scaled to the bar's Maximum: with a Maximum of 100, a
        /// progress of 0.25 sets 25. The callback returns false once the abort flag is set.
        /// </summary>
        public bool worker_loadItemsBackgroundProgress(Peru.Uri uri, double fProgress)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                  this.m_progressWindow.Progress = this.m_progressWindow.Maximum * fProgress;
            }));

            return !this.m_bAborted;
        }

        /// <summary>
        /// Carries decoded tracks, failed paths and the insert position from the worker back to the
        /// completion handler; the fade values are copied through from the input.
        /// </summary>
        class LoadItemsBackgroundWorkerResult
        {
            public List<String> ErrorUris { get; set; }
            public List<Track> Tracks { get; set; }
            public double InsertPosition { get; set; }
            public double FadeInDuration { get; set; }
            public double FadeOutDuration { get; set; }
        }

        /// <summary>
        /// Arguments for one file load, built in loadTrack.
        /// </summary>
        class LoadItemsBackgroundWorkerInput
        {
            public List<String> InputUris { get; set; }
            public double InsertPosition { get; set; }
            public double FadeOutDuration { get; set; }
            public double FadeInDuration { get; set; }
        }

        /// <summary>
        /// Decodes the input paths one after another. The cancel and abort flags are checked before
        /// and after each decode; when either is set, the worker marks itself cancelled and stops.
        /// A null track puts the path on the error list instead of the track list. The result is
        /// assigned even on cancel, but the completion handler does not read it then.
        /// </summary>
        private void worker_loadItemsBackground(object sender, DoWorkEventArgs doWorkEvent)
        {
            AshBackgroundWorker worker = (AshBackgroundWorker)sender;
            LoadItemsBackgroundWorkerInput arg = (LoadItemsBackgroundWorkerInput)doWorkEvent.Argument;

            List<String> unsupportedFiles = new List<String>();
            List<Track> tracks = new List<Track>();

            LoadItemsBackgroundWorkerResult result = new LoadItemsBackgroundWorkerResult();
            result.InsertPosition = arg.InsertPosition;
            result.FadeInDuration = arg.FadeInDuration;
            result.FadeOutDuration = arg.FadeOutDuration;
            result.ErrorUris = unsupportedFiles;
            result.Tracks = tracks;

            foreach (String uri in arg.InputUris)
            {
                if (worker.CancellationPending || this.m_bAborted)
                {
                    doWorkEvent.Cancel = true;
                    break;
                }


                Peru.Uri peruUri = Utils.PeruUriFromString(uri);
                // The Uri object is released right after decoding; the returned Track does not
                // depend on it here.
                Track track = TrackUtils.createTrackFromUri(peruUri, true, worker_loadItemsBackgroundProgress);
                peruUri.Dispose();
                // Checked again because an abort most likely arrives during a long decode; without
                // this check a track decoded after the abort would still be added.
                if (worker.CancellationPending || this.m_bAborted)
                {
                    doWorkEvent.Cancel = true;
                    break;
                }

                if (track != null)
                {
                    result.Tracks.Add(track);
                }
                else
                {
                    result.ErrorUris.Add(uri);
                }
            }

            doWorkEvent.Result = result;
        }
        #region Edit Menu Events
        #region Edit Bar
        /// <summary>
        /// With a real range, the selection is deleted across the selected rows and the tracks in
        /// it; with a point selection, the whole selected track is deleted. An undo point is
        /// created only when the manager reports success. Afterwards the selected track is cleared
        /// and the range collapsed to its start. The Delete key calls this with null event args.
        /// </summary>
        private void editDelete_Click(object sender, RoutedEventArgs e)
        {
            bool bSuccess = false;

            if (!this.TracksEditor.SelectedRange.IsPoint)
            {
                bSuccess = this.TracksEditor.TrackManager.DeleteSelection(this.TracksEditor.TracksInSelection, this.TracksEditor.SelectedRange, this.TracksEditor.SelectedRows);
            }
            else
            {
                bSuccess = this.TracksEditor.TrackManager.DeleteTrack(this.TracksEditor.SelectedTrack);
            }

            if (bSuccess)
            {
                this.TracksEditor.CreateUndoPoint();
            }

            this.updateEditTracksPageMenuItemDataContext();
            this.TracksEditor.SelectedTrack = null;
            this.TracksEditor.SelectedRange.To = this.TracksEditor.SelectedRange.From;
        }

        /// <summary>
        /// The flag is checked here because the V shortcut reaches this handler even while the
        /// paste button is disabled. An undo point and refresh follow only when Paste reports
        /// success.
        /// </summary>
        private void editPaste_Click(object sender, RoutedEventArgs e)
        {
            if (!m_menuItemDataContext.IsPasteEnabled)
            {
                return;
            }

            // In single-row mode the target is the track under the cursor rather than a clicked
            // selection.
            if (this.TracksEditor.OnlySingleRow)
            {
                // set selectedTrack to "Track on cursor position"
                Track track = TracksEditor.FindTrackOnSelectionPosition();
                TracksEditor.SelectedTrack = track;
            }

            if (this.TracksEditor.Paste())
            {
                this.TracksEditor.CreateUndoPoint();
                this.updateEditTracksPageMenuItemDataContext();
            }
        }

        /// <summary>
        /// Refused for point selections, which also covers the X shortcut. Otherwise the cut is
        /// followed by an undo point and a refresh.
        /// </summary>
        private void editCut_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_menuItemDataContext.IsSinglePointRangeEnabled)
            {
                return;
            }

            this.TracksEditor.Cut();
            this.TracksEditor.CreateUndoPoint();
            this.updateEditTracksPageMenuItemDataContext();
        }

        /// <summary>
        /// Guarded like cut. The refresh afterwards recomputes IsPasteEnabled from the editor's
        /// CanPaste.
        /// </summary>
        private void editCopy_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_menuItemDataContext.IsSinglePointRangeEnabled)
            {
                return;
            }

            this.TracksEditor.Copy();
            this.TracksEditor.CreateUndoPoint();
            this.updateEditTracksPageMenuItemDataContext();
        }

        /// <summary>
        /// After undo the selected track is cleared, and the flags are recomputed from the new undo
        /// and redo state. Redo below works the same way.
        /// </summary>
        private void editUndo_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.Undo();
            this.TracksEditor.SelectedTrack = null;
            this.updateEditTracksPageMenuItemDataContext();
        }

        private void zoomOut_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.ZoomOut();
        }
        private void zoomIn_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.ZoomIn();
        }

        private void editRedo_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.Redo();
            this.TracksEditor.SelectedTrack = null;
            this.updateEditTracksPageMenuItemDataContext();
        }
        #endregion

        #region Action Bar
        /// <summary>
        /// Asks for fade-in and fade-out factors, both preset to 50, and applies them to the
        /// selected range of the target track, passing each factor divided by 100. An undo point
        /// and refresh follow only when the dialog is confirmed.
        /// </summary>
        private void actionPerformFadeInOut_Click(object sender, RoutedEventArgs e)
        {
            FadeInOutFactorDialog dlg = new FadeInOutFactorDialog();
            dlg.FadeInFactor = 50;
            dlg.FadeOutFactor = 50;
            if (dlg.HandleShowModal())
            {
                if (this.TracksEditor.OnlySingleRow)
                {
                    // set selectedTrack to "Track on cursor position"
                    Track track = TracksEditor.FindTrackOnSelectionPosition();
                    TracksEditor.SelectedTrack = track;
                }

                this.TracksEditor.TrackManager.FadeSelection(this.TracksEditor.SelectedTrack, this.TracksEditor.SelectedRange, dlg.FadeInFactor / 100, dlg.FadeOutFactor / 100 );

                this.TracksEditor.CreateUndoPoint();
                this.updateEditTracksPageMenuItemDataContext();
            }
        }

        /// <summary>
        /// A volume change is applied as a fade with the same factor at start and end, so the whole
        /// range is scaled evenly; the dialog starts at 100, and the factor is passed divided by
        /// 100.
        /// </summary>
        private void actionPerformChangeVolume_Click(object sender, RoutedEventArgs e)
        {
            ChangeVolumeDialog dlg = new ChangeVolumeDialog(100);
            dlg.VolumeFactor = 100;
            if (dlg.HandleShowModal())
            {
                if (this.TracksEditor.OnlySingleRow)
                {
                    // set selectedTrack to "Track on cursor position"
                    Track track = TracksEditor.FindTrackOnSelectionPosition();
                    TracksEditor.SelectedTrack = track;
                }

                this.TracksEditor.TrackManager.FadeSelection(this.TracksEditor.SelectedTrack, this.TracksEditor.SelectedRange, dlg.VolumeFactor / 100, dlg.VolumeFactor / 100);

                this.TracksEditor.CreateUndoPoint();
                this.updateEditTracksPageMenuItemDataContext();
            }
        }

        /// <summary>
        /// Runs without a dialog or a point-range check: the range from From to To on the target
        /// track is replaced with silence, then an undo point is created.
        /// </summary>
        private void actionReplaceWithSilence_Click(object sender, RoutedEventArgs e)
        {
            if (this.TracksEditor.OnlySingleRow)
            {
                // set selectedTrack to "Track on cursor position"
                Track track = TracksEditor.FindTrackOnSelectionPosition();
                TracksEditor.SelectedTrack = track;
            }

            Range range = this.TracksEditor.SelectedRange;
            this.TracksEditor.TrackManager.ReplaceWithSilence(this.TracksEditor.SelectedTrack, range.From, range.To);

            this.TracksEditor.CreateUndoPoint();
            this.updateEditTracksPageMenuItemDataContext();
        }
        #endregion

        /// <summary>
        /// Moves the cursor to the timestamp typed into the cursor box. A value up to the longest
        /// duration becomes a point range; a larger value puts the cursor at the end and writes
        /// that position back to the box. For example, with a maximum of 120.0, entering 30 selects
        /// 30 to 30, and entering 150 moves the cursor to the end.
        /// </summary>
        private void setViewLinePosition()
        {
            double maxDuration = TracksEditor.GetMaxDuration();
            if (m_menuItemDataContext.CursorTimestamp <= maxDuration)
            {
                Range range = new Range();
                range.From = m_menuItemDataContext.CursorTimestamp;
                range.To = m_menuItemDataContext.CursorTimestamp;
                this.TracksEditor.SelectedRange = range;
            }
            else
            {
                TracksEditor.SetCursorToEnd();
                m_menuItemDataContext.CursorTimestamp = TracksEditor.SelectedRange.From;
            }
        }

        #endregion

        /// <summary>
        /// Lets the user pick media, starting in the last folder used. The parent folder of the
        /// first chosen file is stored for next time, and the files are inserted at the selection
        /// start. In a video project, the first file's name without its extension becomes the
        /// default output name. Returns true whenever the dialog was confirmed, although the load
        /// itself runs asynchronously and may still fail.
        /// </summary>
        private bool openFile()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            // The stored location is a URI string and is converted back to a native path for the
            // dialog.
            String storedLocation = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, String.Empty);
            if (!String.IsNullOrWhiteSpace(storedLocation))
            {
                Peru.Uri uri = new Peru.Uri(storedLocation);
                openFileDialog1.InitialDirectory = Pathes.UriToNativePath(uri);
            }

            bool didLoad = false;

            openFileDialog1.FilterIndex = 0;

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String parentPath = String.Empty;
                List<string> uris = new List<string>();

                foreach (var path in openFileDialog1.FileNames)
                {
                    log.Info("EditTracksPage.openFile - Add to load: " + path);
                    uris.Add(path);

                    if (String.IsNullOrWhiteSpace(parentPath))
                    {
                        Peru.Uri uri = Pathes.NativePathToUri(path);
                        if (uri.ParentFolderURI != null)
                        {
                            parentPath = uri.ParentFolderURI.ToString();
                        }
                    }
                }

                if (!String.IsNullOrWhiteSpace(parentPath))
                {
                    AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, parentPath);
                }

                // The insert position is the selection start; dropped files use the editor's
                // current timestamp instead.
                double fInsertPosition = this.TracksEditor.SelectedRange.From;
                this.loadTrack(uris, fInsertPosition, 0, 0);

                if (AppInfo.Project is Video2MusicProject && uris.Count > 0)
                {
                    // Set default
                    Peru.Uri peruUri = MusicStudio.Classes.Utils.PeruUriFromString(uris[0]);
                    string filename = Util.GetFilenameFromUriWithoutQuotes(peruUri);
                    filename = filename.Replace(peruUri.FileExtension, "");
                    peruUri.Dispose();

                    (AppInfo.Project as Video2MusicProject).Filename = filename;
                }

                didLoad = true;
            }

            // The WinForms dialog holds native resources, so it is disposed on both paths.
            openFileDialog1.Dispose();
            openFileDialog1 = null;
            return didLoad;
        }

        private void actionInsertFile_Click(object sender, RoutedEventArgs e)
        {
            this.openFile();
        }

        /// <summary>
        /// Serializes the whole track manager, all rows, before asking for a path. The chosen
        /// folder is remembered even if writing fails. FileMode.Create truncates an existing file.
        /// Write errors are logged and reported in a message box.
        /// </summary>
        private void projectSave_Click(object sender, RoutedEventArgs e)
        {
            String xml = TrackXmlWriter.createXmlFromTrackManager(this.TracksEditor.TrackManager);

            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();

            String storedLocation = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_SaveProjectPath, String.Empty);
            if (!String.IsNullOrWhiteSpace(storedLocation))
            {
                Peru.Uri uri = new Peru.Uri(storedLocation);
                saveFileDialog1.InitialDirectory = Pathes.UriToNativePath(uri);
            }

            saveFileDialog1.DefaultExt = ".amsproj";
            saveFileDialog1.Filter = "MusicStudio Projectfile (.amsproj)|*.amsproj";
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String filename = saveFileDialog1.FileName;

                Peru.Uri uri = Pathes.NativePathToUri(filename);
                if (uri.ParentFolderURI != null)
                {
                    AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_SaveProjectPath, uri.ParentFolderURI.ToString());
                }

                try
                {
                    using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
                    {
                        using (StreamWriter writer = new StreamWriter(fs, Encoding.UTF8))
                        {
                            writer.Write(xml);
                        }
                    }
                }
                catch (Exception e2)
                {
                    log.Exception(e2);
                    String caption = Lang._("MusicStudio.EditTracksPage.CouldNotSaveProject.Caption", "An error occured during saving");
                    String text    = Lang._("MusicStudio.EditTracksPage.CouldNotSaveProject.Message", "Your project could not be saved.");

                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, text, false);
                }
            }
        }

        /// <summary>
        /// Starts in the same remembered folder as saving. The rows are cleared before the file is
        /// read, so a failed load leaves the editor empty.
        /// </summary>
        private void projectLoad_Click(object sender, RoutedEventArgs e) 
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            String storedLocation = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_SaveProjectPath, String.Empty);
            if (!String.IsNullOrWhiteSpace(storedLocation))
            {
                Peru.Uri uri = new Peru.Uri(storedLocation);
                openFileDialog1.InitialDirectory = Pathes.UriToNativePath(uri);
            }

            openFileDialog1.DefaultExt = ".amsproj";
            openFileDialog1.Filter = "MusicStudio Projectfile (.amsproj)|*.amsproj";
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String filename = openFileDialog1.FileName;
                this.TracksEditor.TrackManager.ClearRows();
                this.loadProjectFile(filename);
            }

            openFileDialog1.Dispose();
            openFileDialog1 = null;
        }

        /// <summary>
        /// Remembers the folder, reads the file as UTF-8 and parses it into rows of tracks. It then
        /// starts a worker that restores waveform data. An exception, an empty file or a null parse
        /// result shows the load-failed message. Once the worker has started, the load counts as
        /// successful here.
        /// </summary>
        private void loadProjectFile(String sFilePath) 
        {
            String xml = String.Empty;
            log.Info("EditTracksPage.loadProjectFile - " + sFilePath);

            Peru.Uri uri = Pathes.NativePathToUri(sFilePath);
            if (uri.ParentFolderURI != null)
            {
                AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_SaveProjectPath, uri.ParentFolderURI.ToString());
            }

            bool bHasLoaded = false;
            try
            {
                using (FileStream fs = new FileStream(sFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
                    {
                        xml = reader.ReadToEnd();
                    }
                }

                if (!String.IsNullOrEmpty(xml))
                {
                    // The outer collection holds rows; each inner collection holds the tracks of
                    // one row.
                    ObservableCollection<ObservableCollection<Track>> rowList = TrackXmlWriter.readTrackManagerFromXml(xml);
                    if (rowList != null)
                    {
                        this.showProgress();

                        this.m_loadItemsBackgroundWorker = new AshBackgroundWorker();
                        this.m_loadItemsBackgroundWorker.WorkerSupportsCancellation = true;
                        this.m_loadItemsBackgroundWorker.DoWork += m_loadItemsBackgroundWorker_DoWork;
                        this.m_loadItemsBackgroundWorker.RunWorkerCompleted += m_loadItemsBackgroundWorker_RunWorkerCompleted;

                        // The same worker field is used as for file loads, so MainWindow_Closing
                        // postpones a close during project loads too.
                        this.m_loadItemsBackgroundWorker.RunWorkerAsync(rowList);

                        bHasLoaded = true;
                    }
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }

            if (!bHasLoaded)
            {
                String caption = Lang._("MusicStudio.EditTracksPage.CouldNotLoadProject.Caption", "An error occured during loading");
                String text    = Lang._("MusicStudio.EditTracksPage.CouldNotLoadProject.Message", "Your project could not be loaded.");

                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, text, false);
            }
        }

        /// <summary>
        /// Applies a loaded project. The undo stack is cleared so undo cannot return to the
        /// previous content. The saved rows are then loaded, and a new undo point is created as the
        /// base state. A redraw of the editor is queued through the dispatcher.
        /// </summary>
        void m_loadItemsBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (shutDown) {
                Application.Current.Shutdown();
            }

            ObservableCollection<ObservableCollection<Track>> list = (ObservableCollection<ObservableCollection<Track>>)e.Result;
            if (list != null)
            {
                // Because a project is opened, delete all UndoPoints
                this.TracksEditor.ClearUndoStack();

                this.TracksEditor.TrackManager.LoadManagerRowListFromSavedProject(list);
                this.TracksEditor.CreateUndoPoint();
                this.updateEditTracksPageMenuItemDataContext();

                this.hideProgress();
            }
            else
            {
                log.Warning("EditTracksPage.m_loadItemsBackgroundWorker_RunWorkerCompleted: tracklist = null");
            }

            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.TracksEditor.InvalidateVisual();
            }));

            this.m_loadItemsBackgroundWorker = null;
        }

        /// <summary>
        /// Decodes each saved track's source again only to copy its Amplitudes onto the saved
        /// track; start times and other saved properties are kept. A decode that fails leaves the
        /// track as parsed. Abort is seen only through the progress callback's return value, since
        /// no flag is polled between tracks.
        /// </summary>
        void m_loadItemsBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ObservableCollection<ObservableCollection<Track>> list = (e.Argument as ObservableCollection<ObservableCollection<Track>>);
            if (list != null)
            {
                int rowCount = list.Count;
                for (int i = 0; i < rowCount; i++)
                {
                    ObservableCollection<Track> row = list[i];
                    foreach (Track track in row)
                    {
                        if (track != null)
                        {
                            Track tmp = TrackUtils.createTrackFromUri(track.Uri, true, worker_loadItemsBackgroundProgress);
                            if (tmp != null)
                            {
                                track.Amplitudes = tmp.Amplitudes;
                            }
                        }
                    }
                }

                // The result stays null when the argument is not a row list, and the completion
                // handler then only logs a warning.
                e.Result = list;
            }
            else
            {
                log.Warning("EditTracksPage.m_loadItemsBackgroundWorker_DoWork: tracklist = null");
            }
        }
        #region ShortcutKeys

        /// <summary>
        /// Maps main-window commands by name to the page's handlers, passing null event args. Names
        /// not listed are ignored.
        /// </summary>
        private void MainWindow_OnKeyClicked(object sender, RoutedCommand command)
        {
            string keyName = command.Name;

            switch (keyName)
            {
                case "Delete": editDelete_Click(sender, null); break;

                case "Home": this.TracksEditor.SetCursorToHome(); break;
                case "End" : this.TracksEditor.SetCursorToEnd();  break;
                case "Enter":
                    {
                        // Focus moves off the cursor box first, so a lost-focus binding can write
                        // the typed text into CursorTimestamp before setViewLinePosition reads it;
                        // focus then returns to the box.
                        this.InsertFileButton.Focus();
                        this.setViewLinePosition();
                        this.SetCursorText.Focus();
                        break;
                    }

                case "Z": editUndo_Click(sender, null); break;
                case "Y": editRedo_Click(sender, null); break;
                case "C": editCopy_Click(sender, null); break;
                case "V": editPaste_Click(sender, null); break;
                case "X": editCut_Click(sender, null); break;
            }
        }
        #endregion
        /// <summary>
        /// Moving forward requires at least one track in the list; moving back is allowed whenever
        /// the base page allows it.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }

            if (nextPage)
            {
                if (this.TracksEditor.TrackList.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Subscribes to main-window key commands while the page is active; OnLeave removes the
        /// same delegate.
        /// </summary>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            if (this.m_OnKeyClickedHandler != null)
            {
                AppInfo.MainWindow.OnKeyClicked += this.m_OnKeyClickedHandler;
            }
        }

        /// <summary>
        /// Attaches the closing handler, updates the video prompt and opens the auto-load project
        /// once; clearing the path keeps it from loading again on later visits.
        /// </summary>
        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);
            AppInfo.MainWindow.MainWindowClosing += this.mainWindowClosing;

            this.updateVideo2MusicDescriptionLabel();

            if (this.m_sAutoOpenPrj != null && m_sAutoOpenPrj.Length > 0)
            {
                this.loadProjectFile(this.m_sAutoOpenPrj);
                this.m_sAutoOpenPrj = null;
            }
        }

        /// <summary>
        /// Releases the player and clears its source under AppInfo.PlayerLock, then detaches both
        /// main-window handlers. When moving forward, the manager's XML is stored on the project
        /// type that matches the mode; in Undefined mode nothing is stored.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            this.Player.ReleasePlayer();
            lock (AppInfo.PlayerLock)
            {
                this.Player.AudioSource = null;
            }

            if (this.m_OnKeyClickedHandler != null)
            {
                AppInfo.MainWindow.OnKeyClicked -= this.m_OnKeyClickedHandler;
            }

            AppInfo.MainWindow.MainWindowClosing -= this.mainWindowClosing;

            if (nextPage)
            {
                String xml       = TrackXmlWriter.createXmlFromTrackManager(TracksEditor.TrackManager);
                if (m_dialogMode == DialogModeEnum.NormalEditorMode)
                {
                    (AppInfo.Project as EditTracksProject).TrackXml = xml;
                }
                else if (m_dialogMode == DialogModeEnum.Video2AudioMode)
                {
                    (AppInfo.Project as Video2MusicProject).TrackXml = xml;
                }
            }
        }

        /// <summary>
        /// Fades the description box in or out with the storyboard resources; the label text is set
        /// in both cases.
        /// </summary>
        private void showToolTip(String text, bool bShow)
        {
            if (bShow)
            {
                this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
            }
            else
            {
                this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);
            }

            this.DescriptionBoxLabel.Content = text;
        }

        /// <summary>
        /// Undefined is the field's default before the constructor sets it, and the page treats it
        /// like the video layout.
        /// </summary>
        public enum DialogModeEnum
        {
            Undefined,
            NormalEditorMode,
            Video2AudioMode
        }

        /// <summary>
        /// Each setter raises PropertyChanged with the property's name even when the value has not
        /// changed, so bound controls update on every refresh.
        /// </summary>
        class EditTracksPageMenuItemDataContext : MusicStudio.Classes.BaseBindingItem
        {
            private double m_fCursorTimestamp;
            private bool m_bSelectionRangeEnabled;
            private bool m_bSinglePointRangeEnabled;

            private bool m_bUndoEnabled;
            private bool m_bRedoEnabled;
            private bool m_bPasteEnabled;
    
            public bool IsSelectionRangeEnabled
            {
                get
                {
                    return m_bSelectionRangeEnabled; 
                }
                set 
                {
                    m_bSelectionRangeEnabled = value;
                    OnPropertyChanged("IsSelectionRangeEnabled");
                }
            }

            public double CursorTimestamp
            {
                get
                {
                    return m_fCursorTimestamp; 
                }
                set 
                {
                    m_fCursorTimestamp = value;
                    OnPropertyChanged("CursorTimestamp");
                }
            }

            public bool IsSinglePointRangeEnabled
            {
                get
                {
                    return m_bSinglePointRangeEnabled; 
                }
                set 
                {
                    m_bSinglePointRangeEnabled = value;
                    OnPropertyChanged("IsSinglePointRangeEnabled");
                }
            }

            public bool IsPasteEnabled
            {
                get
                {
                    return m_bPasteEnabled; 
                }
                set 
                {
                    m_bPasteEnabled = value;
                    OnPropertyChanged("IsPasteEnabled");
                }
            }

            public bool IsUndoEnabled
            {
                get
                {
                    return m_bUndoEnabled; 
                }
                set 
                {
                    m_bUndoEnabled = value;
                    OnPropertyChanged("IsUndoEnabled");
                }
            }

            public bool IsRedoEnabled
            {
                get
                {
                    return m_bRedoEnabled; 
                }
                set 
                {
                    m_bRedoEnabled = value;
                    OnPropertyChanged("IsRedoEnabled");
                }
            }
        }
    }
}
