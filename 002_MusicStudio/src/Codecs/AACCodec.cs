/*
 * Holds the AAC encoder settings that a settings page binds to, and each writable setter raises
 * PropertyChanged. Load reads channels, nominal bit rate, sample rate and bytes per sample from
 * AppInfo.ValueStore and replaces any value outside its allowed set. Store writes the same four
 * values back. Each key is baseID with %SETTING% replaced by that setting's constant. Audio
 * quality and the minimum and maximum bit rates are fixed, and their setters ignore input.
 */
using Ash_Lang2.Interop;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using System;
using System.Linq;

namespace MusicStudio.Codecs
{
    /// <summary>
    /// AAC codec class
    /// </summary>
    class AACCodec : BaseBindingItem, ICodec
    {
        // sample rates
        private int[] sampleRates = { 22050, 44100, 48000 };
        /// <summary>
        /// Default 44100; Load accepts only values found in sampleRates.
        /// </summary>
        private int sampleRate = 44100;

        // nominal bit rate
        private int[] bitrates = { 64, 96, 128, 192, 256 };
        /// <summary>
        /// nominal bit rate of aac codec settings
        /// </summary>
        private int kBitRateNominal = 192;

        /// <summary>
        /// Load accepts only 1 or 2 channels.
        /// </summary>
        private int channels = 2;

        private int bytesPerSample = 2;

        /// <summary>
        /// AAC codec class. Used to get and set AAC encoder settings.
        /// </summary>
        public AACCodec()
            : base()
        {
        }

        public string Name
        {
            get { return "AAC"; }
        }

        /// <summary>
        /// ID and extension are fixed. FileExtension returns a new one-element array on each call,
        /// and the workers use element 0.
        /// </summary>
        public string ID
        {
            get { return "m4a"; }
        }

        public string[] FileExtension
        {
            get { return new string[] { ".m4a" }; }
        }

        public int SampleRate
        {
            get
            {
                return this.sampleRate;
            }
            set
            {
                // No range check here. The setter also raises SampleRateIndex for bindings that
                // use that name.
                this.sampleRate = value;
                OnPropertyChanged("SampleRate");
                OnPropertyChanged("SampleRateIndex");
            }
        }

        public int Channels
        {
            get { return this.channels; }
            set
            {
                this.channels = value;
                OnPropertyChanged("Channels");
            }
        }

        public int BytesPerSample
        {
            get { return this.bytesPerSample; }
            set
            {
                this.bytesPerSample = value;
                OnPropertyChanged("BytesPerSample");
                OnPropertyChanged("BitsPerSample");
            }
        }

        /// <summary>
        /// Bits per sample. Convenient access to the BytesPerSample property (bytes * 8 = bits).
        /// </summary>
        public int BitsPerSample
        {
            get { return this.bytesPerSample * 8; }
            set
            {
                // Integer division: 16 bits gives 2 bytes, 24 gives 3 and 12 gives 1.
                this.bytesPerSample = value / 8;
                OnPropertyChanged("BitsPerSample");
                OnPropertyChanged("BytesPerSample");
            }
        }

        /// <summary>
        /// Plain auto-property: it raises no PropertyChanged and is neither loaded nor stored.
        /// </summary>
        public int BytesPerSampleIndex { get; set; }

        public double AudioQuality
        {
            get { return 0.0; }
            set { ; }
        }

        public int KBitRateNominal
        {
            get { return this.kBitRateNominal; }
            set
            {
                this.kBitRateNominal = value;
                OnPropertyChanged("KBitRateNominal");
            }
        }

        public int KBitRateMin
        {
            // Both bounds read -1 and writes are dropped; only the nominal rate is kept.
            get { return -1; }
            set {}
        }

        public int KBitRateMax
        {
            get { return -1; }
            set {}
        }

        public string SettingsPage
        {
            get { return "Codecs/AAC/AACSettings.xaml"; }
        }

        /// <summary>
        /// Fields are assigned directly, so loading raises no PropertyChanged.
        /// </summary>
        public void Load(String baseID)
        {
            // get channels from registry
            this.channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (this.channels != 1 && this.channels != 2)
            {
                this.channels = 2;
            }

            this.kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 320);
            // With nothing stored the default is 320, which is not in bitrates, so it becomes the
            // last entry, 256.
            if (Array.IndexOf(this.bitrates, this.kBitRateNominal) == -1)
            {
                this.kBitRateNominal = this.bitrates[this.bitrates.Length - 1];
            }

            this.sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            // A stored value outside the list, such as 32000, becomes 48000 (the last entry), not
            // the 44100 default.
            if (Array.IndexOf(this.sampleRates, this.sampleRate) == -1)
            {
                this.sampleRate = this.sampleRates[this.sampleRates.Length - 1];
            }

            // get bytesPerSample from registry
            bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            // Only 1 or 2 bytes are kept, so a stored 3 becomes 2.
            if (bytesPerSample != 1 && bytesPerSample != 2)
            {
                bytesPerSample = 2;
            }
        }

        public void Store(String baseID)
        {
            // store settings to registry
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), this.channels);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), this.kBitRateNominal);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), this.sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
        }

        /// <summary>
        /// With the default separator and values 44100 and 192, this gives three lines: AAC, 44100
        /// Hz, 192 kBit/s.
        /// </summary>
        public string ToString(string sSeparator = "\n")
        {
            return Name + sSeparator + SampleRate + " Hz" + sSeparator + KBitRateNominal + " kBit/s";
        }

    }
}
