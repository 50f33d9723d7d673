/*
 * Reads the track list of the audio CD in the selected source drive into the project's track
 * collection, then looks up album and track details on a BackgroundWorker while a modal progress
 * window blocks wizard navigation. OnEnter clears the tracks, cover and album info. If a disc is
 * present it reads the table of contents on the UI thread and only then starts the worker. The
 * worker either copies the looked-up names into the tracks or falls back to numbered placeholder
 * titles. The completion handler hides progress, refreshes the select buttons and hands the first
 * track to the player. bAbortLoadCDInfo and m_progressWindow are shared by the UI thread and the
 * worker, and m_progressWindow also gates CanLeavePage.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common.Logging;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Ash_Lang2.Interop;
using MusicStudio.Controls;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Dialogs;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;
using Adav2.Interop;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for RipAudioCDPage.xaml
    /// </summary>
    public partial class RipAudioCDPage : WizardPage, ICoverSearchDataProvider
    {
        /// <summary>
        /// Used only to record failures while loading a cover image from looked-up album
        /// information.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Local storage for worker thread for CD information query.
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_CdInfoWorker;

        /// <summary>
        /// Member to display a waiting or progress dialog.
        /// </summary>
        private ProgressWindow m_progressWindow;

        /// <summary>
        /// Set by the progress window's abort button on the UI thread and read by the worker after
        /// its start pause and again after the lookup. OnEnter clears it before a new worker is
        /// started. Once set, lookup results are discarded and the completion handler leaves hiding
        /// the progress window to the abort handler.
        /// </summary>
        private bool bAbortLoadCDInfo = false;

        /// <summary>
        /// Local storage combined album genre
        /// </summary>
        private string sRipAlbumGenre = null;

        /// <summary>
        /// Bundles both worker inputs into one value, because RunWorkerAsync accepts a single
        /// argument object.
        /// </summary>
        private struct TrackData
        {
            /// <summary>
            /// TOC entries in disc order; the project tracks are created from the same list, so
            /// index i refers to the same track in both.
            /// </summary>
            public List<AdavHelper.TrackOnCd> TrackList;

            /// <summary>
            /// Filled only for mixed mode discs; otherwise it keeps its default value when passed
            /// to the lookup.
            /// </summary>
            public AdavHelper.TrackOnCd DataTrack;
        }

        public RipAudioCDPage() 
            : base()
        {
            InitializeComponent();

            // HelpTopic
            HelpTopic = Constants.HelpTopic_RipAudioCDPage;

            // Title: check editable tags supported
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            // The page title depends on whether the project can edit file tags; a missing
            // IMusicTracks project gets the read-only wording.
            if (project != null && project.CanEditFileTags)
            {
                PageTitle = Lang._("MusicStudio.Pages.RipAudioCDPage.EditableTags.Title",
                    "Select the tracks and set album information");
            }
            else
            {
                PageTitle = Lang._("MusicStudio.Pages.RipAudioCDPage.ReadonlyTags.Title",
                    "Select the tracks to be copied");
            }

            // Set scource of data from one instance of the project.
            DataContext = AppInfo.Project;

            // Set player device
            player.DoPlayCheckedTracksOnly = false; // don't play checked tracks only
            // Forwards the player's track changes to the list view, so the highlighted row follows
            // playback as well as the other way round.
            player.PlayerChangedProjectTrack += new RoutedPropertyChangedEventHandler<int>(TrackListView.OnPlayerChangedTrack);

            // Genre list, cover provider and player project are wired in the Loaded handler rather
            // than here.
            Loaded += new RoutedEventHandler(RipAudioCDPage_Loaded);
        }

        private void RipAudioCDPage_Loaded(Object sender, RoutedEventArgs e)
        {
            // UI
            GenreBox.ItemsSource = AppInfo.GenreList;
            // The page itself answers the cover control's search questions through its Artist and
            // AlbumName properties.
            coverImage.CoverSearchDataProvider = this;

            // Set player device
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                // Player binding and selection-to-player sync are set up only when the project
                // exposes music tracks; otherwise the list is left without items.
                player.Project = project;

                // set event handler for changed track selection
                TrackListView.SelectionChanged += new SelectionChangedEventHandler(TrackListView_SelectionChanged);
            }
            else
            {
                TrackListView.ItemsSource = null;
            }
        }

        /// <summary>
        /// Album genre taken from the lookup; addAlbumInfo sets it from the worker thread, and the
        /// setter pushes the value into the genre list, the project and the combo box.
        /// </summary>
        public string RipAlbumGenre
        {
            get
            {
                return sRipAlbumGenre;
            }
            set
            {
                // The comparison uses the untrimmed incoming value. For example, with "Rock"
                // stored, setting " Rock" is not equal, so it is trimmed back to "Rock" and the UI
                // update runs again.
                if (sRipAlbumGenre == value)
                {
                    return;
                }
                sRipAlbumGenre = value;
                // Null is stored and passed on untrimmed. Dispatcher.Invoke is synchronous, so the
                // worker waits until the genre list, project genre and combo selection have been
                // updated on the UI thread.
                if (sRipAlbumGenre != null)
                {
                    sRipAlbumGenre = sRipAlbumGenre.Trim();
                }

                // use Dispatcher invoke for main thread
                Dispatcher.Invoke(new Action<string>(
                    (string _val) =>
                    {
                        // Add to genre list, if not already available
                        GenreListHelper.AddGenreIfNotInList(_val);

                        IAlbumInformation project = AppInfo.GetProjectAs<IAlbumInformation>();
                        if (project != null)
                        {
                            project.Genre = _val;
                        }

                        // Select in combo box list
                        GenreBox.SelectedItem = _val;
                    }), sRipAlbumGenre);
            }
        }

        /// <summary>
        /// Opens the tag dialog for one track and can chain through the following tracks one dialog
        /// at a time. Out-of-range indexes and null entries are ignored.
        /// </summary>
        private void TrackListView_OnItemEdit(TrackListView list, Int32 itemIndex)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project == null || itemIndex < 0 || itemIndex >= project.Tracks.Count)
            {
                return;
            }
            MusicTrack track = project.Tracks[itemIndex];
            if (track == null)
            {
                return; // can not edit tag
            }

            // Editable Tags: track title and artist
            EditFileTagsDialog.EditableTagsEnum e = EditFileTagsDialog.EditableTagsEnum.FLAG_TrackTitle | EditFileTagsDialog.EditableTagsEnum.FLAG_TrackArtist;
            // Offers "next" only when a later track exists. For example, with 10 tracks, index 9
            // gives false and the chain stops after it.
            Boolean goNextTrack = (itemIndex < (project.Tracks.Count - 1));
            // Title and artist are editable. The dialog may change both the track and goNextTrack
            // through ref, and returns whether the edit was saved.
            Boolean isSaved = EditFileTagsDialog.UpdateTrack(AppInfo.MainWindow, ref track, ref goNextTrack, e, 
                EditFileTagsDialog.EditableTagsEnum.FLAG_TrackNumber);
            if (isSaved)
            {
                // go next track
                if (goNextTrack) 
                {
                    // The next edit is queued with BeginInvoke rather than called directly, so
                    // this dialog call returns before the next one opens. The pre-increment passes
                    // itemIndex + 1.
                    Dispatcher.BeginInvoke(new Action<Int32>(
                        (Int32 _index) =>
                        {
                            TrackListView_OnItemEdit(TrackListView, _index);
                        }), ++itemIndex);
                }
            }
        }

        /// <summary>
        /// A deselection gives index -1, which is ignored, so the player keeps its current track.
        /// </summary>
        private void TrackListView_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            Int32 i = TrackListView.SelectedIndex;
            if (i >= 0 && player != null)
            {
                player.SetProjectTrack(i);
            }
        }

        private void TrackListView_OnItemChecked(Int32 trackListCount)
        {
            updateCheckedTrackOption(trackListCount);
        }

        /// <summary>
        /// Counts the checked project tracks and compares the count with trackListCount from the
        /// caller. Some checked enables both buttons, none enables only Select All, and all enables
        /// only Deselect All. With an empty list, 0 equals 0, so the last branch wins: Deselect All
        /// on and Select All off. A count above trackListCount matches no branch and leaves both
        /// buttons as they were.
        /// </summary>
        private void updateCheckedTrackOption(Int32 trackListCount)
        {
            Int32 selectedTrackListCount = 0;
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();

            if (project != null)
            {
                var trackList = project.Tracks;
                foreach (var track in trackList)
                {
                    if (track.IsChecked)
                    {
                        selectedTrackListCount++;
                    }
                }
            }

            if (selectedTrackListCount > 0 && selectedTrackListCount < trackListCount)
            {
                DeselectAllButton.IsEnabled = true;
                SelectAllButton.IsEnabled = true;
            }
            else if (selectedTrackListCount == 0)
            {
                DeselectAllButton.IsEnabled = false;
                SelectAllButton.IsEnabled = true;
            }

            // Runs after the chain above, so for equal counts it overrides whatever the first two
            // branches set.
            if (selectedTrackListCount == trackListCount)
            {
                DeselectAllButton.IsEnabled = true;
                SelectAllButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Only the index is range-checked; Play starts whatever track the player currently holds.
        /// </summary>
        private void TrackListView_OnItemDoubleClick(TrackListView list, Int32 itemIndex)
        {
            if (player != null && itemIndex >= 0 && itemIndex < list.Items.Count)
            {
                // start track
                player.Play();
            }
        }

        /// <summary>
        /// Blocks leaving while the progress window is open. Backward moves are otherwise allowed.
        /// Moving forward needs a source drive holding a disc, an empty or positive integer year,
        /// and at least one checked track.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }

            // progress in progress...
            if (m_progressWindow != null)
            {
                // m_progressWindow is non-null from ShowProgress until HideProgress, which covers
                // the whole CD information lookup.
                return false;
            }

            // go back
            if (!nextPage)
            {
                return true; // ok
            }

            // go next

            // check source drive
            AdavDrive p;
            if (nextPage)
            {
                // check source drive
                p = (AppInfo.Project as ISelectedSourceDrive).SelectedSourceDrive;
                // A missing source drive is treated as a broken precondition and throws instead of
                // showing a message.
                if (p == null)
                {
                    throw new Exception("Missing source drive");
                }

                // if there is not disc (i.e. disc removed from drive), we cannot go to the next page
                if (!p.HasDisc)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, 
                        Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsEmpty.Text", 
                        "The drive is empty. Please insert a disc."), false);
                    return false;
                }
            }

            // check album year
            IAlbumInformation pA = AppInfo.GetProjectAs<IAlbumInformation>();
            Int32 tmp;
            // An empty year is accepted; a non-empty one must parse.
            if (pA != null && !String.IsNullOrEmpty(pA.Year))
            {
                tmp = 0;
                // "1999" passes, while "0", "-5" and "99a" are rejected and keep the user on the
                // page.
                if (!Int32.TryParse(pA.Year, out tmp) || tmp <= 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, 
                        Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang._("MusicStudio.Message.InvalidTags.Year.Text", "The year contains invalid characters."), false);
                    return false;
                }
            }

            // check selection
            IMusicTracks pM = AppInfo.GetProjectAs<IMusicTracks>();
            // Leaving is allowed at the first checked track found. The message is shown when none
            // is checked or the project has no track list.
            if (pM != null)
            {
                foreach (var track in pM.Tracks)
                {
                    if (track.IsChecked)
                    {
                        return true; // ok
                    }
                }
            }
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                Lang._("MusicStudio.Pages.RipAudioCDPage.Message.NoTrackSelected.Text",
                "There are no tracks selected."), false);
            return false;
        }

        /// <summary>
        /// Resets the page on every entry in either direction and restarts the disc read, so tracks
        /// from an earlier disc never mix with the new ones.
        /// </summary>
        public override void OnEnter(Boolean nextPage)
        {
            base.OnEnter(nextPage);

            // check source drive
            AdavDrive drive = (AppInfo.Project as ISelectedSourceDrive).SelectedSourceDrive;
            // A missing drive throws, as in CanLeavePage; a missing disc only shows a message.
            if (drive == null)
            {
                throw new Exception("Missing source drive");
            }

            // check source drive: if there is not disc (i.e. disc removed from drive)
            if (!nextPage && !drive.HasDisc)
            {
                // go back to drive selection page
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsEmpty.Text",
                    "The drive is empty. Please insert a disc."), false);
            }

            // reset tracks list
            IMusicTracks pM = AppInfo.GetProjectAs<IMusicTracks>();
            // The tracks are cleared before the TOC read below adds new ones; otherwise they would
            // be appended to the old list.
            if (pM != null)
            {
                pM.Tracks.Clear();
            }

            // reset album cover
            coverImage.CoverArt = null;

            // Clearing the abort flag before a new worker starts keeps an abort from the previous
            // visit from cancelling this lookup.
            bAbortLoadCDInfo = false;
            IProject project = AppInfo.GetProjectAs<IProject>();
            if (project != null && project.CloseAppWithoutMessage)
            {
                project.CloseAppWithoutMessage = false;
            }

            // reset album info
            if (AppInfo.Project is IAlbumInformation)
            {
                (AppInfo.Project as IAlbumInformation).Reset();
            }

            // init track list for drive
            if (drive.HasDisc)
            {
                // Without a disc, no worker or progress window starts and the track list stays
                // empty.
                initTrackListForDriveInBackground(drive);
            }
        }

        /// <summary>
        /// The player is released in both directions. Going back drops tracks and cover. Going
        /// forward stamps the album fields onto the checked tracks.
        /// </summary>
        public override void OnLeave(Boolean nextPage)
        {
            base.OnLeave(nextPage);

            // release player device
            player.ReleasePlayer();

            // check previous page
            if (!nextPage)
            {
                // reset tracks list
                IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
                if (project != null)
                {
                    project.Tracks.Clear();
                }

                // reset album cover
                coverImage.CoverArt = null;
            }

            // set album tags for checked tracks
            if (nextPage)
            {
                // Unchecked tracks keep their own album fields; only checked tracks receive the
                // album information entered on this page.
                IMusicTracks pM = AppInfo.GetProjectAs<IMusicTracks>();
                IAlbumInformation pA = AppInfo.GetProjectAs<IAlbumInformation>();
                if (pM != null && pA != null)
                {
                    // set album tags for checked tracks
                    foreach (MusicTrack track in pM.Tracks)
                    {
                        if (!track.IsChecked)
                        {
                            continue; // skip track
                        }

                        track.Year = pA.Year;
                        track.Album = pA.AlbumName;
                        track.AlbumArtist = pA.Artist;
                        track.Genre = pA.Genre;
                        // Each checked track gets the same comment, built from the fixed prefix
                        // and the application name.
                        track.Comment = "Ripped by " + Codeman.ApplicationName;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the TOC synchronously on the calling UI thread, creates one MusicTrack per
        /// non-null entry, and then starts the background lookup with the progress window showing.
        /// </summary>
        private void initTrackListForDriveInBackground(AdavDrive drive)
        {
            // here is query CD info going to be doen, so show wait message while info is gathering in background...
            List<AdavHelper.TrackOnCd> tracksOnCdList = AdavHelper.GetTrackListFromDrive(drive); // read TOC, this could be quick because it read the TOC and won't read the whole drive...
            // No TOC or an empty one returns before any worker or progress window is created.
            if (tracksOnCdList == null || tracksOnCdList.Count <= 0)
            {
                return; // no track list
            }

            // Copy album tracks to local list 
            tracksOnCdList.ForEach(
                (AdavHelper.TrackOnCd track) =>
                {
                    // Null entries are skipped here, but the full list is still passed to the
                    // worker.
                    if (track != null)
                    {
                        (AppInfo.Project as IMusicTracks).Tracks.Add(new MusicTrack(track));
                    }
                });

            // backgrounf worker for query cd info 
            m_CdInfoWorker = new System.ComponentModel.BackgroundWorker();
            // Cancellation support is what allows the abort handler's CancelAsync call.
            m_CdInfoWorker.WorkerSupportsCancellation = true;
            m_CdInfoWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(LoadCdInfo_Worker_DoWork);
            m_CdInfoWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(LoadCdInfo_Worker_RunWorkerCompleted);

            // show wait screen while info is gathering...
            ShowProgress(Lang._("MusicStudio.Pages.RipAudioCDPage.ProgressText.LoadDiscInfo", "Loading CD information..."));

            // pass data to background worker
            TrackData d = new TrackData();
            // Progress is shown before RunWorkerAsync, so m_progressWindow already blocks
            // navigation when the worker starts.
            d.TrackList = tracksOnCdList;

            // For a mixed mode disc, the data track's start block, length and pregap are added so
            // the lookup can take them into account.
            if (drive != null && drive.HasDisc && drive.Disc is Adav2.Interop.MixedModeDisc)
            {
                // with mixed mode disc, pass the data track
                Adav2.Interop.MixedModeDisc mixedModeDisc = drive.Disc as Adav2.Interop.MixedModeDisc;
                d.DataTrack = new AdavHelper.TrackOnCd()
                    {
                        StartBlock = mixedModeDisc.GetStartBlockData(),
                        LengthBlocks = mixedModeDisc.GetLengthBlocksData(),
                        Pregap = mixedModeDisc.GetPregapData()
                    };
            }

            // The argument is boxed as a TrackData value and unpacked by LoadCdInfo_Worker_DoWork.
            m_CdInfoWorker.RunWorkerAsync(d);
        }

        /// <summary>
        ///	Read track list and cd info from the net resource.
        ///		get a list of TOC entries, send them to our lib to read the cd info
        ///		This is a background queue list
        /// </summary>
        private void LoadCdInfo_Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on the worker thread. Track and album objects are updated directly from here;
            // the genre and cover changes are sent to the UI thread through Dispatcher.Invoke.
            TrackData d = (TrackData)e.Argument;
            List<AdavHelper.TrackOnCd> tracksOnCdList = d.TrackList;
            AdavHelper.TrackOnCd dataTrack = d.DataTrack;

            // Small pause to get user the impression that we are searching for something...  :)
            System.Threading.Thread.Sleep(250);
            // An abort during the 250 ms pause ends the work before any lookup is made.
            if (bAbortLoadCDInfo)
            {
                // User abort...
                m_CdInfoWorker.CancelAsync();
                m_CdInfoWorker = null;
                return;
            }

            // Read the CD-Info
            var cdInfo = DiscInfoHelper.QueryCDInfo(tracksOnCdList, dataTrack);

            // Abort running thread (e.g. abort clicked)
            if (bAbortLoadCDInfo)
            {
                // The lookup call cannot be interrupted, so an abort during it is noticed only
                // here and the result is dropped without touching the tracks.
                if (m_CdInfoWorker != null)
                {
                    m_CdInfoWorker = null;
                }
                return;
            }

            // A null result leaves the tracks with numbered placeholder titles instead of
            // looked-up names.
            if (cdInfo != null)
            {
                addAlbumInfo(cdInfo, tracksOnCdList);
            }
            else
            {
                updateUnknownTracks();
            }


            // Cleanup memory
            GC.Collect();
            // Collects and finalizes right after the lookup objects go out of scope.
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Raised on the thread that started the worker, after DoWork returns, whether or not it
        /// was aborted.
        /// </summary>
        private void LoadCdInfo_Worker_RunWorkerCompleted(Object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // After an abort the window is already hidden. HideProgress would return early anyway,
            // because the abort handler nulled m_progressWindow.
            if (!bAbortLoadCDInfo)
            {
                HideProgress();
            }

            // update select buttons
            updateCheckedTrackOption(TrackListView.Items.Count);

            // select first track in track list and start player devie
            if (TrackListView.Items.Count > 0 && TrackListView.SelectedIndex < 0)
            {
                // Selecting row 0 also raises SelectionChanged when that handler is attached;
                // SetProjectTrack is invoked directly here as well.
                TrackListView.SelectedIndex = 0;
                Int32 i = TrackListView.SelectedIndex;
                if (i >= 0 && player != null)
                {
                    player.SetProjectTrack(i);
                }
            }
        }

        /// <summary>
        /// Copies the lookup result into the album information and into the project tracks by
        /// position, then strips a repeated artist prefix from titles and album name and loads the
        /// cover.
        /// </summary>
        private void addAlbumInfo(DiscInfoHelper.AlbumInfo cdInfo, List<AdavHelper.TrackOnCd> trackList)
        {
            // Update album info
            if (cdInfo == null)
            {
                return; // error
            }
            IAlbumInformation pA = AppInfo.GetProjectAs<IAlbumInformation>();
            if (pA == null)
            {
                return; // error
            }

            // Initally put the genre to the external app-dialog var.
            RipAlbumGenre = cdInfo.Genre;
            // The genre goes through RipAlbumGenre so that the combo box and genre list are
            // updated on the UI thread; the other album fields are set directly.
            pA.AlbumName = cdInfo.AlbumName;
            pA.Artist = cdInfo.Artist;
            pA.Year = cdInfo.Year;

            // Track info
            IMusicTracks pM = AppInfo.Project as IMusicTracks;
            if (pM == null)
            {
                return; // error
            }
            Boolean bArtistInTitleDetected = false;
            Int32 i;
            // Only positions present in both lists are updated. For example, with 12 looked-up
            // tracks and 11 TOC entries, tracks 0 to 10 are filled and the extra entry is ignored.
            int n = Math.Min(cdInfo.Tracks.Count, trackList.Count);
            for (i = 0; i < n; i++)
            {
                var trackCD = cdInfo.Tracks[i];
                MusicTrack track = pM.Tracks[i];
                track.Artist = trackCD.Artist;
                // An empty track artist falls back to the album artist.
                if (track.Artist.Length == 0 && pA.Artist.Length > 0)
                {
                    track.Artist = pA.Artist;
                }
                track.Title = trackCD.Title;

                track.Genre = cdInfo.Genre;
                track.Album = cdInfo.AlbumName;
                track.Year = cdInfo.Year;

                // force updating UI
                track.FireItSelfChanged();

                // Artist in title detect
                if (i == 0 || bArtistInTitleDetected)
                {
                    // Detection starts at track 0 and is rechecked only while it still holds, so
                    // one mismatch ends it. For example, if track 1 does not begin with its
                    // artist, the flag stays false and track 2 is never tested.
                    bArtistInTitleDetected = track.Title.StartsWith(track.Artist);
                }
            }
            // True only when every filled track title starts with its own artist.
            if (bArtistInTitleDetected)
            {
                // remove artist from title
                for (Int32 x = 0; x < n; x++)
                {
                    MusicTrack track = pM.Tracks[x];
                    // The artist's length is removed, then leading spaces and hyphens are trimmed.
                    // For example, "Band - Song" with artist "Band" becomes "Song".
                    track.Title = track.Title.Substring(track.Artist.Length).TrimStart(new char[] { ' ', '-' });
                }

                // remove artist from title
                if (pA.AlbumName.StartsWith(pA.Artist))
                {
                    // The album name is stripped only when the prefix rule held for all tracks,
                    // and then only if it starts with the album artist.
                    pA.AlbumName = pA.AlbumName.Substring(pA.Artist.Length).TrimStart(new char[] { ' ', '-' });
                }
            }

            // Set cover
            if (cdInfo.CoverUri != null && cdInfo.CoverUri.Length > 0)
            {
                Peru.Uri coverImageUri = null;
                try
                {
                    // An unparsable URI throws into the catch below, so a bad cover address is
                    // logged and the rest of the album information stays applied.
                    coverImageUri = new Peru.Uri(cdInfo.CoverUri);
                    if (coverImageUri != null)
                    {
                        // load cover
                        TrackCoverArtWork cover = new TrackCoverArtWork(CoverArtWork.Types.FrontCover);
                        bool setCoverOK = cover.setImage(coverImageUri, CoverArtWork.Types.FrontCover, null);
                        // The cover has already been loaded from the URI, so the URI is released
                        // before the UI update.
                        coverImageUri.Dispose();
                        if (setCoverOK && cover.IsOk)
                        {
                            // load at album cover box
                            this.Dispatcher.Invoke(new Action<TrackCoverArtWork>(
                                (TrackCoverArtWork _cover) =>
                                {
                                    // Assigning the cover control on the UI thread, with Invoke
                                    // waiting for it, keeps the worker from touching the control
                                    // directly.
                                    coverImage.CoverArt = _cover;
                                }), cover);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Cover failures are only logged; the album and track data set above stay in
                    // place.
                    log.Info("Error on setting cover image from album info:");
                    log.Exception(ex);
                }
                finally
                {
                    if (coverImageUri != null)
                    {
                        coverImageUri.Dispose();
                    }
                    coverImageUri = null;
                }
            }
        }

        private void updateUnknownTracks()
        {
            // Track list
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                var trackList = project.Tracks;
                // Used when the lookup returned nothing. Each track gets a numbered placeholder
                // title, and a single shared artist, if found, becomes the album artist.
                if (trackList == null || trackList.Count <= 0)
                {
                    return;
                }

                // artist
                String artist = "";
                foreach (var track in trackList)
                {
                    // album artist
                    if (track.Artist != null && track.Artist.Length > 0)
                    {
                        // The first non-empty artist is kept. Any different one switches to the
                        // "<VARIOUS>" marker, which then stays, since later artists also differ
                        // from the marker.
                        if (artist.Length <= 0)
                        {
                            artist = track.Artist;
                        }
                        else if (artist != track.Artist) // check multi artist
                        {
                            // For artists "", "A", "A" the result is "A"; for "A", "B" it is
                            // "<VARIOUS>", and no album artist is set.
                            artist = "<VARIOUS>";
                        }
                    }

                    // track title
                    track.Title = Lang._("MusicStudio.RipAudioCDPage.Title", "Title %TRACKNUMBER%")
                        .Replace("%TRACKNUMBER%", track.TrackNumber ?? "");
                    // The title template's %TRACKNUMBER% is replaced by the track number, or by
                    // nothing when the number is null.
                    track.FireItSelfChanged();
                }

                // album info
                if (artist.Length > 0 && artist != "<VARIOUS>")
                {
                    // Only a single shared artist is written to the album and to tracks whose
                    // artist is empty; "<VARIOUS>" is never written.
                    IAlbumInformation albumInfo = AppInfo.GetProjectAs<IAlbumInformation>();
                    if (albumInfo != null)
                    {
                        albumInfo.Artist = artist;
                    }
                    foreach (var track in trackList)
                    {
                        if (String.IsNullOrEmpty(track.Artist))
                        {
                            track.Artist = artist;
                            track.FireItSelfChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks every row in the list view, then sets the button states directly instead of
        /// recounting through updateCheckedTrackOption.
        /// </summary>
        private void SelectAllButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < TrackListView.Items.Count; i++)
            {
                MusicTrack track = TrackListView.Items[i] as MusicTrack;
                track.IsChecked = true;
            }

            // These states are set even when the list has no rows.
            DeselectAllButton.IsEnabled = true;
            SelectAllButton.IsEnabled = false;
        }

        private void DeselectAllButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < TrackListView.Items.Count; i++)
            {
                MusicTrack track = TrackListView.Items[i] as MusicTrack;
                track.IsChecked = false;
            }

            DeselectAllButton.IsEnabled = false;
            SelectAllButton.IsEnabled = true;
        }

        private void ShowProgress(string text)
        {
            // Turning off wizard navigation and the title buttons stops the user from leaving the
            // page while the lookup runs; HideProgress turns them back on.
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
            AppInfo.MainWindowTitleControl.IsHelpButtonEnabled = false;
            AppInfo.MainWindowTitleControl.IsHomeButtonEnabled = false;

            // Display in between message window
            m_progressWindow = new ProgressWindow(AppInfo.MainWindow);
            m_progressWindow.IsIndeterminate = true;
            m_progressWindow.Text = text;
            // The abort button is the only way to stop the lookup from the UI.
            m_progressWindow.AbortClick += new EventHandler(m_progressWindow_AbortClick);
            m_progressWindow.CenterOnParent(AppInfo.MainWindow);

            // Process waitcursor and display progress window
            m_progressWindow.ShowWindow();

            // Background blur
            AppInfo.MainWindow.BlurBackground();
        }

        private void m_progressWindow_AbortClick(object sender, EventArgs e)
        {
            // The flag is set before CancelAsync, so the worker sees it at its next check. A
            // lookup already running still finishes, but its result is discarded.
            bAbortLoadCDInfo = true;
            m_CdInfoWorker.CancelAsync();
            HideProgress();
        }

        private void HideProgress()
        {
            // Both the abort handler and the completion handler can reach this; a second call
            // returns at once.
            if (m_progressWindow == null)
            {
                return;
            }

            // kill progress window
            m_progressWindow.HideWindow();

            // Revert background blur
            AppInfo.MainWindow.RevertBackground();

            // Re-enables exactly the controls that ShowProgress disabled, then drops the window
            // reference, which is what lets CanLeavePage succeed again.
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;
            AppInfo.MainWindowTitleControl.IsHelpButtonEnabled = true;
            AppInfo.MainWindowTitleControl.IsHomeButtonEnabled = true;

            // release reference
            m_progressWindow = null;
        }

        /// <summary>
        /// Cover-Controll-Box: cover changed event.
        /// </summary>
        private void coverImage_CoverChanged(Object sender, EventArgs e)
        {
            CoverImageControl tmpSender = sender as CoverImageControl;
            if (tmpSender == null)
            {
                return;
            }

            // set automatic front cover for project setting
            TrackCoverArtWork cover = tmpSender.CoverArt;
            // A cover that failed to load is treated as no cover, so the tracks get null rather
            // than a broken image.
            if (cover != null && !cover.IsOk)
            {
                cover = null;
            }

            // when cover changes, set cover to track list
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project == null)
            {
                return;
            }
            // Every project track gets the cover, checked or not.
            foreach (var track in project.Tracks)
            {
                track.FrontCover = cover;
            }
        }

        /// <summary>
        /// Part of ICoverSearchDataProvider and also read by the artist text handler. Returns ""
        /// when the project has no album information.
        /// </summary>
        public String Artist
        {
            get
            {
                IAlbumInformation project = AppInfo.GetProjectAs<IAlbumInformation>();
                if (project == null)
                {
                    return "";
                }
                return project.Artist;
            }
        }

        public String AlbumName
        {
            get
            {
                IAlbumInformation project = AppInfo.GetProjectAs<IAlbumInformation>();
                if (project == null)
                {
                    return "";
                }
                return project.AlbumName;
            }
        }

        /// <summary>
        /// Copies the album artist from the project to every track, checked or not, and refreshes
        /// each row.
        /// </summary>
        private void ArtistTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project == null)
            {
                return;
            }

            // Read through the Artist property, so the value comes from the project's album
            // information rather than from the text box.
            String newArtist = Artist;
            foreach (var track in project.Tracks)
            {
                track.AlbumArtist = newArtist;
                track.FireItSelfChanged();
            }
        }

        private void AlbumNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project == null)
            {
                return;
            }

            String newAlbum = AlbumName;
            foreach (var track in project.Tracks)
            {
                track.Album = newAlbum;
                track.FireItSelfChanged();
            }
        }

        /// <summary>
        /// genre comboBox
        /// </summary>
        private void GenreBox_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            // Delete removes the genre under the highlight in the open drop-down, but only when it
            // is user-defined.
            if (e.Key == Key.Delete)
            {
                ComboBoxItem comboBoxItem;
                foreach (String item in GenreBox.Items)
                {
                    // Only items with a generated container can be highlighted; items without one
                    // give null and are skipped.
                    comboBoxItem = GenreBox.ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem;
                    if (comboBoxItem != null && comboBoxItem.IsHighlighted)
                    {
                        GenreListHelper.DeleteGenreIfUserDefined(item);
                    }
                }
            }
        }

        private void ExtendedSettingsButton_Click(Object sender, EventArgs e)
        {
            IExtendedProjectSettings project = AppInfo.GetProjectAs<IExtendedProjectSettings>();
            // Does nothing when the project does not support extended settings or has none.
            if (project == null || !project.HasExtendedSettings)
            {
                return;
            }

            // call event
            project.ShowExtendedSettingsDialog();
        }
    }
}
