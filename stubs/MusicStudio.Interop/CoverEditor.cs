// Stand-in for the audio engine's cover editor: a plain native child window the host can show,
// answering as an editor with one page.
using System;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop
{
    /// <summary>
    /// The cover editor window and its page navigation.
    /// </summary>
    public static class CoverEditor
    {
        public enum CoverEditorCallbackType
        {
            SetWindowTitle,
            SetPageTitle,
            SetPageSubTitle,
            PageChanged,
            GotoMainMenu,
            ShowHelpTopic,
            RunLinkTarget
        }

        /// <summary>
        /// Notification from the editor; data is a UTF-16 string for the text notifications.
        /// </summary>
        public delegate void CoverEditorWizardCallback(CoverEditorCallbackType type, IntPtr data);

        #region Native
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);
        #endregion

        #region Window
        /// <summary>
        /// Creates the editor as a child window of parent.
        /// </summary>
        public static IntPtr CreateCoverEditorHandle(HandleRef parent, string project, CoverEditorWizardCallback callback)
        {
            return CreateWindowEx(0, "STATIC", "", WS_CHILD | WS_VISIBLE, 0, 0, 100, 100, parent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        public static void ReleaseCoverEditorHandle(HandleRef handle)
        {
            DestroyWindow(handle.Handle);
        }

        public static void SetBackgroundColor(byte r, byte g, byte b)
        {
        }

        public static void SetToolbarBackgroundColor(byte r, byte g, byte b)
        {
        }

        public static void Idle()
        {
        }

        public static void NewProject(bool empty)
        {
        }

        public static void ShowHelp()
        {
        }
        #endregion

        #region Pages
        public static bool CanGotoNextPage()
        {
            return false;
        }

        public static bool IsFirstPage()
        {
            return true;
        }

        public static bool IsLastPage()
        {
            return true;
        }

        public static void GotoNextPage()
        {
        }

        public static void GotoPrevPage()
        {
        }
        #endregion
    }
}
