/*
 * A main-menu Button that carries a page type, an icon and an optional background image. While the
 * mouse is over a button whose MainWindowBackground is set, that image goes to the main window
 * through AppInfo.MainWindow.setFunctionBackground, and leaving passes null instead. The
 * IMainMenuPageButton members map onto the button: IsChecked is fixed at false and ToolTip
 * forwards to the standard ToolTip property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Represents a menu button, that sets the page type of the main window menu.
    /// </summary>
    public class MainMenuPageButton : System.Windows.Controls.Button, MusicStudio.Interfaces.IMainMenuPageButton
    {
        public static readonly DependencyProperty IconProperty
            = DependencyProperty.Register("Icon", typeof(System.Windows.Media.ImageSource), typeof(MainMenuPageButton), new PropertyMetadata(null));

        public static readonly DependencyProperty MainWindowBackgroundProperty
            = DependencyProperty.Register("MainWindowBackground", typeof(System.Windows.Media.ImageSource), typeof(MainMenuPageButton), new PropertyMetadata(null));

        public MainMenuPageButton()
        {
            // Automatic tooltip display is switched off, so a ToolTip assigned through the
            // interface is stored but not shown on hover by ToolTipService.
            System.Windows.Controls.ToolTipService.SetIsEnabled(this, false);
        }

        /// <summary>
        /// Gets or sets the type enum of the button.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Gets or sets the type enum of the button.")]
        public MusicStudio.Interfaces.MainMenuPageButtonTypeEnum ButtonType
        {
            // A plain auto-property rather than a dependency property, so it can be set in XAML
            // but cannot be the target of a binding.
            get;
            set;
        }

        public bool? IsChecked
        {
            // Always reads false and ignores writes; the button keeps no checked state.
            get { return false; }
            set { }
        }

        /// <summary>
        /// Gets or sets the background image of the button sets to the main window when becomes active.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the background image of the button sets to the main window when becomes active.")]
        public System.Windows.Media.ImageSource MainWindowBackground
        {
            get
            {
                return (ImageSource)GetValue(MainWindowBackgroundProperty);
            }
            set
            {
                SetValue(MainWindowBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the icon of the button.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the icon of the button.")]
        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                return (ImageSource)GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Buttons without a background image leave the main window's background untouched on
            // hover.
            if (this.MainWindowBackground != null)
            {
                AppInfo.MainWindow.setFunctionBackground(this.MainWindowBackground, false);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (this.MainWindowBackground != null)
            {
                // For buttons with an image, leaving always passes null, whatever background was
                // shown before the mouse entered.
                AppInfo.MainWindow.setFunctionBackground(null, false);
            }
        }

        object MusicStudio.Interfaces.IMainMenuPageButton.ToolTip
        {
            get
            {
                // Explicit interface member that forwards reads and writes to
                // FrameworkElement.ToolTip.
                return this.ToolTip;
            }
            set
            {
                this.ToolTip = value;
            }
        }
    }
}
