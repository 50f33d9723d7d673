/*
 * Holds fade-in and fade-out factors edited in a window that binds to its own properties. Each
 * setter stores the value, clamps it to the range 0 to 100, then passes the property name to
 * firePropertyChanged.
 */
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Dialogs;


namespace MusicStudio.Pages.Editor.Dialogs
{
    /// <summary>
    /// Interaction logic for FadeInOutFactorDialog.xaml
    /// </summary>
    public partial class FadeInOutFactorDialog : NotifyPropertyChangedDialog 
    {
        private double	m_fFadeInFactor;
        private double	m_fFadeOutFactor;

        public FadeInOutFactorDialog()
        {
            InitializeComponent();
            this.Owner	=	AppInfo.MainWindow;
            this.DataContext = this;
        }

        /// <summary>
        /// The upper bound is fixed at 100 rather than configurable; for example, 120 becomes 100
        /// and -3 becomes 0.
        /// </summary>
        void clipValue(ref double fValue)
        {
            if (fValue < 0.0)
            {
                fValue = 0.0;
            }
            else if (fValue > 100.0)
            {
                fValue = 100.0;
            }
        }

        public double FadeInFactor
        {
            get { return m_fFadeInFactor; }
            set { m_fFadeInFactor = value;  clipValue(ref m_fFadeInFactor); firePropertyChanged("FadeInFactor"); }
        }
        public double FadeOutFactor
        {
            get { return m_fFadeOutFactor; }
            set { m_fFadeOutFactor = value; clipValue(ref m_fFadeOutFactor); firePropertyChanged("FadeOutFactor"); }
        }
    }
}
