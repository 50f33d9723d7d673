using System.Windows;
using System.Windows.Controls;
using MusicStudio.Classes;
using MusicStudio.Pages;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Title bar of the wizard: the current job's title, the help, home, service and buy-now
    /// buttons and the count of unread in-app messages on the service button.
    /// </summary>
    public partial class TitleContentControl : UserControl
    {
        #region Fields
        private int m_inAppMessageCount = 0;
        #endregion

        #region Constructor
        public TitleContentControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Title of the running job; null shows none.
        /// </summary>
        public string WizardTitle
        {
            get { return WizardTitleText.Text; }
            set { WizardTitleText.Text = value; }
        }

        /// <summary>
        /// Shows or hides all buttons (dialogs use the control as a plain header).
        /// </summary>
        public bool ButtonsVisible
        {
            get { return ButtonPanel.Visibility == Visibility.Visible; }
            set { ButtonPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsHelpButtonEnabled
        {
            get { return HelpButton.IsEnabled; }
            set { HelpButton.IsEnabled = value; }
        }

        public bool IsHomeButtonEnabled
        {
            get { return HomeButton.IsEnabled; }
            set { HomeButton.IsEnabled = value; }
        }

        public bool IsServiceButtonEnabled
        {
            get { return ServiceButton.IsEnabled; }
            set { ServiceButton.IsEnabled = value; }
        }

        public bool BuyNowButtonVisible
        {
            get { return BuyNowButton.Visibility == Visibility.Visible; }
            set { BuyNowButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string BuyNowButtonText
        {
            get { return BuyNowButton.Content as string; }
            set { BuyNowButton.Content = value; }
        }

        /// <summary>
        /// Number shown on the service button; the badge is hidden at zero or below.
        /// </summary>
        public int InAppMessageCount
        {
            get { return m_inAppMessageCount; }
            set
            {
                m_inAppMessageCount = value;
                InAppMessageCountText.Text = value.ToString();
                InAppMessageBadge.Visibility = value > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        #region Event handlers
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            AppInfo.Wizard.NavigationControl.DoClickHelp(this);
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            AppInfo.Wizard.NavigationControl.DoClickAbort(this);
        }

        /// <summary>
        /// Opens the service menu from the main menu (the only page that enables this button).
        /// </summary>
        private void ServiceButton_Click(object sender, RoutedEventArgs e)
        {
            MainMenuPage mainMenu = AppInfo.MainPage as MainMenuPage;
            if (mainMenu != null)
            {
                mainMenu.ServiceMenuPageShow();
            }
        }

        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            AshInetHelper.ExecuteAshInetMenuIdBuyNow("x-pos=title");
        }
        #endregion
    }
}
