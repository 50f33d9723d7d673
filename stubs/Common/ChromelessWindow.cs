// Replacement for the maker's Common library: the borderless window the program's windows and dialogs derive from.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

namespace Common
{
    /// <summary>
    /// A window without system frame: transparent background, resizable at its edges, moved by dragging
    /// any free area, maximized to the work area.
    /// </summary>
    public class ChromelessWindow : Window
    {
        #region Fields

        private WindowChrome m_chrome;
        private bool m_resizable = true;
        private bool m_moveable = true;
        private int m_resizeBorderSize = 4;
        private bool m_maximized;
        private Rect m_restoreBounds;

        #endregion

        #region Events

        /// <summary>
        /// Raised when <see cref="Maximized"/> changes.
        /// </summary>
        public event EventHandler WindowMaximized;

        #endregion

        #region Properties

        /// <summary>
        /// Whether the edges resize the window.
        /// </summary>
        public bool Resizable
        {
            get { return m_resizable; }
            set
            {
                m_resizable = value;
                updateResizeMode();
            }
        }

        /// <summary>
        /// Whether dragging a free area moves the window.
        /// </summary>
        public bool Moveable
        {
            get { return m_moveable; }
            set { m_moveable = value; }
        }

        /// <summary>
        /// Width of the resizing edge in pixels.
        /// </summary>
        public int ResizeBorderSize
        {
            get { return m_resizeBorderSize; }
            set
            {
                m_resizeBorderSize = value;
                if (m_chrome != null)
                    m_chrome.ResizeBorderThickness = new Thickness(value);
            }
        }

        /// <summary>
        /// Fills the work area when true; false restores the former bounds.
        /// </summary>
        public bool Maximized
        {
            get { return m_maximized; }
            set
            {
                if (value == m_maximized)
                    return;
                m_maximized = value;
                updateResizeMode();
                if (value)
                {
                    m_restoreBounds = new Rect(Left, Top, Width, Height);
                    Rect area = SystemParameters.WorkArea;
                    Left = area.Left;
                    Top = area.Top;
                    Width = area.Width;
                    Height = area.Height;
                }
                else
                {
                    Left = m_restoreBounds.Left;
                    Top = m_restoreBounds.Top;
                    Width = m_restoreBounds.Width;
                    Height = m_restoreBounds.Height;
                }
                if (WindowMaximized != null)
                    WindowMaximized(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Minimizes the window to the taskbar.
        /// </summary>
        public bool Minimized
        {
            get { return WindowState == WindowState.Minimized; }
            set { WindowState = value ? WindowState.Minimized : WindowState.Normal; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes the window chromeless; call it from the constructor, before the window is shown.
        /// </summary>
        public void Init()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            m_chrome = new WindowChrome();
            m_chrome.CaptionHeight = 0;
            m_chrome.GlassFrameThickness = new Thickness(0);
            m_chrome.ResizeBorderThickness = new Thickness(m_resizeBorderSize);
            WindowChrome.SetWindowChrome(this, m_chrome);
            Resizable = m_resizable;
        }

        /// <summary>
        /// Centres the window over <paramref name="parent"/>, which becomes its owner.
        /// </summary>
        public void CenterOnParent(Window parent)
        {
            double width = double.IsNaN(Width) ? ActualWidth : Width;
            double height = double.IsNaN(Height) ? ActualHeight : Height;
            Owner = parent;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = parent.Left + (parent.ActualWidth - width) / 2;
            Top = parent.Top + (parent.ActualHeight - height) / 2;
        }

        /// <summary>
        /// Shrinks and moves the given bounds so that they lie on the screen: the virtual screen of all
        /// monitors, or the primary work area when <paramref name="bPrimaryWorkAreaOnly"/> is set.
        /// </summary>
        public void correctWindowCoordinates(ref int x, ref int y, ref int w, ref int h, bool bPrimaryWorkAreaOnly)
        {
            Rect screen = bPrimaryWorkAreaOnly ? SystemParameters.WorkArea
                : new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            w = Math.Min(w, (int)screen.Width);
            h = Math.Min(h, (int)screen.Height);
            x = Math.Max((int)screen.Left, Math.Min(x, (int)screen.Right - w));
            y = Math.Max((int)screen.Top, Math.Min(y, (int)screen.Bottom - h));
        }

        /// <summary>
        /// The edges resize only a resizable window that is not maximized.
        /// </summary>
        private void updateResizeMode()
        {
            ResizeMode = m_resizable && !m_maximized ? ResizeMode.CanResize : ResizeMode.NoResize;
        }

        /// <summary>
        /// Moves the window when a free (unhandled) area is dragged.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Moveable && !m_maximized && !e.Handled && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        #endregion
    }
}
