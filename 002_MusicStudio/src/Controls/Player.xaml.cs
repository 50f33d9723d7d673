/*
 * A UserControl that drives one audio player, shared through AppInfo.Player and guarded by
 * AppInfo.PlayerLock. Play creates that player from PlayerProperties.AudioSource or the current
 * track's SourceURI and subscribes Player_Position to its Position event. That handler sends
 * progress to PlayerProperties at most every 250 ms while playing. When the state turns Stopped,
 * it releases the player and moves to the next project track. Hosts can veto play and pause
 * through events, and prev/next buttons move through PlayerProperties' track index. Teardown
 * always goes through DisposePlayerNoLock, which resets the progress and unchecks the play button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Interaction logic for Player.xaml
    /// </summary>
    public partial class Player : UserControl
    {
        /// <summary>
        /// When above zero, playback seeks to this position right after Play(), which overrides the
        /// seek to the seeker's value.
        /// </summary>
        public double PlayStartOffset { get; set; }

        /// <summary>
        /// Use this delegate type to subscribe to the PlayButtonClick event. If a handler returns false, the player will not play the selected track.
        /// </summary>
        /// <returns>TRUE if successful.</returns>
        public delegate bool PlayerButtonClickHandler(Player sender);

        /// <summary>
        /// With several subscribers, only the last handler's return value counts, because a
        /// multicast delegate returns the last result; false unchecks the button and aborts
        /// playback.
        /// </summary>
        public event PlayerButtonClickHandler PlayButtonClick;

        /// <summary>
        /// A false return re-checks the play button and leaves the player as it was.
        /// </summary>
        public event PlayerButtonClickHandler PauseButtonClick;

        public delegate void PlayerStoppedHandler(Player sender);

        /// <summary>
        /// Raised only when DisposePlayerNoLock actually disposed an existing player.
        /// </summary>
        public event PlayerStoppedHandler PlayerStopped;

        public delegate void PlayerPositionHandler(Player sender, double fCurrentPosition, double fDuration);

        public event PlayerPositionHandler PlayerPosition;

        /// <summary>
        /// Carries the old and new CurrentTrackIndex after a successful prev/next move.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<int> PlayerChangedProjectTrack;

        /// <summary>
        /// Time of the last position update forwarded to the UI, used for the 250 ms throttle in
        /// Player_Position.
        /// </summary>
        private DateTime m_LastEventTimestamp = DateTime.Now;
        /// <summary>
        /// State from the most recent Position callback; setProgress writes only while this is
        /// Playing, unless the update is forced.
        /// </summary>
        private MusicStudio.Interop.Player.PlayerState m_lastEventPlayerState = MusicStudio.Interop.Player.PlayerState.Stopped;
        public Interop.Player.PlayerState LastEventPlayerState { get { return m_lastEventPlayerState; } }

        public Player()
        {
            InitializeComponent();

            PlayStartOffset = 0;

            VolumeControlButton.UpdateVolumeFromInteropPlayer(1);
        }

        public MusicStudio.Interop.Classes.AudioSource AudioSource
        {
            get
            {
                return (this.PlayerProperties).AudioSource;
            }
            set
            {
                (this.PlayerProperties).AudioSource = value;
            }
        }

        /// <summary>
        /// Releases the player only when the given track is the one loaded, so removing any other
        /// track leaves playback running.
        /// </summary>
        public void DeselectTrackIfSelected(Classes.MusicTrack track)
        {
            if (track == (this.PlayerProperties).Track)
            {
                ReleasePlayer();
                (this.PlayerProperties).Track = null;
            }
        }

        public void SetTitleAndAlbum(string sTitle, string sAlbum)
        {
            (this.PlayerProperties).Title = sTitle;
            (this.PlayerProperties).Album = sAlbum;
        }

        public void SetTitleAndAlbumVisibility(bool bIsVisible)
        {
            if (bIsVisible)
            {
                if (TitleAndAlbumGrid.Visibility != Visibility.Visible)
                {
                    TitleAndAlbumGrid.Visibility = Visibility.Visible;
                }
                this.PlayerSeeker.VerticalAlignment = VerticalAlignment.Top;
            }
            else
            {
                if (TitleAndAlbumGrid.Visibility != Visibility.Collapsed)
                {
                    TitleAndAlbumGrid.Visibility = Visibility.Collapsed;
                }
                this.PlayerSeeker.VerticalAlignment = VerticalAlignment.Center;
            }
            this.InvalidateVisual();
        }

        public Interfaces.IMusicTracks Project
        {
            get
            {
                return (this.PlayerProperties).Project;
            }
            set
            {
                (this.PlayerProperties).Project = value;
            }
        }

        /// <summary>
        /// Stops and drops any running player before changing the index, then returns true only if
        /// PlayerProperties kept the index it was given.
        /// </summary>
        public bool SetProjectTrack(int index)
        {
            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                {
                    AppInfo.Player.Stop();
                    DisposePlayerNoLock();
                }
            }
            (this.PlayerProperties).CurrentTrackIndex = index;
            return (this.PlayerProperties).CurrentTrackIndex == index;
        }

        public bool DoAllowTracklistNavigation
        {
            get
            {
                return PrevTrackButton.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    PrevTrackButton.Visibility = Visibility.Visible;
                    NextTrackButton.Visibility = Visibility.Visible;
                }
                else
                {
                    PrevTrackButton.Visibility = Visibility.Collapsed;
                    NextTrackButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        public bool DoPlayCheckedTracksOnly
        {
            get
            {
                return (this.PlayerProperties).DoPlayCheckedProjectTracksOnly;
            }
            set
            {
                (this.PlayerProperties).DoPlayCheckedProjectTracksOnly = value;
            }
        }

        /// <summary>
        /// The caller is expected to hold AppInfo.PlayerLock where other threads may touch the
        /// player. Returns true only if a player existed, but it always unchecks the play button.
        /// </summary>
        private bool DisposePlayerNoLock()
        {
            bool bDidDisposePlayer = false;
            // Forced, because the last event state may still be Playing and the reset would
            // otherwise be ignored.
            setProgress(0, 0, true);
            if (AppInfo.Player != null)
            {
                if (AppInfo.Player.State != Interop.Player.PlayerState.Stopped)
                {
                    AppInfo.Player.Stop();
                }
                if (AppInfo.Player != null)
                {
                    AppInfo.Player.Dispose();
                }
                AppInfo.Player = null;
                setProgress(0, 0, true);
                if (PlayerStopped != null)
                {
                    PlayerStopped(this);
                }
                bDidDisposePlayer = true;
            }
            if (PlayPauseButton != null)
            {
                PlayPauseButton.IsChecked = false;
            }
            return bDidDisposePlayer;
        }

        public bool ReleasePlayer()
        {
            bool bDidDisposePlayer = false;
            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                {
                    bDidDisposePlayer = DisposePlayerNoLock();
                }
            }
            return bDidDisposePlayer;
        }

        /// <summary>
        /// Returns quietly while PlayerProperties is not yet available. Outside a forced update,
        /// values are written only while playing, so late events after a pause or stop do not move
        /// the display.
        /// </summary>
        private void setProgress(double fValue, double fMaximum, bool bForceUpdate = false)
        {
            if (this.PlayerProperties == null)
            {
                return;
            }

            if (bForceUpdate || m_lastEventPlayerState == MusicStudio.Interop.Player.PlayerState.Playing)
            {
                (this.PlayerProperties).Duration = fMaximum;
                (this.PlayerProperties).CurrentTime = fValue;
            }
        }

        /// <summary>
        /// Position callback from the player; it queues all UI work through the Dispatcher and
        /// always returns true.
        /// </summary>
        private bool Player_Position(double duration, double position, MusicStudio.Interop.Player.PlayerState state)
        {
            // Triggers only on the change into Stopped, so repeated Stopped reports do not release
            // the player or advance the track again.
            if (state == Interop.Player.PlayerState.Stopped && m_lastEventPlayerState != state) 
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // Advancing happens only if a player was really released and a track is
                        // loaded, and the next track starts playing at once.
                        var released = ReleasePlayer();
                        if (PlayerProperties.HasTrack)
                        {
                            if (released)
                            {
                                // Play Next Track in List.
                                var changed = DoGoToNextProjectTrack(true);
                                // When there is no next track, the display is reset to the start
                                // of the current track, with its Length as the duration.
                                if (!changed)
                                {
                                    if (PlayerProperties.Track != null)
                                    {
                                        PlayerProperties.CurrentTime = 0.0;
                                        PlayerProperties.Duration = PlayerProperties.Track.Length;
                                    }
                                }
                            }
                        }
                    }));
            }

            // Stored at once rather than on the dispatcher, so the next callback's transition test
            // sees this state.
            m_lastEventPlayerState = state;

            // Non-Playing states are always forwarded. While playing, with callbacks every 100 ms,
            // only those more than 250 ms after the last forwarded one pass, which gives about one
            // update every 300 ms.
            if (state != Interop.Player.PlayerState.Playing || (DateTime.Now - m_LastEventTimestamp).TotalMilliseconds > 250)
            {
                m_LastEventTimestamp = DateTime.Now;

                // Dispatch to UI thread for more efficiency.
                this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        setProgress(position, duration);

                        if (PlayerPosition != null)
                        {
                            PlayerPosition(this, position, duration);
                        }
                    }));
            }

            return true;
        }

        public void Play()
        {
            OnPlayButtonClicked();
        }

        /// <summary>
        /// Does not take AppInfo.PlayerLock itself.
        /// </summary>
        public void Stop()
        {
            PlayPauseButton.IsChecked = false;

            if (AppInfo.Player != null)
            {
                AppInfo.Player.Stop();

                DisposePlayerNoLock();
            }

            // Resetting to Stopped makes a later Stopped report count as no transition, and it
            // stops non-forced progress writes.
            m_lastEventPlayerState = MusicStudio.Interop.Player.PlayerState.Stopped;
        }

        /// <summary>
        /// Runs when the play button becomes checked. The checks come in order: the button is
        /// unchecked and nothing happens if there is no source, if the track is not playable, or if
        /// a PlayButtonClick handler vetoes.
        /// </summary>
        private void OnPlayButtonClicked()
        {
            Classes.MusicTrack track;
            MusicStudio.Interop.Classes.AudioSource audioSource;

            track = (this.PlayerProperties).Track;
            audioSource = (this.PlayerProperties).AudioSource;

            if (track == null && audioSource == null)
            {
                PlayPauseButton.IsChecked = false;
                return;
            }

            if (track != null && !track.IsPlayable)
            {
                PlayPauseButton.IsChecked = false;
                return;
            }

            if (PlayButtonClick != null && !PlayButtonClick(this))
            {
                PlayPauseButton.IsChecked = false;
                return;
            }

            // An existing player is handled inside this block and always returns; a new player is
            // created only when none exists.
            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                {
                    if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Paused)
                    {
                        VolumeControlButton.UpdateInteropPlayerVolume();
                        // Pause() is used here to resume a paused player; if the state afterwards
                        // is not Playing, the player is thrown away.
                        AppInfo.Player.Pause();

                        if (AppInfo.Player.State == Interop.Player.PlayerState.Playing)
                        {
                            if (PlayPauseButton.IsChecked == false || PlayPauseButton.IsChecked == null)
                            {
                                PlayPauseButton.IsChecked = true;
                            }
                        }
                        else
                        {
                            DisposePlayerNoLock();
                        }
                    }
                    else if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Stopped)
                    {
                        // A stopped player is only disposed on this click, so nothing plays until
                        // the next click creates a fresh player.
                        DisposePlayerNoLock();
                    }
                    else if (PlayPauseButton.IsChecked == false || PlayPauseButton.IsChecked == null)
                    {
                        PlayPauseButton.IsChecked = true;
                    }
                    return;
                }

                // An AudioSource takes precedence over the track when both are set.
                if (audioSource != null)
                {
                    AppInfo.Player = new MusicStudio.Interop.Player(audioSource);
                }
                else if (track != null)
                {
                    AppInfo.Player = new MusicStudio.Interop.Player(track.SourceURI);
                }

                // Seeking to the seeker's value before Play makes playback start from wherever the
                // user left the seeker.
                double fTrackerValue = this.PlayerSeeker.Value; 
                if (fTrackerValue > 0)
                {
                    AppInfo.Player.Seek(fTrackerValue);
                }

                VolumeControlButton.UpdateInteropPlayerVolume();

                // Subscribed before Play so the first state reports reach Player_Position.
                AppInfo.Player.Position += Player_Position;
                AppInfo.Player.Play();

                if (PlayStartOffset > 0)
                {
                    AppInfo.Player.Seek(PlayStartOffset);
                }

                if (PlayPauseButton.IsChecked == false || PlayPauseButton.IsChecked == null)
                {
                    PlayPauseButton.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Commands are dropped when no player exists.
        /// </summary>
        public void ProcessCommand(MusicStudio.Interop.Interfaces.ITrackCommand command)
        {
            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                {
                    AppInfo.Player.ProcessCommand(command);
                }
            }
        }

        private void OnPauseButtonClicked()
        {
            // A veto puts the button back to checked, because playback continues.
            if (PauseButtonClick != null && !PauseButtonClick(this))
            {
                PlayPauseButton.IsChecked = true;
                return;
            }

            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player == null)
                {
                    PlayPauseButton.IsChecked = false;
                    return;
                }

                // A player that has already stopped cannot pause, so it is disposed and the button
                // shows not playing.
                if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Stopped)
                {
                    DisposePlayerNoLock();
                    PlayPauseButton.IsChecked = false;
                }
                else
                {
                    // After Pause() the actual state decides the button: still Playing keeps it
                    // checked, any other state unchecks it.
                    AppInfo.Player.Pause();
                    if (AppInfo.Player.State == Interop.Player.PlayerState.Playing)
                    {
                        if (PlayPauseButton.IsChecked == false || PlayPauseButton.IsChecked == null)
                        {
                            PlayPauseButton.IsChecked = true;
                        }
                    }
                    else
                    {
                        PlayPauseButton.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Playing state is captured before the player is disposed. A paused player counts as not
        /// playing, so it is not restarted after the move.
        /// </summary>
        private void PrevTrackButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            bool bIsPlaying = false;
            lock (AppInfo.PlayerLock)
            {
                bIsPlaying = (AppInfo.Player != null && AppInfo.Player.State == Interop.Player.PlayerState.Playing);
                if (AppInfo.Player != null)
                {
                    DisposePlayerNoLock();
                }
            }

            var oldIndex = this.PlayerProperties.CurrentTrackIndex;

            // If there is no previous track, the player stays disposed and nothing restarts.
            if (this.PlayerProperties.GoToPreviousProjectTrack())
            {
                if (PlayerChangedProjectTrack != null)
                {
                    PlayerChangedProjectTrack(this, new RoutedPropertyChangedEventArgs<int>(oldIndex, this.PlayerProperties.CurrentTrackIndex));
                }

                if (bIsPlaying)
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        OnPlayButtonClicked();
                    }));
                }

            }
        }

        private void NextTrackButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            bool bIsPlaying = false;
            lock (AppInfo.PlayerLock)
            {
                bIsPlaying = (AppInfo.Player != null && AppInfo.Player.State == Interop.Player.PlayerState.Playing);
                if (AppInfo.Player != null)
                {
                    DisposePlayerNoLock();
                }
            }

            DoGoToNextProjectTrack(bIsPlaying);
        }

        /// <summary>
        /// Returns true only if PlayerProperties moved to another track; the event fires with both
        /// indexes before any restart.
        /// </summary>
        private bool DoGoToNextProjectTrack(bool bDoStartPlayingNextTrack)
        {
            var oldIndex = this.PlayerProperties.CurrentTrackIndex;

            if (this.PlayerProperties.GoToNextProjectTrack())
            {
                if (PlayerChangedProjectTrack != null)
                {
                    PlayerChangedProjectTrack(this, new RoutedPropertyChangedEventArgs<int>(oldIndex, this.PlayerProperties.CurrentTrackIndex));
                }

                if (bDoStartPlayingNextTrack)
                {
                    // Queued rather than called directly, so playback starts after the current
                    // handler has returned.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        OnPlayButtonClicked();
                    }));
                }

                return true; // success: changed track
            }

            return false; // failure
        }

        /// <summary>
        /// The click has already toggled IsChecked, so true means the user asked to play and false
        /// means pause.
        /// </summary>
        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if(PlayPauseButton == null)
            {
                return;
            }

            if(PlayPauseButton.IsChecked == true)
            {
                OnPlayButtonClicked();
            }
            else
            {
                OnPauseButtonClicked();
            }
        }

        private void PlayerSeeker_SeekerPositionChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            e.Handled = true;
            // The new value is passed as an argument to the queued seek. The seek is skipped if by
            // then there is no player or it has stopped.
            this.Dispatcher.BeginInvoke(new Action<double>((double _newValue) =>
            {
                lock (AppInfo.PlayerLock)
                {
                    if (AppInfo.Player != null && AppInfo.Player.State != Interop.Player.PlayerState.Stopped)
                    {
                        AppInfo.Player.Seek(_newValue);
                    }
                }
            }), e.NewValue);
        }
    }
}
