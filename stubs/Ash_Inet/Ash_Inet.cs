// Stand-in for the maker's online services library (Ash_Inet): updates, in-app messages,
// analytics, problem reports, menus, purchase and registration. Nothing is sent or opened; there
// are no menu items and no messages; registration answers unpaid and the licence check refuses.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ash_Inet
{
    /// <summary>
    /// Product-level services: licence check, in-app messages, channels, web targets, analytics.
    /// </summary>
    public static class AshInetManager
    {
        /// <summary>
        /// The licence check run at start-up. The stand-in has no licence server: it refuses.
        /// </summary>
        public static bool StartAllChecks(IntPtr hwnd)
        {
            return false;
        }

        public static void SetProductLang(string languageId)
        {
        }

        /// <summary>
        /// Whether a message channel ("-updates-", "-upgrades-", "-cross-") is on: none is.
        /// </summary>
        public static bool ChannelsGetEnabled(string channel)
        {
            return false;
        }

        /// <summary>
        /// Opens a web target ("buynow", ...) in the browser; the stand-in opens nothing.
        /// </summary>
        public static void OpenWebTargetInBrowser2(string target, string posParam)
        {
        }

        public static void AnalyticsManagerStartFeature(string feature)
        {
        }

        public static void AnalyticsManagerAddInfo(string feature, string info)
        {
        }

        #region In-app messages (there are none)
        public static int GetInAppMessageCount()
        {
            return 0;
        }

        public static Ash_Inet2.InAppMessageType GetInAppMessageType(int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public static string GetInAppMessageText(int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public static string GetInAppMessageName(int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }
        #endregion
    }

    /// <summary>
    /// The native-style interface: menus, problem reports and registration. Strings come back as
    /// UTF-16 pointers.
    /// </summary>
    public static class Ash_Inet2
    {
        #region Types
        public enum AinetMenuType
        {
            AINET_MENUTYPE_SETTINGS,
            AINET_MENUTYPE_PELMEREL,
            AINET_MENUTYPE_HELP
        }

        public enum AinetMenuID
        {
            E_AINET_SEPARATOR = 0,
            E_AINET_OPEN_CRASH_LOG = 1,
            CheckUpdate = 10,
            BuyNow = 20,
            Marketplace = 21,
            MoreDownloads = 22
        }

        public enum AinetResult
        {
            OK = 0,
            EXIT = 1,
            EXIT_PELMEREL = 2
        }

        public enum InAppMessageType
        {
            UPDATE,
            UPGRADE,
            IMT_CROSSOFFER
        }

        public enum AinetSharewarType
        {
            E_AINET_SHAREWAR_TYPE_NONE = 0,
            E_AINET_SHAREWAR_TYPE_VNR_PURCHASED_PRODUCT,
            E_AINET_SHAREWAR_TYPE_VNR_UNLIMITED_OFFER_RUNNING_OUT,
            E_AINET_SHAREWAR_TYPE_VNR_DB_MIGRATION,
            E_AINET_SHAREWAR_TYPE_VNR_DB_MIGRATION_RUNNING_OUT
        }
        #endregion

        #region Members
        private static readonly Dictionary<int, IntPtr> m_menuTexts = new Dictionary<int, IntPtr>();
        #endregion

        #region Registration
        /// <summary>
        /// 1 for a paid full version; the stand-in answers 0 (unpaid).
        /// </summary>
        public static int ainet_RegistrationManagerIsFullVersion()
        {
            return 0;
        }

        /// <summary>
        /// The shareware type; the stand-in is no VNR (valid non registered) product.
        /// </summary>
        public static AinetSharewarType ainet_RegistrationManagerGetSharewareType()
        {
            return AinetSharewarType.E_AINET_SHAREWAR_TYPE_NONE;
        }
        #endregion

        #region Problem reports (nothing is sent)
        public static void ainet_ProblemReportClearFiles()
        {
        }

        public static void ainet_ProblemReportAddFile(string file)
        {
        }

        public static void ainet_ProblemReportSend(IntPtr hwnd)
        {
        }
        #endregion

        #region Menus (there are no items)
        public static int ainet_GetMenuItemsCount(AinetMenuType type)
        {
            return 0;
        }

        public static AinetMenuID ainet_GetMenuItemsID(AinetMenuType type, int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public static IntPtr ainet_GetMenuItemsText(AinetMenuType type, int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public static IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType type, int index)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        /// <summary>
        /// Frees a string returned by the menu item getters.
        /// </summary>
        public static void ainet_FreeWideString(IntPtr text)
        {
            Marshal.FreeCoTaskMem(text);
        }

        /// <summary>
        /// Caption of a fixed menu entry; the string belongs to the library (not freed by callers).
        /// </summary>
        public static IntPtr ainet_GetMenuItemsTextByMenuID(int menuId)
        {
            lock (m_menuTexts)
            {
                IntPtr text;
                if (!m_menuTexts.TryGetValue(menuId, out text))
                {
                    string caption;
                    switch ((AinetMenuID)menuId)
                    {
                        case AinetMenuID.BuyNow:
                            caption = "Buy now";
                            break;
                        case AinetMenuID.Marketplace:
                            caption = "Marketplace";
                            break;
                        case AinetMenuID.MoreDownloads:
                            caption = "More downloads";
                            break;
                        case AinetMenuID.CheckUpdate:
                            caption = "Check for updates";
                            break;
                        default:
                            caption = "";
                            break;
                    }
                    text = Marshal.StringToCoTaskMemUni(caption);
                    m_menuTexts[menuId] = text;
                }
                return text;
            }
        }

        /// <summary>
        /// Runs a menu entry (purchase, updates, ...); the stand-in does nothing.
        /// </summary>
        public static AinetResult ainet_ProcessMenuItem(IntPtr hwnd, int menuId)
        {
            return AinetResult.OK;
        }

        public static AinetResult ainet_ProcessInAppMessage(IntPtr hwnd, int index)
        {
            return AinetResult.OK;
        }
        #endregion
    }
}
