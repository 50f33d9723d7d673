/*
 * Lets the user pick an optical drive and speed as one step of a wizard, either to read from or to
 * write to, depending on the mode given at construction. Construction stores the mode and, if the
 * ADAV library is not yet initialized, initializes it and refreshes its drive list. OnEntered
 * wraps each ADAV drive in an AdavDrive kept in PageProperties.Drives, preselects a drive, locks
 * drives that hold the project's source tracks and registers DriveChangedCallbackFunc for drive
 * events. CanLeavePage checks the selection before going forward, and OnLeave undoes the
 * registration and locks and copies the disc title into the project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Threading;
using System.Collections.ObjectModel;

using MusicStudio.Interop;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;

using Ash_Lang2.Interop;

using Adav2.Interop;

using Common.Logging.Classes;

namespace MusicStudio.Pages
{
  /// <summary>
  /// Drive selection page
  /// </summary>
  public partial class DriveSelectionPage : WizardPage
  {
    /// <summary>
    /// A single logger for the class, shared by all instances; ADAV failures are logged here
    /// together with ADAV.LogText.
    /// </summary>
    private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    /// <summary>
    /// Constructor
    /// </summary>
    public DriveSelectionPage() : base()
    {
      this.InitializeComponent();

      // Without an explicit mode the page works in READ mode.
      this.init(Types.DriveType.READ);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DriveSelectionPage(Types.DriveType mode)
      : base()
    {
      this.InitializeComponent();

      // InitializeComponent has to run before init, because init sets the visibility of
      // cdTitleGrid.
      this.init(mode);
    }
    
    /// <summary>
    /// Constructor common code / initializer
    /// </summary>
    private void init(Types.DriveType selectionMode)
    {
      this.HelpTopic = Constants.HelpTopic_DriveSelectionPage;

      // The mode is stored before PageTitle is read back from PageProperties, so the title is
      // taken once the mode is in place.
      this.PageProperties.SelectionMode = selectionMode;
      this.PageTitle = this.PageProperties.PageTitle;

      // Outside the designer the disc title grid starts hidden; DriveSelectionPage_Loaded shows it
      // again only in WRITE mode for a BurnFormatProject, and OnLeave reads the title only while
      // the grid is visible.
      if (!AppInfo.IsDesignMode)
      {
        this.cdTitleGrid.Visibility = Visibility.Collapsed;
      }

      // Verify ADAV is initialized
      if (!ADAV.IsInitialized)
      {
        // This block runs only while ADAV is not initialized, so the drive refresh below is
        // skipped whenever another caller has already set ADAV up.
        log.Info("Initializing ADAV");
        ADAV.Init(MusicStudio.Interop.MusicStudio.ADAV);
        log.Info("Initializing ADAV (Done)");

        log.Info("Updating drives");
        // A failed drive refresh is logged and swallowed, so constructing the page still succeeds;
        // OnEntered later works with whatever ADAV.DriveCount reports.
        try
        {
          ADAV.UpdateDrives();
        }
        catch (ADAVException ex)
        {
          log.Exception(ex);
          log.Error(ADAV.LogText);
        }
        log.Info("Updating drives (Done)");
      }

      this.Loaded += new RoutedEventHandler(this.DriveSelectionPage_Loaded);
    }

    /// <summary>
    /// Read-only view of the selection mode kept in PageProperties.
    /// </summary>
    public Types.DriveType Mode
    {
      get { return this.PageProperties.SelectionMode; }
    }

    private void DriveSelectionPage_Loaded(Object sender, RoutedEventArgs e)
    {
      // The title field applies only when writing a burn-format project; in every other case it
      // stays collapsed.
      if (this.PageProperties.SelectionMode == Types.DriveType.WRITE && AppInfo.Project is BurnFormatProject)
      {
        this.cdTitleGrid.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Drive changed delegate
    /// </summary>
    public void DriveChangedCallbackFunc(IntPtr ADAVDrive, ADAV.DriveChangeStatus nStatus)
    {
      // ADAV passes a native drive handle, which is wrapped only for the length of this call and
      // disposed at the end of the using block. In WRITE mode any drive event also resets the
      // project's Erase flag, so an erase agreed to in CanLeavePage has to be confirmed again
      // after the disc changes.
      using (Drive objADAVDrive = new Drive(ADAVDrive))
      {
        // See if we have to reset erase disc
        if (this.PageProperties.SelectionMode == Types.DriveType.WRITE && AppInfo.Project is Interfaces.ISelectedTargetDrive)
        {
          (AppInfo.Project as Interfaces.ISelectedTargetDrive).Erase = false;
        }

        // The event is matched to the page's own wrapper by path; a drive that is not in
        // PageProperties.Drives gives null, and the event is ignored.
        AdavDrive drive = this.GetAdavDriveByPath(objADAVDrive.Path);
        if (drive != null)
        {
          // LOADING only flags the drive, which makes CanLeavePage refuse it; every other status
          // reloads the drive's data.
          if (nStatus == ADAV.DriveChangeStatus.LOADING)
          {
            drive.IsLoading = true;
          }
          else
          {
            Peru.Debug.WriteLine("-> DriveSelectionPage: Drive reload (" + drive.Path + ") @ callback (" + Enum.GetName(typeof(ADAV.DriveChangeStatus), nStatus) + ")");

            drive.TriggerReload(true);
          }
        }
      }
    }

    /// <summary>
    /// Return the AdavDrive for the given drive path
    /// </summary>
    private AdavDrive GetAdavDriveByPath(String sPath)
    {
      // A null or empty path returns null without a scan; the OpenTray handlers depend on this,
      // because e.Parameter as String is null when the parameter is not a string.
      if (sPath == null || sPath.Length < 1)
      {
        return null;
      }

      // Linear search that returns the first drive whose Path is exactly equal (ordinal,
      // case-sensitive string equality).
      foreach (AdavDrive drive in this.PageProperties.Drives)
      {
        if (drive.Path == sPath)
        {
          return drive;
        }
      }

      return null;
    }

    /// <summary>
    /// The checks run in a fixed order and stop at the first failure, which shows one information
    /// message and keeps the page open. The order is: base check, going back always allowed, drive
    /// selected, drive not loading, drive not a source of tracks, disc present, speed chosen, then
    /// write-mode medium checks. Only after all of them does the project get the final say.
    /// </summary>
    public override bool CanLeavePage(bool nextPage)
    {
      // First the base
      if (!base.CanLeavePage(nextPage))
      {
        return false;
      }

      // We allow going back without a selected drive
      if (!nextPage)
      {
        return true;
      }

      // Check for selected drive
      AdavDrive Drive = this.PageProperties.SelectedDrive;
      if (Drive == null)
      {
        MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
          Lang._("MusicStudio.Messages.Information.Caption", "Information"),
          Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoSelectedDrive.Text", "No drive selected. Please select a drive."),
          false);

        return false;
      }

      // See if the selected drive is loading
      if (Drive != null && Drive.IsLoading)
      {
        MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
          Lang._("MusicStudio.Messages.Information.Caption", "Information"),
          Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsLoading.Text", "The selected drive is currently loading. Please wait until this process is completed."),
          false);

        return false;
      }

      // See if the selected drive has source files from a project file on it
      if (Drive.IsSourceDriveForProjectFile)
      {
        MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
          Lang._("MusicStudio.Messages.Information.Caption", "Information"),
          Lang._("MusicStudio.Pages.DriveSelectionPage.Message.IsSourceFileDrive.Text", "The selected drive contains a disc with at least one file you want to burn. Please select another disc drive or rip the disc to a hard disk before trying again."),
          false);

        return false;
      }

      // See if the selected drive has a disc in it
      if (!Drive.HasDisc)
      {
        MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
          Lang._("MusicStudio.Messages.Information.Caption", "Information"),
          Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsEmpty.Text", "The drive is empty. Please insert a disc."),
          false);

        return false;
      }

      // See if a drive speed has been selected
      if (Drive.SelectedDriveSpeed == null)
      {
        MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
          Lang._("MusicStudio.Messages.Information.Caption", "Information"),
          Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDriveSpeedSelected.Text", "No drive speed selected. Please select a drive speed."),
          false);

        return false;
      }

      if (this.PageProperties.SelectionMode == Types.DriveType.WRITE)
      {
        Interfaces.ISelectedTargetDrive project = AppInfo.GetProjectAs<Interfaces.ISelectedTargetDrive>();
        // The disc is rejected when it is neither writable nor erasable, or when it is writable,
        // already holds data and cannot be erased. A non-empty erasable disc passes on to the
        // erase prompt below.
        Disc disc = Drive.Disc;

        // Check medium type - Inserted disc has to be writable
        if ((!disc.IsWritable && !disc.IsErasable) ||
            (disc.IsWritable && !disc.IsEmpty && !disc.IsErasable))
        {
          MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
            Lang._("MusicStudio.Messages.Information.Caption", "Information"),
            Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DiscNotWritable.Text", "The disc is not writable. Please insert a writable disc."),
            false);

          return false;
        }

        // Erase part
        if (disc.IsErasable && !disc.IsEmpty)
        {
          // A non-empty erasable disc needs the user's consent. Agreeing sets project.Erase and
          // continues to the space check, while declining keeps the page open.
          String sType = Adav2.Interop.Utils.MediumTypeToString(disc.MediumType);
          String sMessage = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.EraseMedium.Text", "Would you like to erase the %MEDIUMTYPE%?");
          // The %MEDIUMTYPE% token is replaced after translation, so localized texts only have to
          // keep the token to show the medium name.
          sMessage = sMessage.Replace("%MEDIUMTYPE%", sType);
          String sCaption = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.EraseMedium.Caption", "There is data available on the %MEDIUMTYPE%");
          sCaption = sCaption.Replace("%MEDIUMTYPE%", sType);

          if (MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sCaption, sMessage, true))
          {
            project.Erase = true;
          }
          else
          {
            return false;
          }
        }

        // Space available?
        if (disc.CapacityBytes <= project.DesiredSize)
        {
          // Reached when CapacityBytes is not strictly greater than DesiredSize, so equal sizes
          // are refused too: a capacity of 700 bytes against a desired size of 700 bytes fails.
          String sType = Adav2.Interop.Utils.MediumTypeToString(disc.MediumType);
          String sMessage = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NotEnoughSpace.Text", "There is not enough space on the %MEDIUMTYPE%.\nPlease remove some files or use a medium with more space.");
          sMessage = sMessage.Replace("%MEDIUMTYPE%", sType);
          String sCaption = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NotEnoughSpace.Caption", "Not enough space");

          MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
            sCaption,
            sMessage,
            false);

          return false;
        }
      }

      // Ok
      return AppInfo.Project.CanLeavePage(nextPage, this);
    }

    #region Public overrides

    public override void OnEnter(bool nextPage)
    {
      base.OnEnter(nextPage);

      // Throws when the current project lacks the interface this mode needs, so the page never
      // runs against a project it cannot serve.
      if (!this.PageProperties.HasProjectForSelectionMode)
      {
        throw new Exception("DriveSelectionPage: Project does not implement right interface");
      }
    }

    public override void OnLeave(bool nextPage)
    {
      base.OnLeave(nextPage);

      // Drops the callback registered in OnEntered; this happens whether the user goes forward or
      // back.
      this.PageProperties.DriveChangedCallback = null;

      // Cleanup source file drive indicator
      if (this.PageProperties.ExcludeTargetDrivesOfSourceTracks)
      {
        // Every drive in the list is unlocked and has its source flag cleared, not only the drives
        // OnEntered locked, so no drive stays locked once the page is left.
        ObservableCollection<AdavDrive> Drives = this.PageProperties.Drives;
        foreach (AdavDrive Drive in Drives)
        {
          Drive.UnLock();
          Drive.IsSourceDriveForProjectFile = false;
        }

        Drives = null;
      }

      // Going back skips storing the title and logging the selection, since the page's output only
      // counts when moving forward.
      if (!nextPage)
      {
        return;
      }

      #region Process output page data

      // Set CD title in project
      if (this.cdTitleGrid.Visibility == Visibility.Visible)
      {
        Interfaces.ISelectedTargetDrive project = AppInfo.GetProjectAs<Interfaces.ISelectedTargetDrive>();
        if (project == null)
        {
          log.Warning("DriveSelectionPage: CD Title visible but ISelectedTargetDrive project missing!");
        }
        else
        {
          // The title is copied only when the grid is visible, which means WRITE mode with a
          // BurnFormatProject; a missing ISelectedTargetDrive project is only logged.
          log.Info("Setting disc title: " + this.editTitle.Text);
          project.DiscTitle = this.editTitle.Text;
        }
      }

      // Log selected drive
      log.Info("Selected drive: " + this.PageProperties.SelectedDrive.ToString() + " @ " + this.PageProperties.SelectedSpeed.ToString() + " (" + this.PageProperties.SelectionMode.ToString() + ")");

      #endregion
    }

    public override void OnEntered(bool nextPage)
    {
      base.OnEntered(nextPage);

      // Get drive count
      int iDriveCount = 0;
      try
      {
        // If reading the count throws, it stays 0, which skips the drive loop and can lead to the
        // extended-search prompt at the end.
        iDriveCount = ADAV.DriveCount;
      }
      catch (Exception ex)
      {
        log.Exception(ex);
      }

      // Get current selection, so we can select it after adding
      String sPredefinedSelectionPath = null;
      // Preselection order: first the drive already selected, for example when returning to this
      // page, and otherwise ADAV drive 0.
      if (this.PageProperties.SelectedDrive != null)
      {
        // If there is an adav drive, take it
        sPredefinedSelectionPath = this.PageProperties.SelectedDrive.Path;
      }
      else if (iDriveCount > 0)
      {
        // If there is a drives, select the first one
        try
        {
          // The temporary wrapper is disposed as soon as its path has been read; a failure only
          // leaves nothing preselected.
          using (Drive drive = ADAV.GetDrive(0))
          {
            sPredefinedSelectionPath = drive.Path;
          }
        }
        catch (ADAVException ex)
        {
          log.Info("OnEntered: Error while preselecting first adav drive");
          log.Exception(ex);
          log.Error(ADAV.LogText);
        }
      }

      // Set drive change callback
      this.PageProperties.DriveChangedCallback = new ADAV.DriveChangedCallback(this.DriveChangedCallbackFunc);

      // Generate source file drive list, so we can check whether any of the drives should be locked and be marked as changer of source files
      List<String> SourceFileDrives = new List<String>();
      // Each track's temporary source is used in place of its source when it is set. A file URI is
      // reduced to its folder, and the loop then climbs to parent folders while the parent is
      // non-null, non-empty and not a root. The resulting folder strings are collected without
      // duplicates and later compared with each drive's BaseDrive.URI.
      if (this.PageProperties.ExcludeTargetDrivesOfSourceTracks)
      {
        Interfaces.IMusicTracks MusicTracksProject = AppInfo.GetProjectAs<Interfaces.IMusicTracks>();
        if (MusicTracksProject != null)
        {
          foreach (MusicTrack Track in MusicTracksProject.Tracks)
          {
            Peru.Uri uri = Track.TempSourceURI != null ? Track.TempSourceURI : Track.SourceURI;
            if (uri != null)
            {
              // Make sure only folders are used
              if (!uri.IsFolder)
              {
                uri = uri.FolderURI;
              }

              // Get the root folder of the uri
              while (true)
              {
                Peru.Uri parent = uri.ParentFolderURI;

                // No parent or own uri or root? object above root or object above root or below root folder
                if (parent == null || parent.IsEmpty || parent.IsRoot)
                {
                  break;
                }

                // Up one level
                uri = parent;
              }

              // And store the resulting root folder unique
              String Folder = uri.ToString();
              if (!SourceFileDrives.Contains(Folder))
              {
                SourceFileDrives.Add(Folder);
              }
            }
          }
        }
      }

      log.Info("Updating drive list");
      {
        // Save out current selection mode
        Types.DriveType SelectionMode = this.PageProperties.SelectionMode;

        // Loop every drive
        for (int i = 0; i < iDriveCount; i++)
        {
          // Init
          Drive drive = null;

          // Errors are handled for each drive on its own, so one failing drive is logged and the
          // loop moves on to the next.
          try
          {
            // Get drive info
            drive = ADAV.GetDrive(i);

            log.Info("Drive " + drive.ToString());

            // Existing wrappers are reused by path, so entering the page again does not duplicate
            // list entries. New wrappers get the saved mode and
            // PageProperties.DriveOkCheckCallback.
            AdavDrive adavDrive = this.GetAdavDriveByPath(drive.Path);
            if (adavDrive == null)
            {
              adavDrive = new AdavDrive(drive, SelectionMode, new AdavDrive.DriveOkHandler(this.PageProperties.DriveOkCheckCallback), true);

              this.PageProperties.Drives.Add(adavDrive);
            }

            // The ADAV drive is disposed as soon as the wrapper exists, and set to null so the
            // finally block does not dispose it a second time.
            drive.Dispose();
            drive = null;

            // Check if it's a drive for the source files
            if (adavDrive.BaseDrive != null && SourceFileDrives.Contains(adavDrive.BaseDrive.URI.ToString()))
            {
              // A drive whose URI matches a collected source folder is flagged and locked. This
              // disables its OpenTray command and makes CanLeavePage refuse it, and OnLeave
              // unlocks it again.
              adavDrive.IsSourceDriveForProjectFile = true;
              adavDrive.Lock();
            }
            else
            {
              // Clears a flag left over from an earlier visit when the drive no longer holds any
              // source track.
              adavDrive.IsSourceDriveForProjectFile = false;
            }

            // Preselect predefined path as selected
            if (sPredefinedSelectionPath != null && adavDrive.Path == sPredefinedSelectionPath)
            {
              // The preselected drive is marked and set as SelectedDrive only if it differs from
              // the current selection. It is then reloaded to get its speed data, which
              // CanLeavePage needs through SelectedDriveSpeed.
              adavDrive.IsSelected = true;

              if (this.PageProperties.SelectedDrive != adavDrive)
              {
                this.PageProperties.SelectedDrive = adavDrive;
              }

              // And trigger reload so we get speed info
              Peru.Debug.WriteLine("-> DriveSelectionPage: Drive reload (" + adavDrive.Path + ") @ OnEntered");
              adavDrive.TriggerReload(true);
            }
          }
          catch (ADAVException ex)
          {
            log.Info("OnEntered: Error while updating drive list entry");
            log.Exception(ex);
            log.Error(ADAV.LogText);
          }
          catch (Exception ex)
          {
            log.Info("OnEntered: Error while updating drive list entry");
            log.Exception(ex);
          }
          finally
          {
            // This disposes the drive only when an exception hit between GetDrive and the dispose
            // above; on success drive is already null.
            if (drive != null)
            {
              drive.Dispose();
            }

            drive = null;
          }
        }

        log.Info("Updating drive list -> end");
      }

      // Do we have any drives?
      if (iDriveCount == 0 && !AppInfo.ValueStore.LoadBool(Constants.Registry_Drive_Setting_ExtendedSearch, false))
      {
        // The prompt appears only when no drive was found and extended search is still off.
        // Agreeing just stores the setting, which the message says takes effect after a restart,
        // and declining changes nothing.
        String sMessage = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDriveFound.Text", "No drives were found. Activate extended drive search?\nYou have to restart Music Studio if you confirm this setting.");
        String sCaption = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDriveFound.Caption", "No drives were found");
        if (MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sCaption, sMessage, true))
        {
          // Activate extended search
          AppInfo.ValueStore.StoreBool(Constants.Registry_Drive_Setting_ExtendedSearch, true);
          log.Info("-> Enabled extended search");
        }
      }
    }

    #endregion

    #region Events

    /// <summary>
    /// SelectionChanged also bubbles up from a speed ComboBox inside a row, so that case is ignored
    /// and the drive selection stays as it was.
    /// </summary>
    private void DriveListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Ignore selection changes if we changed the recommended speed for a drive
      if (e.OriginalSource is ComboBox)
      {
        return;
      }

      // Events that only remove items are ignored, so the last selected drive stays in
      // PageProperties.
      if ((e.AddedItems == null || e.AddedItems.Count <= 0))
      {
        return;
      }

      // Get selected drive
      AdavDrive Drive = null;
      if (e.AddedItems != null && e.AddedItems.Count > 0)
      {
        // Only the first added item counts; an item that is not an AdavDrive sets the selection to
        // null, which CanLeavePage then reports as no drive selected.
        Drive = e.AddedItems[0] as AdavDrive;
      }

      if (Drive != null)
      {
        log.Info("Selected source drive: " + Drive.ToString());
      }

      // Set selection
      this.PageProperties.SelectedDrive = Drive;
    }

    #region Button

    // Button OpenTray clicked
    private void OpenTrayClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Try to open the tray
      bool bSuccess = false;

      // The command parameter is the drive path. An unknown path, a wrapper with no BaseDrive or a
      // failed OpenTray call all lead to the same message.
      AdavDrive drive = this.GetAdavDriveByPath(e.Parameter as String);
      if (drive != null && drive.BaseDrive != null)
      {
        bSuccess = drive.OpenTray();
      }

      if (!bSuccess)
      {
        String sMessage = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.CanNotOpenDrive.Text", "Could not eject the disc. Maybe the drive is currently locked or used by another application.");

        MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
          Lang._("MusicStudio.Messages.Information.Caption", "Information"),
          sMessage,
          false);
      }
    }

    // Button OpenTray - CanExecute handler
    private void OpenTrayClicked_CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // No further handling
      e.Handled = true;

      // Default is allow output
      e.CanExecute = true;

      // The command stays enabled for unknown paths and is disabled only for drives locked as
      // sources of the project's tracks.
      AdavDrive drive = this.GetAdavDriveByPath(e.Parameter as String);
      if (drive != null && drive.IsSourceDriveForProjectFile)
      {
        e.CanExecute = false;
      }
    }
    #endregion

    #endregion
  }
}
