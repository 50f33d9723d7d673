/*
 * A wizard page that, once entered, fills a panel with service buttons built from menu items and
 * in-app messages provided by the Ash_Inet libraries, then hands each button click back to those
 * libraries. The constructor sets the help topic, the title and the main window background.
 * OnEnter disables the title bar service button and OnLeave enables it again, while OnEntered
 * builds the buttons. Clicks change shared application state: they lower
 * AppInfo.MainWindowTitleControl.InAppMessageCount, remove the message type from
 * AppInfo.InAppMessages, and can shut the application down when the library returns an exit
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MusicStudio.Classes;
using MusicStudio.Controls;
using System.Runtime.InteropServices;
using Ash_Inet;
using Ash_Lang2.Interop;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for ServiceMenuPage.xaml
    /// </summary>
    public partial class ServiceMenuPage : WizardPage
    {
        #region "private vars"
        /// <summary>
        /// Class logger; here it records only exceptions raised while the in-app message buttons
        /// are built.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        #endregion


        #region "construction"
        /// <summary>
        /// Runs before the page is shown; the buttons are not created here but later in OnEntered.
        /// </summary>
        public ServiceMenuPage()
        {
            InitializeComponent();

            HelpTopic = Constants.HelpTopic_ServiceMenuPage;
            // Lang._ is given both the localization key and the English title text.
            PageTitle = Lang._("MusicStudio.Editor.ServiceMenuPage.Title", "Service Menu");

            // The as cast yields null if the resource is missing or is not an ImageSource, and
            // that null is passed on to setFunctionBackground.
            AppInfo.MainWindow.setFunctionBackground(App.Current.Resources["MusicStudio.ServiceBackground"] as ImageSource, false);
        }
        ~ServiceMenuPage()
        {
        }
        #endregion


        #region "event handler"
        /// <summary>
        /// Creates the service menu buttons from the menu items and the in-app messages.
        /// </summary>
        private void OnInitServiceMenu()
        {
            // These three locals are reused for every fixed menu button: ID, native text pointer
            // and converted text.
            int nMenuID = -1;
            IntPtr pText = IntPtr.Zero;
            string sText = string.Empty;

            ServiceMenuPageButton button = null;

            //HIDE FOR VNR
            if (!AshInetHelper.IsVNR())
            {
                //Check if main version
                if (AshInetHelper.GetVersionFeatures() != AshInetHelper.VersionFeatures.FULL)
                {
                    //BuyNowButton
                    nMenuID = (int)Ash_Inet2.AinetMenuID.BuyNow;
                    // The library returns a pointer to UTF-16 text for the menu ID; PtrToStringUni
                    // copies it up to the terminating null into a managed string, and gives null
                    // if the pointer is IntPtr.Zero.
                    pText = Ash_Inet2.ainet_GetMenuItemsTextByMenuID(nMenuID);
                    sText = Marshal.PtrToStringUni(pText);

                    // Fixed menu buttons get an empty second text and all share
                    // ServiceMenuButton_OnClick, which reads the menu ID back from the button.
                    button = new ServiceMenuPageButton(nMenuID, sText, "", GetIconForMenuID(nMenuID), new RoutedEventHandler(ServiceMenuButton_OnClick));
                    // The order of the Add calls is the display order: BuyNow (only when not VNR
                    // and the version is not FULL), then Marketplace, MoreDownloads, the in-app
                    // messages, and CheckUpdate last.
                    ServiceMenuPanel.Children.Add(button);
                }
            }

            //MarketPlace
            nMenuID = (int)Ash_Inet2.AinetMenuID.Marketplace;
            pText = Ash_Inet2.ainet_GetMenuItemsTextByMenuID(nMenuID);
            sText = Marshal.PtrToStringUni(pText);

            button = new ServiceMenuPageButton(nMenuID, sText, "", GetIconForMenuID(nMenuID), new RoutedEventHandler(ServiceMenuButton_OnClick));
            ServiceMenuPanel.Children.Add(button);
            // Marketplace and MoreDownloads call SetNewsCountCollapsed as soon as they are added;
            // the BuyNow button above does not.
            button.SetNewsCountCollapsed();


            //MoreDownloadsButton
            nMenuID = (int)Ash_Inet2.AinetMenuID.MoreDownloads;
            pText = Ash_Inet2.ainet_GetMenuItemsTextByMenuID(nMenuID);
            sText = Marshal.PtrToStringUni(pText);

            button = new ServiceMenuPageButton(nMenuID, sText, "", GetIconForMenuID(nMenuID), new RoutedEventHandler(ServiceMenuButton_OnClick));
            ServiceMenuPanel.Children.Add(button);
            button.SetNewsCountCollapsed();

            //OpenInAppmessageListButton            
            try
            {
                // In-app messages are listed only when at least one of the three channels is
                // enabled. Inside the try block, an exception is logged and stops any further
                // buttons, while buttons added before it remain in the panel.
                if (
                    Ash_Inet.AshInetManager.ChannelsGetEnabled("-updates-") ||
                    Ash_Inet.AshInetManager.ChannelsGetEnabled("-upgrades-") ||
                    Ash_Inet.AshInetManager.ChannelsGetEnabled("-cross-")
                    )
                {
                    // Messages are read by index from 0 to count-1, and each button stores its
                    // index so that the click handler can run that exact message.
                    int iInAppCount = Ash_Inet.AshInetManager.GetInAppMessageCount();
                    // Only an UPDATE message sets this flag, even when its text or name is empty
                    // and no button is made for it, so such a message still suppresses the
                    // CheckUpdate button.
                    bool bMessageExistent = false;

                    for (int i = 0; i < iInAppCount; i++)
                    {
                        Ash_Inet2.InAppMessageType eInAppType = Ash_Inet.AshInetManager.GetInAppMessageType(i);

                        //Auto Update
                        if (eInAppType == Ash_Inet2.InAppMessageType.UPDATE)
                        {
                            bMessageExistent = true;
                            string sText2 = Ash_Inet.AshInetManager.GetInAppMessageText(i);
                            string sName2 = Ash_Inet.AshInetManager.GetInAppMessageName(i);

                            // A message becomes a button only if both its text and its name are
                            // non-empty; otherwise it is skipped without a button.
                            if (sText2.Length > 0 && sName2.Length > 0)
                            {
                                // This constructor overload takes the message type cast to int and
                                // the message index instead of a menu ID, and the button is wired
                                // to ServiceInAppMessageButton_OnClick.
                                button = new ServiceMenuPageButton((int)eInAppType, i, sText2, sName2, GetIconForInAppMessage(eInAppType), new RoutedEventHandler(ServiceInAppMessageButton_OnClick));
                                ServiceMenuPanel.Children.Add(button);


                                // AppInfo.InAppMessages holds the types still counted as new. A
                                // type removed by an earlier click collapses the badge here, so it
                                // stays collapsed when the page is entered again.
                                if (!AppInfo.InAppMessages.Contains(eInAppType))
                                {
                                    button.SetNewsCountCollapsed();
                                }
                            }
                        }

                        //Upgrades
                        else if (eInAppType == Ash_Inet2.InAppMessageType.UPGRADE)
                        {
                            // UPGRADE messages follow the same build rules as UPDATE but leave
                            // bMessageExistent unchanged.
                            string sText2 = AshInetManager.GetInAppMessageText(i);
                            string sName2 = AshInetManager.GetInAppMessageName(i);

                            if (sText2.Length > 0 && sName2.Length > 0)
                            {
                                button = new ServiceMenuPageButton((int)eInAppType, i, sText2, sName2, GetIconForInAppMessage(eInAppType), new RoutedEventHandler(ServiceInAppMessageButton_OnClick));
                                ServiceMenuPanel.Children.Add(button);

                                if (!AppInfo.InAppMessages.Contains(eInAppType))
                                {
                                    button.SetNewsCountCollapsed();
                                }
                            }
                        }

                        //Cross Offers
                        else if (eInAppType == Ash_Inet2.InAppMessageType.IMT_CROSSOFFER)
                        {
                            // Cross-offer messages follow the same pattern and also leave
                            // bMessageExistent unchanged.
                            string sText2 = AshInetManager.GetInAppMessageText(i);
                            string sName2 = AshInetManager.GetInAppMessageName(i);

                            if (sText2.Length > 0 && sName2.Length > 0)
                            {
                                button = new ServiceMenuPageButton((int)eInAppType, i, sText2, sName2, GetIconForInAppMessage(eInAppType), new RoutedEventHandler(ServiceInAppMessageButton_OnClick));
                                ServiceMenuPanel.Children.Add(button);

                                if (!AppInfo.InAppMessages.Contains(eInAppType))
                                {
                                    button.SetNewsCountCollapsed();
                                }
                            }
                        }
                    }

                    // CheckUpdate is added only inside the enabled-channel branch and only when no
                    // UPDATE message was found, so with every channel disabled it does not appear.
                    if (!bMessageExistent)
                    {
                        //CheckUpdate
                        nMenuID = (int)Ash_Inet2.AinetMenuID.CheckUpdate;
                        pText = Ash_Inet2.ainet_GetMenuItemsTextByMenuID(nMenuID);
                        sText = Marshal.PtrToStringUni(pText);

                        button = new ServiceMenuPageButton(nMenuID, sText, "", GetIconForMenuID(nMenuID), new RoutedEventHandler(ServiceMenuButton_OnClick));
                        ServiceMenuPanel.Children.Add(button);

                        button.SetNewsCountCollapsed();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so entering the page never fails
                // because of the internet service.
                log.Exception(ex);
            }
        }
        /// <summary>
        /// Maps a fixed menu ID to an icon resource key; an unmatched ID or a missing or
        /// non-ImageSource resource returns null.
        /// </summary>
        private ImageSource GetIconForMenuID(int id)
        {
            string sResKey = null;

            if (id == (int)Ash_Inet2.AinetMenuID.Marketplace)
                sResKey = "MusicStudio.ServiceMenu.Icon.Marketplace";

            if (id == (int)Ash_Inet2.AinetMenuID.BuyNow)
                sResKey = "MusicStudio.ServiceMenu.Icon.BuyNow";

            if (id == (int)Ash_Inet2.AinetMenuID.MoreDownloads)
                sResKey = "MusicStudio.ServiceMenu.Icon.MoreDownloads";

            if (id == (int)Ash_Inet2.AinetMenuID.CheckUpdate)
                sResKey = "MusicStudio.ServiceMenu.Icon.CheckUpdate";


            // sResKey stays null when no ID matched, which skips the resource lookup.
            if (sResKey != null && sResKey.Length > 0)
                return Application.Current.Resources[sResKey] as ImageSource;

            return null;
        }
        /// <summary>
        /// Same lookup as GetIconForMenuID, but keyed by in-app message type, with null for an
        /// unmatched type or resource.
        /// </summary>
        private ImageSource GetIconForInAppMessage(Ash_Inet2.InAppMessageType type)
        {
            string sResKey = null;

            if (type == Ash_Inet2.InAppMessageType.UPDATE)
                sResKey = "MusicStudio.ServiceMenu.Icon.Update";

            if (type == Ash_Inet2.InAppMessageType.UPGRADE)
                sResKey = "MusicStudio.ServiceMenu.Icon.Upgrade";

            if (type == Ash_Inet2.InAppMessageType.IMT_CROSSOFFER)
                sResKey = "MusicStudio.ServiceMenu.Icon.Crossoffer";

            if (sResKey != null && sResKey.Length > 0)
                return Application.Current.Resources[sResKey] as ImageSource;

            return null;
        } 
        /// <summary>
        /// Attached only to menu buttons created in OnInitServiceMenu, so the direct cast holds for
        /// them; the stored int is converted back to the menu ID enum.
        /// </summary>
        private void ServiceMenuButton_OnClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement feSender = sender as FrameworkElement;
            ServiceMenuPageButton smpButton = (ServiceMenuPageButton)feSender;
            Ash_Inet2.AinetMenuID menuId = (Ash_Inet2.AinetMenuID)smpButton.AinetMenuID;

            // MoreDownloads does not go through ExecuteAshInetMenuID; it opens a web target with a
            // service-menu position parameter and returns early, so the message count is not
            // touched.
            if (menuId == Ash_Inet2.AinetMenuID.MoreDownloads)
            {
                Ash_Inet.AshInetManager.OpenWebTargetInBrowser2("moredownloads", "x-pos=service_menu");
                return;
            }

            Ash_Inet2.AinetResult eResult = AshInetHelper.ExecuteAshInetMenuID(menuId);

            // Application.Shutdown does not end this method, so the count handling below still
            // runs after an EXIT result.
            if (eResult == Ash_Inet2.AinetResult.EXIT)
            {
                System.Windows.Application.Current.Shutdown();
            }

            // Only in the FULL version does a click lower the title bar count by one and collapse
            // this button's badge, and every such click lowers the count again.
            if (AshInetHelper.GetVersionFeatures() == AshInetHelper.VersionFeatures.FULL)
            {
                //Remove 1 note on the settings button
                AppInfo.MainWindowTitleControl.InAppMessageCount--;
                smpButton.SetNewsCountCollapsed();
            }           
        }
        /// <summary>
        /// Marks the message as read before running it: the badge is collapsed, the count is
        /// lowered and the type is removed from AppInfo.InAppMessages, so this holds even if
        /// running the message leads to an exit.
        /// </summary>
        private void ServiceInAppMessageButton_OnClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement feSender = sender as FrameworkElement;
            ServiceMenuPageButton smpButton = (ServiceMenuPageButton)feSender;            
            smpButton.SetNewsCountCollapsed();

            AppInfo.MainWindowTitleControl.InAppMessageCount--;
            AppInfo.InAppMessages.Remove((Ash_Inet2.InAppMessageType)smpButton.InAppMessageType);

            // Runs the message by the index stored when the button was built; either of the two
            // exit results shuts the application down.
            Ash_Inet2.AinetResult eResult = AshInetHelper.ExecuteAshInetInAppMessageIndex(smpButton.IndexOfMessage);
            if (eResult == Ash_Inet2.AinetResult.EXIT || eResult == Ash_Inet2.AinetResult.EXIT_PELMEREL)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }
        #endregion


        #region "overrides"
        /// <summary>
        /// Disables the title bar service button while this page is shown; OnLeave enables it
        /// again.
        /// </summary>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            AppInfo.MainWindowTitleControl.IsServiceButtonEnabled = false;
        }
        /// <summary>
        /// Buttons are built after the base OnEntered, and this happens on every entry to the page.
        /// </summary>
        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);

            OnInitServiceMenu();
        }
        /// <summary>
        /// Leaving this page is never blocked.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            return true;
        }
        /// <summary>
        /// Pairs with OnEnter by enabling the title bar service button again.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            //Restore ServiceButton-Enabled
            AppInfo.MainWindowTitleControl.IsServiceButtonEnabled = true;
        }
        #endregion
    }
}
