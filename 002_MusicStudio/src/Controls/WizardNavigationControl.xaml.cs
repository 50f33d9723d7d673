namespace MusicStudio.Controls {
    using System.Windows;
    using Common;
    using Common.Wizard.Delegates;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Ash_Lang2.Interop;

    /// <summary>
    /// Interaction logic for WizardNavigationControl.xaml
    /// </summary>
    public partial class WizardNavigationControl : UserControl, INavigationControl {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the WizardNavigationControl class.
        /// </summary>
        public WizardNavigationControl() {
            // InitializeComponent must run first so that PrevButton and NextButton exist for the
            // properties below.
            InitializeComponent();

            // Register localized property
            Lang._("MusicStudio.WizardNavigationControl.CurrentPageProgress", "Page %CURRENTPAGE% of %MAXPAGE%");
        }
        #endregion Constructor

        #region Events
        /// <summary>
        /// Occurs when the control Abort Button has been clicked.
        /// </summary>
        public event RoutedEventHandler AbortClick;

        /// <summary>
        /// Occurs when the control Help Button has been clicked.
        /// </summary>
        public event HelpClickHandler HelpClick;

        /// <summary>
        /// Occurs when the control Next Button has been clicked.
        /// </summary>
        public event RoutedEventHandler NextClick;

        /// <summary>
        /// Occurs when the control Previous Button has been clicked.
        /// </summary>
        public event RoutedEventHandler PrevClick;
        #endregion Events

        #region Properties
        /// <summary>
        /// Gets or sets the help topic.
        /// </summary>
        /// <value>The help topic.</value>
        public string HelpTopic {
            // Passed unchanged to HelpClick handlers; null is allowed and passed along as is.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the next button's enabled state.
        /// </summary>
        /// <value>The next button's enabled state.</value>
        public bool NextButtonEnabled {
            get {
                return NextButton.IsEnabled;
            }
            set {
                NextButton.IsEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the next button's text.
        /// </summary>
        /// <value>The next button's text.</value>
        public string NextButtonText {
            get {
                // Always returns the localized default; the setter ignores its value, so callers
                // cannot change the label.
                return Lang._("MusicStudio.Wizard.Navgation.Next", "Next");
            }
            set {
            }
        }

        /// <summary>
        /// Gets or sets the previous button's enabled state.
        /// </summary>
        /// <value>The previous button's enabled state.</value>
        public bool PreviousButtonEnabled {
            get {
                return PrevButton.IsEnabled;
            }
            set {
                PrevButton.IsEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the help button's enabled state.
        /// </summary>
        /// <value>The help button's enabled state.</value>
        public bool HelpButtonEnabled {
            get {
                // Help and abort enable state live on the main window's title control, so setting
                // them here affects that shared control and needs AppInfo.MainWindowTitleControl
                // to be set.
                return AppInfo.MainWindowTitleControl.IsHelpButtonEnabled;
            }
            set {
                AppInfo.MainWindowTitleControl.IsHelpButtonEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the abort button's enabled state.
        /// </summary>
        /// <value>The abort button's enabled state.</value>
        public bool AbortButtonEnabled {
            get {
                return AppInfo.MainWindowTitleControl.IsHomeButtonEnabled;
            }
            set {
                AppInfo.MainWindowTitleControl.IsHomeButtonEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the Previous button's text.
        /// </summary>
        /// <value>The Previous button's text.</value>
        public string PreviousButtonText {
            get {
                return Lang._("MusicStudio.Wizard.Navgation.Back", "Back");
            }
            set {
            }
        }

        /// <summary>
        /// Gets or sets the visibility.
        /// </summary>
        Visibility INavigationControl.Visibility {
            get {
                return this.Visibility;
            }
            set {
                this.Visibility = value;
            }
        }
        #endregion Properties



        /// <summary>
        /// Called when the user clicked the Help Button.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        public void DoClickHelp(object sender) {
            if (HelpClick != null) {
                // The sender given by the caller is passed on, unlike DoClickAbort, which always
                // reports this control.
                HelpClick(sender, HelpTopic);
            }
        }

        /// <summary>
        /// Called when the user clicked the Abort Button.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        public void DoClickAbort(object sender) {
            if (AbortClick != null) {
                // Handlers get null event args, so they must not read e.
                AbortClick(this, null);
            }
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e) {
            // Guarded again because the click can arrive by other paths while the button is
            // disabled; a click on a disabled button is still marked handled.
            if (true == PrevButton.IsEnabled) {
                if (null != PrevClick) {
                    PrevClick(this, null);
                }
            }
            // Marked handled so the Click does not bubble to outer handlers that might navigate a
            // second time.
            e.Handled = true;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e) {
            if (true == NextButton.IsEnabled) {
                if (null != NextClick) {
                    NextClick(this, null);
                }
            }
            e.Handled = true;
        }

        private void OnButtonMouseEnter(object sender, MouseEventArgs e) {
            ((FrameworkElement)sender).BeginStoryboard((Storyboard)this.Resources["ButtonMouseEnter"]);
        }

        private void OnButtonMouseLeave(object sender, MouseEventArgs e) {
            ((FrameworkElement)sender).BeginStoryboard((Storyboard)this.Resources["ButtonMouseLeave"]);
        }
    }
}
