/*
 * A ToggleButton with a hand cursor whose clicks do not flip IsChecked, so its checked state
 * changes only when code or a binding sets it. It also holds two images, NormalIcon and
 * CheckedIcon, as dependency properties that nothing in this class reads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MusicStudio.Controls
{
    public class ListToggleButton : ToggleButton
    {
        public ListToggleButton()
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// ToggleButton normally flips IsChecked here on a click. Leaving this empty keeps the
        /// state unchanged, while the Click event and any Command still run through the base click
        /// handling.
        /// </summary>
        protected override void OnToggle()
        {
        }

        /// <summary>
        /// Both icon properties default to null.
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty
            = DependencyProperty.Register("NormalIcon", typeof(System.Windows.Media.ImageSource), typeof(ListToggleButton), new PropertyMetadata(null));

        public static readonly DependencyProperty CheckedIconProperty
            = DependencyProperty.Register("CheckedIcon", typeof(System.Windows.Media.ImageSource), typeof(ListToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the normal icon of the button.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Gets or sets the normal icon of the button.")]
        public System.Windows.Media.ImageSource NormalIcon
        {
            get
            {
                return (System.Windows.Media.ImageSource)GetValue(NormalIconProperty);
            }
            set
            {
                SetValue(NormalIconProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the checked icon of the button.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Gets or sets the checked icon of the button.")]
        public System.Windows.Media.ImageSource CheckedIcon
        {
            get
            {
                return (System.Windows.Media.ImageSource)GetValue(CheckedIconProperty);
            }
            set
            {
                SetValue(CheckedIconProperty, value);
            }
        }
    }
}
