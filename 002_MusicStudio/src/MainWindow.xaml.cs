/*
 * Hosts the application's wizard inside a chromeless main window and manages the window's own
 * behaviour around it. The constructor publishes the window, title control and wizard through
 * AppInfo, opens the main menu page and wires the window events. Loaded restores the stored
 * geometry and registers keyboard shortcuts. ContentRendered runs the one-time startup work: crash
 * reports, in-app messages and online checks, then any file handed over at launch. Background
 * images change through a debounce timer whose callback hands off to the UI thread for a
 * cross-fade, coordinated by a lock and two flags. Closing asks for confirmation when a project is
 * open, tears down the timer and saves the window position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Threading;
using Ash_Inet;
using Ash_Lang2;
using Ash_Lang2.Interop;
using Common.Wizard;
using MusicStudio.Classes;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Pages;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Timer = System.Timers.Timer;

namespace MusicStudio
{
    public partial class MainWindow : ChromelessWindow
    {
        #region Logging

        /// <summary>
        /// Static, so it is shared by every instance; it logs window geometry, taskbar setup,
        /// shortcuts and failed auto-open attempts.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #endregion

        #region Localization

        /// <summary>
        /// Caption of the confirmation in Wizard_AbortClick; the getter calls Lang._ on every
        /// access instead of caching the text.
        /// </summary>
        internal static string BackToHomeMessageCaption
        {
            get { return Lang._("MusicStudio.MainWindow.HomeClick.Caption", "Return to main menu"); }
        }

        /// <summary>
        /// Question text for the same confirmation, also looked up on every access.
        /// </summary>
        internal static string BackToHomeMessageMessage
        {
            get { return Lang._("MusicStudio.MainWindow.HomeClick.Message", "Abort and return to the main screen?"); }
        }

        #endregion

        #region Delegates, EventHandlers and Event

        /// <summary>
        /// Raised from MainWindow_Closing only when a project is open and closing was confirmed or
        /// needs no message. It gets the same sender and CancelEventArgs, so a handler can still
        /// set Cancel. It is raised after the window position has been stored.
        /// </summary>
        public event CancelEventHandler MainWindowClosing;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// The order matters: AppInfo.MainWindow and AppInfo.MainWindowTitleControl are set before
        /// the wizard and its first page are created, so code that reads them already finds this
        /// window.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Title = Codeman.ApplicationName;

            // The beta logo is visible only when VersionState is exactly Beta; every other state
            // hides it.
            if (Codeman.VersionState != Codeman.VersionStates.Beta)
                BetaLogoImage.Visibility = Visibility.Hidden;
            else
                BetaLogoImage.Visibility = Visibility.Visible;

            // Starts without blur; BlurBackground adds a BlurEffect and
            // onRevertBackgroundCompleted removes it again.
            MainContentGrid.Effect = null;

            // Published globally so that message boxes, including the one in MainWindow_Closing,
            // can use this window as their owner.
            AppInfo.MainWindow = this;
            Closing += MainWindow_Closing;

            // A 300 ms debounce: setFunctionBackground stops and restarts it on every request, so
            // several requests within 300 ms end in a single fade. The Elapsed handler stops the
            // timer itself, even though AutoReset is true.
            m_updateFunctionBackgroundtimer = new System.Timers.Timer(300);
            m_updateFunctionBackgroundtimer.AutoReset = true;
            m_updateFunctionBackgroundtimer.Elapsed += m_updateFunctionBackgroundtimer_Elapsed;
            m_updateFunctionBackgroundtimer.Stop();

            // The image set in XAML becomes the default background. Copying it to the base layer
            // makes both layers start with the same picture.
            m_defaultFunctionBackground = FunctionBackground.Source;
            BaseBackground.Source = FunctionBackground.Source;

            Init();
            ResizeBorderSize = 8;

            // Help and home buttons start disabled on the shared title control.
            AppInfo.MainWindowTitleControl = WizardTitleCtrl;

            AppInfo.MainWindowTitleControl.IsHelpButtonEnabled = false;
            AppInfo.MainWindowTitleControl.IsHomeButtonEnabled = false;

            // The wizard gets its navigation control before its first page is set. Its help and
            // abort clicks are handled by this window, and the main menu page is the first page
            // shown.
            AppInfo.Wizard = new DefaultWizard();
            ((DefaultWizard)AppInfo.Wizard).NavigationControl = new WizardNavigationControl();
            AppInfo.Wizard.HideNavigationControl(false);
            AppInfo.Wizard.HideTitle(false);
            AppInfo.Wizard.HelpClick += Wizard_HelpClick;
            AppInfo.Wizard.AbortClick += Wizard_AbortClick;
            AppInfo.Wizard.CurrentPage = new MainMenuPage();
            MainContent.Content = AppInfo.Wizard;

            SizeChanged += MainWindow_SizeChanged;
            Loaded += MainWindow_Loaded;
            ContentRendered += MainWindow_ContentRendered;
            WindowMaximized += MainWindow_WindowMaximized;
        }
		
        #endregion

        #region Eventhandling

        /// <summary>
        /// With an open project, the user is asked unless CloseAppWithoutMessage is set, and a
        /// negative answer cancels the close. Without a project, the window shuts down without
        /// asking and MainWindowClosing is not raised.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            bool bDoIt = false;

            IProject currentProject = AppInfo.GetProjectAs<IProject>();
            if (currentProject != null)
            {
                if (currentProject.CloseAppWithoutMessage)
                    bDoIt = true;
                else
                {
                    // The boolean result decides whether closing goes ahead; false leads to
                    // e.Cancel below.
                    bDoIt = MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                        Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang._("MusicStudio.Pages.MainWindow.Message.Close", "If you proceed you will lose all changes.\nDo you really want to do this?"), true);
                }

                if (bDoIt)
                {
                    // After this, m_updateFunctionBackgroundtimer is null, so later
                    // setFunctionBackground calls return at their first check and no fade can
                    // start on a closing window.
                    if (m_updateFunctionBackgroundtimer != null)
                    {
                        m_updateFunctionBackgroundtimer.Stop();
                        m_updateFunctionBackgroundtimer.Dispose();
                    }
                    m_updateFunctionBackgroundtimer = null;
                    m_defaultFunctionBackground = null;
                    m_newFunctionBackground = null;

                    // Saved before MainWindowClosing is raised, so the geometry is stored even if
                    // a handler later cancels.
                    storeWindowPosition();

                    if (this.MainWindowClosing != null)
                        this.MainWindowClosing(sender, e);
                }
                else
                    e.Cancel = true;
            }
            else
            {
                // Same teardown as the confirmed branch, but without asking and without raising
                // MainWindowClosing.
                if (m_updateFunctionBackgroundtimer != null)
                {
                    m_updateFunctionBackgroundtimer.Stop();
                    m_updateFunctionBackgroundtimer.Dispose();
                }
                m_updateFunctionBackgroundtimer = null;
                m_defaultFunctionBackground = null;
                m_newFunctionBackground = null;

                storeWindowPosition();
            }
        }
		
		/// <summary>
		/// The maximized flag is always stored. Position and size are stored only while the window
		/// is not maximized, so the last normal geometry is kept for the next start. Negative
		/// values are clamped: Left = -7.5 casts to -7 and is stored as 0.
		/// </summary>
		public void storeWindowPosition()
        {
            AppInfo.ValueStore.StoreBool(Constants.Registry_MainWindowMaximized, Maximized);

            if (!Maximized)
            {
                AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowX, Math.Max(0, (int)Left));
                AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowY, Math.Max(0, (int)Top));
                AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowHeight, Math.Max(0, (int)Height));
                AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowWidth, Math.Max(0, (int)Width));
            }
        }

        /// <summary>
        /// Pairs with RevertBackground. The effect is set first so the darkenAndBlurBackground
        /// storyboard finds a BlurEffect on MainContentGrid.
        /// </summary>
        public void BlurBackground()
        {
            MainContentGrid.Effect = new BlurEffect();
            BeginStoryboard((Storyboard)Resources["darkenAndBlurBackground"]);
        }

        public void RevertBackground()
        {
            RevertBackground(null);
        }

        public delegate void FinishedTransition();
        /// <summary>
        /// Only one callback is held: a second call before the first revert completes replaces the
        /// earlier callback. A BlurEffect is added if none is present, so a revert also works
        /// without a previous BlurBackground. The storyboard is cloned so Completed is attached to
        /// a private copy rather than the shared resource.
        /// </summary>
        public void RevertBackground(FinishedTransition finishedTransition)
        {
            _nextRevertFinishedTransition = finishedTransition;

            if (MainContentGrid.Effect == null)
                MainContentGrid.Effect = new BlurEffect();

            Storyboard sb = ((Storyboard)Resources["revertBackground"]).Clone();
            sb.Completed += onRevertBackgroundCompleted;
            BeginStoryboard(sb);
        }

        private FinishedTransition _nextRevertFinishedTransition = null;
        /// <summary>
        /// Detaches itself, removes the blur so MainContentGrid renders unfiltered, then runs and
        /// clears the pending callback.
        /// </summary>
        private void onRevertBackgroundCompleted(object s, EventArgs e)
        {
            Storyboard sb = s as Storyboard;
            if (sb != null)
            {
                sb.Completed -= onRevertBackgroundCompleted;
                sb = null;
            }

            MainContentGrid.Effect = null;
            if (_nextRevertFinishedTransition != null)
                _nextRevertFinishedTransition();
            _nextRevertFinishedTransition = null;
        }

        /// <summary>
        /// Only the cover editor page relayouts on maximize; other pages are left alone.
        /// </summary>
        private void MainWindow_WindowMaximized(object sender, EventArgs e)
        {
            if (AppInfo.Wizard.CurrentPage is CoverEditorPage)
                ((CoverEditorPage)AppInfo.Wizard.CurrentPage).ResizeContent();
        }

        /// <summary>
        /// On confirmation, the main page becomes the previous page of the current one, and
        /// PreviousPage therefore jumps straight to it. WizardPage instances are flagged first so
        /// they do not raise their own leave warning.
        /// </summary>
        private void Wizard_AbortClick(object sender, IWizardPage currentPage)
        {
            bool result = MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                                BackToHomeMessageCaption,
                                                BackToHomeMessageMessage, true);

            if (result)
            {
                AppInfo.Wizard.CurrentPage.Prev = AppInfo.MainPage;

                // set the page we are leaving this way
                if (AppInfo.Wizard.CurrentPage is WizardPage)
                    ((WizardPage)AppInfo.Wizard.CurrentPage).GoBackToMainPageWithoutWarning = true;

                AppInfo.Wizard.PreviousPage();
            }
        }

        /// <summary>
        /// Forwards the topic string unchanged to the application's help.
        /// </summary>
        private void Wizard_HelpClick(object sender, string sHelpTopic)
        {
            (Application.Current as App).ShowHelp(sHelpTopic);
        }

        /// <summary>
        /// The startup block is queued with BeginInvoke and runs later on the dispatcher. The media
        /// player check below runs synchronously within this handler.
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // Created here, so AshInetInteropWindow stays null until this queued block has
                // run.
                m_ashInetWindowInteropHelper = new WindowInteropHelper(this);

                AshApplication CurrentApp = Application.Current as AshApplication;
                // If the user agrees, the report file list is cleared, filled with the current log
                // and all crash logs, and sent with this window's handle. The crash logs are
                // cleaned up whatever the answer.
                if (CurrentApp.HasCrashLogs())
                {
                    string sMsg = Lang._("MusicStudio.Crash.Text", "=%APPNAME% crashed during the last session.\n\nPlease send a crash report to help us dignose and fix this issue.\n\nSend the problem report now?");
                    sMsg = sMsg.Replace("%APPNAME%", Codeman.ApplicationName);
                    if (MessageBox.Show(sMsg, Lang._("MusicStudio.Crash.Caption", "Crash detected"), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                    {
                        Ash_Inet2.ainet_ProblemReportClearFiles();
                        string[] logFs = CurrentApp.GetLogFileList_ActualLogAndAllCrashes();
                        foreach (var sLogF in logFs)
                        {
                            Ash_Inet2.ainet_ProblemReportAddFile(sLogF);
                        }
                        Ash_Inet2.ainet_ProblemReportSend(m_ashInetWindowInteropHelper.EnsureHandle());
                    }
                    // Always clean up here
                    CurrentApp.CleanupLastCrashes();
                }

                // Guards the one-time part; the product number and auto-open steps below run on
                // every ContentRendered.
                if (!m_bShownHandled)
                {
                    m_bShownHandled = true;

                    Interop.MusicStudio.OnWindowShown(this);

                    // The list is built from the original count before the buy-now increment. With
                    // 2 messages on a version that is not full, the badge shows 3 while
                    // AppInfo.InAppMessages holds 2 entries.
                    int iCount = AshInetManager.GetInAppMessageCount();
                    AppInfo.InAppMessages = createInAppMessageList(iCount);
                    // The buy-now button is shown only when IsVNR is false and the feature level
                    // is not FULL.
                    if ((!AshInetHelper.IsVNR()) && (AshInetHelper.GetVersionFeatures() != AshInetHelper.VersionFeatures.FULL))
                    {
                        iCount++;
                        int iMenuID = (int)Ash_Inet.Ash_Inet2.AinetMenuID.BuyNow;
                        // The native call returns a pointer to a UTF-16 string, which is read with
                        // PtrToStringUni.
                        IntPtr pBuyNowMenuTextPtr = Ash_Inet2.ainet_GetMenuItemsTextByMenuID(iMenuID);
                        String sBuyNowMenuText = Marshal.PtrToStringUni(pBuyNowMenuTextPtr);
                        WizardTitleCtrl.BuyNowButtonText = sBuyNowMenuText;
                        WizardTitleCtrl.BuyNowButtonVisible = true;
                    }
                    WizardTitleCtrl.InAppMessageCount = iCount;

                    // If the checks return false the window closes, which runs MainWindow_Closing
                    // and its confirmation logic.
                    bool bInetCheck = AshInetManager.StartAllChecks(AshInetInteropWindow.EnsureHandle());
                    if (!bInetCheck)
                    {
                        Close();
                    }
                }
                Portal.PortalManager.SetProductNumber(Codeman.ProductNumber);

                // The pending file is read and then reset to empty, so a later ContentRendered
                // does not open it again. A null or empty value does nothing.
                var openfile = (Application.Current as App).OpenFile;
                (Application.Current as App).OpenFile = string.Empty;
                if ((openfile != null) && (openfile.Length > 0))
                {
                    // Auto-open needs the main page to be a MainMenuPage; otherwise the file is
                    // only logged as a warning.
                    if ((AppInfo.MainPage != null) && (AppInfo.MainPage is MainMenuPage))
                        ((MainMenuPage)AppInfo.MainPage).AutoOpenFile(openfile);
                    else
                        log.Warning("MainWindow: Auto open file failed (missing mainpage): " + openfile);
                }
            }));

            //Check for media player presence
            bool check = Interop.MusicStudio.CheckMediaPlayerPresence();
            // A failed check only informs the user; startup continues.
            if (!check)
            {
                log.Info("Windows Media Player is not install");
                string title = Lang._("MusicStudio.MediaPlayerDialog.Caption", "Information");
                string message = Lang._("MusicStudio.MediaPlayerDialog.Message", "Windows Media Player 10 or newer was not found.\nWithout this player some functions of %APPNAME% will not work properly.");
                message = message.Replace("%APPNAME%", Codeman.ApplicationName);
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, title, message, false);
            }
            return;
        }

        /// <summary>
        /// Queries types by index 0 to count-1; a count of 0 or less returns an empty list.
        /// </summary>
        private List<Ash_Inet2.InAppMessageType> createInAppMessageList(int count)
        {
            List<Ash_Inet2.InAppMessageType> messageList = new List<Ash_Inet2.InAppMessageType>();
            for (int pos = 0; pos < count; pos++)
            {
                messageList.Add(AshInetManager.GetInAppMessageType(pos));
            }
            return messageList;
        }

        /// <summary>
        /// Set once the one-time startup block in MainWindow_ContentRendered has run.
        /// </summary>
        private bool m_bShownHandled;
        private WindowInteropHelper m_ashInetWindowInteropHelper;
        /// <summary>
        /// Null until the queued ContentRendered block has created the helper; the online checks
        /// pass its handle.
        /// </summary>
        public WindowInteropHelper AshInetInteropWindow { get { return m_ashInetWindowInteropHelper; } }

        /// <summary>
        /// The pre-release flag passed to Init_GUI is true when VersionState is below Release.
        /// Stored geometry falls back to the current values and is clamped at 0 before
        /// correctWindowCoordinates is applied.
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Interop.MusicStudio.Init_GUI(Codeman.ApplicationName, Codeman.ProductNumber, Codeman.UpdateVersionShort, (((int)Codeman.VersionState < (int)Codeman.VersionStates.Release)), Codeman.WindowsRegistryKey, AshLangManager.CurrentLanguage.FullID);

            // initialize window maximized
            bool bMaximized = AppInfo.ValueStore.LoadBool(Constants.Registry_MainWindowMaximized, false);

            // initialize window size
            int iX = Math.Max(0, AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowX, (int)Left));
            // Clamped so a stored negative value cannot push the window off the top.
            int iY = Math.Max(0, AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowY, (int)Top));
            int iHeight = Math.Max(0, AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowHeight, (int)Height));
            int iWidth = Math.Max(0, AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowWidth, (int)Width));
            correctWindowCoordinates(ref iX, ref iY, ref iWidth, ref iHeight, false);
            Top = iY;
            Left = iX;
            Width = Math.Max(0, iWidth);
            Height = Math.Max(0, iHeight);
            // Logs the final height/width and top/left after correction.
            log.Info("Window hight x width: " + Height + " x " + Width);
            log.Info("Window top x left: " + Top + " x " + Left);
            // set the window maximized
            if (bMaximized)
                MaximizeButton_Click(null, null);

            // Progress
            try
            {
                // Taskbar setup errors are only logged, so shortcut registration below still
                // happens.
                log.Info("Init TaskbarItemInfo");
                TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo();
                TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                TaskbarItemInfo.ProgressValue = 0;
                log.Info("Init TaskbarItemInfo Done");
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            // Add Shortcuts
            HandleAddShortCuts();
        }

        #region Handle ShortCuts
        /// <summary>
        /// Registers Delete, Home, End and Return without modifiers, and Ctrl with Z, Y, C, V and
        /// X. Each name string becomes the RoutedCommand's Name that OnKeyClicked listeners
        /// receive.
        /// </summary>
        private void HandleAddShortCuts()
        {
            // Add alle important KeyGesture list

            AddShortCut(new KeyGesture(Key.Delete), "Delete");
            AddShortCut(new KeyGesture(Key.Home), "Home");
            AddShortCut(new KeyGesture(Key.End), "End");
            AddShortCut(new KeyGesture(Key.Return), "Enter");

            // Method
            AddShortCut(new KeyGesture(Key.Z, ModifierKeys.Control), "Z");
            AddShortCut(new KeyGesture(Key.Y, ModifierKeys.Control), "Y");
            AddShortCut(new KeyGesture(Key.C, ModifierKeys.Control), "C");
            AddShortCut(new KeyGesture(Key.V, ModifierKeys.Control), "V");
            AddShortCut(new KeyGesture(Key.X, ModifierKeys.Control), "X");

            log.Info("HandleAddShortCuts");
        }

        /// <summary>
        /// Each call creates a new RoutedCommand owned by MainWindow with a single gesture and
        /// binds it on this window to ShortCutsExecuted. The binding has only an Executed handler,
        /// and WPF treats such a binding as always executable.
        /// </summary>
        private void AddShortCut(KeyGesture Gesture, string sName)
        {
            RoutedCommand cmd = new RoutedCommand(sName, typeof(MainWindow));
            cmd.InputGestures.Add(Gesture);

            CommandBinding command = new CommandBinding(cmd, ShortCutsExecuted);
            this.CommandBindings.Add(command);
        }
        #endregion

        /// <summary>
        /// Listeners can tell the keys apart by the command's Name, for example "Z" for Ctrl+Z.
        /// </summary>
        public delegate void OnKeyClickedHandler(object sender, RoutedCommand command);
        /// <summary>
        /// OnKeyClickedHandler is called if the window was activated and
        /// one of the added ShortCuts keylist was pressed
        /// </summary>
        public event OnKeyClickedHandler OnKeyClicked;

        /// <summary>
        /// Handles the ShortCuts (KeyDown Action - OnKeyClicked Event is called
        /// with the current pressed key )
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShortCutsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Send the handle event
            if (OnKeyClicked != null)
                OnKeyClicked(sender, e.Command as RoutedCommand);
        }

        void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Stopping the timer restarts the 300 ms debounce. With doSetAsDefault, the default
        /// changes even when no fade follows. If the image is already shown, the method returns
        /// without restarting the timer, so an earlier pending request is not applied. A null image
        /// makes the fade fall back to the default and then the application's main background.
        /// </summary>
        internal void setFunctionBackground(ImageSource backgroundIcon, bool doSetAsDefault = false)
        {
            if (m_updateFunctionBackgroundtimer == null)
                return;

            m_updateFunctionBackgroundtimer.Stop();

            if (doSetAsDefault)
            {
                m_defaultFunctionBackground = backgroundIcon;
            }
            if (FunctionBackground.Source == backgroundIcon)
                return;
            m_newFunctionBackground = backgroundIcon;
            m_updateFunctionBackgroundtimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread, because the timer is a System.Timers.Timer. It waits while
        /// a fade is in progress, polling every 10 ms, then takes the pending image and marshals
        /// the fade to the UI thread.
        /// </summary>
        private void m_updateFunctionBackgroundtimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Timer _sender = sender as Timer;
            if (_sender == null)
                return;

            _sender.Stop();
            lock (m_backgroundUpdateLock)
            {
                // A callback already waiting will pick up the latest pending image.
                if (m_bBackgroundUpdateWaiting)
                    return;
                m_bBackgroundUpdateWaiting = true;
            }
            while (m_bBlockBackgroundUpdate)
            {
                Thread.Sleep(10);
            }

            // Under the lock, the block flag is set for the whole fade and the pending image is
            // taken and cleared, so a request arriving now starts a new cycle.
            ImageSource bgToShow;
            lock (m_backgroundUpdateLock)
            {
                m_bBlockBackgroundUpdate = true;
                m_bBackgroundUpdateWaiting = false;

                bgToShow = m_newFunctionBackground;
                m_newFunctionBackground = null;
            }

            // Fallback chain: the pending image, then m_defaultFunctionBackground, then the
            // MusicStudio.MainBackground resource.
            if (bgToShow == null)
            {
                bgToShow = m_defaultFunctionBackground;
            }
            if (bgToShow == null)
            {
                bgToShow = (ImageSource)Application.Current.Resources["MusicStudio.MainBackground"];
            }

            // The Image elements belong to the UI thread, so all changes to them happen inside
            // this dispatched action.
            Dispatcher.BeginInvoke(new Action<ImageSource>((_newImage) =>
            {
                try
                {
                    // Nothing to fade; the block is released at once so waiting callbacks can
                    // proceed.
                    if (FunctionBackground.Source == _newImage)
                    {
                        m_bBlockBackgroundUpdate = false;
                        return;
                    }

                    // Cross-fade: the current picture moves to the fully opaque base layer, and
                    // the new picture goes on the function layer at opacity 0, where the cloned
                    // showFunctionBackground storyboard fades it in.
                    BaseBackground.Opacity = 1.0;
                    BaseBackground.Visibility = Visibility.Visible;
                    BaseBackground.Source = FunctionBackground.Source;
                    FunctionBackground.Visibility = Visibility.Hidden;
                    FunctionBackground.Source = _newImage;
                    FunctionBackground.Opacity = 0.0;
                    FunctionBackground.Visibility = Visibility.Visible;
                    var showAnimation = ((Storyboard)Resources["showFunctionBackground"]).Clone();
                    showAnimation.Completed += (s2, e2) =>
                    {
                        // After the fade, the base layer is reset to the default (or the main
                        // background resource), and only then is the block released.
                        BaseBackground.Source = m_defaultFunctionBackground != null ? m_defaultFunctionBackground : (ImageSource)Application.Current.Resources["MusicStudio.MainBackground"];
                        m_bBlockBackgroundUpdate = false;
                    };
                    BeginStoryboard(showAnimation);
                }
                catch (Exception)
                {
                    // Releases the block on failure; otherwise every later Elapsed call would keep
                    // polling.
                    m_bBlockBackgroundUpdate = false;
                }
            }), bgToShow);
        }

        /// <summary>
        /// Goes through MainWindow_Closing, so the confirmation and cleanup still apply.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A toggle. When maximized, borders are hidden and margins drop to 0 with a 40 px top for
        /// content. When windowed, the title bar gets an 8 px margin and content 8 px sides with a
        /// 45 px top. The maximize and restore buttons swap visibility.
        /// </summary>
        private void MaximizeButton_Click(object sender, EventArgs e)
        {
            Maximized = !Maximized;

            if (Maximized)
            {
                mainContentOuterBorder.Visibility = Visibility.Hidden;
                mainContentBorder.Visibility = Visibility.Hidden;
                MainWindowTitleBar.Margin = new Thickness(0, 0, 0, 0);
                MainContentGrid.Margin = new Thickness(0, 40, 0, 0);

                MaximizeButton.Visibility = Visibility.Hidden;
                ToWindowButton.Visibility = Visibility.Visible;
            }
            else
            {
                mainContentOuterBorder.Visibility = Visibility.Visible;
                mainContentBorder.Visibility = Visibility.Visible;
                MainWindowTitleBar.Margin = new Thickness(8, 8, 8, 0);
                MainContentGrid.Margin = new Thickness(8, 45, 8, 8);

                MaximizeButton.Visibility = Visibility.Visible;
                ToWindowButton.Visibility = Visibility.Hidden;
            }
        }

        private void MinimizeButton_Click(object sender, EventArgs e)
        {
            Minimized = true;
        }

        /// <summary>
        /// Clears the cached menus so the next click rebuilds them with texts in the newly chosen
        /// language.
        /// </summary>
        private void resetMenus()
        {
            SettingsButton.ContextMenu = null;
            PelmerelButton.ContextMenu = null;
            HelpButton.ContextMenu = null;
        }
        /// <summary>
        /// Built once on first click and cached on the button. The language item is always first,
        /// and a separator is added only when the native settings menu reports more than zero
        /// items.
        /// </summary>
        private void SettingsButton_Click(object sender, EventArgs e)
        {
            if (SettingsButton.ContextMenu == null)
            {
                var menu = new System.Windows.Controls.ContextMenu();

                var languageItem = new MenuItem();
                languageItem.Header = Ash_Lang2.Interop.Lang._("MusicStudio.MainWindow.Language", "Change language");
                var icon = new Image();
                icon.Style = (Style)Application.Current.Resources["MusicStudio.LanguageIcon"];
                languageItem.Icon = icon;
                languageItem.Click += (s2, e2) => {
                    LanguageDialog languageDialog = new LanguageDialog("MusicStudioCS", "", "");
                    TitleContentControl TitleCtrl = new TitleContentControl();
                    TitleCtrl.ButtonsVisible = false;
                    languageDialog.Header = TitleCtrl;
                    languageDialog.Title = Ash_Lang2.Interop.Lang._("MusicStudio.MainWindow.LanguageDialog.Title", "Select language...");
                    TitleCtrl.WizardTitle = languageDialog.Title;
                    languageDialog.CenterOnParent(this);
                    // After a confirmed change, the new language ID goes to the online component
                    // and to the value store, and the menus are rebuilt on their next opening.
                    if (languageDialog.HandleShowModal() == true)
                    {
                        // set to ini
                        string languageID = AshLangManager.CurrentLanguage.FullID;
                        AshInetManager.SetProductLang(languageID);
                        AppInfo.ValueStore.StoreString(Constants.Registry_LanguageId, languageID);
                        resetMenus();
                    }
                };
                menu.Items.Add(languageItem);

                int count = Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENUTYPE_SETTINGS);
                if (count > 0)
                {
                    menu.Items.Add(new Separator());
                    AshInetHelper.CreateAshInetMenu(menu, Ash_Inet2.AinetMenuType.AINET_MENUTYPE_SETTINGS);
                }

                SettingsButton.ContextMenu = menu;
            }
            SettingsButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Same lazy build-and-cache as SettingsButton_Click, filled only from the native menu of
        /// this button's type.
        /// </summary>
        private void PelmerelButton_Click(object sender, EventArgs e)
        {
            if (PelmerelButton.ContextMenu == null)
            {
                var menu = new System.Windows.Controls.ContextMenu();

                AshInetHelper.CreateAshInetMenu(menu, Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENUTYPE_PELMEREL);
                PelmerelButton.ContextMenu = menu;
            }
            PelmerelButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Native help items come first, a separator only if there are any, then the About item
        /// last.
        /// </summary>
        private void HelpButton_Click(object sender, EventArgs e)
        {
            if (HelpButton.ContextMenu == null)
            {
                var menu = new System.Windows.Controls.ContextMenu();

                AshInetHelper.CreateAshInetMenu(menu, Ash_Inet.Ash_Inet2.AinetMenuType.AINET_MENUTYPE_HELP);

                if (menu.Items.Count > 0)
                {
                    menu.Items.Add(new Separator());
                }

                var aboutItem = new MenuItem();
                aboutItem.Header = Ash_Lang2.Interop.Lang._("MusicStudio.MainWindow.About", "About");
                aboutItem.Click += (s2, e2) => {
                    // The same pre-release test as in MainWindow_Loaded selects the dialog mode.
                    // The dialog is fixed at 600 by 500 and shown modally.
                    var about = new AboutDialog(((int)Codeman.VersionState < (int)Codeman.VersionStates.Release));
                    var Title = new TitleContentControl();
                    Title.ButtonsVisible = false;
                    about.Header = Title;
                    about.Width = 600;
                    about.Height = 500;
                    about.Title = Ash_Lang2.Interop.Lang._("MusicStudio.MainWindow.AboutDialog.Title", "About...");
                    Title.WizardTitle = about.Title;
                    about.CenterOnParent(this);
                    about.ProductText = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";
                    about.ProductCopyright = Codeman.ApplicationCopyright;
                    about.addStaticTextBlock("CD/DVD/BD recording components licensed from:\nPelmerel Technology GmbH & Co. KG");
                    about.addStaticTextBlock("Ogg Vorbis (http://www.vorbis.com)");
                    about.addStaticTextBlock("DecMPA (http://decmpa.sourceforge.net)");
                    about.addStaticTextBlock("wxWidgets (http://wxWidgets.org)");
                    about.addStaticTextBlock("%APPNAME% uses parts of the ffmpeg library, which is copyright (c)2001 Jean Moreau. The library is covered by the GNU Lesser General Public Licence version 2.1 which can be found in the installation directory".Replace("%APPNAME%",Codeman.ApplicationName));
                    about.ShowDialog();
                };
                menu.Items.Add(aboutItem);

                HelpButton.ContextMenu = menu;
            }
            HelpButton.ContextMenu.IsOpen = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null after closing, which disables setFunctionBackground.
        /// </summary>
        private Timer m_updateFunctionBackgroundtimer;
        /// <summary>
        /// Fade target when no pending image exists, and the base layer's resting picture after
        /// each fade.
        /// </summary>
        private ImageSource m_defaultFunctionBackground;
        /// <summary>
        /// Pending image written by setFunctionBackground and taken under m_backgroundUpdateLock by
        /// the timer callback.
        /// </summary>
        private ImageSource m_newFunctionBackground;
        /// <summary>
        /// True from the moment a callback takes an image until its fade completes or fails;
        /// callbacks poll it.
        /// </summary>
        private bool m_bBlockBackgroundUpdate;
        /// <summary>
        /// Guards the handoff of the waiting flag and the pending image between timer callbacks.
        /// </summary>
        private readonly object m_backgroundUpdateLock = new object();
        /// <summary>
        /// True while one callback is polling, so further callbacks return early.
        /// </summary>
        private bool m_bBackgroundUpdateWaiting;
        #endregion

        private void MainWindowTitleBar_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void MainWindowTitleBar_MouseLeave(object sender, MouseEventArgs e)
        {
        }

    }
}
