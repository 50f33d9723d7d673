using System;

namespace MusicStudio.Codecs.FLAC
{
    public partial class FLACSettings
    {
        public FLACSettings()
        {
            InitializeComponent();

            // Resolved by name after InitializeComponent, so the page and its buttons exist before
            // the codec is attached; a missing codec stops construction with an exception.
            Codec = MusicStudio.Classes.CodecFactory.FindCodecByName("FLAC");
            if (Codec == null)
            {
                throw new ArgumentNullException("No Codec");
            }
        }
        /// <summary>
        /// Überprüft ob eine Quality ausgewählt ist
        /// </summary>
        /// <returns>
        ///     NULL       = es ist keine Quality ausgewählt<br/>
        ///     Not-NULL   = die ausgewählte Quality<br/>
        /// Desweiteren werden die Properties der einzelnen Qualities gesetzt.
        /// </returns>
        /// <remarks>
        /// The Rule for all Codecs is:<br/>
        /// If more than one Quality is checked, then the "lower" Quality wins<br/>
        /// HQ > CD > Good > Medium<br/>
        /// <example>
        /// HQ checked and CD too, then CD wins as it is "lower" than "HQ".<br/>
        /// Medium checked and CD too, then Medium wins as it is "lower" than "CD".<br/>
        /// </example>
        /// </remarks>
        protected override Controls.Codec.QualityToggleButton DoUpdateQualityCheckedStates()
        {
            // now we go through all buttons and set the IsChecked state according to the bitrate
            BtnMedium.IsChecked = BtnMedium.IsQuality(Codec);
            // Every button is set from its own IsQuality result, so several can be checked at
            // once; only the return value picks one.
            BtnGood.IsChecked = BtnGood.IsQuality(Codec);
            BtnCd.IsChecked = BtnCd.IsQuality(Codec);
            BtnHq.IsChecked = BtnHq.IsQuality(Codec);

            // The checks run from Medium upward, so when several buttons match, the lowest preset
            // wins; reordering these lines changes which button is returned.
            if (BtnMedium.IsChecked.Value) return BtnMedium;
            if (BtnGood.IsChecked.Value) return BtnGood;
            if (BtnCd.IsChecked.Value) return BtnCd;
            if (BtnHq.IsChecked.Value) return BtnHq;

            // Null means no preset matches the current codec values.
            return null;
        }
    }
}
