/*
 * Runs a modal dialog for editing a track's tags (number, title, album, artist, album artist,
 * genre, year, cover) and writes accepted values back to the MusicTrack. The static entry points
 * build the dialog, set EditableTags to enable and show fields, and load a track with
 * SetTrackInfoToDlg, which further disables fields the file's tag format cannot hold. They then
 * call HandleShowModal and, on success, copy back the fields still enabled via UpdateTrackFromDlg.
 * The controls' IsEnabled states are the shared state linking these steps, since the EditableTags
 * getter reads them back. The dialog also answers artist and album queries for the cover search
 * control, and can add a save-and-next button.
 */
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Controls;
using MusicStudio.Interop.Classes;
using MusicStudio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MusicStudio.Dialogs
{
    public partial class EditFileTagsDialog : BaseDialog, ICoverSearchDataProvider
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Bit flags, one per tag field. FLAG_ALL is 0x7F, which covers 0x01 through 0x40 and
        /// leaves out FLAG_TrackAlbumArtist (0x80). FLAG_MULTIPLE_ALBUM_TRACKS is 0xF4 = Album 0x04
        /// + Genre 0x10 + Year 0x20 + Cover 0x40 + AlbumArtist 0x80, so number, title and artist
        /// start disabled and hidden.
        /// </summary>
        [Flags]
        public enum EditableTagsEnum
        {
            FLAG_None = 0x00,
            FLAG_TrackNumber = 0x01,
            FLAG_TrackTitle = 0x02,
            FLAG_TrackAlbum = 0x04,
            FLAG_TrackArtist = 0x08,
            FLAG_TrackGenre = 0x10,
            FLAG_TrackYear = 0x20,
            FLAG_TrackCover = 0x40,
            FLAG_TrackAlbumArtist = 0x80,
            FLAG_ALL = 0x7F,
            FLAG_MULTIPLE_ALBUM_TRACKS = 0xF4
        };

        /// <summary>
        /// Passes a local false, so no save-and-next button is shown and the caller never learns
        /// whether it was used.
        /// </summary>
        public static bool UpdateTrack( System.Windows.Window owner,ref MusicTrack track, EditableTagsEnum editableValues = EditableTagsEnum.FLAG_ALL, EditableTagsEnum customVisibleValues = EditableTagsEnum.FLAG_None)
        {
            bool bShowNextButton = false;
            return UpdateTrack(owner, ref track, ref bShowNextButton, editableValues, customVisibleValues);
        }

        /// <summary>
        /// bShowNextButton is both input and output: on entry it decides whether the save-and-next
        /// button is added, and on return it holds DoOpenNext. A null track returns false without
        /// showing anything.
        /// </summary>
        public static bool UpdateTrack(System.Windows.Window owner, ref MusicTrack track, ref bool bShowNextButton, EditableTagsEnum editableValues = EditableTagsEnum.FLAG_ALL, EditableTagsEnum customVisibleValues = EditableTagsEnum.FLAG_None)
        {
            if (track == null) return false;

            EditFileTagsDialog d = new EditFileTagsDialog(owner, bShowNextButton);
            d.EditableTags = editableValues;
            if (customVisibleValues != EditableTagsEnum.FLAG_None)
            {
                    // Runs after EditableTags because that setter collapses unflagged fields; this
                    // only makes fields visible again, so they are shown but stay disabled.
                    d.SetCustomValueVisibility(customVisibleValues);
            }
            // Per-file tag capabilities narrow the IsEnabled values set from editableValues, so a
            // field the format cannot hold stays disabled.
            d.SetTrackInfoToDlg(track);
            bool bResult = d.HandleShowModal();
            // The track is changed only when the dialog closed with a true result; on cancel it is
            // left untouched.
            if (bResult) d.UpdateTrackFromDlg(track);
            bShowNextButton = d.DoOpenNext;
            return bResult;
        }

        public static bool UpdateMultipleTracks(System.Windows.Window owner, ref List<MusicTrack> aTracks, EditableTagsEnum editableValues = EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS)
        {
            // A null or empty list returns false without opening the dialog.
            if (aTracks == null || aTracks.Count <= 0) return false;

            EditFileTagsDialog d = new EditFileTagsDialog(owner);
            d.EditableTags = editableValues;
            // The dialog shows the first track's values, and only the first track's tag
            // capabilities narrow the shared album-level fields.
            d.SetTrackInfoToDlg(aTracks[0]);
            bool bResult = d.HandleShowModal();
            if (bResult)
            {
                foreach (MusicTrack track in aTracks)
                {
                    // Reloads number, title and artist from this track and resets their enabled
                    // state from its own capabilities. If enabled, UpdateTrackFromDlg writes the
                    // track's own values back, so only the shared fields carry edits across
                    // tracks.
                    d.SetTrackInfoToDlgInMultiMode(track);
                    d.UpdateTrackFromDlg(track);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Unlike the other constructor, this sets no owner, no cover search provider and no log
        /// entry.
        /// </summary>
        public EditFileTagsDialog()
            : base("")
        {
            InitializeComponent();
            TrackGenreBox.ItemsSource = AppInfo.GenreList;
        }

        public EditFileTagsDialog(System.Windows.Window owner, bool bDoShowNextButton = false)
            : base("")
        {
            InitializeComponent();
            TrackGenreBox.ItemsSource = AppInfo.GenreList;
            // The cover control reads Artist and AlbumName from this dialog when it searches.
            TrackCover.CoverSearchDataProvider = this;
            Owner = owner;
            this.DoOpenNext = false;
            this.m_bDoShowNextButton = bDoShowNextButton;
            log.Info("Created EditFileTagsDialog");
        }

        /// <summary>
        /// Decides whether EditFileTagsDlg_ContentRendered adds the save-and-next button.
        /// </summary>
        private bool m_bDoShowNextButton= false;

        /// <summary>
        /// The getter reads the IsEnabled state of the fields, which SetTrackInfoToDlg narrows
        /// from the file's tag capabilities, so it may differ from the value last assigned. The
        /// setter changes visibility too, but never hides the cover control.
        /// </summary>
        public EditableTagsEnum EditableTags
        {
            // Builds the flag set from each control's IsEnabled, so a field narrowed by tag
            // capabilities drops out even if it was requested.
            get {
                EditableTagsEnum ret = EditableTagsEnum.FLAG_None;
                if (TrackNumberBox.IsEnabled == true) ret |= EditableTagsEnum.FLAG_TrackNumber;
                if (TrackTitleBox.IsEnabled == true) ret |= EditableTagsEnum.FLAG_TrackTitle;
                if (TrackAlbumBox.IsEnabled == true) ret |= EditableTagsEnum.FLAG_TrackAlbum;
                if (TrackArtistBox.IsEnabled == true) ret |= EditableTagsEnum.FLAG_TrackArtist;
                if (TrackAlbumArtistBox.IsEnabled == true) ret |= EditableTagsEnum.FLAG_TrackAlbumArtist;
                if (TrackGenreBox.IsEnabled == true) ret |= EditableTagsEnum.FLAG_TrackGenre;
                if (TrackYearBox.IsEnabled == true) ret |= EditableTagsEnum.FLAG_TrackYear;
                if (TrackCover.IsEnabled == true) ret |= EditableTagsEnum.FLAG_TrackCover;
                return ret;
            }
            set
            {
                TrackNumberBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackNumber) != 0;
                TrackTitleBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackTitle) != 0;
                TrackAlbumBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackAlbum) != 0;
                TrackArtistBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackArtist) != 0;
                TrackAlbumArtistBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackAlbumArtist) != 0;
                TrackGenreBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackGenre) != 0;
                TrackYearBox.IsEnabled = (value & EditableTagsEnum.FLAG_TrackYear) != 0;
                TrackCover.IsEnabled = (value & EditableTagsEnum.FLAG_TrackCover) != 0;

                // Unflagged fields are collapsed, not just disabled; SetCustomValueVisibility can
                // make some visible again afterwards.
                TrackNumberBox.Visibility = ((value & EditableTagsEnum.FLAG_TrackNumber) != 0)? Visibility.Visible : Visibility.Collapsed;
                TrackTitleBox.Visibility =  ((value & EditableTagsEnum.FLAG_TrackTitle) != 0)? Visibility.Visible : Visibility.Collapsed;
                TrackAlbumBox.Visibility =  ((value & EditableTagsEnum.FLAG_TrackAlbum) != 0)? Visibility.Visible : Visibility.Collapsed;
                TrackArtistBox.Visibility =  ((value & EditableTagsEnum.FLAG_TrackArtist) != 0)? Visibility.Visible : Visibility.Collapsed;
                TrackAlbumArtistBox.Visibility =  ((value & EditableTagsEnum.FLAG_TrackAlbumArtist) != 0)? Visibility.Visible : Visibility.Collapsed;
                TrackGenreBox.Visibility =  ((value & EditableTagsEnum.FLAG_TrackGenre) != 0)? Visibility.Visible : Visibility.Collapsed;
                TrackYearBox.Visibility =  ((value & EditableTagsEnum.FLAG_TrackYear) != 0)? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string TrackNumber
        {
            get { return TrackNumberBox.Text; }
            // Null is stored as "", so reading back never yields null; the same holds for the
            // other text fields except genre.
            set { if( value == null ) { TrackNumberBox.Text = ""; } else { TrackNumberBox.Text = value; } }
        }

        public string TrackTitle 
        { 
            get { return TrackTitleBox.Text; }
            set { if (value == null) { TrackTitleBox.Text = ""; } else { TrackTitleBox.Text = value; } }
        }

        public string TrackAlbum 
        { 
            get { return TrackAlbumBox.Text; }
            set { if (value == null) { TrackAlbumBox.Text = ""; } else { TrackAlbumBox.Text = value; } }
        }

        public string TrackArtist 
        { 
            get { return TrackArtistBox.Text; }
            set { if (value == null) { TrackArtistBox.Text = ""; } else { TrackArtistBox.Text = value; } }
        }

        public string TrackAlbumArtist
        {
            get { return TrackAlbumArtistBox.Text; }
            set { if (value == null) { TrackAlbumArtistBox.Text = ""; } else { TrackAlbumArtistBox.Text = value; } }
        }

        public string TrackGenre 
        { 
            get { return TrackGenreBox.Text; }
            // Unlike the other fields, null is passed to the combo box as is.
            set { TrackGenreBox.Text = value; }
        }

        public string TrackYear 
        { 
            get { return TrackYearBox.Text; }
            set { if (value == null) { TrackYearBox.Text = ""; } else { TrackYearBox.Text = value; } }
        }

        public TrackCoverArtWork TrackCoverArt
        {
            get { return TrackCover.CoverArt; }
            set { TrackCover.CoverArt = value; }
        }

        /// <summary>
        /// Reset to false in the owner constructor and set true only by saveAndNextButton_Click
        /// when the OK path left Result true.
        /// </summary>
        public bool DoOpenNext
        {
            get;
            set;
        }

        /// <summary>
        /// An empty year is accepted. Otherwise the text must parse as an int greater than zero:
        /// "1999" passes, while "0", "-5" and "19a9" fail. On failure the event is marked handled
        /// and the base handler is skipped, so the dialog stays open.
        /// </summary>
        protected override void m_okButton_MouseButtonUp(object sender, RoutedEventArgs e)
        {
            int iTemp = 0;
            if( TrackYearBox.Text != null && TrackYearBox.Text.Length>0 && (!(int.TryParse(TrackYearBox.Text, out iTemp) && (iTemp>0) )))
            {
                e.Handled = true;
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Message.InvalidTags.Year.Text", "The year contains invalid characters."), false);
                return;
            }
            base.m_okButton_MouseButtonUp(sender, e);
        }


        private string mUserEnteredGenreText;
        /// <summary>
        /// Setting the same value again does nothing. A new value is added to the shared genre list
        /// if absent, then selected in the combo box.
        /// </summary>
        public string UserEnteredGenreText
        {
            get { return mUserEnteredGenreText; }
            set
            {
                if( mUserEnteredGenreText == value) return;
                mUserEnteredGenreText = value;
                GenreListHelper.AddGenreIfNotInList(mUserEnteredGenreText);
                TrackGenreBox.SelectedItem = mUserEnteredGenreText;
            }
        }

        /// <summary>
        /// Only switches fields to visible; it never collapses, enables or disables anything.
        /// FLAG_None returns at once.
        /// </summary>
        protected void SetCustomValueVisibility(EditableTagsEnum visibleValues)
        {
            if (visibleValues == EditableTagsEnum.FLAG_None) return;
            if ((visibleValues & EditableTagsEnum.FLAG_TrackNumber) != 0) TrackNumberBox.Visibility = System.Windows.Visibility.Visible;
            if ((visibleValues & EditableTagsEnum.FLAG_TrackTitle) != 0) TrackTitleBox.Visibility = System.Windows.Visibility.Visible;
            if ((visibleValues & EditableTagsEnum.FLAG_TrackAlbum) != 0) TrackAlbumBox.Visibility = System.Windows.Visibility.Visible;
            if ((visibleValues & EditableTagsEnum.FLAG_TrackArtist) != 0) TrackArtistBox.Visibility = System.Windows.Visibility.Visible;
            if ((visibleValues & EditableTagsEnum.FLAG_TrackAlbumArtist) != 0) TrackAlbumArtistBox.Visibility = System.Windows.Visibility.Visible;
            if ((visibleValues & EditableTagsEnum.FLAG_TrackGenre) != 0) TrackGenreBox.Visibility = System.Windows.Visibility.Visible;
            if ((visibleValues & EditableTagsEnum.FLAG_TrackYear) != 0) TrackYearBox.Visibility = System.Windows.Visibility.Visible;
        }

        protected void SetTrackInfoToDlg(MusicTrack track)
        {
            // A null track leaves the dialog unchanged.
            if (track == null) return;

            // Enabled state is limited to what the file's tag format can hold, on top of whatever
            // EditableTags set earlier.
            using (TrackFileTag t = new TrackFileTag(track, track.SourceURI))
            {
                TrackNumberBox.IsEnabled = TrackNumberBox.IsEnabled && t.canHave(FileTag.Caps.TrackNo);
                TrackTitleBox.IsEnabled = TrackTitleBox.IsEnabled && t.canHave(FileTag.Caps.Title);
                TrackAlbumBox.IsEnabled = TrackAlbumBox.IsEnabled && t.canHave(FileTag.Caps.Album);
                TrackArtistBox.IsEnabled = TrackArtistBox.IsEnabled && t.canHave(FileTag.Caps.Artist);
                TrackAlbumArtistBox.IsEnabled = TrackAlbumArtistBox.IsEnabled && t.canHave(FileTag.Caps.AlbumArtist);
                TrackGenreBox.IsEnabled = TrackGenreBox.IsEnabled && t.canHave(FileTag.Caps.Genre);
                TrackYearBox.IsEnabled = TrackYearBox.IsEnabled && t.canHave(FileTag.Caps.Year);
                TrackCover.IsEnabled = TrackCover.IsEnabled && t.canHave(FileTag.Caps.CoverArt);
            }

            // Values are loaded even into disabled fields, so read-only fields still show the
            // track's current tags.
            TrackNumber = track.TrackNumber;
            TrackTitle = track.Title;
            TrackAlbum = track.Album;
            TrackArtist = track.Artist;
            TrackAlbumArtist = track.AlbumArtist;
            TrackGenre = track.Genre;
            TrackYear = track.Year;
            TrackCoverArt = track.FrontCover;
        }

        /// <summary>
        /// Unlike SetTrackInfoToDlg, this sets IsEnabled straight from the capabilities rather than
        /// ANDing with the prior state, and touches only number, title and artist.
        /// </summary>
        protected void SetTrackInfoToDlgInMultiMode(MusicTrack track)
        {
            if (track == null) return;

            using (TrackFileTag t = new TrackFileTag(track, track.SourceURI))
            {
                TrackNumberBox.IsEnabled = t.canHave(FileTag.Caps.TrackNo);
                TrackTitleBox.IsEnabled = t.canHave(FileTag.Caps.Title);
                TrackArtistBox.IsEnabled = t.canHave(FileTag.Caps.Artist);
            }

            TrackNumber = track.TrackNumber;
            TrackTitle = track.Title;
            TrackArtist = track.Artist;
        }

        protected void UpdateTrackFromDlg(MusicTrack track)
        {
            // The flags come from the controls' current enabled state, so fields disabled by
            // capabilities or EditableTags are never written.
            EditableTagsEnum flags = EditableTags;
            // A null track or no enabled field returns early, so no change notification fires.
            if (track == null || flags == EditableTagsEnum.FLAG_None) return;
            if ((flags & EditableTagsEnum.FLAG_TrackNumber) != 0) track.TrackNumber = TrackNumber;
            if ((flags & EditableTagsEnum.FLAG_TrackTitle) != 0) track.Title = TrackTitle;
            if ((flags & EditableTagsEnum.FLAG_TrackAlbum) != 0) track.Album = TrackAlbum;
            if ((flags & EditableTagsEnum.FLAG_TrackArtist) != 0) track.Artist = TrackArtist;
            if ((flags & EditableTagsEnum.FLAG_TrackAlbumArtist) != 0) track.AlbumArtist = TrackAlbumArtist;
            if ((flags & EditableTagsEnum.FLAG_TrackGenre) != 0) track.Genre = TrackGenre;
            if ((flags & EditableTagsEnum.FLAG_TrackYear) != 0) track.Year = TrackYear;
            if ((flags & EditableTagsEnum.FLAG_TrackCover) != 0)
            {
                TrackCoverArtWork pCover = TrackCoverArt;
                // A null cover is stored, which clears it; a non-null cover is stored only when
                // IsOk, otherwise the track keeps its old cover.
                if (pCover == null || pCover.IsOk) track.FrontCover = pCover;
            }

            // Fired once after all writes, even if no enabled field actually changed a value.
            track.FireItSelfChanged();
        }

        #region ICoverSearchDataProvider
        /// <summary>
        /// Falls back to the album artist text when the artist box is null or empty, so the cover
        /// search still gets a name.
        /// </summary>
        public string Artist
        {
            get { 
                    string artist = TrackArtistBox.Text;
                    if (artist == null || artist.Length == 0)
                    {
                        artist = TrackAlbumArtistBox.Text;
                    }
                    return artist;                
            }
        }

        public string AlbumName
        {
            get { return TrackAlbumBox.Text; }
        }
        #endregion

        private void EditFileTagsDlg_ContentRendered(object sender, EventArgs e)
        {
            // The button is added only when requested and the base dialog provides a button panel.
            if(m_bDoShowNextButton==true && m_buttonPanel!=null)
            {
                System.Windows.Controls.Button button = new System.Windows.Controls.Button();
                    button.ToolTip = Lang._("MusicStudio.Dialogs.EditFileTagsDialog.ToolTip.SaveAndShowNext", "Save and show next");
                    button.Click += saveAndNextButton_Click;
                    button.Style = (System.Windows.Style)Application.Current.Resources["MusicStudio.Style.EditFileTagsDialog.ImageButton.SaveAndNext"];
                    // Index 0 puts the button first in the panel, before the buttons already
                    // there.
                    m_buttonPanel.Children.Insert(0, button);
            }

        }

        private void saveAndNextButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the OK handler, including the year check in the override.
            m_okButton_MouseButtonUp(sender, e);
            // DoOpenNext is set only when the OK handler left Result true.
            if (this.Result) this.DoOpenNext = true;
        }

        private void TrackGenreBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Delete while a dropdown item is highlighted removes that genre if it is
            // user-defined. When nothing is highlighted, the key is left unhandled and edits the
            // text as usual.
            if (e.Key == Key.Delete)
            {
                foreach (String genre in TrackGenreBox.Items)
                {
                    // ContainerFromItem returns null for items without a generated container, so
                    // those are skipped.
                    ComboBoxItem genreListItem = TrackGenreBox.ItemContainerGenerator.ContainerFromItem(genre) as ComboBoxItem;
                    if (genreListItem != null && genreListItem.IsHighlighted == true)
                    {
                        GenreListHelper.DeleteGenreIfUserDefined(genre);
                        // Marked handled so the key does not also delete text in the box; only the
                        // first highlighted item is processed.
                        e.Handled = true;
                        return;
                    }
                }
            }
        }
    }
}
