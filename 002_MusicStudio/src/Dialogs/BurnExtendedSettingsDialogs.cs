/*
 * Settings dialogs for burn projects. They edit the project's write mode and, for audio CDs, the
 * pause between tracks. The shared base reads the write mode from the project, binds the dialog to
 * itself, and exposes the mode both as the enum value and as a list index offset by one. Each
 * subclass loads its XAML and then puts focus on the write mode box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Dialogs
{
    public class BurnBaseExtendedSettingsDialogBase : NotifyPropertyChangedDialog
    {
        private Classes.Projects.BurnProjectBase m_project;

        private Adav2.Interop.Types.WriteModes m_writeMode;

        public BurnBaseExtendedSettingsDialogBase() { }

        public BurnBaseExtendedSettingsDialogBase(Window owner, Classes.Projects.BurnProjectBase baseProject)
        {
            this.Owner = owner;
            this.m_project = baseProject;
            this.DataContext = this;

            if (null != m_project)
            {
                this.ProjectWriteMode = m_project.ProjectWriteMode;
            }
            else
            {
                // With no project the mode is -1, which SelectedWriteModeIndex turns into index 0.
                this.ProjectWriteMode = (Adav2.Interop.Types.WriteModes)(-1);
            }
        }




        public Adav2.Interop.Types.WriteModes ProjectWriteMode
        {
            get 
            { 
                return this.m_writeMode; 
            }
            set
            {
                // Assigning the current mode again raises no notifications.
                if (m_writeMode == value)
                {
                    return;
                }

                this.m_writeMode = value;
                firePropertyChanged("ProjectWriteMode");
                // The index is derived from the mode, so both names are announced.
                firePropertyChanged("SelectedWriteModeIndex");
            }
        }

        public int SelectedWriteModeIndex
        {
            get
            {
                // Index = mode + 1: mode 0 gives index 1, and mode -1 gives index 0.
                return (1 + (int)this.m_writeMode);
            }
            set
            {
                // Enum.Parse accepts the numeric string, so index 3 becomes mode 2 even when no
                // named member has that value.
                ProjectWriteMode = (Adav2.Interop.Types.WriteModes)Enum.Parse(typeof(Adav2.Interop.Types.WriteModes), (value - 1).ToString());
            }
        }
    }

    public partial class BurnAudioCdExtendedSettingsDialog : BurnBaseExtendedSettingsDialogBase
    {
        private double m_fTrackPauseSeconds;

        public BurnAudioCdExtendedSettingsDialog(Window owner, Classes.Projects.BurnAudioCDProject baseProject)
            : base(owner, baseProject)
        {
            InitializeComponent();


            // Set after InitializeComponent because the setter reads the slider's range.
            if (null != baseProject)
            {
                this.TrackPauseSeconds = baseProject.TrackPauseSeconds;
            }
            else
            {
                this.TrackPauseSeconds = 0;
            }

            ProjectWriteModeBox.Focus();
        }


        public double TrackPauseSeconds
        {
            get 
            { 
                return m_fTrackPauseSeconds; 
            } 
            set 
            {
                // Round it to a nice number with a decimal point value.
                m_fTrackPauseSeconds = Math.Round(value, 1);

                // Rounding to one decimal comes before clamping. Example: 2.46 becomes 2.5; with a
                // slider range of 0 to 10, 12 becomes 10.
                if (this.m_fTrackPauseSeconds < TrackPauseSecondsSlider.Minimum)
                {
                    m_fTrackPauseSeconds = TrackPauseSecondsSlider.Minimum;
                }
                else if (m_fTrackPauseSeconds > TrackPauseSecondsSlider.Maximum)
                {
                    m_fTrackPauseSeconds = TrackPauseSecondsSlider.Maximum;
                }
                // Raised on every assignment, even when the value is unchanged.
                firePropertyChanged("TrackPauseSeconds"); 
            }
        }
    }


    public partial class BurnBaseExtendedSettingsDialog : BurnBaseExtendedSettingsDialogBase
    {
        public BurnBaseExtendedSettingsDialog(Window owner, Classes.Projects.BurnProjectBase baseProject)
            : base(owner, baseProject)
        {
            InitializeComponent();

            ProjectWriteModeBox.Focus();
        }
    }
}
