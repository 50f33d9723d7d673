/*
 * Settings dialog bound to itself, showing a NormalizeProject's target volume and
 * delete-original-files flag. The values are copied from the project when constructed and exposed
 * as notifying properties for the XAML bindings. TargetVolume keeps its value rounded and within
 * the slider's range.
 */
using System;
using System.Windows;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;



namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for NormalizeExtendedSettingsDialog.xaml
    /// </summary>
    public partial class NormalizeExtendedSettingsDialog : NotifyPropertyChangedDialog
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private NormalizeProject m_project = null;

        private double m_fTargetVolume = 0.0;

        private bool m_DeleteOriginalFiles = true;

        /// <summary>Constructor</summary>
        /// <param name="owner"></param>
        /// <param name="baseProject"></param>
        public NormalizeExtendedSettingsDialog(Window owner,
                                                NormalizeProject baseProject)
        {
            this.InitializeComponent();

            this.Owner = owner;

            this.m_project = baseProject;
            // The XAML bindings read TargetVolume and DeleteOriginalFiles from the dialog itself.
            this.DataContext = this;
            
            // With a null project, the defaults stay at 0.0 dB and true.
            if(m_project != null)
            {
                TargetVolume = m_project.TargetVolumeDB;
                DeleteOriginalFiles = m_project.DeleteOriginalFiles;
            }

            TargetVolumeSlider.Focus();
        }

        public double TargetVolume
        {
            get { return this.m_fTargetVolume; }
            set
            {
                // Rounded to one decimal, then clamped to the slider range, so -3.14 becomes -3.1;
                // this needs TargetVolumeSlider, created by InitializeComponent.
                this.m_fTargetVolume = Math.Round(value, 1);

                // Bound
                if (m_fTargetVolume < TargetVolumeSlider.Minimum)
                {
                    m_fTargetVolume = TargetVolumeSlider.Minimum;
                }
                else if (m_fTargetVolume > TargetVolumeSlider.Maximum)
                {
                    m_fTargetVolume = TargetVolumeSlider.Maximum;
                }

                // The notification goes out even when rounding or clamping changed the value, so
                // the slider shows the corrected number.
                firePropertyChanged("TargetVolume");
            }
        }

        public bool DeleteOriginalFiles
        {
            get { return this.m_DeleteOriginalFiles; }
            set
            {
                this.m_DeleteOriginalFiles = value;

                firePropertyChanged("DeleteOriginalFiles");
            }
        }
    }
}
