/*
 * Wizard page where the user picks a target folder from a folder tree and, unless hidden, a
 * filename for the project's output. The constructor loads stored output settings under a
 * per-project key. OnEntered syncs the tree selection with the project's current output folder,
 * and onTreeViewItemSelected writes tree selections back through PageProperties. CanLeavePage
 * checks the filename, the folder, invalid characters and free space before moving forward, and
 * OnLeave stores the settings under the same key. The m_bDoUpdateProjectFolderOnSelect flag gates
 * selection handling, so selections made while the tree loads, refreshes or after leaving do not
 * overwrite the output folder.
 */
using System;
using System.IO;
using Common.Logging.Interfaces;
using System.Windows;
using System.Windows.Controls;
using Common;
using Common.Logging.Classes;
using MusicStudio.Classes;
using Common.FilesystemTreeview;
using Peru;
using Peru.FileSystems;
using MusicStudio.Dialogs;
using Ash_Lang2.Interop;
using MusicStudio.Interfaces;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for OutputPage.xaml
    /// </summary>
    /// 
    public partial class OutputPage : WizardPage, ITreeviewEventListener
    {
        /// <summary>
        /// Folder tree wrapper, created in UserControl_Loaded with this page as its event listener
        /// and set back to null in WizardPage_Unloaded. It is null while the page is not loaded, so
        /// each use checks for null first.
        /// </summary>
        private IFolderTreeControl m_FolderTreeControl = null;

        /// <summary>
        /// When false, onTreeViewItemSelected ignores selections. OnEntered sets it to true; the
        /// constructor, OnLeave, Loaded and Unloaded clear it, and CreateFolderButton_Click clears
        /// it for the duration of a tree refresh.
        /// </summary>
        private bool m_bDoUpdateProjectFolderOnSelect = false;

        /// <summary>
        /// Set only in the constructor; when true, the relative-path checkbox is shown and synced
        /// with the project's playlist extension on enter and leave.
        /// </summary>
        private bool m_playlistOption = false;

        public OutputPage(bool playlistOption = false, bool viewFilename = true)
        {
            InitializeComponent();

            // With viewFilename false the page only selects a folder: it gets a different title
            // and the filename grid is collapsed.
            if (viewFilename)
            {
                this.PageTitle = Lang._("MusicStudio.Pages.OutputPage.Title", "Set target file and folder");
            }
            else
            {
                PageTitle = Lang._("MusicStudio.Pages.OutputFolderPage.Title", "Select the target folder");
                FilenameGrid.Visibility = System.Windows.Visibility.Collapsed;
            }

            this.HelpTopic = Constants.HelpTopic_OutputPage;

            m_playlistOption = playlistOption;

            // Load stored values
            string outputsettingsKey = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);
            // The %PROJECTID% replacement makes the key specific to each project; OnLeave stores
            // to the same key, so the values carry over between visits.
            AppInfo.Project.Load(outputsettingsKey);

            // Kept false until OnEntered, so selections made while the tree is set up do not
            // change the output folder.
            m_bDoUpdateProjectFolderOnSelect = false;

            // Hands the current project to PageProperties, which the handlers below use for
            // CurrentOutputFolder and the entered filename.
            PageProperties.SetProject(AppInfo.Project);
            if (!playlistOption)
            {
                AddRelativeToPlaylist.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        // From WizardPage:

        public override bool CanLeavePage(bool nextPage)
        {
            // The base checks run first, and backward navigation then skips all the validation
            // below.
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }

            // only do checks when going to next page
            if (!nextPage)
            {
                return true;
            }

            // the project can decline leaving the page
            if (!AppInfo.Project.CanLeavePage(nextPage, this))
            {
                return false;
            }

            // this just checks if the casted result is not null. This fails when the project
            // does not implement the ISelectedFilename interface.
            ISelectedFilename selFilename = AppInfo.GetProjectAs<ISelectedFilename>();
            if (selFilename == null)
            {
                return false;
            }

            // Don't accept empty filename/path
            if (selFilename.Filename == null || selFilename.Filename.Length == 0)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.OutputPage.Message.FilenameMissing.text","Please enter a filename."), false);
                return false;
            }

            // an empty or non-folder location is not accepted
            if (selFilename.SelectedFolder == null || selFilename.SelectedFolder.IsEmpty || !selFilename.SelectedFolder.IsFolder)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.OutputPage.Message.FolderNotValid.Text", "The specified folder is invalid."), false);
                return false;
            }

            // Besides being a non-empty folder URI, the folder must also exist.
            if(!Peru.System.FolderExists(selFilename.SelectedFolder))
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.OutputPage.Message.FolderDoesNotExist.text", "The selected folder does not exist."), false);
                return false;
            }
            // Do some sanity checks
            bool isLocalScheme =
                selFilename.SelectedFolder.Scheme == null
                || selFilename.SelectedFolder.Scheme.Length < 1
                || selFilename.SelectedFolder.Scheme == "file"
                || selFilename.SelectedFolder.Scheme == "shellid"
                ;

            // at least for local paths, check for invalid path characters
            if(isLocalScheme && Peru.System.FixInvalidCharsInFilename(selFilename.Filename, "_") != selFilename.Filename)
            {
                // The filename is rejected when replacing its invalid characters with "_" changes
                // it, for example "a?b" becomes "a_b". This check runs only for an empty, "file"
                // or "shellid" scheme.
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.OutputPage.Message.FilenameWithInvalidCharacters.text","The file name can not contain any of the following characters:\n < > : \" \\ / | ? *"), false);
                return false;
            }

            // Converts the folder URI to a native path, which the drive lookup below needs.
            string outputFolder = Peru.Pathes.UriToNativePath(selFilename.SelectedFolder);
            // Takes the root of the path without its trailing separator, e.g. "D:\Music" gives
            // "D:", and compares it with DriveInfo.Name trimmed the same way.
            string driveLetter = (Path.GetPathRoot(outputFolder) ?? "").TrimEnd('\\');
            // If no ready drive has that root (e.g. a network share), free space is unknown (-1)
            // and the space check below is skipped.
            long freeSpace = -1;
            // Only ready drives are compared, and the first one whose root matches supplies the
            // free space.
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo d in drives)
            {
                if (d.IsReady && string.Equals(d.Name.TrimEnd('\\'), driveLetter, StringComparison.OrdinalIgnoreCase))
                {
                    freeSpace = d.TotalFreeSpace;
                    break;
                }
            }

            // Free space is checked only for music-track projects, against an estimate refreshed
            // just before the comparison. For example, 500 MB free against an estimate of 700 MB
            // blocks the page, while freeSpace -1 (unknown drive) never blocks it.
            if (AppInfo.GetProjectAs<MusicTracksProject>() != null)
            {
                MusicTracksProject mtp = AppInfo.GetProjectAs<MusicTracksProject>();
                mtp.updateEstimatedSize();
                long estimatedSize = mtp.EstimatedSize;
                if (freeSpace >= 0 && freeSpace < estimatedSize)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                        Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang._("MusicStudio.Pages.OutputPage.Message.NotEnoughSpace.text", "Your selected folder has not enough free space."), false);
                    return false;
                }
            }


            // Logged only after every check above has passed.
            log.Info("Selected Output location: " + selFilename.SelectedFolder.ToString() + " + Filename: " + selFilename.Filename);

            return true;
        }

        // From wizardpage
        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // From here on, tree selections no longer change the output folder.
            m_bDoUpdateProjectFolderOnSelect = false;

            // Store settings
            string outputsettingsKey = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);
            // Persists to the same per-project key the constructor loaded from.
            AppInfo.Project.Store(outputsettingsKey);

            if (m_playlistOption)
            {
                ISelectedPlaylistExtension playlist = AppInfo.GetProjectAs<ISelectedPlaylistExtension>();
                if (playlist != null)
                {
                    // Writes the checkbox state back to the project's playlist extension, the
                    // reverse of what OnEntered does.
                    playlist.PlaylistExtension.IsRelativePath = (bool)AddRelativeToPlaylist.IsChecked;
                }
            }
            
        }

        // From wizardpage
        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);

            // Turned on before the tree is selected below, so that this selection sets
            // CurrentOutputFolder.
            m_bDoUpdateProjectFolderOnSelect = true;
            if (m_playlistOption)
            {
                ISelectedPlaylistExtension playlist = AppInfo.GetProjectAs<ISelectedPlaylistExtension>();
                if (playlist != null)
                {
                    AddRelativeToPlaylist.IsChecked = playlist.PlaylistExtension.IsRelativePath;
                }

            }

            // The filename control is refreshed only when arriving from the previous page.
            if (nextPage)
            {
                this.PageProperties.UpdateEnteredFilenameControl();
            }

            Peru.Uri outputFolder = PageProperties.CurrentOutputFolder;

            if (m_FolderTreeControl != null)
            {
                // select current folder if any
                if ((outputFolder == null) || !m_FolderTreeControl.SelectFolder(outputFolder))
                {
                    // If no folder is stored, or it cannot be selected in the tree, the first
                    // folder in the tree is selected instead.
                    m_FolderTreeControl.SelectFirstFolder();
                }
            }
        }

        // Fired by button next to folder tree
        private void CreateFolderButton_Click(object sender, EventArgs e)
        {
            // The new folder is created inside the currently selected output folder, so a folder
            // must be selected first.
            Peru.Uri output_folder = PageProperties.CurrentOutputFolder;

            if (output_folder == null || output_folder.IsEmpty)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.OutputPage.Message.SelectFolderFirst.text", "Please select a folder first."), false);
                return;
            }

            EnterTextDialog inputFolderNameDlg = new EnterTextDialog(AppInfo.MainWindow,
                Lang._("MusicStudio.Pages.OutputPage.InputFolderNameDialog.Title", "Enter the folder name"),
                Lang._("MusicStudio.Pages.OutputPage.InputFolderNameDialog.InputBoxLabel", "Please enter the name of the new folder:"));
            // The validator rejects empty names, names with invalid characters, names that give an
            // invalid path and folders that already exist.
            inputFolderNameDlg.OnValidateInputText += inputFolderNameDlg_OnValidateInputText;
            bool? result = inputFolderNameDlg.HandleShowModal();
            bool bCreated = false;

            if (result == true)
            {
                string user_input = inputFolderNameDlg.InputText;

                // Turns the input into a relative URI; when that yields null, nothing is created
                // and no message is shown.
                Peru.Uri newSubfolder = Utils.getRelativePeruUriFromString(user_input, true);

                if (newSubfolder != null)
                {
                    Peru.Uri new_folder = null;
                    try
                    {
                        // Combines the current output folder with the relative subfolder.
                        new_folder = new Peru.Uri(PageProperties.CurrentOutputFolder, newSubfolder);

                        if (new_folder != null)
                        {
                            // user_input now holds the full display path, so the failure message
                            // below names the whole folder.
                            user_input = Utils.PeruUriToDisplayPath(new_folder, true, true);

                            Peru.System.CreateFolder(new_folder, false);

                            // Success is judged by whether the folder exists afterwards.
                            bCreated = Peru.System.FolderExists(new_folder);

                            // select folder in tree if it could be created
                            if (bCreated && m_FolderTreeControl != null)
                            {
                                // Selection handling is switched off while the tree refreshes, so
                                // selections made during the refresh do not change the output
                                // folder. It is then switched back on, so selecting the new folder
                                // does set it.
                                m_bDoUpdateProjectFolderOnSelect = false;

                                m_FolderTreeControl.Refresh();

                                m_bDoUpdateProjectFolderOnSelect = true;

                                m_FolderTreeControl.SelectFolder(new_folder);
                            }


                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception is only logged; bCreated stays false, which leads to the
                        // message below.
                        log.Info("OutputPage.CreateFolderButton_Click: Create folder failed\n-> " + user_input + "\n-> Exception-Type: " + ex.GetType().ToString() + "\n-> Message: " + ex.Message);
                    }
                    finally
                    {
                        // Both URIs are disposed on every path, whether it succeeded or threw.
                        if (new_folder != null) { new_folder.Dispose(); new_folder = null; }
                        if (newSubfolder != null) { newSubfolder.Dispose(); newSubfolder = null; }
                    }

                    if (bCreated == false)
                    {
                        string not_created_message = Lang._("MusicStudio.Pages.OutputPage.Message.FolderNotCreated.text",
                            "Could not create the folder '%FOLDER%'. Do you have the permission to create folders at the selected location?");

                        // user_input is the full display path if the combine step got that far;
                        // otherwise it is the raw text that was entered.
                        not_created_message = not_created_message.Replace("%FOLDER%", Utils.PeruUriToDisplayPath(user_input, true, true));

                        MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                            Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                            not_created_message, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false to reject the dialog input, showing one message per reason: an empty or
        /// unparseable name, invalid characters on a local scheme, a combined path that is empty,
        /// not a folder or throws, or a folder that already exists.
        /// </summary>
        bool inputFolderNameDlg_OnValidateInputText(object sender, string inputText)
        {
            string outputPath = inputText;

            Peru.Uri newSubFolder = Utils.getRelativePeruUriFromString(outputPath, true);
            // invalid or empty user input
            if (newSubFolder == null)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                   Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.OutputPage.Message.MissingFolderName.text","Please enter a folder name."), false);
                return false;
            }

            // From here, outputPath holds the relative URI as a string, and that string is what
            // the character check tests.
            outputPath = newSubFolder.ToString();

            Peru.Uri new_folder = null;

            Peru.Uri currentFolder = PageProperties.CurrentOutputFolder;

            // The same local-scheme test as in CanLeavePage, but applied to the current output
            // folder.
            bool isLocalScheme =
                currentFolder.Scheme == null
                || currentFolder.Scheme.Length < 1
                || currentFolder.Scheme == "file"
                || currentFolder.Scheme == "shellid"
                ;

            // at least for local paths, check for invalid path characters
            if (isLocalScheme && Peru.System.FixInvalidCharsInPath(outputPath, "_", false) != outputPath)
            {
                // The path variant of the character fix is used here, and unlike the filename
                // message, this message does not list \ and /.
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Pages.OutputPage.Message.FolderWithInvalidCharacters.text","The folder name can not contain any of the following characters:\n < > : \" | ? *"), false);
                return false;
            }

            bool hasError = false;
            bool exists = false;

            try
            {
                new_folder = new Peru.Uri(currentFolder, newSubFolder);
                if (new_folder == null)
                {
                    hasError = true;
                }
                else
                {
                    // A combined URI that is empty or not a folder is an error, and the message
                    // shows its raw string.
                    if (new_folder.IsEmpty || !new_folder.IsFolder)
                    {
                        hasError = true;
                        outputPath = new_folder.ToString();
                    }
                    else
                    {
                        hasError = false;
                        // outputPath becomes the display path, and the messages below show it.
                        outputPath = Utils.PeruUriToDisplayPath(new_folder, true, true);
                        exists = Peru.System.FolderExists(new_folder);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while combining is treated as invalid input.
                log.Info("inputFolderNameDlg_OnValidateInputText WARNING: " + ex.Message);
                hasError = true;
            }
            finally
            {
                if (new_folder != null) { new_folder.Dispose(); new_folder = null; }
                if (newSubFolder != null) { newSubFolder.Dispose(); newSubFolder = null; }
            }

            if (hasError)
            {
                string errMsg = Lang._("MusicStudio.Pages.OutputPage.Message.InvalidPath.text",
                    "Your input results in the invalid path '%FOLDER%' for the new folder. Please enter another folder name.");

                errMsg = errMsg.Replace("%FOLDER%", Utils.PeruUriToDisplayPath(outputPath, true, true));
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), errMsg, false);
                return false;
            }

            if (exists)
            {
                string errMsg = Lang._("MusicStudio.Pages.OutputPage.Message.FolderAlreadyExist.text", "The folder '%FOLDER%' already exists.");

                errMsg = errMsg.Replace("%FOLDER%", Utils.PeruUriToDisplayPath(outputPath, true, true));
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), errMsg, false);
                return false;
            }


            return true;
        }

        #region ITreeviewEventListener

        /// <summary>
        /// Clicks are ignored; only selection changes update the output folder.
        /// </summary>
        public void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx)
        {
        }

        /// <summary>
        /// Called if an item in the tree is selected.
        /// This method implements the ITreeviewEventListener.
        /// </summary>
        /// <param name="treeviewItemEx">Current selected item</param>
        public void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx)
        {
            // Skipped while the page is inactive or the tree is refreshing; see
            // m_bDoUpdateProjectFolderOnSelect.
            if (m_bDoUpdateProjectFolderOnSelect == false)
            {
                return;
            }

            Peru.Uri uri = treeviewItemEx.uri;

            // No tree item selected?
            if (uri == null)
            {
                // With no URI, the selected output folder is cleared.
                this.PageProperties.SelectedOutputFolder = null;
            }
            else
            {
                // shellid must be resolved to file://
                if (uri.Scheme == "shellid")
                {
                    // A shellid URI is converted to a file URI, and a null result clears it. An
                    // exception is only logged and leaves the shellid URI as it was.
                    FileSystemWin32 sys = new FileSystemWin32();

                    if (sys != null)
                    {
                        try
                        {
                            Peru.Uri file_uri = sys.ToFileUri(uri);
                            if (file_uri != null)
                            {
                                uri = file_uri;
                            }
                            else
                            {
                                uri = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Warning("OutputPage.onTreeViewItemSelected - Error: " + ex.Message);
                        }

                        sys.Dispose(); sys = null;
                    }
                }


                // For projects with a playlist extension, the folder must have the same scheme and
                // fragment as the first track's source URI; otherwise null is stored as the
                // current folder.
                ISelectedPlaylistExtension playlistObject = AppInfo.GetProjectAs<ISelectedPlaylistExtension>();

                if (playlistObject != null && uri != null)
                {
                    IMusicTracks playlistProject = AppInfo.GetProjectAs<IMusicTracks>();
                    Peru.Uri firstFile = playlistProject.Tracks[0].SourceURI;
                    if (!firstFile.Scheme.Equals(uri.Scheme) ||
                        !firstFile.Fragment.Equals(uri.Fragment))
                    {
                        uri = null;
                    }
                }
                // uri may be null here, after a null conversion result or a failed playlist check.
                this.PageProperties.CurrentOutputFolder = uri;
            }
        }
        #endregion ITreeviewEventListener

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selection handling stays off while the tree is built; OnEntered turns it on.
            m_bDoUpdateProjectFolderOnSelect = false;

            if (m_FolderTreeControl == null)
            {
                // Created only when none exists, with this page receiving click and selection
                // events.
                m_FolderTreeControl = new FolderTreeControl(FileSystemTreeview, this,
                    Peru.System.UserFilesFolderTypes.Output);
            }
        }

        private void WizardPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // The reference is dropped, so the next Loaded event builds a new tree control.
            m_bDoUpdateProjectFolderOnSelect = false;

            if (m_FolderTreeControl != null)
            {
                m_FolderTreeControl = null;
            }
        }

        /// <summary>
        /// Logging class.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    }
}
