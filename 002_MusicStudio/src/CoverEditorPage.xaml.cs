/*
 * Shows the cover editor in its own window, owned by the main window, and keeps that window laid
 * over this wizard page. A 100 ms resize timer, the owner's LocationChanged event and the host
 * element's SizeChanged event keep the window's position and size in step with the page. The
 * editor has its own steps, and they are mapped onto wizard navigation. While the editor is not on
 * its last or first step, Next or Prev returns this same page, and the re-entry in OnEnter moves
 * the editor one step. Events from the hosted content set the titles and the help topic, open
 * links, and jump back to the main menu page. An ApplicationIdle timer calls the window's Idle;
 * OnLeave stops that timer, OnEntered restarts it, and the owner's Closed event stops it.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

using Common;
using Common.Wizard;
using MusicStudio.Classes;
using MusicStudio.Interop;



using Common.Logging.Interfaces;
using Common.Logging.Classes;
namespace MusicStudio
{
	/// <summary>
	/// Interaction logic for CoverEditorPage.xaml
	/// </summary>
    public partial class CoverEditorPage : WizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Stays true only until the first OnEnter, which shows the window at once; later entries
        /// leave showing to OnEntered.
        /// </summary>
        private bool m_bFirstStartupOfCoverEditor = true;
        private System.Windows.Threading.DispatcherTimer idleTimer;
        private Point m_lastPosition = new Point();
        private Size m_lastSize = new Size();
        /// <summary>
        /// Next and Prev return this page's Target as the way out of the editor.
        /// </summary>
        private WeakReference m_mainMenuPage;
        /// <summary>
        /// Controls three things: whether positioning and resizing run, whether OnEnter steps the
        /// editor or resets the cached position, and whether OnEntered shows the window.
        /// </summary>
        private bool m_bWindowShown;

        /// <summary>
        /// Set by GotoMainMenu so that Next returns the main menu page and CanLeavePage ignores the
        /// editor's answer; it is cleared when OnEntered finds the window hidden.
        /// </summary>
        private bool m_bNextPageMainMenuOverride;
        private CoverEditorWindow m_Window;
        /// <summary>
        /// Assigned through the Prev setter. Prev returns it first, leaving backward hides the
        /// window, and OnEntered clears it again.
        /// </summary>
        private IWizardPage m_prevPageOverride = null;
        private System.Windows.Threading.DispatcherTimer m_ResizeTimer;
        /// <summary>
        /// While this is set, CanLeavePage returns false, so a second navigation request made
        /// during the CanGotoNextPage call is refused.
        /// </summary>
        private bool bCanGotoNextPageDialogOpen;
        /// <summary>
        /// These factors turn screen pixels into WPF units for the window's Left and Top. For
        /// example, at 144 DPI the factor is 1.5, so a screen X of 300 gives a Left of 200.
        /// </summary>
        private double dpiX = 1;
        private double dpiY = 1;

        public CoverEditorPage(System.Windows.Window owner, IWizardPage mainMenuPage)
        {
            InitializeComponent();
            PageTitle = "";

            dpiX = Peru.SystemInformation.GetMontiorDPI(0) / 96.0;
            // The Y factor reuses the X factor; only the X value is read from the system.
            dpiY = dpiX;

            m_Window = new CoverEditorWindow();
            m_Window.Owner = owner;
            owner.LocationChanged += new EventHandler(owner_LocationChanged);
            owner.Closed += new EventHandler(owner_Closed);
            m_mainMenuPage = new WeakReference(mainMenuPage);

            ControlHostElement.SizeChanged += new SizeChangedEventHandler(ControlHostElement_SizeChanged);
            m_Window.ContentHost.GotoMainMenu += new CoverEditorHwndHost.CoverEditorEventHandler(ContentHost_GotoMainMenu);
            m_Window.ContentHost.ShowHelpTopic += new CoverEditorHwndHost.SetStringHandler(ContentHost_ShowHelpTopic);
            m_Window.ContentHost.SetWindowTitle += new CoverEditorHwndHost.SetStringHandler(ContentHost_SetWindowTitle);
            m_Window.ContentHost.SetPageTitle += new CoverEditorHwndHost.SetStringHandler(ContentHost_SetPageTitle);
            m_Window.ContentHost.SetPageSubTitle += new CoverEditorHwndHost.SetStringHandler(ContentHost_SetPageSubTitle);
            m_Window.ContentHost.PageChanged += new CoverEditorHwndHost.CoverEditorEventHandler(ContentHost_PageChanged);
            m_Window.ContentHost.RunLinkTarget += new CoverEditorHwndHost.SetStringHandler(ContentHost_RunLinkTarget);

            Loaded += new RoutedEventHandler(CoverEditorPage_Loaded);

            // Polls every 100 ms for a move or resize. It runs only between showWindow and
            // hideWindow.
            m_ResizeTimer = new System.Windows.Threading.DispatcherTimer();
            m_ResizeTimer.Interval = TimeSpan.FromMilliseconds(100);
            m_ResizeTimer.Tick += new EventHandler(m_ResizeTimer_Tick);

            // Fires whenever the dispatcher reaches ApplicationIdle priority, so the editor's Idle
            // work runs only when no higher-priority work is waiting.
            idleTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            idleTimer.Tick += new EventHandler(idleTimer_Tick);
            idleTimer.Start();
        }

        void idleTimer_Tick(object sender, EventArgs e)
        {
            m_Window.Idle();
        }

        void ContentHost_ShowHelpTopic(object sender, string sText)
        {
            HelpTopic = sText;
        }

        /// <summary>
        /// The editor's window title goes to the main window's caption (restored in hideWindow),
        /// its page title to the wizard title and its sub title to the wizard's page title line.
        /// </summary>
        void ContentHost_SetWindowTitle(object sender, string sText)
        {
            AppInfo.MainWindow.Title = sText;
        }

        void ContentHost_SetPageTitle(object sender, string sText)
        {
            AppInfo.MainWindowTitleControl.WizardTitle = sText;
        }

        void ContentHost_SetPageSubTitle(object sender, string sText)
        {
            PageTitle = sText;
        }

        /// <summary>
        /// The editor moved to another of its own pages: Next follows its last-page state.
        /// </summary>
        void ContentHost_PageChanged(object sender)
        {
            // NextButtonEnabledOverride is read again here, so Next is disabled once the editor
            // reports its last step.
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = NextButtonEnabledOverride;
        }

        void ContentHost_RunLinkTarget(object sender, string sText)
        {
            // Starting through the shell opens the target in whatever program is registered for
            // it, not as a plain executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sText) { UseShellExecute = true });
        }
        
        /// <summary>
        /// Resets the cached position and size to zero. The next resize tick then sees a difference
        /// and places and sizes the window again.
        /// </summary>
        public void InvalidatePositions()
        {
            m_lastPosition = new Point();
            m_lastSize = new Size();
        }

        void m_ResizeTimer_Tick(object sender, EventArgs e)
        {
            if (m_bWindowShown == true)
            {
                // PointToScreen throws InvalidOperationException when the element has no
                // presentation source. The tick then does nothing and tries again 100 ms later.
                try
                {
                    Point p = ControlHostElement.TranslatePoint(new Point(0, 0), this);
                    Point position = ControlHostElement.PointToScreen(p);

                    // The window is repositioned and resized only when the page's size or the
                    // host's screen position has changed since the last update.
                    if (m_lastSize.Width != ActualWidth ||
                    m_lastSize.Height != ActualHeight ||
                    !m_lastPosition.Equals(position))
                    {
                        m_lastPosition = position;
                        m_lastSize.Width = ActualWidth;
                        m_lastSize.Height = ActualHeight;
                        updateWindowPosition();
                        ResizeContent();
                    }
                }
                catch (InvalidOperationException) { /* nothing to do here... wait until next loop */ }
            }
        }

        ~CoverEditorPage()
        {
            m_ResizeTimer.Stop();
        }

        void CoverEditorPage_Loaded(object sender, RoutedEventArgs e)
        {
            updateWindowPosition();
        }

        void ContentHost_GotoMainMenu(object sender)
        {
            // The override is set before NextPage because the wizard reads CanLeavePage and Next
            // during that call, and both must already see it.
            hideWindow();
            m_bNextPageMainMenuOverride = true;
            AppInfo.Wizard.NextPage();
        }

        void owner_LocationChanged(object sender, EventArgs e)
        {
            updateWindowPosition();
        }

        /// <summary>
        /// The timers are stopped first, since Idle fails once the window is disposed.
        /// </summary>
        void owner_Closed(object sender, EventArgs e)
        {
            idleTimer.Stop();
            m_ResizeTimer.Stop();
            m_Window.Dispose();
        }

        /// <summary>
        /// Sizes the window to the whole page, not to the host element;
        /// ControlHostElement_SizeChanged uses the host's size instead.
        /// </summary>
        internal void ResizeContent()
        {
            m_Window.Width = ActualWidth;
            m_Window.Height = ActualHeight;
        }

        void ControlHostElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_bWindowShown == true)
            {
                m_Window.Width = e.NewSize.Width;
                m_Window.Height = e.NewSize.Height;
                updateWindowPosition();
            }
        }

        /// <summary>
        /// Takes the host's top-left corner in page coordinates, converts it to screen pixels, then
        /// divides by the DPI factors to get the window's Left and Top.
        /// </summary>
        void updateWindowPosition()
        {
            if (m_bWindowShown == true)
            {
                try
                {
                    Point p = ControlHostElement.TranslatePoint(new Point(0, 0), this);
                    Point position = PointToScreen(p);

                    m_Window.Left = position.X / dpiX;
                    m_Window.Top = position.Y / dpiY;
                }
                catch (InvalidOperationException) { /* nothing to do here... wait until next loop */ }
            }
        }

        #region Overrides

        /// <summary>
        /// If the base refuses, or a check is already running, the answer is false. Going backward
        /// is otherwise always allowed. Going forward always calls CanGotoNextPage, but its result
        /// counts only when the main-menu override is not set; with the override, the answer is
        /// true.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage) || bCanGotoNextPageDialogOpen)
            	return false;
            bool bResult = true;

            if (nextPage == true)
            {
                bCanGotoNextPageDialogOpen = true;
                bResult = CoverEditor.CanGotoNextPage();
                bCanGotoNextPageDialogOpen = false;
            }

            if (m_bNextPageMainMenuOverride == false)
            {
                if (nextPage == true)
                    return bResult;
            }

            return true;
        }

        /// <summary>
        /// Every read calls CoverEditor.ShowHelp first. The setter ignores its value. Returning
        /// this page makes the wizard re-enter the page, and OnEnter then advances the editor.
        /// </summary>
        public override IWizardPage Next
        {
            get
            {
                CoverEditor.ShowHelp();

                if (m_bNextPageMainMenuOverride == true)
                    return ((IWizardPage)m_mainMenuPage.Target);

                if (CoverEditor.IsLastPage() == false)
                    return this;

                return ((IWizardPage)m_mainMenuPage.Target);
            }
            set
            {
            }
        }

        /// <summary>
        /// The order is: the assigned override, then this page while the editor is not on its first
        /// step, then the main menu page.
        /// </summary>
        public override IWizardPage Prev
        {
            get
            {
                if(m_prevPageOverride != null)
                    return m_prevPageOverride;

                if (CoverEditor.IsFirstPage() == false)
                    return this;

                return ((IWizardPage)m_mainMenuPage.Target);
            }
            set
            {
                m_prevPageOverride = value;
            }
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // If the window is already shown, this entry is a step inside the editor, made in the
            // direction of travel. Otherwise the cached position is reset so the resize timer
            // places the window afresh.
            if (m_bWindowShown == true)
            {
                if (nextPage == true)
                    CoverEditor.GotoNextPage();
                else
                    CoverEditor.GotoPrevPage();
            }
            else
            {
                InvalidatePositions();
            }

            if (m_bFirstStartupOfCoverEditor == true)
                showWindow();

            m_bFirstStartupOfCoverEditor = false;
            bCanGotoNextPageDialogOpen = false;

            // Changing the main window's width by one and back makes layout run again against the
            // current size.
            AppInfo.MainWindow.Width++;
            AppInfo.MainWindow.Width--;
        }

        /// <summary>
        /// All four transitions use a 1 ms storyboard, so re-entering this page for each editor
        /// step shows practically no animation.
        /// </summary>
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.PREV_OUT)]
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.PREV_IN)]
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.NEXT_IN)]
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.NEXT_OUT)]
        public Storyboard TransitionOverride
        {
            get
            {
                Storyboard storyboard = new Storyboard();
                storyboard.Duration = TimeSpan.FromMilliseconds(1);

                return storyboard;
            }
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);
            idleTimer.Stop();

            // Going back to an assigned previous page always leaves the editor, so the window is
            // hidden without checking the editor's step.
            if (nextPage == false && m_prevPageOverride != null)
            {
                hideWindow();
                return;
            }

            // The window stays shown unless this move leaves the editor, that is, forward from its
            // last step or backward from its first step.
            if (nextPage == true && CoverEditor.IsLastPage() == true)
                hideWindow();

            if (nextPage == false && CoverEditor.IsFirstPage() == true)
                hideWindow();
        }

        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);
            idleTimer.Start();
            // A hidden window means the page is entered from elsewhere, so any leftover main-menu
            // jump is cleared before the window is shown.
            if (!m_bWindowShown)
            {
                m_bNextPageMainMenuOverride = false;
                showWindow();
            }

            m_prevPageOverride = null;
        }
        #endregion

        /// <summary>
        /// Disables the wizard's Next button on the editor's last step.
        /// </summary>
        [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.NextButton)]
        public bool NextButtonEnabledOverride
        {
            get
            {
                return !CoverEditor.IsLastPage();
            }
        }

        /// <summary>
        /// Starting the resize timer here lets its first tick, about 100 ms later, move the window
        /// into place.
        /// </summary>
        private void showWindow()
        {
            m_ResizeTimer.Start();
            m_Window.Show();
            m_bWindowShown = true;
        }

        private void hideWindow()
        {
            m_ResizeTimer.Stop();
            m_Window.Hide();
            m_bWindowShown = false;
            // Restores the caption that ContentHost_SetWindowTitle replaced.
            AppInfo.MainWindow.Title = Codeman.ApplicationName;
        }
    }
}
