/*
 * Settings page for the OPUS codec that shows which of four quality presets matches the codec's
 * current values. The constructor loads the XAML and then takes the codec registered under "OPUS",
 * throwing if none is found. DoUpdateQualityCheckedStates refreshes all four toggle buttons, then
 * returns the first checked one in the order medium, good, CD, HQ, or null when no preset matches.
 */
using MusicStudio.Classes;
using MusicStudio.Controls.Codec;
using System;
using System.Windows.Controls;

namespace MusicStudio.Codecs.OPUS
{
    /// <summary>
    /// Interaction logic for OPUSSettings.xaml
    /// </summary>
    public partial class OPUSSettings : CodecSettingsBase
    {
        public OPUSSettings()
            : base()
        {
            InitializeComponent();

            Codec = CodecFactory.FindCodecByName("OPUS");
            if (Codec == null)
            {
                throw new ArgumentNullException("No Codec");
            }
        }

        protected override QualityToggleButton DoUpdateQualityCheckedStates()
        {
            // Each button is set on its own from the codec, so more than one can end up checked
            // when presets match the same values.
            BtnMedium.IsChecked = BtnMedium.IsQuality(Codec);
            BtnGood.IsChecked = BtnGood.IsQuality(Codec);
            BtnCd.IsChecked = BtnCd.IsQuality(Codec);
            BtnHq.IsChecked = BtnHq.IsQuality(Codec);

            QualityToggleButton checkedButton = null;
            // The chain picks the lowest checked preset, so with Good and CD both checked the
            // result is BtnGood.
            if (BtnMedium.IsChecked == true)
            {
                checkedButton = BtnMedium;
            }
            else if (BtnGood.IsChecked == true)
            {
                checkedButton = BtnGood;
            }
            else if (BtnCd.IsChecked == true)
            {
                checkedButton = BtnCd;
            }
            else if (BtnHq.IsChecked == true)
            {
                checkedButton = BtnHq;
            }

            return checkedButton;
        }
    }
}
