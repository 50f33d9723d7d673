/*
 * Loads an audio file into a single-row track editor, lets the user place cut markers by clicking,
 * by key or by an automatic level-based search, and on moving forward splits the track at the
 * sorted markers and stores the resulting track XML and source URI in the project. Files load on a
 * background worker while a progress window blocks wizard navigation; the completion handler
 * replaces the editor content, keeps a pristine clone in m_SourceTrackList, optionally runs
 * auto-cut and records an undo point. Every edit ends in updateCutRoomEditorPageDataContext, which
 * refreshes button states, undo/redo flags and the cursor text and rebuilds the player's audio
 * source. OnEnter/OnLeave add and remove window-level key and closing handlers, and going back
 * restores the unsplit source tracks and the saved markers.
 */
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Peru;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace MusicStudio.Pages.Editor
{
    public partial class CutRoomEditorPage : WizardPage
    {
        /// <summary>
        /// Binding source shared by the undo/redo buttons, the volume slider, the part-length text
        /// and the cursor text; each setter raises PropertyChanged with the property's own name on
        /// every assignment, even when the value is unchanged.
        /// </summary>
        class CutRoomEditorPageDataContext : BaseBindingItem
        {
            private double m_fCursorTimestamp;
            private double m_fCutVolumeLevel;
            private double m_fCutMinLengthOfPart;
            private bool m_bUndoEnabled = false;
            private bool m_bRedoEnabled = false;
            
            public double CursorTimestamp
            {
                get { return m_fCursorTimestamp; }
                set
                {
                    m_fCursorTimestamp = value;
                    OnPropertyChanged("CursorTimestamp");
                }
            }

            public double CutVolumeLevel
            {
                get { return m_fCutVolumeLevel; }
                set
                {
                    m_fCutVolumeLevel = value;
                    OnPropertyChanged("CutVolumeLevel");
                }
            }

            public double CutMinLengthOfPart
            {
                get { return m_fCutMinLengthOfPart; }
                set
                {
                    m_fCutMinLengthOfPart = value;
                    OnPropertyChanged("CutMinLengthOfPart");
                }
            }

            public bool IsUndoEnabled
            {
                get { return m_bUndoEnabled; }
                set
                {
                    m_bUndoEnabled = value;
                    OnPropertyChanged("IsUndoEnabled");
                }
            }

            public bool IsRedoEnabled
            {
                get { return m_bRedoEnabled; }
                set
                {
                    m_bRedoEnabled = value;
                    OnPropertyChanged("IsRedoEnabled");
                }
            }
        }

        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Result handed from the worker thread back to the completion handler: tracks that loaded,
        /// URIs that produced no track, and the insert and fade values copied through from the
        /// input.
        /// </summary>
        private class LoadItemsBackgroundWorkerResult
        {
            public List<string> ErrorUris { get; set; }

            public List<Track> Tracks { get; set; }

            public double InsertPosition { get; set; }
            public double FadeInDuration { get; set; }
            public double FadeOutDuration { get; set; }
        }

        /// <summary>
        /// Argument passed to RunWorkerAsync; the worker reads it from e.Argument on its own
        /// thread.
        /// </summary>
        private class LoadItemsBackgroundWorkerInput
        {
            public List<string> InputUris { get; set; }
            public double InsertPosition { get; set; }
            public double FadeOutDuration { get; set; }
            public double FadeInDuration { get; set; }
        }

        /// <summary>
        /// Non-null only while a load is running; showProgress replaces it and hideProgress clears
        /// it.
        /// </summary>
        private MusicStudio.Dialogs.ProgressWindow m_progressWindow = null;

        /// <summary>
        /// m_bAborted is raised by the progress window's abort click or by a window close during a
        /// load and is polled by the worker; m_bShutDown is raised only by the close path and makes
        /// the completion handler shut the application down.
        /// </summary>
        bool m_bAborted = false;
        bool m_bShutDown = false;

        /// <summary>
        /// Non-null means a load is in progress; MainWindow_Closing uses this to cancel the close,
        /// and the completion handler resets it to null.
        /// </summary>
        private AshBackgroundWorker m_loadItemsBackgroundWorker = null;

        /// <summary>
        /// Delegates are created once and kept so that OnEnter/OnEntered and OnLeave add and remove
        /// the same handler instances.
        /// </summary>
        private System.ComponentModel.CancelEventHandler mainWindowClosing;
        private MainWindow.OnKeyClickedHandler m_OnKeyClickedHandler;

        private CutRoomEditorPageDataContext m_pCutRoomDataContext = null;
        /// <summary>
        /// Untouched clones of the loaded tracks, used by OnEnter to rebuild the editor after
        /// returning from the next page and by OnLeave for the project's source URI.
        /// </summary>
        private List<MusicStudio.Classes.Editor.Track> m_SourceTrackList;
        /// <summary>
        /// Copy of the sorted markers taken in OnLeave, put back into the editor by OnEnter.
        /// </summary>
        private List<double> m_CutMarkerList;

        /// <summary>
        /// Mirrors the CutButton toggle; while true, a point click in the editor places a cut
        /// marker.
        /// </summary>
        private bool m_AutoSplitIsChecked;

        public CutRoomEditorPage()
        {
            // The player starts with no source and no track navigation; the real source is built
            // by updateAudioSource once tracks exist.
            InitializeComponent();

            this.HelpTopic = Constants.HelpTopic_CutRoomEditorPage;
            this.PageTitle = Lang._("MusicStudio.Editor.CutRoomEditorPage.Title", "Split your audio file");

            this.TracksEditor.AllowDrop = true;
            this.TracksEditor.Drop += new DragEventHandler(TracksEditor_Drop);

            this.Player.AudioSource = null;
            this.Player.SetTitleAndAlbumVisibility(false);
            this.Player.DoAllowTracklistNavigation = false;
            this.Player.SetTitleAndAlbum(null, null);

            this.Player.PlayerPosition += new MusicStudio.Controls.Player.PlayerPositionHandler(Player_PlayerPosition);
            this.Player.PlayButtonClick += new MusicStudio.Controls.Player.PlayerButtonClickHandler(Player_PlayButtonClick);
            this.TracksEditor.PropertyChanged += new PropertyChangedEventHandler(TracksEditor_PropertyChanged);
            this.TracksEditor.OnlySingleRow = true;
            this.m_SourceTrackList = new List<MusicStudio.Classes.Editor.Track>();
            this.m_CutMarkerList = new List<double>();

            this.m_AutoSplitIsChecked = false;
            this.CutButton.IsChecked = this.m_AutoSplitIsChecked;


            this.m_OnKeyClickedHandler = new MainWindow.OnKeyClickedHandler(MainWindow_OnKeyClicked);
            this.mainWindowClosing = new CancelEventHandler(this.MainWindow_Closing);

            this.m_pCutRoomDataContext = new CutRoomEditorPageDataContext();
            this.UndoButton.DataContext = this.m_pCutRoomDataContext;
            this.RedoButton.DataContext = this.m_pCutRoomDataContext;
            this.CutVolLevelSlider.DataContext = this.m_pCutRoomDataContext;
            this.CutPartLengthText.DataContext = this.m_pCutRoomDataContext;
            this.SetCursorText.DataContext = this.m_pCutRoomDataContext;

            // Stored auto-cut settings fall back to 1.0 for the volume level and 30.0 for the
            // minimum part length when nothing has been saved yet.
            this.m_pCutRoomDataContext.CutVolumeLevel = AppInfo.ValueStore.LoadDouble(Constants.Registry_CutRoom_AutoCutVolLevel, 1.0);
            this.m_pCutRoomDataContext.CutMinLengthOfPart = AppInfo.ValueStore.LoadDouble(Constants.Registry_CutRoom_AutoCutLength, 30.0);

            this.TracksEditor.MouseLeftButtonUp += new MouseButtonEventHandler(TracksEditor_MouseLeftButtonUp);
            this.AutoCutCheckBox.IsChecked = AppInfo.ValueStore.LoadBool(Constants.Registry_Audio_Splitter_AutoCut, false);
            this.AutoCutCheckBox.Click += new RoutedEventHandler(AutoCutCheckBox_Click);

            // Runs once with an empty editor so that all editing buttons start disabled.
            this.updateCutRoomEditorPageDataContext();
        }

        /// <summary>
        /// Places a marker on a plain click only when the selection is a point, a track is loaded,
        /// no existing marker is being dragged and the cut toggle is on; each marker gets its own
        /// undo point.
        /// </summary>
        void TracksEditor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (!this.TracksEditor.SelectedRange.IsPoint)
            {
                return;
            }
            if (this.TracksEditor.TrackManager.TrackCount() == 0)
            {
                return;
            }

            if (this.TracksEditor.IsMoveCutMarker())
            {
                return;
            }
            if (this.m_AutoSplitIsChecked)
            {
                this.TracksEditor.CutMarker();
                this.TracksEditor.TrackManager.CreateUndoPointCut();
                this.updateCutRoomEditorPageDataContext();
            }
        }

        /// <summary>
        /// Same marker placement as the editor's button-up handler, but without the track-count and
        /// marker-drag checks.
        /// </summary>
        private void CutRoomEditorPage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!this.TracksEditor.SelectedRange.IsPoint)
            {
                return;
            }

            if (this.m_AutoSplitIsChecked)
            {
                this.TracksEditor.CutMarker();
                this.TracksEditor.TrackManager.CreateUndoPointCut();
                this.updateCutRoomEditorPageDataContext();
            }
        }

        /// <summary>
        /// Checking the box runs an automatic cut immediately with the current slider level;
        /// unchecking it leaves the existing markers in place.
        /// </summary>
        void AutoCutCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (this.AutoCutCheckBox.IsChecked.Value)
            {
                this.StartAutoCutMarker();
            }
        }

        /// <summary>
        /// Only the first dropped file is loaded: the loop ends after adding one name, so dropping
        /// three files loads just the first.
        /// </summary>
        void TracksEditor_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
                string[] filenames = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (filenames != null && filenames.Length > 0)
                {
                    string latestFolder = string.Empty;

                    List<string> names = new List<string>();
                    foreach (string filename in filenames)
                    {
                        log.Info("CutRoomPage.openFile - Add to load: " + filename);
                        names.Add(filename);

                        if (string.IsNullOrWhiteSpace(latestFolder))
                        {
                            Peru.Uri uri = Peru.Pathes.NativePathToUri(filename);
                            if (uri.ParentFolderURI != null)
                            {
                                latestFolder = uri.ParentFolderURI.ToString();
                            }
                        }
                        break;
                    }
                    this.loadTrack(names, 0, 0, 0);
                }
            }
        }

        ~CutRoomEditorPage()
        {
        }

        /// <summary>
        /// While a load is running the close is cancelled and the worker is asked to stop; the
        /// completion handler then sees m_bShutDown and shuts the application down once the worker
        /// has finished.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.m_loadItemsBackgroundWorker != null)
            {
                e.Cancel = true;

                this.m_bShutDown = true;
                this.m_bAborted = true;
                if (this.m_loadItemsBackgroundWorker != null)
                {
                    this.m_loadItemsBackgroundWorker.CancelAsync();
                }
                return;
            }
        }
                # region Player callbacks

        /// <summary>
        /// Playback always starts at the beginning of the current selection, or at the cursor when
        /// the selection is a point.
        /// </summary>
        private bool Player_PlayButtonClick(Player sender)
        {
            this.Player.PlayStartOffset = this.TracksEditor.SelectedRange.From;
            return true;
        }

        /// <summary>
        /// Keeps the editor's play marker in step with the player and stops at the selection end
        /// when a real range is selected; with From 10 and To 15 playback stops once the position
        /// reaches 15, while a point selection plays on.
        /// </summary>
        private void Player_PlayerPosition(Player sender, double fCurrentPosition, double fDuration)
        {
            this.TracksEditor.PlayerMarker = fCurrentPosition;
            double endOffset = this.TracksEditor.SelectedRange.To;
            bool hasCutting = (endOffset - this.TracksEditor.SelectedRange.From) > 0;
            if (hasCutting && fCurrentPosition >= endOffset)
            {
                this.Player.Stop();
            }
        }

        #endregion

        #region  Button handler

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            this.openFile();
        }

        /// <summary>
        /// m_AutoSplitIsChecked follows the toggle state. Turning the toggle on also drops a marker
        /// at the cursor at once; the X shortcut calls this with e == null and so places a marker
        /// whatever the toggle state.
        /// </summary>
        private void CutButton_Click(object sender, RoutedEventArgs e)
        {
            this.m_AutoSplitIsChecked = this.CutButton.IsChecked.Value;
            if (e == null || this.m_AutoSplitIsChecked)
            {
                log.Info("Action - setCutMark");
                this.TracksEditor.CutMarker();
                this.TracksEditor.TrackManager.CreateUndoPointCut();

                this.updateCutRoomEditorPageDataContext();
            }
        }

        /// <summary>
        /// With the auto-cut box unchecked the level passed on is -1.0 instead of the slider value;
        /// the minimum part length is always passed.
        /// </summary>
        private void AutoCutButton_Click(object sender, RoutedEventArgs e)
        {
            double fVolumeLevel = -1.0;
            if (this.AutoCutCheckBox.IsChecked.Value)
            {
                fVolumeLevel = this.m_pCutRoomDataContext.CutVolumeLevel;
            }

            this.TracksEditor.AutoCutMarker(fVolumeLevel, this.m_pCutRoomDataContext.CutMinLengthOfPart);
            this.TracksEditor.TrackManager.CreateUndoPointCut();
            this.updateCutRoomEditorPageDataContext();
        }

        /// <summary>
        /// Every slider change reruns the automatic cut with the new level and records another undo
        /// point.
        /// </summary>
        private void VolumeLevelValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.StartAutoCutMarker();
        }

        /// <summary>
        /// Unlike AutoCutButton_Click, this always passes the slider level, and it records an undo
        /// point and refreshes the page afterwards.
        /// </summary>
        private void StartAutoCutMarker()
        {
            this.TracksEditor.AutoCutMarker(this.m_pCutRoomDataContext.CutVolumeLevel, this.m_pCutRoomDataContext.CutMinLengthOfPart);
            this.TracksEditor.TrackManager.CreateUndoPointCut();
            this.updateCutRoomEditorPageDataContext();
        }

        /// <summary>
        /// Moves the cursor to the timestamp typed into SetCursorText. A value past the end is
        /// clamped: with a maximum duration of 120 and 150 typed, the cursor goes to the end and
        /// the text is rewritten with the actual end position.
        /// </summary>
        private void setViewLinePosition()
        {
            double maxDuration = this.TracksEditor.GetMaxDuration();
            if (this.m_pCutRoomDataContext.CursorTimestamp <= maxDuration)
            {
                MusicStudio.Classes.Editor.Range newRange = new Classes.Editor.Range();
                newRange.From = this.m_pCutRoomDataContext.CursorTimestamp;
                newRange.To = this.m_pCutRoomDataContext.CursorTimestamp;
                this.TracksEditor.SelectedRange = newRange;
            }
            else
            {
                this.TracksEditor.SetCursorToEnd();
                this.m_pCutRoomDataContext.CursorTimestamp = this.TracksEditor.SelectedRange.From;
            }
        }

        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.ZoomIn();
        }

        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.ZoomOut();
        }

        private void ZoomAllButton_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.ZoomAll();
        }

        /// <summary>
        /// Undo and redo clear the selected track before refreshing, so no selection refers to a
        /// track that the undo step replaced.
        /// </summary>
        private void editUndo_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.TrackManager.UndoCut();
            this.TracksEditor.SelectedTrack = null;
            this.updateCutRoomEditorPageDataContext();
        }

        private void editRedo_Click(object sender, RoutedEventArgs e)
        {
            this.TracksEditor.TrackManager.RedoCut();
            this.TracksEditor.SelectedTrack = null;
            this.updateCutRoomEditorPageDataContext();
        }

        /// <summary>
        /// Only selection-range changes refresh the page, which keeps the cursor text and the audio
        /// source in step with the cursor.
        /// </summary>
        private void TracksEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(EditTracksEditor.SelectionRangePropertyName))
            {
                this.updateCutRoomEditorPageDataContext();
            }
        }

        #endregion

        /// <summary>
        /// Central refresh after every edit. Editing controls are enabled only while the editor
        /// holds at least one track, the undo/redo flags come from the track manager, the cursor
        /// text shows the selection start, and the player gets a freshly built source.
        /// </summary>
        private void updateCutRoomEditorPageDataContext()
        {
            bool bEnableButtons = this.TracksEditor.TrackList.Count > 0;
            this.CutButton.IsEnabled = bEnableButtons;
            this.AutoCutButton.IsEnabled = bEnableButtons;
            this.ZoomInButton.IsEnabled = bEnableButtons;
            this.ZoomOutButton.IsEnabled = bEnableButtons;
            this.ZoomAllButton.IsEnabled = bEnableButtons;
            this.SetCursorText.IsEnabled = bEnableButtons;

            this.m_pCutRoomDataContext.IsRedoEnabled = this.TracksEditor.TrackManager.CanDoRedoCut;
            this.m_pCutRoomDataContext.IsUndoEnabled = this.TracksEditor.TrackManager.CanDoUndoCut;
            this.m_pCutRoomDataContext.CursorTimestamp = this.TracksEditor.SelectedRange.From;
            this.updateAudioSource();
        }

        #region File handling

        /// <summary>
        /// Shows the file dialog starting in the last stored folder, remembers the parent folder of
        /// the first chosen file for next time, and hands all chosen paths to loadTrack; returns
        /// false if the dialog was cancelled.
        /// </summary>
        private bool openFile()
        {
            System.Windows.Forms.OpenFileDialog dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            string lastFolder = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, string.Empty);
            if (!string.IsNullOrWhiteSpace(lastFolder))
            {
                dlgOpenFile.InitialDirectory = Pathes.UriToNativePath(new Peru.Uri(lastFolder));
            }

            bool result = false;
            dlgOpenFile.FilterIndex = 0;
            if (dlgOpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string latestFolder = string.Empty;
                List<string> uris = new List<string>();
                foreach (string filename in dlgOpenFile.FileNames)
                {
                    log.Info("CutRoomPage.openFile - Add to load: " + filename);
                    uris.Add(filename);
                    // Only the first file whose parent folder resolves sets latestFolder; later
                    // files do not change it.
                    if (string.IsNullOrWhiteSpace(latestFolder))
                    {
                        Peru.Uri uri = Pathes.NativePathToUri(filename);
                        if (uri.ParentFolderURI != null)
                        {
                            latestFolder = uri.ParentFolderURI.ToString();
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(latestFolder))
                {
                    AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, latestFolder);
                }
                this.loadTrack(uris, 0, 0, 0);
                result = true;
            }
            // The dialog is disposed on both the OK and the cancel paths.
            dlgOpenFile.Dispose();
            dlgOpenFile = null;

            return result;
        }

        /// <summary>
        /// showProgress must run before the worker starts because it resets m_bAborted, so an abort
        /// left over from an earlier load does not cancel this one.
        /// </summary>
        void loadTrack(List<string> tracks, double fInsertPosition, double fFadeInDuration, double fFadeOutDuration)
        {
            this.showProgress();

            this.m_loadItemsBackgroundWorker = new AshBackgroundWorker();
            this.m_loadItemsBackgroundWorker.WorkerSupportsCancellation = true;
            this.m_loadItemsBackgroundWorker.DoWork += new DoWorkEventHandler(worker_loadItemsBackground);
            this.m_loadItemsBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_loadItemsBackgroundCompleted);
            LoadItemsBackgroundWorkerInput input = new LoadItemsBackgroundWorkerInput();
            input.InputUris = tracks;
            input.InsertPosition = fInsertPosition;
            input.FadeInDuration = fFadeInDuration;
            input.FadeOutDuration = fFadeOutDuration;
            this.m_loadItemsBackgroundWorker.RunWorkerAsync(input);
        }

        /// <summary>
        /// Runs after the worker ends, whether cancelled or not; the progress window is always
        /// hidden and the worker reference cleared at the end, which lets a later window close
        /// proceed normally.
        /// </summary>
        private void worker_loadItemsBackgroundCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_bShutDown)
            {
                Application.Current.Shutdown();
            }

            log.Info("worker_loadItemsBackgroundCompleted");

            // A cancelled run leaves the editor and its markers exactly as they were.
            if (!e.Cancelled)
            {
                LoadItemsBackgroundWorkerResult result = (LoadItemsBackgroundWorkerResult)e.Result;

                // prepare output
                if (result.ErrorUris != null && result.ErrorUris.Count > 0)
                {
                    string filenameList = string.Empty;
                    bool isCutList = false;
                    // Error names are listed until the counter goes below zero, which happens
                    // after the sixth name; with ten failed files the message shows the first six,
                    // a line with "...", and then the tenth.
                    int nUrisToShow = 5;
                    foreach (string uri in result.ErrorUris)
                    {
                        Peru.Uri peruUri = Classes.Utils.PeruUriFromString(uri);
                        string filename = Common.Util.GetFilenameFromUriWithoutQuotes(peruUri);
                        peruUri.Dispose();

                        if (filenameList != string.Empty)
                        {
                            filenameList += "\n";
                        }
                        filenameList += filename;

                        nUrisToShow--;
                        if (nUrisToShow < 0)
                        {
                            isCutList = true;
                            break;
                        }
                    }

                    if (isCutList)
                    {
                        {
                            string lastUri = result.ErrorUris[result.ErrorUris.Count - 1];
                            Peru.Uri peruUri = Classes.Utils.PeruUriFromString(lastUri);
                            string filename = Common.Util.GetFilenameFromUriWithoutQuotes(peruUri);
                            peruUri.Dispose();

                            filenameList += "\n";
                            filenameList += "...\n";
                            filenameList += filename;
                        }
                    }

                    string caption = Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Caption", "Could not open files");
                    string message = Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Message", "Error loading:\n%FILES%\nEither the files are unsupported or corrupted or your system is missing required codecs.");
                    message = message.Replace("%FILES%", filenameList);
                    MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, message, false);
                }

                // An editor that was empty before the load gets an extra ZoomAll below.
                bool bWasEmpty = this.TracksEditor.TrackList.Count == 0;

                // Each pass clears the editor, its markers and rows and the source list before
                // adding the track, so after loading several files only the last one remains.
                for (int n = 0; n < result.Tracks.Count; ++n)
                {
                    this.TracksEditor.CutMarkers.Clear();
                    this.TracksEditor.TrackList.Clear();
                    this.TracksEditor.TrackManager.ClearRows();
                    this.m_SourceTrackList.Clear();

                    Track track = result.Tracks[n];
                    track.TrackStart = 0.0;

                    this.TracksEditor.TrackManager.AddTrack(track);
                    // A clone is kept before any cutting so that OnEnter can restore the unsplit
                    // track later.
                    this.m_SourceTrackList.Add((Track)track.Clone());
                    this.TracksEditor.ZoomAll();
                }

                // Once the editor holds a track, the project's CloseAppWithoutMessage flag is
                // cleared.
                IProject project = AppInfo.GetProjectAs<IProject>();
                if (project != null)
                {
                    if (this.TracksEditor.TrackManager.TrackCount() > 0 && project.CloseAppWithoutMessage)
                    {
                        project.CloseAppWithoutMessage = false;
                    }
                }


                if (bWasEmpty)
                {
                    this.TracksEditor.ZoomAll();
                }

                // A checked auto-cut box cuts the new track straight away with the stored level
                // and minimum part length.
                if (this.AutoCutCheckBox.IsChecked.Value)
                {
                    #region AutoCut

                    this.TracksEditor.AutoCutMarker(this.m_pCutRoomDataContext.CutVolumeLevel, this.m_pCutRoomDataContext.CutMinLengthOfPart);


                    #endregion

                }

                // The undo point is recorded after any automatic cut, so the first undo step
                // already contains those markers.
                this.TracksEditor.TrackManager.CreateUndoPointCut();

                this.updateCutRoomEditorPageDataContext();
            }

            this.hideProgress();
            this.m_loadItemsBackgroundWorker = null;
        }

        /// <summary>
        /// Progress callback invoked while a track is being created on the worker thread. The UI
        /// update is posted to the dispatcher; fProgress is scaled by the window's Maximum, so 0.25
        /// with a Maximum of 100 shows 25. It returns false once an abort has been requested.
        /// </summary>
        public bool worker_loadItemsBackgroundProgress(Peru.Uri uri, double fProgress)
        {
            this.Dispatcher.BeginInvoke(new Action(
                delegate
                {
                    this.m_progressWindow.Progress = this.m_progressWindow.Maximum * fProgress;
                })
            );

            return (this.m_bAborted == false);
        }

        /// <summary>
        /// Runs on the worker thread and only builds Track objects; the editor itself is changed
        /// later in the completion handler on the UI thread.
        /// </summary>
        private void worker_loadItemsBackground(object sender, DoWorkEventArgs e)
        {
            AshBackgroundWorker worker = sender as AshBackgroundWorker;
            LoadItemsBackgroundWorkerInput input = e.Argument as LoadItemsBackgroundWorkerInput;

            LoadItemsBackgroundWorkerResult result = new LoadItemsBackgroundWorkerResult();
            result.InsertPosition = input.InsertPosition;
            result.FadeInDuration = input.FadeInDuration;
            result.FadeOutDuration = input.FadeOutDuration;
            result.ErrorUris = new List<string>();
            result.Tracks = new List<Track>();

            foreach (string fullUri in input.InputUris)
            {
                // Cancellation is checked before and after each file, so an abort during a long
                // createTrackFromUri call still stops before that track is added.
                if (worker.CancellationPending || m_bAborted)
                {
                    e.Cancel = true;
                    break;
                }

                Peru.Uri uri = Classes.Utils.PeruUriFromString(fullUri);
                Track track = Classes.Editor.TrackUtils.createTrackFromUri(uri, true, worker_loadItemsBackgroundProgress);
                uri.Dispose();

                if (worker.CancellationPending || m_bAborted)
                {
                    e.Cancel = true;
                    break;
                }

                // A null track counts as a failure and its URI is reported in the error message.
                if (track != null)
                {
                    track.TrackStart = 0.0;
                    result.Tracks.Add(track);
                }
                else
                {
                    result.ErrorUris.Add(fullUri);
                }
            }

            e.Result = result;
        }

        #endregion

        /// <summary>
        /// Serialises the editor's current track list to XML and builds a new player source from it
        /// with the fixed arguments 44100, 2 and 2.
        /// </summary>
        private bool updateAudioSource()
        {
            ObservableCollection<Track> tracks = this.TracksEditor.TrackList;

            List<MusicStudio.Classes.Editor.Track> listOfTracks = new List<Classes.Editor.Track>(tracks);
            string xml = TrackXmlWriter.createXmlFromTracklist(listOfTracks);
            AudioSource audioSource = new AudioSource(xml, 44100, 2, 2);

            // The player is stopped and its source swapped under the shared player lock, so every
            // refresh also stops any running playback.
            lock (AppInfo.PlayerLock)
            {
                this.Player.Stop();
                this.Player.AudioSource = audioSource;
            }
            return true;
        }

        /// <summary>
        /// A window that is already showing is hidden and replaced; the background is blurred only
        /// when there was none, because it is blurred already otherwise.
        /// </summary>
        private void showProgress()
        {
            bool showBackground = true;
            if (this.m_progressWindow != null)
            {
                showBackground = false;
                this.m_progressWindow.HideWindow();
            }

            // Navigation, help and home stay disabled until hideProgress turns them back on.
            this.m_progressWindow = new ProgressWindow(AppInfo.MainWindow);

            AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
            AppInfo.MainWindowTitleControl.IsHelpButtonEnabled = false;
            AppInfo.MainWindowTitleControl.IsHomeButtonEnabled = false;

            // The selection is reset to an empty range before the load starts.
            this.TracksEditor.SelectedRange = new Classes.Editor.Range();
            this.m_progressWindow.IsIndeterminate = false;
            this.m_progressWindow.Text = Lang._("MusicStudio.Pages.Editor.ProgressWindow.Abortlabel", "Click here to abort");
            this.m_progressWindow.AbortClick += new EventHandler(m_progressWindow_AbortClick);
            this.m_progressWindow.CenterOnParent(AppInfo.MainWindow);
            this.m_progressWindow.ShowWindow();
            if (showBackground)
            {
                AppInfo.MainWindow.BlurBackground();
            }
            this.m_bAborted = false;
        }

        void m_progressWindow_AbortClick(object sender, EventArgs e)
        {
            this.m_bAborted = true;
        }

        /// <summary>
        /// Undoes showProgress: hides the window, restores the background and navigation, and does
        /// nothing if no window is showing.
        /// </summary>
        private void hideProgress()
        {
            if (this.m_progressWindow == null)
            {
                return;
            }

            this.m_progressWindow.HideWindow();
            AppInfo.MainWindow.RevertBackground();

            AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;
            AppInfo.MainWindowTitleControl.IsHelpButtonEnabled = true;
            AppInfo.MainWindowTitleControl.IsHomeButtonEnabled = true;

            this.m_progressWindow = null;
        }

        /// <summary>
        /// Keyboard shortcuts arrive through the main window, only while this page is entered.
        /// </summary>
        private void MainWindow_OnKeyClicked(object sender, RoutedCommand command)
        {
            string sCommand = command.Name;
            switch (sCommand)
            {
                case "Home":
                    {
                        this.TracksEditor.SetCursorToHome();
                        break;
                    }
                case "End":
                    {
                        this.TracksEditor.SetCursorToEnd();
                        break;
                    }
                // Focus leaves SetCursorText before the cursor is moved and comes back afterwards;
                // if that control updates its binding on lost focus, the typed value reaches
                // CursorTimestamp before setViewLinePosition reads it.
                case "Enter":
                    {
                        this.InsertFileButton.Focus();
                        this.setViewLinePosition();
                        this.SetCursorText.Focus();
                        break;
                    }
                // Undo, redo and cut pass a null event argument; for cut this places a marker even
                // when the toggle is off.
                case "Z":
                    {
                        this.editUndo_Click(sender, null);
                        break;
                    }
                case "Y":
                    {
                        this.editRedo_Click(sender, null);
                        break;
                    }
                case "X":
                    {
                        this.CutButton_Click(sender, null);
                        break;
                    }
            }
        }

        /// <summary>
        /// Moving forward needs at least one loaded track and at least one cut marker, each missing
        /// case showing its own message; moving back is allowed whenever the base page allows it.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage (nextPage))
            {
                return false;
            }
            
            if (nextPage)
            {

                if (this.TracksEditor.TrackManager.TrackCount() == 0)
                {
                    string caption = Lang._("MusicStudio.Messages.Information.Caption", "Information");
                    string message = Lang._("MusicStudio.CutRoomEditorPage.Message.NoTracks.Text", "Please add a file you want to split.");
                    MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, message, false);
                    return false;
                }

                if (this.TracksEditor.TrackManager.CutMarkers.Count == 0)
                {
                    string caption = Lang._("MusicStudio.Messages.Information.Caption", "Information");
                    string message = Lang._("MusicStudio.CutRoomEditorPage.Message.NoCuts.Text", "Please add at least one cut mark.");
                    MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, message, false);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The key handler is attached on entry and removed again in OnLeave.
        /// </summary>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            if (m_OnKeyClickedHandler != null)
            {
                AppInfo.MainWindow.OnKeyClicked += m_OnKeyClickedHandler;
            }

            // On returning from the next page, OnLeave has already run TrackSplitter on the
            // manager; rebuilding from clones of m_SourceTrackList gives the editor the loaded
            // tracks again, and the saved markers are put back on top.
            if (!nextPage)
            {
                if (this.m_SourceTrackList.Count > 0)
                {
                    this.TracksEditor.CutMarkers.Clear();
                    this.TracksEditor.TrackManager.ClearRows();
                    foreach (MusicStudio.Classes.Editor.Track track in this.m_SourceTrackList)
                    {
                        this.TracksEditor.TrackManager.AddTrack((MusicStudio.Classes.Editor.Track)track.Clone());
                    }
                    if (this.m_CutMarkerList.Count > 0)
                    {
                        this.TracksEditor.CutMarkers = new List<double>(this.m_CutMarkerList);
                    }
                    this.TracksEditor.ZoomAll();
                }
            }
        }

        /// <summary>
        /// The closing handler is attached only after entry and removed in OnLeave, so the
        /// load-in-progress check applies only while this page is shown.
        /// </summary>
        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);
            AppInfo.MainWindow.MainWindowClosing += this.mainWindowClosing;
        }

        /// <summary>
        /// Every exit releases the player and detaches both window handlers; only a forward move
        /// splits the tracks, writes the project and stores the settings.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            this.Player.ReleasePlayer();
            lock (AppInfo.PlayerLock)
            {
                this.Player.AudioSource = null;
            }

            AppInfo.MainWindow.OnKeyClicked -= m_OnKeyClickedHandler;
            AppInfo.MainWindow.MainWindowClosing -= this.mainWindowClosing;

            if (nextPage)
            {
                #region Save track list

                this.m_CutMarkerList.Clear();
                List<double> cutMarkerList = TracksEditor.CutMarkers;
                // The editor's marker list is sorted in place before it is passed to the splitter;
                // markers at 40, 10 and 25 are split as 10, 25, 40.
                cutMarkerList.Sort();
                this.TracksEditor.TrackManager.TrackSplitter(cutMarkerList);
                // A copy is kept, not the editor's list itself, so later changes in the editor do
                // not alter what OnEnter restores.
                this.m_CutMarkerList = new List<double>(cutMarkerList);
                // The XML list is built from the already split manager, so each part becomes its
                // own entry; the source URI stored next comes from the first unsplit source track.
                List<string> trackXmlList = TrackXmlWriter.createXmlListFromTrackManager(TracksEditor.TrackManager);
                 
                ((CutRoomProject)AppInfo.Project).TrackXmlList = trackXmlList;
                ((CutRoomProject)AppInfo.Project).SourceUri = this.m_SourceTrackList[0].Uri;

                #endregion

                #region Save settings

                // The auto-cut level, minimum part length and checkbox state are stored only on a
                // forward move and become the constructor's defaults next time.
                AppInfo.ValueStore.StoreDouble(Constants.Registry_CutRoom_AutoCutVolLevel, this.m_pCutRoomDataContext.CutVolumeLevel);
                AppInfo.ValueStore.StoreDouble(Constants.Registry_CutRoom_AutoCutLength, this.m_pCutRoomDataContext.CutMinLengthOfPart);
                AppInfo.ValueStore.StoreBool(Constants.Registry_Audio_Splitter_AutoCut, this.AutoCutCheckBox.IsChecked.Value);

                #endregion

                log.Info("Cut marks count: " + TracksEditor.CutMarkers.Count);
            }
        }
    }
}
