/*
 * A wizard page for choosing how output files are named: either one of four preset formats, each
 * stored in a radio button's Tag, or a custom pattern assembled from placeholders. The constructor
 * reads the saved custom format and the project settings from a registry path keyed by the project
 * ID, and OnLeave writes both back to the same path. OnEnter, when moving forward, checks the
 * radio button that matches the current OutputFileFormat and pushes that format into the track
 * list. The radio, placeholder-menu and text-box handlers feed edits into PageProperties, and
 * CanLeavePage rejects an empty format when moving forward.
 */
using System;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using Ash_Lang2.Interop;
using Peru;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;

using IWizardPage = Common.IWizardPage;


namespace MusicStudio.Pages
{
  /// <summary>
  /// Interaction logic for OutputFilePage.xaml
  /// </summary>
  public partial class OutputFilePage : WizardPage
  {
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    /// <summary>
    /// Pages assigned through Prev and Next, kept so the getters can hand them to
    /// OutputPageNavigationHelper.
    /// </summary>
    private Common.IWizardPage m_realPrevPage;
    private Common.IWizardPage m_realNextPage;


    public OutputFilePage()
    {
      InitializeComponent();

      PageTitle = Lang._("MusicStudio.Pages.OutputFilePage.Title", "Select the file naming");
      HelpTopic = Constants.HelpTopic_OutputFilePage;

      // load user settings
      string registry = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);

      // set the custom file format saved in registry
      PageProperties.LoadCustomOutputFormat(registry);

      // load project settings
      AppInfo.Project.Load(registry);

      // set active project to page properties
      PageProperties.SetProject(AppInfo.Project);
    }

    /// <summary>
    /// Filter for rip-CD projects: a MusicTrack passes only while it is checked, and any other item
    /// always passes.
    /// </summary>
    private bool filterTrack(object obj)
    {
      if (obj is MusicTrack track)
      {
        return track.IsChecked;
      }

      return true;
    }

    public override bool CanLeavePage(bool nextPage)
    {
      // set custom output file format when necessary and allowed
      if (this.CustomFormatRadioBtn.IsChecked.Value)
      {
        // Runs before any check and in both directions, so the empty-format test below sees the
        // custom text currently entered.
        PageProperties.OutputFileFormat = PageProperties.CustomOutputFormat;
      }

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
        // Null and empty both count as no format, so a message is shown and the page is not left.
        if (format.OutputFileFormat == null || format.OutputFileFormat.Length == 0)
        {
          MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
            Lang._("MusicStudio.Pages.OutputFormatPage.Message.OutputFormatMissing.Text", "Please select an output format."),
            false);
          return false;
        }
        log.Info("Selected file format: " + format.OutputFileFormat);
      }


      return true;
    }

    public override Common.IWizardPage Next
    {
      get
      {
        // Returns whatever the helper picks from the stored page, not the stored page itself; Prev
        // works the same way.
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

      // show only the checked tracks for rip audio cd projects
      RipAudioCDProject ripCdProject = AppInfo.GetProjectAs<RipAudioCDProject>();
      if (ripCdProject != null)
      {
        // The filter acts on the default view of the list items; it is reset and then reassigned
        // so the view is refiltered against each track's current checked state.
        ICollectionView cvTracks = CollectionViewSource.GetDefaultView(TrackListView.Items);
        cvTracks.Filter = null;
        cvTracks.Filter = new Predicate<object>(filterTrack);
      }

      // apply settings
      if (nextPage)
      {
        // Raises change notifications so the bindings reread the values loaded in the constructor
        // or changed on other pages.
        PageProperties.TriggerUpdateForProperty("OutputFileFormat");
        PageProperties.TriggerUpdateForProperty("CustomOutputFormat");
        PageProperties.TriggerUpdateForProperty("Tracks");

        if (TrackListView.Items.Count > 0)
        {
          TrackListView.SelectedIndex = 0;
        }

        // For example, if OutputFileFormat equals RadioBtn2's Tag, RadioBtn2 is checked; a format
        // that matches no preset tag is treated as a custom one.
        String fileFormat = PageProperties.OutputFileFormat;
        if ((String)RadioBtn1.Tag == fileFormat)
        {
          RadioBtn1.IsChecked = true;
        }
        else if ((String)RadioBtn2.Tag == fileFormat)
        {
          RadioBtn2.IsChecked = true;
        }
        else if ((String)RadioBtn3.Tag == fileFormat)
        {
          RadioBtn3.IsChecked = true;
        }
        else if ((String)RadioBtn4.Tag == fileFormat)
        {
          RadioBtn4.IsChecked = true;
        }
        else
        {
          // This must run before the custom button is checked, because RadioBtn_Checked reads
          // CustomOutputFormat into OutputFileFormat.
          PageProperties.CustomOutputFormat = fileFormat;
          CustomFormatRadioBtn.IsChecked = true;
        }
        // sync the filenames in the trackView
        PageProperties.UpdateFormatToTracks(fileFormat);
      }
    }

    public override void OnLeave(bool nextPage)
    {
      base.OnLeave(nextPage);

      // remove filter on track list so we don't make any persistant changes we might not want
      ICollectionView cvTracks = CollectionViewSource.GetDefaultView(TrackListView.Items);
      if (cvTracks != null)
        cvTracks.Filter = null;

      // store current settings
      string registry = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);

      // Runs on every leave, forward or back, writing to the same path the constructor read.
      AppInfo.Project.Store(registry);
      PageProperties.StoreCustomOutputFormat(registry);
    }

    private void AddPlaceHolderButton_Click(object sender, RoutedEventArgs e)
    {
      Button but = sender as Button;
      // A left click opens the button's context menu, which holds the placeholders.
      but.ContextMenu.IsOpen = true;
    }

    private void AddPlaceholderButton_MenuItem_Click(object sender, RoutedEventArgs e)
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

      // The tag replaces the selection. For example, with the text "%ARTIST% - x", start 11,
      // length 1 and tag "%TITLE%": inserting gives "%ARTIST% - %TITLE%x", removing the one
      // character at 18 gives "%ARTIST% - %TITLE%", and the caret ends at 18.
      int selectedStart = CustomFormatBox.SelectionStart;
      int selectedLength = CustomFormatBox.SelectionLength;
      int newCaretIndex = selectedStart + tag.Length;

      string value = PageProperties.CustomOutputFormat.Insert(selectedStart, tag);

      if (selectedLength > 0)
      {
        value = value.Remove(selectedStart + tag.Length, selectedLength);
      }

      PageProperties.CustomOutputFormat = value;
      CustomFormatBox.CaretIndex = newCaretIndex;
      CustomFormatBox.SelectionLength = 0;
      CustomFormatBox.Focus();

      PageProperties.UpdateFormatToTracks(value);
    }

    private void CustomFormatBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Each edit forwards the whole box text, not just the change.
      PageProperties.UpdateCustomOutputFormatWhileTyping(CustomFormatBox.Text);
    }

    private void LockedToggleButton_Checked(object sender, RoutedEventArgs e)
    {
      // Makes the two toggle buttons mutually exclusive: a Tag of "Output" unchecks BtnOrigin and
      // any other tag unchecks BtnOutput, and the track list style then switches to that tag.
      LockedToggleButton lbut = sender as LockedToggleButton;
      if (lbut == null)
      {
        return;
      }

      string type = lbut.Tag as string;
      if (type == null)
      {
        return;
      }

      if (type == "Output")
      {
        BtnOrigin.IsChecked = false;
      }
      else
      {
        BtnOutput.IsChecked = false;
      }

      PageProperties.SetTrackListViewStyleTo(type);
    }

    private void RadioBtn_Checked(object sender, RoutedEventArgs e)
    {
      RadioButton rbut = sender as RadioButton;
      if (rbut == null)
      {
        return;
      }

      string format = rbut.Tag as string;
      if (format == null)
      {
        return;
      }

      // A preset tag is copied as is, while "CUSTOM" copies the stored custom text; either way,
      // the track names are then resynced.
      if (format != "CUSTOM")
      {
        PageProperties.OutputFileFormat = format;
      }
      else if (format == "CUSTOM")
      {
        PageProperties.OutputFileFormat = PageProperties.CustomOutputFormat;
      }

      // sync the filenames in the trackView
      PageProperties.UpdateFormatToTracks(PageProperties.OutputFileFormat);
    }

    #endregion

  }
}
