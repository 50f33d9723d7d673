/*
 * Base for codec settings controls. It binds the control's DataContext to a codec and keeps one
 * quality toggle button checked to match the codec's values. The codec's PropertyChanged is
 * handled only while the control is visible, managed by the Codec setter and by visibility
 * changes. Derived classes pick the matching button in DoUpdateQualityCheckedStates, and a click
 * writes that button's five values to the codec. m_bDoUpdateQualityButtons is cleared in both
 * directions so the codec's own change events do not re-run the button update halfway through.
 */
using MusicStudio.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MusicStudio.Controls.Codec
{
    public class CodecSettingsBase : UserControl
    {
        private ICodec m_codec;
        /// <summary>
        /// helps to prevent jumping quality toggle buttons when values are a little bit different
        /// </summary>
        protected QualityToggleButton m_checkedButton;
        /// <summary>
        /// False while buttons are being updated or while a clicked button's values are being
        /// written to the codec.
        /// </summary>
        protected bool m_bDoUpdateQualityButtons = true;
        /// <summary>
        /// Non-null only while subscribed, so it marks a handler attached to the current codec.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler m_codecChangedHandler;

        public CodecSettingsBase()
            : base()
        {
        }

        /// <summary>
        /// Initializes the (re)binding of the data context
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Subscribing on show and unsubscribing on hide keep a hidden control from reacting to
            // codec changes. The field is cleared on hide so the Codec setter does not remove the
            // handler twice.
            if (e.Property.Name == "IsVisible")
            {
                if ((bool)e.NewValue) // is visible
                {
                    if (m_codec != null && m_codec is System.ComponentModel.INotifyPropertyChanged)
                    {
                        // register event listener
                        m_codecChangedHandler = new System.ComponentModel.PropertyChangedEventHandler(CodecSettings_PropertyChanged);
                        (m_codec as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += m_codecChangedHandler;
                    }
                }
                else // not visible
                {
                    if (m_codec != null && m_codec is System.ComponentModel.INotifyPropertyChanged && m_codecChangedHandler != null)
                    {
                        // deregister event listener
                        (m_codec as System.ComponentModel.INotifyPropertyChanged).PropertyChanged -= m_codecChangedHandler;
                        m_codecChangedHandler = null;
                    }
                }
            }
        }

        protected ICodec Codec
        {
            get { return m_codec; }
            set
            {
                // Same codec: no rebind and no button update.
                if (m_codec == value)
                {
                    return;
                }

                if (m_codec != null && m_codec is System.ComponentModel.INotifyPropertyChanged && m_codecChangedHandler != null)
                {
                    // deregister event listener
                    (m_codec as System.ComponentModel.INotifyPropertyChanged).PropertyChanged -= m_codecChangedHandler;
                }
                m_codecChangedHandler = null;

                m_codec = value;
                // rebind data
                this.DataContext = m_codec;

                if (this.IsVisible && m_codec != null && m_codec is System.ComponentModel.INotifyPropertyChanged)
                {
                    // register event listener
                    m_codecChangedHandler = new System.ComponentModel.PropertyChangedEventHandler(CodecSettings_PropertyChanged);
                    (m_codec as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += m_codecChangedHandler;
                }

                // Buttons are updated even when the control is hidden, so a newly shown page
                // starts with the right button checked.
                UpdateQualityCheckedStates();
            }
        }

        private void CodecSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (m_bDoUpdateQualityButtons == false)
            {
                return;
            }

            UpdateQualityCheckedStates();
        }

        /// <summary>
        /// If the derived class returns a different button or null, the previous button is
        /// unchecked; null leaves no button checked.
        /// </summary>
        private void UpdateQualityCheckedStates()
        {
            if (m_codec == null)
            {
                return;
            }

            m_bDoUpdateQualityButtons = false;

            QualityToggleButton newlyCheckedButton = DoUpdateQualityCheckedStates();

            // uncheck last checked button after new button was checked
            if (m_checkedButton != newlyCheckedButton)
            {
                if (m_checkedButton != null)
                {
                    m_checkedButton.IsChecked = false;
                }
                m_checkedButton = newlyCheckedButton;
            }

            m_bDoUpdateQualityButtons = true;
        }

        /// <summary>
        /// updates checked states, implemented in derived classes..
        /// </summary>
        /// <returns></returns>
        protected virtual QualityToggleButton DoUpdateQualityCheckedStates()
        {
            return null;
        }

        /// <summary>
        /// The previous button is unchecked even when the flag is off, but codec values are written
        /// only when no update is running. Each of the five assignments can raise PropertyChanged,
        /// and the cleared flag ignores those until all five are set.
        /// </summary>
        protected void QualityButton_Clicked(object sender, RoutedEventArgs e)
        {
            QualityToggleButton button = sender as QualityToggleButton;
            if (button == null)
            {
                return;
            }

            // uncheck last checked button after new button was checked
            if (m_checkedButton != null && m_checkedButton != button)
            {
                m_checkedButton.IsChecked = false;
            }
            m_checkedButton = button;

            if (m_bDoUpdateQualityButtons == false)
            {
                return;
            }

            m_bDoUpdateQualityButtons = false;
            m_codec.SampleRate = button.SampleRate;
            m_codec.KBitRateNominal = button.KBitRateNominal;
            m_codec.Channels = button.Channels;
            m_codec.BytesPerSample = button.BytesPerSample;
            m_codec.AudioQuality = button.AudioQuality;
            m_bDoUpdateQualityButtons = true;
        }

    }
}
