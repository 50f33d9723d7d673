/*
 * A wizard page for choosing the target folder and an optional subfolder pattern built from
 * placeholders. The constructor loads the pattern, which defaults to "%ARTIST%\\%ALBUM%", and the
 * create-subfolder flag, each from its own key under the project's registry path, along with the
 * project settings; OnLeave stores them back. OnEnter fills in the desktop as the default folder,
 * restores the default pattern when it is empty, and sets the subfolder caret once. When moving
 * forward, CanLeavePage writes the subfolder into the project and rejects a folder that is null or
 * missing, or a local subfolder containing invalid characters.
 */
using System;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Peru;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using IWizardPage = Common.IWizardPage;




namespace MusicStudio.Pages
{
  /// <summary>
  /// Interaction logic for OutputFolderPage.xaml
  /// </summary>
  public partial class OutputFolderPage : WizardPage
  {
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    private Common.IWizardPage m_realPrevPage;
    private Common.IWizardPage m_realNextPage;
    /// <summary>
    /// True until the first OnEnter clears it, so the caret placement there happens only once per
    /// page instance.
    /// </summary>
    private Boolean m_bDoSelectPathEndOnEnter = true;

    public OutputFolderPage()
    {
      InitializeComponent();

      PageTitle = Lang._("MusicStudio.Pages.OutputFolderPage.Title", "Select the target folder");
      HelpTopic = Constants.HelpTopic_OutputFolderPage;

      // load user settings
      string registry = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);
      // The project path is specialized further by replacing %SETTING% with each value's key,
      // giving one key per stored value.
      PageProperties.SubFolderFormat = AppInfo.ValueStore.LoadString(registry.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFolder), "%ARTIST%\\%ALBUM%");
      PageProperties.DoCreateSubFolder = AppInfo.ValueStore.LoadBool(registry.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);

      // load project settings
      AppInfo.Project.Load(registry);

      // set active project to page properties
      PageProperties.SetProject(AppInfo.Project);
    }

    public override bool CanLeavePage(bool nextPage)
    {
      if (!base.CanLeavePage(nextPage))
      {
        return false;
      }

      // all extra checks only when going to next page
      if (!nextPage)
        return true;

      // run check in main project
      if (!AppInfo.Project.CanLeavePage(nextPage, this))
        return false;

      // Check project type
      IOutputFormat format = AppInfo.GetProjectAs<IOutputFormat>();
      if (format != null)
      {
        // With the option off the subfolder is cleared, so no earlier value stays in the output paths.
        format.CustomSubfolder = PageProperties.DoCreateSubFolder ? Utils.CombineSubFolderAndFileFormatToSubPath(PageProperties.SubFolderFormat, "") : "";
        
        // The checks run in order: null folder, missing folder, then invalid subfolder characters;
        // the first failure shows a message and keeps the page.
        if (format.SelectedFolder == null)
        {
          Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                 Lang._("MusicStudio.Pages.OutputPage.Message.FolderNotValid.Text", "The specified folder is invalid."),
                                 false);
          return false;
        }
        if (!Peru.System.FolderExists(format.SelectedFolder))
        {
          Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                 Lang._("MusicStudio.Pages.OutputPage.Message.FolderDoesNotExist.text", "The selected folder does not exist."),
                                 false);
          return false;
        }
        if (format.CustomSubfolder != null)
        {
          string filteredSubFolder = format.CustomSubfolder.Replace("\\", "/");
          // An empty scheme, "file" or "shellid" counts as local, and the invalid-character test
          // runs only for those.
          bool isLocalFilename = format.SelectedFolder.Scheme == null || format.SelectedFolder.Scheme.Length < 1 || format.SelectedFolder.Scheme == "file" || format.SelectedFolder.Scheme == "shellid";
          // Backslashes are turned into slashes first so separators are not counted as invalid; if
          // replacing invalid characters with "_" changes the string, some character was invalid.
          if (isLocalFilename && Peru.System.FixInvalidCharsInPath(filteredSubFolder, "_", false) != filteredSubFolder)
          {
            Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                   Lang._("MusicStudio.Pages.OutputPage.Message.FolderWithInvalidCharacters.text", "The folder name can not contain any of the following characters:\n < > : \" | ? *"),
                                   false);
            return false;
          }
        }

        // Folder is valid
        log.Info("Selected folder: " + format.SelectedFolder.ToString());
        if (format.CustomSubfolder != null)
          log.Info("Selected subfolder: " + format.CustomSubfolder);
      }


      return true;
    }

    public override Common.IWizardPage Next
    {
      get
      {
        return OutputPageNavigationHelper.GetNextWizardPage(m_realNextPage);
      }
      set
      {
        m_realNextPage = value;
      }
    }

    public override Common.IWizardPage Prev
    {
      get
      {
        return OutputPageNavigationHelper.GetPrevWizardPage(m_realPrevPage);
      }
      set
      {
        m_realPrevPage = value;
      }
    }

    #region Events

    public override void OnEnter(bool nextPage)
    {
      base.OnEnter(nextPage);

      // set the default destination folder to the desktop
      string defaultFolder = PageProperties.SelectedOutputFolder;
      // A null or empty folder becomes the desktop path with a trailing backslash, for example
      // "...\\Desktop" becomes "...\\Desktop\\".
      if (defaultFolder == null || defaultFolder.Length <= 0)
      {
        defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        if (!defaultFolder.EndsWith("/")
            && !defaultFolder.EndsWith("\\"))
        {
          defaultFolder = defaultFolder + "\\";
        }
        PageProperties.SelectedOutputFolder = defaultFolder;
      }

      // Raises a change notification so bindings reread this value on entry.
      PageProperties.TriggerUpdateForProperty("ProjectHasMusicTracks");

      // set the default subfolder structure
      if (PageProperties.DoCreateSubFolder)
      {
        // The defaultFolder variable is reused here to hold the pattern; an empty pattern is reset
        // to the same default the constructor uses.
        defaultFolder = PageProperties.SubFolderFormat;
        if (defaultFolder == null || defaultFolder.Length <= 0)
        {
          PageProperties.SubFolderFormat = "%ARTIST%\\%ALBUM%";
        }

        PageProperties.TriggerUpdateForProperty("Folders");
      }

      // do this only on one OnEnter after the project got loaded for the fist time 
      if (m_bDoSelectPathEndOnEnter)
      {
        // Cleared before the try block, so a failure is logged once and never retried.
        m_bDoSelectPathEndOnEnter = false;

        // install mouse cursor at end of string field
        try
        {
          if (SubFolderBox.Text != null && SubFolderBox.Text.Length > 0)
          {
            // SelectionStart becomes Length - 1, which is 15 for the 16-character default pattern.
            SubFolderBox.SelectionStart = SubFolderBox.Text.Length - 1;
            SubFolderBox.SelectionLength = 0;
          }
        }
        catch (Exception e)
        {
          // The type, message, stack and any inner exception are logged along with the box text,
          // and entering the page still goes on.
          log.Warning("OutputFolderPage.OnEnter: " + e.Message + " (" + e.GetType().FullName + ")\n" + e.StackTrace);
          if (e.InnerException != null)
          {
            log.Warning("Inner Exception: " + e.InnerException.Message + " (" + e.InnerException.GetType().FullName + ")\n" + e.InnerException.StackTrace);
          }
          log.Warning("OnEnter SubFolderBox value: " + (SubFolderBox.Text != null ? SubFolderBox.Text : "<null>"));
          // We can live with that... do nothing here
        }
      }
    }

    public override void OnLeave(bool nextPage)
    {
      base.OnLeave(nextPage);

      // store current settings
      string registry = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);

      // Runs on every leave, forward or back, writing the same keys the constructor read.
      AppInfo.Project.Store(registry);
      AppInfo.ValueStore.StoreString(registry.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFolder), PageProperties.SubFolderFormat);
      AppInfo.ValueStore.StoreBool(registry.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), PageProperties.DoCreateSubFolder);
    }

    private void SelectFolderButton_Click(object sender, EventArgs e)
    {
      IOutputFormat outputFormat = AppInfo.GetProjectAs<IOutputFormat>();
      if (outputFormat != null)
      {
        // Opens only for projects with an output format, and starts at the current folder only if
        // that folder exists, converting its Uri to a native path.
        System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
        folderDlg.Description = Lang._("MusicStudio.pages.codecpage.dialogs.addfolder.select_folder.title", "Select Folder");
        if (outputFormat.SelectedFolder != null && Peru.System.FolderExists(outputFormat.SelectedFolder))
        {
          folderDlg.SelectedPath = Pathes.UriToNativePath(outputFormat.SelectedFolder);
        }

        if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          string outputFolder = folderDlg.SelectedPath;
          // Adds a trailing backslash to match the form of the desktop default.
          if (!outputFolder.EndsWith("\\"))
          {
            outputFolder = outputFolder + "\\";
          }

          PageProperties.SelectedOutputFolder = outputFolder;
        }

        // Disposed whether the dialog was confirmed or cancelled.
        folderDlg.Dispose();
        folderDlg = null;
      }
    }

    private void SelectSubfolderButton_Click(object sender, EventArgs e)
    {
      Button but = sender as Button;
      // A sender that is not a button, or a disabled button, opens no menu.
      if (but == null || !but.IsEnabled)
      {
        return;
      }
      but.ContextMenu.IsOpen = true;
    }


    private void SubfolderButton_MenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem menuItem = sender as MenuItem;
      if (menuItem == null)
      {
        return;
      }

      string tag = menuItem.Tag as string;
      if (tag == null || tag.Length < 1)
      {
        return;
      }

      // The same splice as the file-name placeholders: the tag is inserted at the selection start,
      // the selected characters now after it are removed, and the caret moves to just after the
      // tag.
      int selectedStart = SubFolderBox.SelectionStart;
      int selectedLength = SubFolderBox.SelectionLength;
      int newCaretIndex = selectedStart + tag.Length;

      string value = PageProperties.SubFolderFormat.Insert(selectedStart, tag);

      if (selectedLength > 0)
      {
        value = value.Remove(selectedStart + tag.Length, selectedLength);
      }

      PageProperties.SubFolderFormat = value;
      SubFolderBox.CaretIndex = newCaretIndex;
      SubFolderBox.SelectionLength = 0;
      SubFolderBox.Focus();
    }

    private void SubFolderBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Each edit forwards the whole box text to PageProperties.
      PageProperties.UpdateSubFolderFormatWhileTyping(SubFolderBox.Text);
    }

    #endregion
  }
}
