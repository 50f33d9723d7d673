#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;

#endregion // Using Directives


namespace MusicStudio.Dialogs
{
  /// <summary>
  /// Interaction logic for TrackMixerExtendedSettingsDialog
  /// </summary>
  public partial class TrackMixerExtendedSettingsDialog : NotifyPropertyChangedDialog
  {
    // Local Enumerations -----------------------------------------------------

    // Local Structures -------------------------------------------------------

    // Local Constants --------------------------------------------------------

    // Local Variables --------------------------------------------------------
    private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

    private TrackMixerProject m_project;

    private bool   m_bDoFirstFadeIn;
    private bool   m_bDoLastFadeOut;
    private double m_fFadeDuration;

    #region Construction
    public TrackMixerExtendedSettingsDialog(Window owner, TrackMixerProject baseProject)
    {
      InitializeComponent();

      this.Owner   = owner;
      m_project = baseProject;

      this.DataContext = this;

      // Set initial values
      if (m_project != null)
      {
        DoFirstFadeIn = m_project.DoFirstFadeIn;
        DoLastFadeOut = m_project.DoLastFadeOut;
        // FadeDuration is set before the slider's maximum, so the binding may clamp a value above
        // the default slider maximum.
        FadeDuration  = m_project.FadeDuration;
        FadeDurationSlider.Maximum = m_project.MaxFadeDuration;

      } // if (m_project != null)

      // Focus goes to the slider even when no project was given, leaving the defaults false and
      // zero.
      FadeDurationSlider.Focus();
    }

    #endregion Construction

    // Destructor cleans up allocated resources -------------------------------

    // Eventhandling ----------------------------------------------------------

    // Overrides/Overloads ----------------------------------------------------

    // Event-trigger ----------------------------------------------------------

    // Properties -------------------------------------------------------------

    /// <summary>
    /// Gets, sets the property DoFirstFadeIn
    /// </summary>
    public bool DoFirstFadeIn
    {
      get 
      {
        return m_bDoFirstFadeIn;
      }
      set
      {
        m_bDoFirstFadeIn = value;
        firePropertyChanged("DoFirstFadeIn");
      }
    } // DoFirstFadeIn

    /// <summary>
    /// Gets, sets the property DoLastFadeOut
    /// </summary>
    public bool DoLastFadeOut
    {
      get
      {
        return m_bDoLastFadeOut;
      }
      set
      {
        // Unlike the other setters, this one skips the change notification when the value is
        // unchanged.
        if (m_bDoLastFadeOut == value)
        {
          return;
        }

        m_bDoLastFadeOut = value;
        firePropertyChanged("DoLastFadeOut");
      }
    } // DoLastFadeOut

    /// <summary>
    /// Gets, sets the property FadeDuration
    /// </summary>
    public double FadeDuration
    {
      get 
      {
        return m_fFadeDuration;
      }
      set
      {
        // Rounding to one decimal matches the slider's 0.1 tick step, e.g. 2.46 becomes 2.5;
        // Math.Round uses banker's rounding at exact midpoints.
        m_fFadeDuration = Math.Round(value, 1);
        firePropertyChanged("FadeDuration");
      }
    } // FadeDuration
  } // class TrackMixerExtendedSettingsDialog
} // namespace MusicStudio.Dialogs
