using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media;
using MusicStudio.Interop;
using System.Runtime.InteropServices;


namespace MusicStudio.Classes
{
    /// <summary>
    /// HwndHost for the CoverEditor for embedding it in WPF windows and pages.
    /// </summary>
    public class CoverEditorHwndHost : HwndHost
    {
        
        public delegate void SetStringHandler(object sender, String sText);
        public event SetStringHandler SetWindowTitle;
        public event SetStringHandler SetPageTitle;
        public event SetStringHandler SetPageSubTitle;

        public event SetStringHandler ShowHelpTopic;
        public event SetStringHandler RunLinkTarget;

        public delegate void ShouldUpdateCacheHandler(CoverEditorHwndHost sender);

        public delegate void CoverEditorEventHandler(object sender);
        public event CoverEditorEventHandler PageChanged;
        public event CoverEditorEventHandler GotoMainMenu;

        /// <summary>
        /// The delegate is kept in a field so the garbage collector cannot collect it while native
        /// code still holds it as a callback pointer.
        /// </summary>
        private Interop.CoverEditor.CoverEditorWizardCallback m_callback;
        private HandleRef hwndHost;

        /// <summary>
        /// Initializes a new instance of the <see cref="CoverEditorHwndHost"/> class.
        /// </summary>
        public CoverEditorHwndHost()
        {
            // The callback is bound once here, so the same delegate instance is passed to native
            // code and kept alive by this object.
            m_callback = onCoverEditorCallback;
        }

        /// <summary>
        /// Gets the C 0x00-terminated string from the given IntPtr without freeing the IntPtr.
        /// </summary>
        /// <param name="ptr">The IntPtr.</param>
        /// <returns>The C# string.</returns>
        string getStringFromIntPtrNoFree(IntPtr ptr)
        {
            // Marshal copies the native UTF-16 text into a managed string. The native buffer stays
            // owned by the editor and is not freed here.
            return Marshal.PtrToStringUni(ptr);
        }

        /// <summary>
        /// This runs on the thread where the native editor raises the callback. The payload pointer
        /// holds text only for the title, help and link notifications.
        /// </summary>
        private void onCoverEditorCallback(Interop.CoverEditor.CoverEditorCallbackType nType, IntPtr pData)
        {
            switch (nType)
            {
                case Interop.CoverEditor.CoverEditorCallbackType.SetWindowTitle:
                    {
                        // Events without subscribers are skipped, and the payload is not read at
                        // all in that case.
                        if (SetWindowTitle != null)
                            SetWindowTitle(this, getStringFromIntPtrNoFree(pData));

                        break;
                    }

                case Interop.CoverEditor.CoverEditorCallbackType.SetPageTitle:
                    {
                        if (SetPageTitle != null)
                            SetPageTitle(this, getStringFromIntPtrNoFree(pData));

                        break;
                    }

                case Interop.CoverEditor.CoverEditorCallbackType.SetPageSubTitle:
                    {
                        if (SetPageSubTitle != null)
                            SetPageSubTitle(this, getStringFromIntPtrNoFree(pData));

                        break;
                    }

                case Interop.CoverEditor.CoverEditorCallbackType.PageChanged:
                    {
                        if (PageChanged != null)
                            PageChanged(this);

                        break;
                    }

                case Interop.CoverEditor.CoverEditorCallbackType.GotoMainMenu:
                    {
                        if (GotoMainMenu != null)
                            GotoMainMenu(this);

                        break;
                    }

                case Interop.CoverEditor.CoverEditorCallbackType.ShowHelpTopic:
                    {
                        if (ShowHelpTopic != null)
                            ShowHelpTopic(this, getStringFromIntPtrNoFree(pData));

                        break;
                    }

                case Interop.CoverEditor.CoverEditorCallbackType.RunLinkTarget:
                    {
                        if (RunLinkTarget != null)
                            RunLinkTarget(this, getStringFromIntPtrNoFree(pData));

                        break;
                    }
            }
        }

        /// <summary>
        /// When overridden in a derived class, creates the window to be hosted.
        /// </summary>
        protected override System.Runtime.InteropServices.HandleRef BuildWindowCore(System.Runtime.InteropServices.HandleRef hwndParent)
        {
            // The native editor is created as a child of the WPF parent window and is given the
            // kept callback delegate.
            hwndHost = new HandleRef(this, Interop.CoverEditor.CreateCoverEditorHandle(hwndParent, "", m_callback));

            // Both resource colors must exist in the application resources and hold a Color.
            // Otherwise the lookup or the cast throws while the window is being built.
            var color = (Color)Application.Current.Resources["MusicStudio.CoverEditor.Background.Color"];
            
            // The colors are applied only after the editor handle exists. Only the RGB parts are
            // passed, and alpha is dropped.
            Interop.CoverEditor.SetBackgroundColor(color.R, color.G, color.B);

            var tcolor = (Color)Application.Current.Resources["MusicStudio.CoverEditor.Toolbar.Background.Color"];

            Interop.CoverEditor.SetToolbarBackgroundColor(tcolor.R, tcolor.G, tcolor.B);

            return hwndHost;
        }

        /// <summary>
        /// Called by the inherited <see cref="HwndHost.DestroyWindowCore"/> mechanism
        /// when it is time to destroy the window
        /// for the CoverEditor.
        /// </summary>
        /// <remarks>
        /// This method releases the CoverEditor handle to destroy the window.
        /// </remarks>
        protected override void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
        {
            // The handle given by HwndHost is the one returned by BuildWindowCore.
            Interop.CoverEditor.ReleaseCoverEditorHandle(hwnd);
        }

        /// <summary>
        /// When overridden in a derived class, gets the base WndProc(Message) hook of the hosted window.
        /// </summary>
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Every message is left unhandled, so the hosted window's own processing and the
            // default HwndHost processing still apply.
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Allows the CoverEditor to do any idling tasks
        /// </summary>
        internal void Idle()
        {
            // The caller decides when idle work runs. This only passes the call on to the native
            // editor.
            Interop.CoverEditor.Idle();
        }
    }
}
