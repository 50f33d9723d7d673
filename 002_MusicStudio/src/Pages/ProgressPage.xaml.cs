/*
 * Runs the project's worker on a BackgroundWorker while showing its progress, then decides where
 * the wizard goes next. OnEntered creates the worker, hooks the main window's closing event and
 * starts the thread. The worker reports progress and continue questions from the background
 * thread, and the handlers marshal both to the UI dispatcher. When the thread finishes, the
 * completion handler gathers abort and error details and then shuts the application down, shows an
 * error box, goes back, or hands the results to a following ResultPage. The fields worker, abort,
 * shutDown and canLeavePage are shared between the UI handlers and this flow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Common.Wizard;

using MusicStudio.Interfaces;
using MusicStudio.Dialogs;
using MusicStudio.Classes;
using Ash_Lang2.Interop;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : WizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Immutable snapshot of one progress report, passed to the dispatcher so the UI update
        /// does not read values that later reports may change.
        /// </summary>
        private class ProgressInfo
        {
            private string message;
            private double progress;

            public ProgressInfo(string message, double progress)
            {
                this.message = message;
                this.progress = progress;
            }

            public string Message
            {
                get
                {
                    return this.message;
                }
            }
            public double Progress
            {
                get
                {
                    return this.progress;
                }
            }
        }

        /// <summary>
        /// Starts at -1 so the first report always passes the throttle in worker_Progress, e.g. 0 -
        /// (-1) = 1 &gt; 0.005.
        /// </summary>
        private double lastProgress = -1.0;

        /// <summary>
        /// Set when the window is closed during a run; completion then shuts the application down
        /// instead of navigating.
        /// </summary>
        private bool shutDown = false;
        private IWorker worker = null;
        /// <summary>
        /// Set by the abort button; makes worker_Progress answer false. Reset on entering and
        /// leaving the page.
        /// </summary>
        private bool abort = false;
        private BackgroundWorker thread;
        /// <summary>
        /// Becomes true only in thread_RunWorkerCompleted, so the wizard cannot leave the page
        /// while the worker runs.
        /// </summary>
        private bool canLeavePage = false;
        CancelEventHandler mainWindowClosing;
                
        public ProgressPage()
        {
            InitializeComponent();

            this.PageTitle = Lang._("MusicStudio.Pages.ProgressPage.Title", "Please wait...");
            this.HelpTopic = Constants.HelpTopic_ProgressPage;

            this.mainWindowClosing = new CancelEventHandler(MainWindow_Closing);
        }

        /// <summary>
        /// Reads the field once into a local, because completion clears this.worker. While a worker
        /// runs, the close is cancelled and the worker aborted; the application is shut down later,
        /// in thread_RunWorkerCompleted, once the worker has stopped.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            IWorker worker = this.worker;
            if (worker == null)
            {
                // no worker running, simply shut down
                return;
            }
            e.Cancel = true;
            this.shutDown = true;
            worker.Aborted = true;
        }

        public override bool CanLeavePage(bool nextPage)
        {
            return this.canLeavePage;
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            this.abort = false;

            // TaskbarItemInfo can be null; in that case only a log line is written and the taskbar
            // shows no progress.
            if (Application.Current.MainWindow.TaskbarItemInfo != null)
            {
                Application.Current.MainWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = 0;
            }
            else
            {
                log.Info("ProgressPage - TaskbarItemInfo - NULL");
            }
            
            this.ProgressLabel.Text = Lang._("MusicStudio.ProgressPage.Initializing", "Initializing...");
            this.circleProgressBar.Percentage = 0;
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // Unhooks the close handler when the page is left; completion also unhooks it.
            AppInfo.MainWindow.MainWindowClosing -= this.mainWindowClosing;            

            this.abort = false;            
            
            if (Application.Current.MainWindow.TaskbarItemInfo != null)
            {
                Application.Current.MainWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
            }
        }

        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);

            // Hooked only after the page is entered, so window closing is intercepted only while
            // this page's run is active.
            AppInfo.MainWindow.MainWindowClosing += this.mainWindowClosing;
            

            IProject project = null;
            project = AppInfo.Project;
            
            if (project != null)
            {
                // The same worker is kept in the field for abort, closing and completion, and is
                // also passed to the thread as its argument.
                this.worker = project.CreateWorker();

                this.thread = new BackgroundWorker();
                this.thread.WorkerSupportsCancellation = true;
                this.thread.DoWork += new DoWorkEventHandler(thread_DoWork);
                this.thread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(thread_RunWorkerCompleted);
                this.thread.RunWorkerAsync(this.worker);
            }
            else
            {
                log.Warning("ProgressPage.OnEntered: AppInfo.Project = null");
            }
                      
        }

        /// <summary>
        /// Back, Home and Next are all reported as disabled; the page leaves only through
        /// PreviousPage or NextPage in thread_RunWorkerCompleted.
        /// </summary>
        [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.PrevButton)]
        public bool PrevButtonEnabled
        {
            get
            {
                return false;
            }
        }

        [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.HomeButton)]
        public bool HomeButtonEnabled
        {
            get
            {
                return false;
            }
        }

        [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.NextButton)]
        public bool NextButtonEnabled
        {
            get
            {
                return false;
            }
        }

        private void thread_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // The completion handler runs on the thread that called RunWorkerAsync, here the UI
            // thread, so it can show dialogs and navigate directly.
            this.canLeavePage = true;

            // get some infos first
            bool error = this.worker.Aborted;
            Exception exception = null;
            string errorText = null;
            string logFileContent = null;

            WorkerBase workerBase = this.worker as WorkerBase;
            if (workerBase != null)
            {
                // The worker's own LastError takes priority; e.Error, an exception that escaped
                // Execute, is used only when LastError is null.
                exception = workerBase.LastError;
                errorText = workerBase.LastErrorUserMessage;
                logFileContent = workerBase.LogFileContent;
            }
            workerBase = null;

            if (exception == null)
            {
                exception = e.Error;
            }
            // error is true if the worker was aborted or any exception was recorded.
            error |= (exception != null);

            // With the worker cleared, a later window close is no longer cancelled by
            // MainWindow_Closing.
            this.worker = null;

            AppInfo.MainWindow.MainWindowClosing -= this.mainWindowClosing;

            if (errorText != null)
            {
                log.Info("Worker-LastErrorUserMessage: \n" + errorText);
            }
            log.Info("Worker-Aborted? -> " + error.ToString());

            // A close request wins over everything else: no dialog is shown and no navigation
            // happens.
            if (this.shutDown)
            {
                // whole app
                Application.Current.Shutdown();
                return;
            }

            if (errorText != null && errorText.Length > 0)
            {
                // && binds tighter than ||, so the box is shown when going back on error, when
                // there is no next page, or when the next page is not a ResultPage; otherwise the
                // ResultPage shows errorText.
                if ( error && this.Prev != null
                    || this.Next == null || !(this.Next is ResultPage))
                {
                    log.Info("ProgressPage -> Display error messagebox");
                    if (logFileContent != null)
                    {
                        MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.ProgressPage.Error.Caption", "An error occured"), errorText, logFileContent);
                    }
                    else
                    {
                        MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.ProgressPage.Error.Caption", "An error occured"), errorText, false);
                    }
                }
            }
            else if ( exception != null ) // errorMessage == null || errorMessage.Length <= 0 implied
            {
                // An exception without a user message is rethrown, wrapped, on the UI thread, and
                // the page does not navigate.
                throw new Exception("Exception in Backgroundworker", exception);
            }

            // An error with a previous page sends the wizard back; the ResultPage is not updated
            // in that case.
            if (error && this.Prev != null)
            {
                AppInfo.Wizard.PreviousPage();
                return;
            }

            // next page
            ResultPage resultPage = this.Next as ResultPage;
            // On the forward path, the outcome is handed to the next page only if it is a
            // ResultPage.
            if (resultPage != null)
            {
                resultPage.ProcessWasAborted = error;
                resultPage.ErrorText = errorText;
                resultPage.LogFileContent = logFileContent;
            }

            AppInfo.Wizard.NextPage();
        }

        void thread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread, so every Progress and OnAskForContinue callback below
            // arrives off the UI thread.
            IWorker worker = (IWorker)e.Argument;
            if (worker != null)
            {
                // Cast from the field rather than the argument; both refer to the same instance
                // passed to RunWorkerAsync.
                WorkerBase workerBase = this.worker as WorkerBase;
                if (workerBase != null)
                {
                    workerBase.OnAskForContinue += new Types.WorkerContinueWarningHandler(worker_OnAskForContinue);
                }

                worker.Progress += new Types.ProgressHandler(this.worker_Progress);

                worker.Execute();

                // Handlers are detached after Execute returns, so this page stops receiving
                // callbacks from that worker.
                worker.Progress -= new Types.ProgressHandler(this.worker_Progress);
                if (workerBase != null)
                {
                    workerBase.OnAskForContinue -= new Types.WorkerContinueWarningHandler(worker_OnAskForContinue);
                }
            }
            else
            {
                log.Warning("ProgressPage.thread_DoWork: worker = null");
            }
        }

        private bool worker_OnAskForContinue(string sMessage, int nSecondsToAutoContinue)
        {
            // The question is shown with a timeout overload when nTimeout is above 0, and as a
            // plain yes/no box otherwise.
            Func<string, int, bool> mb = (string sMsg, int nTimeout) =>
            {
                return nTimeout > 0
                            ? MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Error.AskForContinue.Caption", "Do you want to continue?"), sMsg, nTimeout, true)
                            : MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Error.AskForContinue.Caption", "Do you want to continue?"), sMsg, true);
            };
            // Dispatcher.Invoke blocks the worker thread until the user answers on the UI thread,
            // and the answer is returned to the worker.
            return (bool)Application.Current.Dispatcher.Invoke(mb, sMessage, nSecondsToAutoContinue);
        }

        private bool worker_Progress(Types.ProgressType progressType, string progressText, double progress)
        {
            // Once abort is set, every report is answered with false and the UI is no longer
            // updated.
            if (this.abort)
            {
                return false;
            }

            // Throttles UI updates: an update happens only when progress goes backwards or rises
            // by more than 0.005. With last = 0.100, a report of 0.104 is skipped and 0.106 is
            // shown. The same value also feeds the taskbar's ProgressValue.
            if (this.lastProgress > progress || progress - this.lastProgress > 0.005)
            {
                this.lastProgress = progress;

                ProgressInfo progressInfo = new ProgressInfo(progressText, progress);

                // BeginInvoke queues the update without waiting, so the worker thread is not held
                // up by UI redraws.
                this.Dispatcher.BeginInvoke(((Action<ProgressInfo>)delegate(ProgressInfo _progressInfo)
                {
                    this.ProgressLabel.Text = _progressInfo.Message;

                    this.circleProgressBar.Percentage = _progressInfo.Progress;

                    if (Application.Current.MainWindow.TaskbarItemInfo != null)
                    {
                        Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = _progressInfo.Progress;
                    }
                }), progressInfo);
            }

            return true;
        }

        private void AbortButton_Click(object sender, EventArgs e)
        {
            String msg = Lang._("MusicStudio.Pages.ProgressPage.Message.Abort.Text", "Abort the current operation?");
            String caption = Lang._("MusicStudio.Pages.ProgressPage.Message.Abort.Caption", "Abort");

            // Both flags are set only after the user confirms; the worker can be null once the run
            // has completed.
            if (MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, msg, true))
            {
                this.abort = true;
                if (this.worker != null)
                {
                    this.worker.Aborted = true;
                }
            }
        }
    }
}
