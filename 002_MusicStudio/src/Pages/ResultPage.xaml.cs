/*
 * Shows the final wizard page with the outcome of the finished process: success or aborted,
 * optional error text, a log viewer, a button that opens the output folder, and a purchase button.
 * The host sets ProcessWasAborted, ErrorText and LogFileContent before OnEnter runs, and OnEnter
 * builds the whole display from them. Back, home and next are always reported as disabled, so the
 * page is left only through its own buttons.
 */
using System;
using System.Windows.Controls;
using Common.Wizard;
using MusicStudio.Classes;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using Ash_Inet;
using System.Runtime.InteropServices;
using Ash_Lang2.Interop;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for ResultPage.xaml
    /// </summary>
    public partial class ResultPage : WizardPage
    {
        public ResultPage()
        {
            this.InitializeComponent();
        
            this.PageTitle = "";
            this.HelpTopic = Constants.HelpTopic_ResultPage;
        }

        public override bool CanLeavePage(bool nextPage)
        {
            return true;
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            IProject project = AppInfo.GetProjectAs<IProject>();
            if (project != null)
            {
                // Once this page is reached, the application may close without asking for
                // confirmation.
                project.CloseAppWithoutMessage = true;
            }

            if (ProcessWasAborted)
            {
                this.DescriptionLabel.Content = Lang._("MusicStudio.ResultPage.Label.Aborted", "Aborted!");
                this.ResultImage.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["MusicStudio.Resultpage.Error"];
            }
            else
            {
                this.DescriptionLabel.Content = Lang._("MusicStudio.ResultPage.Label.Success", "Success!");
                this.ResultImage.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["MusicStudio.Resultpage.Ok"];
            }

            // Any log longer than one character counts as content. It makes the log button
            // available and, when no error text was given, sets a generic warnings notice as the
            // error text.
            if (LogFileContent != null && LogFileContent.Length > 1)
            {
                this.ShowLogButton.Visibility = System.Windows.Visibility.Visible;
                this.ShowLogButton.IsEnabled = true;
                if (ErrorText == null || ErrorText.Length < 1)
                {
                    ErrorText = Lang._("MusicStudio.ResultPage.ProcessCompletedWithWarnings", "The process was finished with warnings. Please check the Log for details.");
                }
            }
            else
            {
                this.ShowLogButton.Visibility = System.Windows.Visibility.Collapsed;
                this.ShowLogButton.IsEnabled = false;
            }

            if (ErrorText == null || ErrorText.Length < 1)
            {
                this.ErrorTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.ErrorTextBlock.Text = ErrorText;
                this.ErrorTextBlock.Visibility = System.Windows.Visibility.Visible;
            }

            // The open-folder button is hidden only when the project implements neither
            // ISelectedFilename nor IOutputFormat, the two sources OpenOutputFolderButton_Click
            // can take a folder from.
            ISelectedFilename selectedFilenameProject = AppInfo.GetProjectAs<ISelectedFilename>();
            if (selectedFilenameProject == null)
            {
                IOutputFormat outputProject = AppInfo.GetProjectAs<IOutputFormat>();
                if (outputProject == null)
                {
                    this.OpenOutputFolderButton.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            // The purchase button is shown only when IsVNR is false and the version features are
            // not FULL; its caption is read from native code as a UTF-16 string.
            if ((!AshInetHelper.IsVNR()) && (AshInetHelper.GetVersionFeatures() != AshInetHelper.VersionFeatures.FULL))
            {
                BuyNowButton.Visibility = System.Windows.Visibility.Visible;
                int nMenuID = 20;   // Menu ID für "Produkt kaufen"
                IntPtr ip = Ash_Inet2.ainet_GetMenuItemsTextByMenuID(nMenuID);
                String s = Marshal.PtrToStringUni(ip);
                BuyNowButton.Content = s;
            }
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // Clears Next through the dispatcher after forward navigation has been processed,
            // rather than during it.
            if (nextPage)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.Next = null;
                }));
            }
        }

        /// <summary>
        /// The page-button override attributes on these three properties make the wizard disable
        /// back, home and next on this page.
        /// </summary>
        [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.PrevButton)]
       public bool PrevButtonEnabled
       {
           get { return false; }
       }

       [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.HomeButton)]
       public bool HomeButtonEnabled
       {
           get { return false; }
       }

       [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.NextButton)]
        public bool NextButtonEnabled
        {
            get { return false; }
        }

        public bool ProcessWasAborted
        {
            get;
            set;
        }

        public string ErrorText
        {
            get;
            set;
        }

        public string LogFileContent
        {
            get;
            set;
        }

        private void ReturnToMainMenuButton_Click(object sender, System.EventArgs e)
        {
            // Moves on through the wizard's NextPage rather than the disabled next button.
            AppInfo.Wizard.NextPage();
        }

        private void OpenOutputFolderButton_Click(object sender, System.EventArgs e)
        {
            ISelectedFilename selectedFilenameProject = AppInfo.GetProjectAs<ISelectedFilename>();
            IOutputFormat outputProject = AppInfo.GetProjectAs<IOutputFormat>();

            // Takes the folder from ISelectedFilename when available, else from IOutputFormat. It
            // converts the folder to a native path and opens it in explorer.exe from the WINDIR
            // folder, with the path quoted so spaces survive.
            if (selectedFilenameProject != null || outputProject != null)
            {
                Peru.Uri outputFolder = null;
                if (selectedFilenameProject != null)
                {
                    outputFolder = selectedFilenameProject.SelectedFolder;
                }
                else
                {
                    outputFolder = outputProject.SelectedFolder;
                }
                string outputPath = Peru.Pathes.UriToNativePath(outputFolder);
                
                string cmdPath = System.Environment.GetEnvironmentVariable("WINDIR");
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = cmdPath + @"\explorer.exe";
                p.StartInfo.Arguments = "\"" + outputPath + "\"";
                p.Start();
            }
        }

        private void ShowLogButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowLogDialog logDialog = new ShowLogDialog(AppInfo.MainWindow, LogFileContent);
            logDialog.HandleShowModal();
        }

        /// <summary>
        /// After the purchase action, the purchase UI is hidden only if the version now reports
        /// FULL. The in-app message count drops by one then, but never below zero.
        /// </summary>
        private void BuyNowButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AshInetHelper.ExecuteAshInetMenuIdBuyNow("x-pos=button");
            if (AshInetHelper.GetVersionFeatures() == AshInetHelper.VersionFeatures.FULL)
            {
                AppInfo.MainWindowTitleControl.BuyNowButtonVisible = false;
                this.BuyNowButton.Visibility = System.Windows.Visibility.Collapsed;
                int count = AppInfo.MainWindowTitleControl.InAppMessageCount;
                if (count > 0)
                {
                    AppInfo.MainWindowTitleControl.InAppMessageCount = --count;
                }
            }
        }
    }
}
