/*
 * Holds fade-in and fade-out durations edited in a window that binds to its own properties through
 * DataContext. Each setter stores the value and passes the property name to firePropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Dialogs;


namespace MusicStudio.Pages.Editor.Dialogs
{
    /// <summary>
    /// Interaction logic for FadeInOutTimeDialog.xaml
    /// </summary>
    public partial class FadeInOutTimeDialog : NotifyPropertyChangedDialog
    {
        private double	m_fFadeInDuration;
        private double	m_fFadeOutDuration;

        public FadeInOutTimeDialog()
        {
            InitializeComponent();
            this.Owner	=	AppInfo.MainWindow;
            this.DataContext = this;
        }

        public double FadeInDuration
        {
            get { return m_fFadeInDuration; }
            // No clamping is applied, unlike the factor dialogs, so negative or very large
            // durations are stored as given.
            set { m_fFadeInDuration = value; firePropertyChanged("FadeInDuration"); }
        }
        public double FadeOutDuration
        {
            get { return m_fFadeOutDuration; }
            set { m_fFadeOutDuration = value; firePropertyChanged("FadeOutDuration"); }
        }
    }
}
