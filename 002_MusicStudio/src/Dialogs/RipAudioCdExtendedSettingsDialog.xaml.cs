/*
 * Edits the extended options of a rip-audio-CD project: whether to eject the disc, whether to
 * create a playlist, and that playlist's type and file name. The constructor copies the project's
 * values into bindable properties and controls, and the CanClose handler later checks them and
 * writes them back, so the project changes only when the dialog closes without being aborted.
 * EjectDisc, DoCreatePlaylist and Playlists are reached through bindings because the dialog is its
 * own DataContext, and the two setters raise change notifications so those bindings refresh.
 */
#region Using Directives
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
#endregion // Using Directives


namespace MusicStudio.Dialogs
{
  /// <summary>
  /// Interaction logic for RipAudioCdExtendedSettingsDialog
  /// </summary>
  public partial class RipAudioCdExtendedSettingsDialog : NotifyPropertyChangedDialog
  {
    // Local Enumerations -----------------------------------------------------

    // Local Structures -------------------------------------------------------

    // Local Constants --------------------------------------------------------

    // Local Variables --------------------------------------------------------
    private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

    private RipAudioCDProject m_project;

    private bool              m_bEjectDisc       = true;
    private bool              m_bDoCreatePlaylist = true;

    private ObservableCollection<IExtension> m_aPlaylists;

    #region Construction
    public RipAudioCdExtendedSettingsDialog(Window owner, RipAudioCDProject baseProject)
    {
      InitializeComponent();

      this.Owner   = owner;
      m_project = baseProject;

      // The close handler both validates and commits, so any new setting must be read back there
      // or it never reaches the project.
      CanClose += new Dialogs.BaseDialog.BaseDialogCanCloseHandler(RipAudioCdExtendedSettingsDialog_CanClose);

      // Built before the selection loop below, which indexes into it.
      m_aPlaylists = PlaylistExtensionFactory.CreateObservableExtensionList();

      this.DataContext = this;


      // Set initial values
      if (m_project != null)
      {
        EjectDisc = m_project.EjectSourceDiscAfterReading;

        DoCreatePlaylist = m_project.DoCreatePlaylist;

        // Playlist type
        int iPlSelectedIndex = 0;
        // With no stored extension, or no match by Name, the first playlist type (index 0) stays
        // selected; the first match wins.
        if (m_project.PlaylistExtension != null)
        {
          for (int i = 0; i < m_aPlaylists.Count; i++)
          {
            if (m_aPlaylists[i].Name == m_project.PlaylistExtension.Name)
            {
              iPlSelectedIndex = i;
              break;
            }
          } // for

        }
        playlistType.SelectedIndex = iPlSelectedIndex;

        // Playlist Filename
        string sPlFileName = m_project.PlaylistFileName != null ? m_project.PlaylistFileName : "";
        if (sPlFileName.Length > 0)
        {
          // Replace removes every occurrence of the extension, not only a trailing one: if the
          // type's FileExtension were ".m3u", "party.m3u" would show as "party".
          sPlFileName = sPlFileName.Replace(m_aPlaylists[iPlSelectedIndex].FileExtension, "");
        }
        playlistFileName.Text = sPlFileName;
      } // if (m_project != null)
    }

    
    /// <summary>
    /// The finalizer runs off the UI thread, so clearing the bound collection is passed to the
    /// dialog's dispatcher.
    /// </summary>
    ~RipAudioCdExtendedSettingsDialog()
    {
      Dispatcher.Invoke(new Action(() =>
        {
          if (m_aPlaylists != null)
            m_aPlaylists.Clear();
          m_aPlaylists = null;
        }), null);
    } 
    #endregion // Construction

    // Eventhandling ----------------------------------------------------------
    #region RipAudioCdExtendedSettingsDialog_CanClose
    /// <summary>
    /// Event handler to check if the dialog can be closed.
    /// </summary>
    private bool RipAudioCdExtendedSettingsDialog_CanClose(bool bIsAborted)
    {
      // check controls
      if (DoCreatePlaylist && !bIsAborted)
      {
        // These checks run only when a playlist is to be created and the dialog was not aborted;
        // returning false reports that it may not close yet.
        if (playlistType.SelectedItem == null)
        {
          MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
            Lang._("MusicStudio.RipAudioCdExtendedSettingsDialog.Error.EnterPlylistType", "Please select the playlist type to be created."), false);

          // The window is focused first so that the control's focus lands in an active window.
          Focus();
          playlistType.Focus();

          return false;
        }

        // Null or empty names are rejected; a name of only spaces passes.
        if (playlistFileName.Text == null || playlistFileName.Text.Length < 1)
        {
          MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
            Lang._("MusicStudio.RipAudioCdExtendedSettingsDialog.Error.EnterPlylistFileName", "Please enter a filename for the playlist."), false);

          Focus();
          playlistFileName.Focus();

          return false;
        }

      }

      // An aborted dialog skips the playlist checks above and leaves the project unchanged.
      if (bIsAborted)
        return true;

      // Store infos
      if (m_project != null)
      {
        // Reached only after a non-aborted close that passed the checks.
        m_project.EjectSourceDiscAfterReading = EjectDisc;

        m_project.DoCreatePlaylist = DoCreatePlaylist;
        // Stored as typed, without the extension that the constructor stripped.
        m_project.PlaylistFileName = playlistFileName.Text;
        // When nothing is selected, which is only checked when a playlist is to be created, this
        // stores null.
        m_project.PlaylistExtension = (IExtension)playlistType.SelectedValue;
      }


      return true;
    } //  RipAudioCdExtendedSettingsDialog_CanClose

    #endregion RipAudioCdExtendedSettingsDialog_CanClose

    // Overrides/Overloads ----------------------------------------------------

    // Event-trigger ----------------------------------------------------------

    // Properties -------------------------------------------------------------

    /// <summary>
    /// Gets, sets the property EjectDisc
    /// </summary>
    public bool EjectDisc
    {
      get 
      {
        return m_bEjectDisc;
      }
      set
      {
        m_bEjectDisc = value;
        // Raised on every set, even when the value does not change.
        firePropertyChanged("EjectDisc");
      }
    } // EjectDisc

    /// <summary>
    /// Gets, sets the property DoCreatePlaylist
    /// </summary>
    public bool DoCreatePlaylist
    {
      get
      {
        return m_bDoCreatePlaylist;
      }
      set
      {
        m_bDoCreatePlaylist = value;
        firePropertyChanged("DoCreatePlaylist");
      }
    } // DoCreatePlaylist

    /// <summary>
    /// Gets the playlist extension list
    /// </summary>
    public ObservableCollection<IExtension> Playlists
    {
      get
      {
        // Returns the list built in the constructor; the finalizer sets it to null.
        return m_aPlaylists;
      }
    }
  } // class RipAudioCdExtendedSettingsDialog
} // namespace MusicStudio.Dialogs
