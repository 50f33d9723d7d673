/*
 * Bridges the application to the Ash_Inet2 registration and menu functions. It reports whether the
 * registration is full or trial, classifies the shareware type, builds WPF context-menu entries
 * from the menu list Ash_Inet2 supplies, and routes clicks on those entries back into Ash_Inet2.
 * Each generated item carries its menu ID in Tag. The shared click handler reads that ID, passes
 * it to ExecuteAshInetMenuID, and shuts the application down when the result asks to exit. Menu
 * and message processing pass the handle obtained from the main window's AshInetInteropWindow, so
 * that window must already exist when they run.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Ash_Inet;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Classes
{
    public static class AshInetHelper
    {
        #region Logging
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #endregion

        #region VersionFeatures

        /// <summary>
        /// Unknown is returned only when querying the registration manager throws.
        /// </summary>
        public enum VersionFeatures 
        {
            Unknown = 0,
            TRIAL = 1,
            FULL = 2
        };

        /// <summary>
        /// Only a return value of exactly 1 counts as FULL; any other value, including 0, yields
        /// TRIAL.
        /// </summary>
        public static VersionFeatures GetVersionFeatures()
        {
            VersionFeatures eVersionFeatures = VersionFeatures.Unknown;
            try
            {
                int nIsFullVersion = Ash_Inet.Ash_Inet2.ainet_RegistrationManagerIsFullVersion();
                if (nIsFullVersion == 1)
                    eVersionFeatures = VersionFeatures.FULL;
                else
                    eVersionFeatures = VersionFeatures.TRIAL;
            }
            catch (Exception e)
            {
                // A failed query is logged at info level and reported as Unknown instead of
                // propagating, so callers must treat Unknown as neither trial nor full.
                log.Info("WARNING: Can not get Version features\n" + e.Message + "\n" + e.StackTrace);
                eVersionFeatures = VersionFeatures.Unknown;
            }
            return eVersionFeatures;
        }

        public static bool IsVNR()
        {
            // Are we a VNR? (VNR = Valid Non Registered)
            Ash_Inet.Ash_Inet2.AinetSharewarType eAinetType = Ash_Inet.Ash_Inet2.ainet_RegistrationManagerGetSharewareType();
            // Only the four VNR shareware types listed here return true; every other enum value
            // falls to the default and returns false.
            switch (eAinetType)
            {
                case Ash_Inet.Ash_Inet2.AinetSharewarType.E_AINET_SHAREWAR_TYPE_VNR_PURCHASED_PRODUCT:
                case Ash_Inet.Ash_Inet2.AinetSharewarType.E_AINET_SHAREWAR_TYPE_VNR_UNLIMITED_OFFER_RUNNING_OUT:
                case Ash_Inet.Ash_Inet2.AinetSharewarType.E_AINET_SHAREWAR_TYPE_VNR_DB_MIGRATION:
                case Ash_Inet.Ash_Inet2.AinetSharewarType.E_AINET_SHAREWAR_TYPE_VNR_DB_MIGRATION_RUNNING_OUT:
                    return true;

                default:
                    return false;
            }
        }
        #endregion

        #region ContextMenus
        /// <summary>
        /// Appends one entry per Ash_Inet2 menu index of the given type after any items already in
        /// menu; the item count is queried again on every loop pass.
        /// </summary>
        public static void CreateAshInetMenu(ContextMenu menu, Ash_Inet.Ash_Inet2.AinetMenuType type)
        {
            for (int i = 0; i < Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(type); i++)
            {
                Ash_Inet.Ash_Inet2.AinetMenuID eMenuID = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsID(type, i);
                // Separator entries get no text or image lookup.
                if (eMenuID == Ash_Inet.Ash_Inet2.AinetMenuID.E_AINET_SEPARATOR)
                {
                    menu.Items.Add(new Separator());
                    continue;
                }
                // The text is copied into a managed string before the wide string is released
                // through ainet_FreeWideString, so the copy has to come first; the image path
                // below follows the same order.
                IntPtr sWidePointer1 = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsText(type, i);
                string sMenuText = Marshal.PtrToStringUni(sWidePointer1);
                Ash_Inet.Ash_Inet2.ainet_FreeWideString(sWidePointer1);

                IntPtr sWidePointer2 = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsImagePNG(type, i);
                string sImagePath = Marshal.PtrToStringUni(sWidePointer2);
                Ash_Inet.Ash_Inet2.ainet_FreeWideString(sWidePointer2);

                // Every item shares one click handler, and Tag holds the menu ID that handler
                // needs to act.
                var item = new MenuItem();
                item.Click += addAshInetMenuItem_OnClick;
                item.Tag = eMenuID;
                item.Header = sMenuText;

                // An empty, relative or unloadable image path only costs the icon: new Uri with
                // UriKind.Absolute or the bitmap load throws, the exception is logged, and the
                // item is still added without an icon.
                try
                {
                    var bi3 = new System.Windows.Media.Imaging.BitmapImage();
                    bi3.BeginInit();
                    bi3.UriSource = new Uri(sImagePath, UriKind.Absolute);
                    bi3.EndInit();

                    var img = new Image() {Source = bi3};
                    item.Icon = img;
                }
                catch (Exception e)
                {
                    log.Exception(e);
                }
                menu.Items.Add(item);
            }
        }

        /// <summary>
        /// The crash-log ID first runs the App's crash report step and then still goes on to
        /// ainet_ProcessMenuItem; BuyNow is handed to ExecuteAshInetMenuIdBuyNow and never reaches
        /// the generic call below.
        /// </summary>
        public static Ash_Inet.Ash_Inet2.AinetResult ExecuteAshInetMenuID(Ash_Inet.Ash_Inet2.AinetMenuID menuID)
        {
            if (menuID == Ash_Inet.Ash_Inet2.AinetMenuID.E_AINET_OPEN_CRASH_LOG)
            {
                (Application.Current as App).AddAshInetCrashReports();
            }
            else if (menuID == Ash_Inet.Ash_Inet2.AinetMenuID.BuyNow)
            {
                return ExecuteAshInetMenuIdBuyNow("x-pos=ai_menu");
            }

            // The menu ID is passed as its integer value together with the handle from the main
            // window's interop window.
            Ash_Inet.Ash_Inet2.AinetResult eResult = Ash_Inet.Ash_Inet2.ainet_ProcessMenuItem(
                AppInfo.MainWindow.AshInetInteropWindow.EnsureHandle(), (int)menuID);
            return eResult;
        }

        /// <summary>
        /// Same path as a menu item, but for the in-app message selected by index.
        /// </summary>
        public static Ash_Inet.Ash_Inet2.AinetResult ExecuteAshInetInAppMessageIndex(int index)
        {
            Ash_Inet.Ash_Inet2.AinetResult eResult = Ash_Inet.Ash_Inet2.ainet_ProcessInAppMessage(
                AppInfo.MainWindow.AshInetInteropWindow.EnsureHandle(), index);
            return eResult;
        }

        /// <summary>
        /// Opens the buynow web target with the given position parameter, then also sends menu item
        /// 23 to ainet_ProcessMenuItem and returns that result.
        /// </summary>
        public static Ash_Inet.Ash_Inet2.AinetResult ExecuteAshInetMenuIdBuyNow(string sPosParam)
        {
            AshInetManager.OpenWebTargetInBrowser2("buynow", sPosParam);

            Ash_Inet.Ash_Inet2.AinetResult eResult = Ash_Inet.Ash_Inet2.ainet_ProcessMenuItem(
                AppInfo.MainWindow.AshInetInteropWindow.EnsureHandle(), 23);
            return eResult;
        }

        /// <summary>
        /// Sender must be a MenuItem built by CreateAshInetMenu, because Tag is cast straight to
        /// AinetMenuID.
        /// </summary>
        private static void addAshInetMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            var eMenuID = (Ash_Inet.Ash_Inet2.AinetMenuID) item.Tag;

            Ash_Inet.Ash_Inet2.AinetResult eResult = ExecuteAshInetMenuID(eMenuID);
            // Both EXIT and EXIT_PELMEREL end the whole application; every other result leaves it
            // running.
            if (eResult == Ash_Inet.Ash_Inet2.AinetResult.EXIT ||
                eResult == Ash_Inet.Ash_Inet2.AinetResult.EXIT_PELMEREL)
            {
                Application.Current.Shutdown();
                return;
            }
        }
        #endregion
    }
}
