/*
 * Provides a volume control with a mute toggle button and a volume popup, keeping the two-way
 * bound Volume in step with the volume of AppInfo.Player. Every Volume change is pushed to the
 * player and re-checks the mute button, which shows as checked at zero volume. Muting remembers
 * the volume to restore, and a completed slider drag above zero updates that remembered value.
 * Mouse enter and leave handlers on the button and popup start or stop a one-second timer, and a
 * main window mouse-down handler, attached only while the control is visible, stops that timer
 * too.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Peru;
using System.Timers;
using Common;
using System.Windows.Controls.Primitives;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Interaction logic for PlayerVolumeToggleButton.xaml
    /// </summary>
    public partial class PlayerVolumeToggleButton : VisibilityDependentUserControl
    {
        #region Volume
        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume", typeof(double), typeof(PlayerVolumeToggleButton), 
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnVolumeChanged)));

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Errors from the player are ignored, so a failing player never blocks the value
            // change or the mute button update below.
            try
            {
                if (AppInfo.Player != null)
                {
                    AppInfo.Player.Volume = (double)e.NewValue;
                }
            }
            catch(Exception)
            {}

            ((PlayerVolumeToggleButton)d).UpdateMuteButtonState();
        }

        /// <summary>
        /// Pushes the current Volume to the player without changing it, for example once a player
        /// exists.
        /// </summary>
        public void UpdateInteropPlayerVolume()
        {
            try
            {
                if (AppInfo.Player != null)
                {
                    AppInfo.Player.Volume = Volume;
                }
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Pulls the player's volume into Volume, or uses the fallback when there is no player or
        /// reading it throws. Setting Volume also runs OnVolumeChanged, which writes the same value
        /// back to the player.
        /// </summary>
        public void UpdateVolumeFromInteropPlayer(double fFallbackVolume = 1.0f)
        {
            try
            {
                if (AppInfo.Player != null)
                {
                    Volume = AppInfo.Player.Volume;
                }
                else
                {
                    Volume = fFallbackVolume;
                }
            }
            catch(Exception)
            {
                Volume = fFallbackVolume;
            }
            UpdateMuteButtonState();
        }

        private void UpdateMuteButtonState()
        {
            // The flag keeps the Checked and Unchecked handlers from calling MutePlayer or
            // UnmutePlayer. Without it, a slider drag to zero would check the button and store 0
            // as the volume to restore.
            m_bIsInternalCheckStateUpdate = true;
            MuteButton.IsChecked = Volume <= 0.0d;
            m_bIsInternalCheckStateUpdate = false;
        }

        public void MutePlayer()
        {
            // Example: muting at 0.6 stores 0.6, and UnmutePlayer restores it.
            m_fUnmuteVolume = Volume;
            Volume = 0;
        }

        public void UnmutePlayer()
        {
            Volume = m_fUnmuteVolume;
        }

        private bool isMouseOverMuteButtonOrVolumePopup(Point absMousePos)
        {
            try
            {
                // The screen point is converted into each element's own coordinates and tested
                // against its size, inclusive of the edges: the button first, then the popup
                // border.
                Point localMousePos = MuteButton.PointFromScreen(absMousePos);
                if (localMousePos.X < 0 ||
                    localMousePos.Y <0 ||
                    localMousePos.X > MuteButton.ActualWidth ||
                    localMousePos.Y > MuteButton.ActualHeight)
                {
                    localMousePos = VolumePopupBorder.PointFromScreen(absMousePos);
                    if (localMousePos.X < 0 ||
                        localMousePos.Y < 0 ||
                        localMousePos.X > VolumePopupBorder.ActualWidth ||
                        localMousePos.Y > VolumePopupBorder.ActualHeight)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {}
            // Reached only when a conversion throws, for instance for an element not connected to
            // a presentation source, which counts as not over either element.
            return false;
        }
        #endregion

        #region Member
        private MouseButtonEventHandler m_mainWindowMouseDownCallback = null;
        private bool m_bIsInternalCheckStateUpdate = false;
        /// <summary>
        /// Volume to restore on unmute; starts at full volume (1.0).
        /// </summary>
        private double m_fUnmuteVolume = 1.0d;
        private System.Timers.Timer m_hideVolumePopupTimer = null;
        /// <summary>
        /// Delay in milliseconds before the hide timer elapses.
        /// </summary>
        private static readonly double HIDE_TIMER_DELAY = 1000;
        #endregion

        #region Constructors
        /**
         * Default Constructor.
         */
        public
            PlayerVolumeToggleButton()
                :
                    base()
        {
            this.InitializeComponent();
        }

        /**
         * Destructor
         */
        ~PlayerVolumeToggleButton()
        {
            if (m_mainWindowMouseDownCallback != null)
            {
                // Drops the subscription to the main window's MouseDown so the window no longer
                // refers to this handler.
                AppInfo.MainWindow.MouseDown -= m_mainWindowMouseDownCallback;
            }
            m_mainWindowMouseDownCallback = null;
        }
        #endregion

        protected override void OnVisibilityChanged(bool oldValue, bool newValue)
        {
            base.OnVisibilityChanged(oldValue, newValue);
            if (AppInfo.MainWindow == null)
            {
                return;
            }
            // Any earlier handler is removed first, so there is at most one subscription, and only
            // while the control is visible.
            if (m_mainWindowMouseDownCallback != null)
            {
                AppInfo.MainWindow.MouseDown -= m_mainWindowMouseDownCallback;
            }
            m_mainWindowMouseDownCallback = null;
            if (newValue)
            {
                m_mainWindowMouseDownCallback = new MouseButtonEventHandler(MainWindow_MouseDown);
                AppInfo.MainWindow.MouseDown += m_mainWindowMouseDownCallback;
            }
        }

        private void MainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            stopTimerToHideVolumePopup();
        }

        #region Handle Mouse Actions
        #region Timer to hide VolumePopup on Mouse Leave
        private void triggerTimerToHideVolumePopup()
        {
            if (m_hideVolumePopupTimer != null)
            {
                m_hideVolumePopupTimer.Stop();
            }
            // A new timer is made on each call, so every leave restarts the full one-second delay.
            m_hideVolumePopupTimer = new Timer(HIDE_TIMER_DELAY);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
            m_hideVolumePopupTimer.Elapsed += new ElapsedEventHandler(m_hideVolumePopupTimer_Elapsed);
            m_hideVolumePopupTimer.Start();
        }

        private void stopTimerToHideVolumePopup()
        {
            if (m_hideVolumePopupTimer != null)
            {
                m_hideVolumePopupTimer.Stop();
                m_hideVolumePopupTimer.Dispose();
            }
            m_hideVolumePopupTimer = null;
        }

        private void m_hideVolumePopupTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Only stops the timer and drops the reference; the timer object is not disposed here.
            if (m_hideVolumePopupTimer != null)
            {
                m_hideVolumePopupTimer.Stop();
            }
            m_hideVolumePopupTimer = null;
        }
        #endregion

        private void MuteToggleButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            stopTimerToHideVolumePopup();
        }

        private void MuteToggleButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The pointer is tested in screen coordinates, so moving from the button into the
            // popup, or back, does not start the hide timer.
            if (!isMouseOverMuteButtonOrVolumePopup(this.PointToScreen(e.GetPosition(this))))
            {
                triggerTimerToHideVolumePopup();
            }
        }

        private void VolumePopup_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            stopTimerToHideVolumePopup();
        }

        private void VolumePopup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!isMouseOverMuteButtonOrVolumePopup(this.PointToScreen(e.GetPosition(this))))
            {
                triggerTimerToHideVolumePopup();
            }
        }
        #endregion

        #region Handle SoundButton ClickActions
        private void MuteToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Marked handled so the toggle does not bubble further up.
            e.Handled = true;
            if (!m_bIsInternalCheckStateUpdate)
            {
                MutePlayer();
            }
        }

        private void MuteToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (!m_bIsInternalCheckStateUpdate)
            {
                UnmutePlayer();
            }
        }
        #endregion


        // called only once, when the thumb dragging has been completed
        private void VolumeSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // A cancelled drag, or a drag down to zero, leaves the restore value unchanged.
            // Example: drag to 0.6 and then to 0; unmuting restores 0.6.
            if (e.Canceled || Volume <= 0)
            {
                return;
            }
            m_fUnmuteVolume = Volume;
        }
    }
}
