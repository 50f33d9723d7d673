/*
 * Modal message box with three modes chosen by the static ShowMessage overloads: plain with an
 * optional abort button, auto-closing after a countdown, or with a button that opens a log viewer.
 * The mode is applied in Window_ContentRendered. A non-null LogFileContent adds the log button and
 * takes precedence over any countdown. Otherwise a positive SecondsToAutoClose replaces the bottom
 * panel with a label and starts a one-second DispatcherTimer, whose ticks update the label and
 * close the box with AutoCloseResult when the count reaches zero. OnClosing stops the timer, so a
 * box closed by hand never ticks again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Dialogs
{
    public partial class MusicStudioMessagebox : BaseDialog
    {
        /// <summary>
        /// Exists only while a countdown runs; it is set back to null on expiry and on closing.
        /// </summary>
        private DispatcherTimer m_timer;
        private int m_nSecondsTillClose;

        /// <summary>
        ///     Shows a modal Message box with caption and text
        /// </summary>
        /// <param name="sCaption">Caption of the box.</param>
        /// <param name="sMessage">Text of the box.</param>
        /// <param name="bShowAbortButton">Shows the abort-button in the message box.</param>
        /// <returns>The result of the message box.</returns>
        public static bool ShowMessage(Window owner, string sCaption, string sMessage, bool bShowAbortButton)
        {
            MusicStudioMessagebox form = new MusicStudioMessagebox(owner, bShowAbortButton);
            return form.HandleShowModal(sCaption, sMessage);
        }

        public static bool ShowMessage(Window owner,
                                        string sCaption,
                                        string sMessage,
                                        int nSecondsToAutoClose,
                                        bool bAutoCloseResult = true)
        {
            // The auto-close variant always builds the box with the abort button shown.
            MusicStudioMessagebox form = new MusicStudioMessagebox(owner, true);
            form.SecondsToAutoClose = nSecondsToAutoClose;
            form.AutoCloseResult = bAutoCloseResult;
            return form.HandleShowModal(sCaption, sMessage);
        }

        public static bool ShowMessage(Window owner,
                                       string sCaption, 
                                       string sMessage, 
                                       string sLogFileContent)
        {
            // The log variant has no abort button; setting LogFileContent makes the rendered box
            // add a Show Log button.
            MusicStudioMessagebox form = new MusicStudioMessagebox(owner, false);
            form.LogFileContent = sLogFileContent;
            return form.HandleShowModal(sCaption, sMessage);
        }

        public MusicStudioMessagebox(Window owner, bool bShowAbortButton) : base("")
        {
            InitializeComponent();
            // Countdown template; every %SECONDS% in it is replaced by the remaining seconds.
            AutoCloseRemainingSecondsText = Ash_Lang2.Interop.Lang.@_("MusicStudio.Dialogs.MessageBox.AutoContinueLabel", "Continue in %SECONDS% seconds");
            // -1 disables the countdown, since it only starts for values above zero.
            SecondsToAutoClose = -1;
            AutoCloseResult = true;

            this.Owner = owner;
            ShowAbortButton = bShowAbortButton;
            LogFileContent = null;
        }

        /// <summary>
        /// Gets or sets the seconds till auto-close.
        /// </summary>
        public int SecondsToAutoClose { get; set; }
        /// <summary>
        /// Value given to both DialogResult and Result when the countdown reaches zero.
        /// </summary>
        public bool AutoCloseResult { get; set; }
        public string AutoCloseRemainingSecondsText { get; set; }
        /// <summary>
        /// When not null, the log button is shown and the auto-close countdown is skipped.
        /// </summary>
        public string LogFileContent { get; set; }

        public bool HandleShowModal(string sTitle, string sMessage)
        {
            CaptionLabel.Content = sTitle;
            MessageTextBlock.Text = sMessage;
            bool bReturn = HandleShowModal();
            // The owner reference is cleared once the modal call returns.
            Owner = null;
            return bReturn;
        }

        #region event handler

        private void logButton_Click(object sender, RoutedEventArgs e)
        {
            ShowLogDialog logDialog = new ShowLogDialog(AppInfo.MainWindow, LogFileContent);
            logDialog.HandleShowModal();
        }

        private void m_timer_Tick(object sender, EventArgs e)
        {
            // With SecondsToAutoClose 3, the label reads 3 at render, then 2, 1 and 0 on
            // successive ticks, and the box closes on the third tick.
            m_nSecondsTillClose--;
            if (m_BottomPanel != null && m_BottomPanel.Children.Count > 0)
            {
                // Only the first child is updated, which is the label that Window_ContentRendered
                // put there after clearing the panel.
                TextBlock label = m_BottomPanel.Children[0] as TextBlock;
                if (label != null)
                {
                    label.Text = AutoCloseRemainingSecondsText.Replace("%SECONDS%", m_nSecondsTillClose.ToString());
                }
            }
            if (m_nSecondsTillClose == 0)
            {
                m_timer.Stop();
                m_timer = null;

                // The close runs through the dispatcher and sets DialogResult, so the modal call
                // returns AutoCloseResult.
                Dispatcher.Invoke(new System.Action(() =>
                                                    {
                                                        DialogResult = AutoCloseResult;
                                                        Result = AutoCloseResult;
                                                        Close();
                                                    }));
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops a running countdown so a box closed by the user or by code gets no further
            // ticks.
            if (m_timer != null)
            {
                m_timer.Stop();
            }
            m_timer = null;
            base.OnClosing(e);
        }

        #endregion

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (LogFileContent != null)
            {
                if (m_BottomPanel != null)
                {
                    Button logButton = new Button();
                    logButton.Content = Ash_Lang2.Interop.Lang.@_("MusicStudio.ButtonLabel.ShowLog", "Show Log");
                    logButton.Click += new RoutedEventHandler(logButton_Click);
                    logButton.Style = (Style)Application.Current.Resources["MusicStudio.Style.Button"];
                    m_BottomPanel.Children.Add(logButton);
                }
            }
            else if (SecondsToAutoClose > 0)
            {
                m_nSecondsTillClose = SecondsToAutoClose;
                if (m_BottomPanel != null)
                {
                    TextBlock autoCloseLabel = new TextBlock();
                    autoCloseLabel.Style = Application.Current.Resources["MusicStudio.Style.TextBlock"] as Style;
                    autoCloseLabel.Text = AutoCloseRemainingSecondsText.Replace("%SECONDS%", m_nSecondsTillClose.ToString());
                    m_BottomPanel.Children.Clear();
                    m_BottomPanel.Children.Add(autoCloseLabel);
                }
                m_timer = new DispatcherTimer();
                m_timer.Interval = TimeSpan.FromSeconds(1);
                m_timer.Tick += new EventHandler(m_timer_Tick);
                m_timer.Start();
            }
        }
    }
}
