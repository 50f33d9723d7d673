/*
 * Runs the wizard step where the user records audio tracks, lists them, plays them back, edits
 * their tags and deletes them. The constructor builds the handlers once, OnEnter and OnEntered
 * attach them to the main window, the project and its audio input device, and OnLeave detaches
 * them again. A recording starts and stops through HandleRecordButtonClicked. Device events and
 * the error callback then restore the record button and the wizard navigation. doAbortRecording is
 * shared with the progress callback, and m_nIndex2PlayOnSelectionChanged is shared with the
 * selection handler, so that playback starts only once the list has caught up.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using EditFileTagsDialog = MusicStudio.Dialogs.EditFileTagsDialog;
using Peru;
using Ash_Lang2.Interop;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for RecordPage.xaml
    /// </summary>
    public partial class RecordPage : WizardPage
    {
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set when the user stops a running recording; AudioInDevice_RecordingProgress returns
        /// false while it is set.
        /// </summary>
        private bool doAbortRecording;
        private System.ComponentModel.CancelEventHandler mainWindowClosing;
        private Types.TrackLoaded projectTrackLoadedHandler = null;
        /// <summary>
        /// Index of a track that should start playing as soon as the list selection reaches it; -1
        /// means nothing is pending.
        /// </summary>
        private int m_nIndex2PlayOnSelectionChanged = -1;
        MainWindow.OnKeyClickedHandler m_OnKeyClickedHandler = null;
        /// <summary>
        /// When true, DeleteButton_Click removes the selected tracks without asking for
        /// confirmation; it is reset after every delete attempt.
        /// </summary>
        bool m_bDeleteWithoutMessage = false;


        public RecordPage()
        {
            InitializeComponent();
            this.PageTitle = Lang._("MusicStudio.Pages.RecordPage.Title", "Make your recordings");
            this.HelpTopic = Constants.HelpTopic_RecordPage;
            
            // Starts with the description box faded out; OnEnter fades it back in when the project
            // has no tracks.
            this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);    

            this.PageProperties.SetProject(AppInfo.Project);

            player.DoPlayCheckedTracksOnly = false;
            player.PlayerChangedProjectTrack += this.TrackListView.OnPlayerChangedTrack;

            IMusicTracks musicProject = AppInfo.GetProjectAs<IMusicTracks>();
            if (musicProject != null)
            {
                this.player.Project = musicProject;
                TrackListView.SelectionChanged += new SelectionChangedEventHandler(TrackListView_SelectionChanged);
                // The handler is created only when the project implements IMusicTracks and is kept
                // in a field, so OnEnter and OnLeave add and remove the same delegate instance.
                projectTrackLoadedHandler = new Types.TrackLoaded(project_TrackLoaded);
            }

            this.mainWindowClosing = new System.ComponentModel.CancelEventHandler(MainWindow_Closing);

            m_OnKeyClickedHandler = MainWindow_OnKeyClicked;
        }

        /// <summary>
        /// Attached in OnEntered and detached in OnLeave; it vetoes closing the main window while
        /// the selected device is recording and tells the user why.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (PageProperties.SelectedDevice != null && PageProperties.SelectedDevice.IsRecording)
            {
                e.Cancel = true;
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.RecordPage.Message.IsRecording.text", "You are currently recording. Please stop recording first."), false);
            }
        }

        /// <summary>
        /// Can be called off the UI thread, so the list update and the fade are queued on the
        /// dispatcher, and true is returned without waiting for them.
        /// </summary>
        private bool project_TrackLoaded(MusicTrack track)
        {
            this.Dispatcher.BeginInvoke(
                new Action<MusicTrack>((_track) =>
                {
                    this.PageProperties.AddTrack(_track);
                    this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);
                }),
                track
            );
            return true;
        }

        /// <summary>
        /// Keeps the player on the selected track. If PlayTrackClicked_CommandExecuted left a
        /// pending index and the new selection matches it, playback is queued and the pending index
        /// is cleared, so the track plays once.
        /// </summary>
        private void TrackListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = this.TrackListView.SelectedIndex;
            if (index >= 0 && (object)player != null)
            {
                player.SetProjectTrack(index);
                if (m_nIndex2PlayOnSelectionChanged >= 0 && index == m_nIndex2PlayOnSelectionChanged)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => player.Play()));
                    m_nIndex2PlayOnSelectionChanged = -1;
                }
            }
        }

        /// <summary>
        /// Only the "Delete" command is handled; it deletes the selected tracks without the
        /// confirmation box, and DeleteButton_Click resets the flag afterwards.
        /// </summary>
        private void MainWindow_OnKeyClicked(object sender, RoutedCommand command)
        {
            String sCmdName = command.Name;
            switch (sCmdName)
            {
                case "Delete":
                    m_bDeleteWithoutMessage = true;
                    DeleteButton_Click(sender, null);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Blocks leaving the page in either direction while the project's input device is
        /// recording; otherwise the base class decides.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            IAudioInDevice project = AppInfo.GetProjectAs<IAudioInDevice>();
            if (project != null && project.AudioInDevice != null && project.AudioInDevice.IsRecording)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.RecordPage.Message.IsRecording.text", "You are currently recording. Please stop recording first."), false);
                return false;
            }

            return base.CanLeavePage(nextPage);
        }

        /// <summary>
        /// Attaches the key, device and track-loaded handlers on every entry. The record button
        /// follows the device's CanRecord, and the description box is shown only when the project
        /// has no tracks yet.
        /// </summary>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            m_bDeleteWithoutMessage = false;

            if (m_OnKeyClickedHandler != null)
            {
                AppInfo.MainWindow.OnKeyClicked += m_OnKeyClickedHandler;
            }

            IAudioInDevice project = AppInfo.GetProjectAs<IAudioInDevice>();
            if (project != null && project.AudioInDevice != null)
            {
                project.AudioInDevice.RecordingProgress += new Types.ProgressHandler(AudioInDevice_RecordingProgress);
                project.AudioInDevice.RecordingStarted += new EventHandler(SelectedDevice_RecordingStarted);
                project.AudioInDevice.RecordingStopped += new EventHandler(SelectedDevice_RecordingStopped);

                // Disables recording on a device that reports it cannot record, and enables the
                // button again if an earlier visit had left it disabled.
                if (!project.AudioInDevice.CanRecord)
                {
                    this.RecordButton.IsEnabled = false;
                }
                else if (!this.RecordButton.IsEnabled)
                {
                    this.RecordButton.IsEnabled = true;
                }
            }

            IMusicTracks musicProject = AppInfo.GetProjectAs<IMusicTracks>();
            if (musicProject != null)
            {
                if (projectTrackLoadedHandler != null)
                {
                    musicProject.TrackLoaded += projectTrackLoadedHandler;
                }

                if (musicProject.Tracks.Count > 0)
                {
                    this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);
                }
                else
                {
                    this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
                }
            }
            this.PageProperties.UpdateAllProperties();
        }

        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);

            // The closing veto is attached only after the page is fully entered, and OnLeave
            // detaches it.
            AppInfo.MainWindow.MainWindowClosing += mainWindowClosing;
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            AppInfo.MainWindow.MainWindowClosing -= mainWindowClosing;

            // Removing a handler that is not attached does nothing, so this stays harmless even
            // when the constructor left the field null.
            AppInfo.MainWindow.OnKeyClicked -= m_OnKeyClickedHandler;

            IMusicTracks musicProject = AppInfo.GetProjectAs<IMusicTracks>();
            if (musicProject != null && projectTrackLoadedHandler != null)
            {
                musicProject.TrackLoaded -= projectTrackLoadedHandler;
            }

            // Releases the player so playback does not continue on the next page.
            this.player.ReleasePlayer();

            IAudioInDevice project = AppInfo.GetProjectAs<IAudioInDevice>();
            if (project != null && project.AudioInDevice != null)
            {
                // Newly built delegates unsubscribe the handlers added in OnEnter, because
                // delegate equality compares target and method, not instance.
                project.AudioInDevice.RecordingProgress -= new Types.ProgressHandler(AudioInDevice_RecordingProgress);
                project.AudioInDevice.RecordingStarted -= new EventHandler(SelectedDevice_RecordingStarted);
                project.AudioInDevice.RecordingStopped -= new EventHandler(SelectedDevice_RecordingStopped);
            }
        }

        /// <summary>
        /// Returning false asks the device to stop; that happens only after the user has pressed
        /// the record button during a recording.
        /// </summary>
        private bool AudioInDevice_RecordingProgress(Types.ProgressType progressType, string progressText, double progress)
        {
            if (this.doAbortRecording)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The device event can arrive off the UI thread, so the UI is updated through the
        /// dispatcher. IsRecording is read again, with a missing device treated as not recording,
        /// and navigation is enabled only when nothing is recording any more.
        /// </summary>
        private void SelectedDevice_RecordingStopped(object sender, EventArgs e)
        {
            log.Info("-> SelectedDevice_RecordingStopped");

            this.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        bool isRecording = this.PageProperties.SelectedDevice != null ? this.PageProperties.SelectedDevice.IsRecording : false;
                        this.RecordButton.IsChecked = isRecording;
                        this.RecordButton.IsEnabled = true;
                        AppInfo.Wizard.NavigationControl.NextButtonEnabled = !isRecording;
                        AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = !isRecording;
                    }
                ),
                null
            );
        }

        private void SelectedDevice_RecordingStarted(object sender, EventArgs e)
        {
            log.Info("-> SelectedDevice_RecordingStarted");

            this.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        // Reflects the device's current state and re-enables the button that
                        // HandleRecordButtonClicked disabled, so the user can now press it to
                        // stop.
                        this.RecordButton.IsChecked = this.PageProperties.SelectedDevice.IsRecording;
                        this.RecordButton.IsEnabled = true;
                    }
                ),
                null
            );
        }

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.HandleRecordButtonClicked();
        }

        /// <summary>
        /// Toggles recording. It returns silently without a selected device or an ISelectedFilename
        /// project, and asks for a filename when that is null or empty. Otherwise it locks the
        /// record button and navigation until a device event or the error callback releases them.
        /// </summary>
        private void HandleRecordButtonClicked()
        {
            if (this.PageProperties.SelectedDevice == null)
            {
                return;
            }

            ISelectedFilename projectSelectedFilename = AppInfo.GetProjectAs<ISelectedFilename>();
            if (projectSelectedFilename == null)
            {
                return;
            }

            if (projectSelectedFilename.Filename == null || projectSelectedFilename.Filename.Length == 0)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputPage.Message.FilenameMissing.text", "Please enter a filename."), false);
                return;
            }

            this.RecordButton.IsEnabled = false;

            this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);

            AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;

            // Stopping: the abort flag makes the progress callback return false, and
            // RecordingStopped later unlocks the UI.
            if (this.PageProperties.SelectedDevice.IsRecording)
            {
                this.doAbortRecording = true;
                this.PageProperties.SelectedDevice.StopRecording(false);
            }
            else
            {
                // Starting: the player is hidden when it is visible at all and then released, so
                // playback does not run while recording. AudioInDevice_OnRecordingError is passed
                // to handle failures of the async start.
                if (this.player.Height > 0)
                {
                    this.BeginStoryboard((Storyboard)this.Resources["hidePlayer"]);
                }
                this.player.ReleasePlayer();

                this.doAbortRecording = false;
                this.PageProperties.SelectedDevice.StartRecordingAsync(AudioInDevice_OnRecordingError);
            }
        }

        /// <summary>
        /// Undoes the lock set by HandleRecordButtonClicked, shows the description box again when
        /// the list is empty, and shows the device's localized message.
        /// </summary>
        private void AudioInDevice_OnRecordingError(object sender, string sErrorType, string sLocalizedErrorMessage)
        {
            this.RecordButton.IsChecked = false;
            this.RecordButton.IsEnabled = true;
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;
            if (!this.TrackListView.HasItems)
            {
                this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
            }

            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), sLocalizedErrorMessage, false);
        }

        /// <summary>
        /// Deletes one track after confirmation. The player drops the track first if it was
        /// selected, then the track leaves the project list, and then its file is deleted from
        /// disk; a failed file delete is only logged, and the track stays removed.
        /// </summary>
        private void TrackListView_OnItemDelete(TrackListViewItem item)
        {
            MusicTrack track = item.Content as MusicTrack;
            if (track == null)
            {
                return;
            }

            IMusicTracks musicProject = AppInfo.GetProjectAs<IMusicTracks>();
            if (musicProject == null)
            {
                return;
            }

            if(MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTrack.Caption", "Delete track"), Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTrack.Text", "Remove the selected track from the list?"), true))
            {
                player.DeselectTrackIfSelected(track);
                musicProject.Tracks.Remove(track);

                try
                {
                    Peru.System.DeleteFile(track.SourceURI);
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }

                if (musicProject.Tracks.Count == 0)
                {
                    this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
                }
            }
        }

        /// <summary>
        /// Removes every selected track, asking first unless the Delete key triggered the call.
        /// Unlike TrackListView_OnItemDelete, it does not touch the files on disk.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (this.TrackListView.SelectedItems.Count > 0)
            {
                bool bDelete = m_bDeleteWithoutMessage;
                if (!m_bDeleteWithoutMessage)
                {
                    bDelete = MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTracks.Caption", "Delete tracks"), Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTracks.Text", "Remove the selected tracks from the list?"), true);
                }
                
                if(bDelete)
                {
                    IMusicTracks musicProject = AppInfo.GetProjectAs<IMusicTracks>();
                    if (musicProject != null)
                    {
                        // The selection is copied first, so removing tracks, which can change
                        // SelectedItems, does not alter the collection being enumerated.
                        List<MusicTrack> tracksToRemove = new List<MusicTrack>();
                        foreach (MusicTrack track in this.TrackListView.SelectedItems)
                        {
                            tracksToRemove.Add(track);
                        }

                        foreach (MusicTrack track in tracksToRemove)
                        {
                            musicProject.Tracks.Remove(track);
                        }
                        
                        if (musicProject.Tracks.Count == 0)
                        {
                            this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
                        }
                    }
                }
            }

            // Reset on every path, including an empty selection or a declined confirmation, so the
            // next button click asks again.
            m_bDeleteWithoutMessage = false;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Finds the clicked track by reference in the page's track list; a null or unknown
        /// parameter matches nothing, and nothing happens. Example: the track sits at index 3 while
        /// index 1 is selected, so 3 becomes pending, the list is told to move to 3, and
        /// TrackListView_SelectionChanged starts playback.
        /// </summary>
        private void PlayTrackClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            MusicTrack track = e.Parameter as MusicTrack;
            int nCount = this.PageProperties.Tracks.Count;
            int nCounter;
            for (nCounter = 0; nCounter < nCount; nCounter++)
            {
                if(object.ReferenceEquals(this.PageProperties.Tracks[nCounter], track))
                {
                    player.Stop();
                    // Already selected: no selection change will fire, so the track is set and
                    // played directly through the dispatcher after the stop.
                    if (this.TrackListView.SelectedIndex == nCounter)
                    {
                        this.Dispatcher.BeginInvoke(new Action<int>((_index) =>
                        {
                            player.SetProjectTrack(_index);
                            player.Play();
                        }), nCounter);
                    }
                    else
                    {
                        this.m_nIndex2PlayOnSelectionChanged = nCounter;
                        this.TrackListView.OnPlayerChangedTrack(player, new RoutedPropertyChangedEventArgs<int>(this.TrackListView.SelectedIndex, nCounter));
                    }

                    // Slides the player in when it is shorter than 80, that is, when it is hidden
                    // or only partly shown.
                    if (this.player.Height < 80)
                    {
                        this.BeginStoryboard((Storyboard)this.Resources["showPlayer"]);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// A click on the empty list acts as the record button, so the first recording can be
        /// started from the list area.
        /// </summary>
        private void TrackListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.TrackListView.HasItems)
            {
                e.Handled = true;
                this.HandleRecordButtonClicked();
            }
        }

        /// <summary>
        /// Opens the tag editor for the track at itemIndex; indexes outside the project's track
        /// list are ignored.
        /// </summary>
        private void TrackListView_OnItemEdit(TrackListView list, int itemIndex)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project == null || itemIndex < 0 || itemIndex >= project.Tracks.Count)
            {
                return;
            }

            MusicTrack musicTrack = project.Tracks[itemIndex];
            if (musicTrack == null)
            {
                return;
            }

            bool bShowNextButton = false;
            // Only when the dialog returns true are the edited tags written back into the track's
            // source file.
            if (EditFileTagsDialog.UpdateTrack(AppInfo.MainWindow, ref musicTrack, ref bShowNextButton, EditFileTagsDialog.EditableTagsEnum.FLAG_ALL, EditFileTagsDialog.EditableTagsEnum.FLAG_None))
            {
                TrackFileTag trackTagFile = null;
                try
                {
                    trackTagFile = new TrackFileTag(musicTrack, musicTrack.SourceURI);
                    trackTagFile.Store(true);
                }
                catch (Exception ex)
                {
                    log.Info("RecordPage - store file tags exception");
                    log.Exception(ex);
                    String sError = "";
                    // Maps the exception type to a localized message; %FILENAME% is then replaced
                    // with the track's file name, for example "Could not write the file tags to
                    // file 'take1.wav', because it is missing."
                    if (ex is System.UnauthorizedAccessException)
                    {
                        sError = Lang._("MusicStudio.Error.StoreFileTags.UnauthorizedAccessException", "Could not write the file tags to file '%FILENAME%', because the access was denied.");
                    }
                    else if (ex is System.IO.FileNotFoundException)
                    {
                        sError = Lang._("MusicStudio.Error.StoreFileTags.FileNotFoundException", "Could not write the file tags to file '%FILENAME%', because it is missing.");
                    }
                    else
                    {
                        sError = Lang._("MusicStudio.Error.StoreFileTags.GeneralException", "Could not write the file tags to file '%FILENAME%'.");
                    }
                    sError = sError.Replace("%FILENAME%", musicTrack.SourceURI.Filename);
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), sError, false);
                }
                finally
                {
                    // TrackFileTag is disposed whether Store succeeded or threw; it stays null
                    // when the constructor itself failed.
                    if (trackTagFile != null)
                    {
                        trackTagFile.Dispose();
                    }
                    trackTagFile = null;
                }

            }
        }
    }
}
