/*
 * Defines a toggle button that a click can switch on but not off, and a quality preset button
 * built on it. QualityToggleButton holds a preset as sample rate, nominal kbit rate, channels,
 * bytes per sample and audio quality. IsQuality tells whether a codec matches all five exactly.
 * The Quality value picks the localized caption shown as the button's content.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

using Ash_Lang2.Interop;

using MusicStudio.Interfaces;

namespace MusicStudio.Controls
{
	public class LockedToggleButton : ToggleButton
	{
		protected override void OnToggle()
		{
			// A click toggles only from unchecked or indeterminate, so a checked button stays
			// checked, as in a radio group. Code can still change IsChecked directly.
			if (IsChecked.GetValueOrDefault() == false || IsChecked == null)
			{
				base.OnToggle();
			}
		}
	}
}

namespace MusicStudio.Controls.Codec
{
	public class QualityToggleButton : LockedToggleButton
	{
		#region Properties
		/// <summary>
		/// Every setting must match exactly, and AudioQuality is compared as a double. For example,
		/// a codec equal in all but channels, 2 against 1, is rejected. A null codec never matches.
		/// </summary>
		public bool IsQuality(ICodec codec)
		{
			if (codec == null) { return false; }
			if (codec.SampleRate != SampleRate) { return false; }
			if (codec.KBitRateNominal != KBitRateNominal) { return false; }
			if (codec.Channels != Channels) { return false; }
			if (codec.BytesPerSample != BytesPerSample) { return false; }
			if (codec.AudioQuality != AudioQuality) { return false; }

			return true;
		}
		#endregion

		#region Quality
		/// <summary>
		/// Binds two-way by default. The CUSTOM default does not by itself set the "Custom"
		/// caption, because a default value raises no change callback.
		/// </summary>
		public static readonly DependencyProperty QualityProperty = DependencyProperty.Register
			(
				"Quality",
				typeof(Types.Quality),
				typeof(QualityToggleButton),
				new FrameworkPropertyMetadata(Types.Quality.CUSTOM,
											  FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
											  new PropertyChangedCallback(OnQualityChanged))
			);

		public static void OnQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			QualityToggleButton br = (QualityToggleButton)d;
			// Writing back the value just set raises no further callback, since it is unchanged.
			br.Quality = (Types.Quality)e.NewValue;

			// A Quality value outside these five cases leaves Content as it was.
			switch (br.Quality)
			{
				case Types.Quality.MEDIUM:
					br.Content = Lang.@_("MusicStudio.controls.codec.qualitycontrol.values.MediumQuality", "Medium");
					break;

				case Types.Quality.GOOD:
					br.Content = Lang.@_("MusicStudio.controls.codec.qualitycontrol.values.good", "Good");
					break;

				case Types.Quality.CD:
					br.Content = Lang.@_("MusicStudio.controls.codec.qualitycontrol.values.cd", "CD");
					break;

				case Types.Quality.HQ:
					br.Content = Lang.@_("MusicStudio.controls.codec.qualitycontrol.values.HighQuality", "High Quality");
					break;

				case Types.Quality.CUSTOM:
					br.Content = Lang.@_("MusicStudio.controls.codec.qualitycontrol.values.custom", "Custom");
					break;
			}
		}

		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("Gets or sets the quality (and title text) of the control.")]
		public Types.Quality Quality
		{
			get { return (Types.Quality)GetValue(QualityProperty); }
			set { SetValue(QualityProperty, value); }
		}
		#endregion

		#region SampleRate
		/// <summary>
		/// SampleRate defaults to -1, so an unset button matches only a codec that also reports -1.
		/// The other settings default to zero.
		/// </summary>
		public static readonly DependencyProperty SampleRateProperty = DependencyProperty.Register("SampleRate", typeof(int), typeof(QualityToggleButton), new PropertyMetadata(-1));

		public int SampleRate
		{
			get { return (int)GetValue(SampleRateProperty); }
			set { SetValue(SampleRateProperty, value); }
		}
		#endregion

		#region Channels
		public static readonly DependencyProperty ChannelsProperty = DependencyProperty.Register("Channels", typeof(int), typeof(QualityToggleButton), new PropertyMetadata(0));

		public int Channels
		{
			get { return (int)GetValue(ChannelsProperty); }
			set { SetValue(ChannelsProperty, value); }
		}
		#endregion

		#region BytesPerSample
		public static readonly DependencyProperty BytesPerSampleProperty = DependencyProperty.Register("BytesPerSample", typeof(int), typeof(QualityToggleButton), new PropertyMetadata(0));

		public int BytesPerSample
		{
			get { return (int)GetValue(BytesPerSampleProperty); }
			set { SetValue(BytesPerSampleProperty, value); }
		}
		#endregion

		#region AudioQuality
		public static readonly DependencyProperty AudioQualityProperty = DependencyProperty.Register("AudioQuality", typeof(double), typeof(QualityToggleButton), new PropertyMetadata(0d));

		public double AudioQuality
		{
			get { return (double)GetValue(AudioQualityProperty); }
			set { SetValue(AudioQualityProperty, value); }
		}
		#endregion

		#region KBitRateNominal
		public static readonly DependencyProperty KBitRateNominalProperty = DependencyProperty.Register("KBitRateNominal", typeof(int), typeof(QualityToggleButton), new PropertyMetadata(0));

		public int KBitRateNominal
		{
			get { return (int)GetValue(KBitRateNominalProperty); }
			set { SetValue(KBitRateNominalProperty, value); }
		}
		#endregion
	}
}
