/*
 * Wraps one slider, DBSlider, as a single equalizer band. Its value is exposed through Value, and
 * every change is re-raised as the parameterless ValueSliderChanged event. FrequencyName holds the
 * band index and notifies bindings through INotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Interaction logic for EqualizeControl.xaml
    /// </summary>
    public partial class EqualizeControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Band indices run from 0 to 9, with -1 meaning no band.
        /// </summary>
        enum Frequency { freq_NO = -1, freq_32 = 0, freq_64 = 1, freq_125 = 2, freq_250 = 3, freq_500 = 4, freq_1K = 5, freq_2K = 6, freq_4K = 7, freq_8K = 8, freq_16K = 9 };
        
        Frequency m_freq = Frequency.freq_NO;

        public delegate void EqualizeSliderChanged();
        public event EqualizeSliderChanged ValueSliderChanged;

        #region Constructor

        
        public EqualizeControl(int frequencyIndex)
        {
            this.InitializeComponent();
            // Bindings in this control's XAML resolve against its own properties, such as
            // FrequencyName.
            this.DataContext = this;
            DBSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(DBSlider_ValueChanged);
            this.FrequencyName = frequencyIndex;
        }

        void DBSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Listeners get no arguments and must read Value themselves to learn the new slider
            // position.
            if (ValueSliderChanged != null)
            {
                ValueSliderChanged();
            }
        }

        #region Properties

        public double Value
        {
            get { return DBSlider.Value; }
            set { DBSlider.Value = value; }
        }

        public int FrequencyName
        {
            get
            {
                return (int)m_freq;
            }
            set
            {
                // The cast does not check the range, so any int is stored. PropertyChanged then
                // lets bindings on FrequencyName refresh.
                m_freq = (Frequency)value;
                OnPropertyChanged("FrequencyName");
            }
        }

        #endregion

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
