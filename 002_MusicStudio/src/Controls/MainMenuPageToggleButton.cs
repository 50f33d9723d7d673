/*
 * A main-menu toggle button that previews its page on hover: entering it shows its
 * MainWindowBackground in the main window and, if the button is unchecked, starts a 300 ms timer
 * that clicks it automatically. Leaving the button stops the timer, and it also clears the
 * background if the button is still unchecked. A real click stops the timer too. The timer fires
 * off the UI thread, so its click is queued onto the button's Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#pragma warning disable 1591

namespace MusicStudio.Controls
{
public class MainMenuPageToggleButton : LockedToggleButton, Interfaces.IMainMenuPageButton
{
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(MainMenuPageToggleButton), new PropertyMetadata(null));
        public Interfaces.MainMenuPageButtonTypeEnum ButtonType { get; set; }

        public static readonly DependencyProperty MainWindowBackgroundProperty = DependencyProperty.Register("MainWindowBackground", typeof(ImageSource), typeof(MainMenuPageToggleButton), new PropertyMetadata(null));
        public ImageSource MainWindowBackground { get { return (ImageSource)GetValue(MainWindowBackgroundProperty); } set { SetValue(MainWindowBackgroundProperty, value); } }
        public ImageSource Icon { get { return (ImageSource)GetValue(IconProperty); } set { SetValue(IconProperty, value); } }

        /// <summary>
        /// Created in the constructor and set to null only by the finalizer, so the null checks
        /// guard against use after finalization.
        /// </summary>
        private System.Timers.Timer m_clickTimer;

        public MainMenuPageToggleButton()
        {
            ToolTipService.SetIsEnabled(this, false);

            // AutoReset is true, but ClickTimerElapsed stops the timer on its first tick, so each
            // hover produces at most one automatic click.
            m_clickTimer = new System.Timers.Timer(300); // 300 milliseconds
            m_clickTimer.AutoReset = true;
            m_clickTimer.Elapsed += ClickTimerElapsed;
        }

        ~MainMenuPageToggleButton()
        {
            if (m_clickTimer != null)
            {
                m_clickTimer.Stop();
                m_clickTimer.Dispose();
            }
            m_clickTimer = null;
        }

        private void ClickTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopping first keeps the timer from ticking again every 300 ms while the queued
            // click is still pending.
            m_clickTimer.Stop();

            // Elapsed runs on a thread-pool thread, and OnClick changes WPF state, so the click
            // must run on the button's dispatcher.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                OnClick();
            }));
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (MainWindowBackground != null)
            {
                AppInfo.MainWindow.setFunctionBackground(MainWindowBackground, false);
            }

            // start timer to fake automatic click
            if (m_clickTimer != null)
            {
                // A checked button (true) never starts the countdown, so hovering the current page
                // does not click it again; false and null both count as unchecked.
                if (IsChecked == false || IsChecked == null)
                {
                    m_clickTimer.Start();
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (m_clickTimer != null)
            {
                m_clickTimer.Stop();
            }

            base.OnMouseLeave(e);

            if (MainWindowBackground != null)
            {
                // Only an unchecked button clears the preview, so the selected page's background
                // stays after the pointer leaves.
                if (IsChecked == false || IsChecked == null)
                {
                    AppInfo.MainWindow.setFunctionBackground(null, false);
                }
            }
        }

        protected override void OnClick()
        {
            if (m_clickTimer != null)
            {
                // A manual click within 300 ms of entering cancels the countdown, so no automatic
                // click follows it.
                m_clickTimer.Stop();
            }

            base.OnClick();
        }

        /// <summary>
        /// The explicit interface members forward straight to the inherited ToggleButton
        /// properties.
        /// </summary>
        bool? Interfaces.IMainMenuPageButton.IsChecked
        {
            get
            {
                return this.IsChecked;
            }
            set
            {
                this.IsChecked = value;
            }
        }

        object Interfaces.IMainMenuPageButton.ToolTip 
        {
            get
            {
                return this.ToolTip;
            }
            set
            {
                this.ToolTip = value;
            }
        }
}
}

#pragma warning restore 1591
