/*
 * Keeps a volume factor chosen in a window between zero and a maximum that defaults to 100. The
 * window is its own binding source, and each setter stores the value and passes the property name
 * to firePropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Dialogs;


namespace MusicStudio.Pages.Editor.Dialogs
{
    /// <summary>
	/// Interaction logic for ChangeVolumeDialog.xaml
	/// </summary>
    public partial class ChangeVolumeDialog : NotifyPropertyChangedDialog
    {
        private	double	m_fVolumeFactor;
        private double m_fVolumeMaxValue;

        public ChangeVolumeDialog(double volumeMaxValue = 100)
        {
            InitializeComponent();
            this.Owner = AppInfo.MainWindow;
            VolumeMaximum = volumeMaxValue;
            this.DataContext = this;
        }

        /// <summary>
        /// Clamps the value in place; with a maximum of 100, 150 becomes 100, -5 becomes 0, and NaN
        /// fails both tests and is kept.
        /// </summary>
        void clipValue(ref double fValue)
        {
            if (fValue < 0.0)
            {
                fValue = 0.0;
            }
            else if (fValue > m_fVolumeMaxValue )
            {
                fValue = m_fVolumeMaxValue;
            }
        }

        public double VolumeMaximum
        {
            get { return m_fVolumeMaxValue;  }
            set { m_fVolumeMaxValue = value;  firePropertyChanged("VolumeMaximum");  }
        }
        public double VolumeFactor
        {
            get { return m_fVolumeFactor; }
            // Clipping happens only here, so lowering VolumeMaximum later leaves an existing
            // factor above the new limit.
            set { m_fVolumeFactor = value;  clipValue(ref m_fVolumeFactor);  firePropertyChanged("VolumeFactor"); }
        }
    }
}
