/*
 * Keeps two radio buttons, mono and stereo, in step with a Channels value that binds two-way by
 * default. The setter checks the matching button, and checking a button writes its Tag back into
 * Channels.
 */
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Controls.Codec
{
	/// <summary>
	/// Interaktionslogik für ChannelRadioControl.xaml
	/// </summary>
	public partial class ChannelRadioControl : UserControl
	{
		public ChannelRadioControl()
		{
			InitializeComponent();
		}

		#region Channels

		public static readonly DependencyProperty ChannelsProperty = DependencyProperty.Register
			(
				"Channels",
				typeof(int),
				typeof(ChannelRadioControl),
				new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnChannelsChanged))
			);

		/// <summary>
		/// Bindings and SetValue bypass the CLR setter, so this callback calls the setter to update
		/// the buttons. The inner SetValue stores an equal value, which raises no further callback.
		/// </summary>
		public static void OnChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ChannelRadioControl br = (ChannelRadioControl)d;
			br.Channels = (int)e.NewValue;
		}

		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.Description("Gets or sets the selected number of channels.")]
		public int Channels
		{
			get { return (int)GetValue(ChannelsProperty); }

			set
			{
				SetValue(ChannelsProperty, value);

				// Any value other than 1, including the default -1, selects stereo.
				if (value == 1)
				{
					ChannelsMono.IsChecked = true;
				}
				else
				{
					ChannelsStereo.IsChecked = true;
				}
			}
		}

		private void Channel_Checked(object sender, RoutedEventArgs e)
		{
			// Tag must hold an integer string, or int.Parse throws. The comparison keeps a check
			// caused by the setter from writing Channels a second time.
			int iChannels = int.Parse((sender as RadioButton).Tag.ToString());
			if (Channels != iChannels)
			{
				Channels = iChannels;
			}
		}
		#endregion
	}
}
