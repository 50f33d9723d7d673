/*
 * Holds one duration value edited in a window owned by AppInfo.MainWindow that binds to itself.
 * The setter stores any value without clamping and passes the property name to
 * firePropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Dialogs;


namespace MusicStudio.Pages.Editor.Dialogs
{
    /// <summary>
    /// Interaction logic for SimpleSliderDialog.xaml
    /// </summary>
    public partial class SimpleSliderDialog : NotifyPropertyChangedDialog
    {
        private double m_fDuration;

        public SimpleSliderDialog()
        {
            InitializeComponent();
            this.Owner = AppInfo.MainWindow;
            this.DataContext = this;
        }

        public double Duration
        {
            get { return m_fDuration; }
            set {m_fDuration = value;firePropertyChanged("Duration");}
        }
    }
}
