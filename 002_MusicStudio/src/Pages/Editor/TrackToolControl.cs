/*
 * Shows a small tool panel for one track at a given margin position, and turns its buttons into
 * editing actions on that track through a shared `TrackEditorManager`. Which buttons are enabled
 * depends on the current selection range relative to the track's start and end. Each action calls
 * a manager operation and then `CreateUndoPoint`, so every change becomes one undo step. Actions
 * that change the track layout set a flag that the owner reads through `RefreshControl`. Moving a
 * track is done by deleting it and adding a shifted clone; if adding fails, the original is put
 * back in its old row and a message is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Classes.Editor;
using Range = MusicStudio.Classes.Editor.Range;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MusicStudio.Dialogs;
using MusicStudio.Controls;
using MusicStudio.Pages.Editor.Dialogs;
using Ash_Lang2.Interop;

namespace MusicStudio.Pages.Editor
{
    /// <summary>
    /// Interaction logic for TrackToolControl.xaml
    /// </summary>
    public partial class TrackToolControl : UserControl
    {
        /// <summary>
        /// Logger for this class; every action writes an "Action - ..." line before it runs.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private TrackEditorManager m_trackManager;
        private Track m_track;
        private Range m_selectionRange = new Range();
        private bool m_refreshControl;
        /// <summary>
        /// Slack in seconds for the fade checks. With a track from 10 to 60, fade in is allowed for
        /// a selection starting as late as 15, and fade out for one ending as early as 55.
        /// </summary>
        private double m_toleranceRangeValue = 5; // seconds

        /// <summary>
        /// Builds the panel for one track; `fromLeft` and `fromTop` become the top-left margin that
        /// positions it.
        /// </summary>
        public TrackToolControl(TrackEditorManager trackManager, Track track, Range selectionRange, double fromLeft, double fromTop)
        {
            InitializeComponent();

            m_trackManager = trackManager;
            m_track = track;
            m_selectionRange = selectionRange;
            m_refreshControl = false;
                        
            this.Margin = new Thickness(fromLeft, fromTop, 0, 0);

            // Without the three-track feature, the equalizer and both move-to-point buttons are
            // hidden.
            if (!AppInfo.Features.EditThreeTrackSupport)
            {
                EqualizeButton.Visibility = Visibility.Collapsed;
                MoveTrackStartToPointButton.Visibility = Visibility.Collapsed;
                MoveTrackEndToPointButton.Visibility = Visibility.Collapsed;
            }
            // This runs only after the track, manager and range fields are set, because
            // `UpdateControls` reads all three.
            UpdateControls();
        }

        public Track Track
        {
            get
            {
                return m_track;
            }
        }

        public Range SelectionRange
        {
            get
            {
                return m_selectionRange;
            }
            // Assigning a new range re-evaluates which buttons are enabled, so the panel follows
            // the selection.
            set
            {
                m_selectionRange = value;
                UpdateControls();
            }
        }

        /// <summary>
        /// Derives button states from the selection alone: span-only actions are disabled for a
        /// point, and each fade needs the span to touch the matching track edge within the
        /// tolerance and stay inside the track on the other side.
        /// </summary>
        public void UpdateControls()
        {
            bool bSelectionIsPoint = m_selectionRange.IsPoint;

            ReplaceWithSilenceButton.IsEnabled = !bSelectionIsPoint;
            VolumeOnSelectionButton.IsEnabled = !bSelectionIsPoint;

            // Enable FadeIn-Button only if selection start before/is in the start of the track and the selection end inside the track  
            FadeInButton.IsEnabled = !bSelectionIsPoint && (
                ((m_selectionRange.From <= (m_track.TrackStart + m_toleranceRangeValue)) && (m_track.TrackStart <= m_selectionRange.To)) && (m_selectionRange.To <= m_track.TrackEnd)
                );
            // Enable FadeOut-Button only if selection ends after/is in the end of the track and the selection start inside the track
            FadeOutButton.IsEnabled = !bSelectionIsPoint && (
                ((m_selectionRange.From <= m_track.TrackEnd) && ((m_track.TrackEnd - m_toleranceRangeValue) <= m_selectionRange.To)) && (m_track.TrackStart <= m_selectionRange.From)
                );

            // Adding from the clipboard needs only a non-null buffer; the selection does not
            // matter.
            AddClipboardOnTrackButton.IsEnabled = !(m_trackManager.CopyPasteBuffer == null);

            CutOnlySelectionButton.IsEnabled = !bSelectionIsPoint;
            
            
            // don't enable fade out and fade on the same time
            if (FadeInButton.IsEnabled && FadeOutButton.IsEnabled)
            {
                // A span covering nearly the whole track passes both fade checks. For a track from
                // 10 to 60 and a selection from 12 to 58, fade in holds (12 <= 15, 58 <= 60) and
                // so does fade out (55 <= 58, 12 >= 10), so both buttons end up disabled.
                FadeInButton.IsEnabled = false;
                FadeOutButton.IsEnabled = false;
            }

            // A point selection offers deleting the whole track, while a span offers deleting only
            // the selected part.
            if (bSelectionIsPoint == true)
            {
                DeleteButton.Visibility = Visibility.Collapsed;
                DeleteTrackButton.Visibility = Visibility.Visible;
            }
            else
            {
                DeleteButton.Visibility = Visibility.Visible;
                DeleteTrackButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Becomes true after any layout-changing action and is never reset here, so once an action
        /// has run the owner should rebuild the view.
        /// </summary>
        public bool RefreshControl()
        {
            return m_refreshControl;
        }

        /// <summary>
        /// Silence is inserted at the selection start, with a proposed length of 5 that the user
        /// can change; nothing happens if the dialog is cancelled.
        /// </summary>
        void actionInsertSilence_Click(object sender, RoutedEventArgs e)
        {
            Range range = SelectionRange;

            SimpleSliderDialog dialog = new SimpleSliderDialog();
            dialog.Duration = 5;
            if (dialog.HandleShowModal() == true)
            {
                log.Info("Action - InsertSilence");
                m_trackManager.InsertSilence(m_track, range.From, dialog.Duration);
                m_trackManager.CreateUndoPoint();
            }
        }

        void actionReplaceWithSilence_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Action - ReplaceWithSilence");
            Range range = SelectionRange;
            m_trackManager.ReplaceWithSilence(m_track, range.From, range.To);
            m_trackManager.CreateUndoPoint();
        }

        void fadeInSelection_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Action - FadeInSelection");
            Range tempRange = SelectionRange;
            // A selection that starts up to the tolerance after the track start is pulled back, so
            // the fade begins exactly at `TrackStart`.
            if (tempRange.From > m_track.TrackStart)
            {
                tempRange.From = m_track.TrackStart;
            }
            m_trackManager.FadeSelection(m_track, tempRange, -1, -1);
            m_trackManager.CreateUndoPoint();
        }

        void fadeOutSelection_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Action - FadeOutSelection");
            Range tempRange = SelectionRange;
            // The end is always set to the track end, whether the selection stopped short of it or
            // ran past it.
            tempRange.To = m_track.TrackEnd;
            m_trackManager.FadeSelection(m_track, tempRange, -1, -1);
            m_trackManager.CreateUndoPoint();
        }

        void volumeOnSelection_Click(object sender, RoutedEventArgs e)
        {
            ChangeVolumeDialog dialog = new ChangeVolumeDialog(200);
            dialog.VolumeFactor = 100;
            if (dialog.HandleShowModal() == true)
            {
                log.Info("Action - ChangeVolumeDialog");
                // `VolumeFactor` is divided by 100 (the default of 100 gives 1) and passed as both
                // the start and the end value, unlike the fades, which pass -1 for both.
                m_trackManager.FadeSelection(m_track, SelectionRange, dialog.VolumeFactor / 100, dialog.VolumeFactor / 100);
                m_trackManager.CreateUndoPoint();
            }
        }

        void equalize_Click(object sender, RoutedEventArgs e)
        {
            EqualizerDialog dialog = new EqualizerDialog(m_track, Constants.HelpTopic_EqualizerDialog);
            dialog.onHelpClick += new BaseDialog.HelpClickHandler(dialog_onHelpClick);
            if (dialog.HandleShowModal() == true)
            {
                log.Info("Action - Equalizer");
                // Any existing equalizer modifier is removed before the new one is added, so
                // confirming this dialog leaves one equalizer from it on the track.
                if(m_track.GetTrackModifierEqualizer() != null)
                {
                    m_track.TrackModifier.Remove(m_track.GetTrackModifierEqualizer());
                }
                m_track.TrackModifier.Add(dialog.SelectedEqualizer);
                m_trackManager.CreateUndoPoint();
            }
            dialog = null;
        }

        /// <summary>
        /// Swaps the wizard's help topic to the dialog's topic only for the help click, then
        /// restores the page's own topic; on any other page it does nothing.
        /// </summary>
        private void dialog_onHelpClick(string helpTopic)
        {
            EditTracksPage editTracksPage = AppInfo.Wizard.CurrentPage as EditTracksPage;

            if (editTracksPage != null)
            {
                string currentHelpTopic = editTracksPage.HelpTopic;
                AppInfo.Wizard.NavigationControl.HelpTopic = helpTopic;
                AppInfo.Wizard.NavigationControl.DoClickHelp(this);
                AppInfo.Wizard.NavigationControl.HelpTopic = currentHelpTopic;
            }
        }

        void moveTrackStartToPoint_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Action - moveTrackStartToPoint");
            // The row is captured before the delete so a failed move can reinsert the original
            // track in the same row.
            Int32 trackRow = m_trackManager.GetRowOf(Track);
            Track clonedTrack = (Track)Track.Clone();
            clonedTrack.TrackStart = SelectionRange.From;

            m_trackManager.DeleteTrack(Track);
            // A negative result from `AddTrack` means the clone could not be placed; the original
            // goes back and a message is shown, and an undo point is still created either way.
            if (m_trackManager.AddTrack(clonedTrack) < 0)
            {
                // revert
                m_trackManager.InsertTrack(Track, trackRow);
                NotMoveToPositionDialog(true);
            }
            m_trackManager.CreateUndoPoint();
            m_refreshControl = true;
        }

        void moveTrackEndToPoint_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Action - moveTrackEndToPoint");
            Int32 trackRow = m_trackManager.GetRowOf(Track);
            Track clonedTrack = (Track)Track.Clone();
            // The clone is shifted so that it ends at the selection point. With a selection at 30
            // and a duration of 45 the start would be -15, so it is clamped to 0 and the track
            // ends at 45 instead.
            clonedTrack.TrackStart = SelectionRange.From - clonedTrack.Duration;

            // the position of the new track is negative so set position to zero
            if (clonedTrack.TrackStart < 0) clonedTrack.TrackStart = 0;
 
            m_trackManager.DeleteTrack(Track);
            if (m_trackManager.AddTrack(clonedTrack) < 0)
            {
                // revert
                m_trackManager.InsertTrack(Track, trackRow);
                NotMoveToPositionDialog(false);
            }
            m_trackManager.CreateUndoPoint();
            m_refreshControl = true;
        }

        void cutOnlySelection_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Action - cutOnlySelection");
            // Whatever `CopySelectionDeleteRest` returns becomes the shared clipboard, replacing
            // earlier content.
            m_trackManager.CopyPasteBuffer = m_trackManager.CopySelectionDeleteRest(Track, SelectionRange);
            m_trackManager.CreateUndoPoint();
            m_refreshControl = true;
        }

        void addClipboardOnTrack_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Action - addClipboardOnTrack");
                        
            Int32 trackRow = m_trackManager.GetRowOf(Track);
            
            List<Track> trackClipboardContent = m_trackManager.CloneCopyPasteBuffer();
            // Only the first track of the cloned clipboard content is pasted; any further tracks
            // in the buffer are ignored.
            Track pasteTrack = trackClipboardContent[0];

            // put track to the position after the selection track (the first track of the clipboard content)
            pasteTrack.TrackStart = Track.TrackEnd + TrackConstants.TrackDistance; // tracks sharing a timestamp count as overlapping

            // The pasted track starts one `TrackDistance` after this track's end, so the two do
            // not share a timestamp.
            m_trackManager.AddTrack(pasteTrack);
            m_trackManager.CreateUndoPoint();
            m_refreshControl = true;
        }

        private void NotMoveToPositionDialog(bool bTrackStartToPosition)
        {
            const string TIMESTAMP_PARAM = "%TIMESTAMP%";
            // Splits the rounded selection start into hours, minutes and seconds. For 3725.4 this
            // gives 5 seconds, then 62.09 minutes giving 2, then 1.03 hours giving 1, so the
            // message shows 01:02:05.
            double value = Math.Round(SelectionRange.From, 2);
            int iHour = 0;
            int iMin = 0;
            int iSec = 0;
            iSec = (int)(value % 60);
            value = value / 60;
            iMin = (int)(value % 60);
            value = value / 60;
            iHour = (int)(value);
            TimeSpan timestampValue = new TimeSpan(iHour, iMin, iSec);

            string caption = Lang._("MusicStudio.EditTracksPage.TrackToolControl.Caption", "Could not move track");
            string sMessage = string.Empty;
            if(bTrackStartToPosition == true)
            {
                sMessage = Lang._("MusicStudio.EditTracksPage.TrackToolControl.TrackStartMessage", "The maximum number of rows has been reached. Could not be moved the track start to " + TIMESTAMP_PARAM);
            }
            else
            {
                sMessage = Lang._("MusicStudio.EditTracksPage.TrackToolControl.TrackEndMessage", "The maximum number of rows has been reached. Could not be moved the track end to " + TIMESTAMP_PARAM);
            }
            // The localized text, or the English fallback, carries the placeholder, which is
            // swapped for the formatted time after lookup.
            sMessage = sMessage.Replace(TIMESTAMP_PARAM, string.Format("{0}", timestampValue));
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, sMessage, false);
        }

        void editDelete_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Action - editDelete");
            // Removes only the selected span from this track, which is the action offered while
            // the selection is not a point.
            m_trackManager.DeleteSelection(m_track, m_selectionRange);
            m_trackManager.CreateUndoPoint();
            m_refreshControl = true;
        }

        void editDeleteTrack_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Action - editDeleteTrack");
            // Removes the whole track, which is the action offered when the selection is a point.
            m_trackManager.DeleteTrack(m_track);
            m_trackManager.CreateUndoPoint();
            m_refreshControl = true;
        }
    }
}
