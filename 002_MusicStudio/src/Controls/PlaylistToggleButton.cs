using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace MusicStudio.Controls
{
    /**
     * PlaylistToggleButton shows a button displaying the icon and name of an application for playlist format association.
     * The user can click the button to toggle between associating the format with the application on or off.
     */
    public class PlaylistToggleButton : ToggleButton
    {
        #region ApplicationName
        /**
         * Dependency-Property for ApplicationName.
         */
        public static readonly DependencyProperty ApplicationNameProperty =
            DependencyProperty.Register("ApplicationName", typeof(string), typeof(PlaylistToggleButton), new PropertyMetadata(string.Empty));
        /**
         * Gets or sets the name of application for playlist format.
         */
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the name of application for playlist format.")]
        public string ApplicationName
        {
            get { return (string)GetValue(ApplicationNameProperty); }
            set { SetValue(ApplicationNameProperty, value); }
        }
        #endregion

        #region DisplayName
        /**
         * Dependency-Property for DisplayName.
         */
        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName", typeof(string), typeof(PlaylistToggleButton), new PropertyMetadata(string.Empty));
        /**
         * Gets or sets the displayname for ApplicationName.
         */
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the displayname for ApplicationName.")]
        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }
        #endregion

        #region ApplicationIcon
        /**
         * Dependency-Property for ApplicationIcon.
         */
        public static readonly DependencyProperty ApplicationIconProperty =
            DependencyProperty.Register("ApplicationIcon", typeof(BitmapSource), typeof(PlaylistToggleButton), new PropertyMetadata(null));
        /**
         * Gets or sets the icon of application for playlist format.
         */
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the icon of application for playlist format.")]
        public BitmapSource ApplicationIcon
        {
            get { return (BitmapSource)GetValue(ApplicationIconProperty); }
            set { SetValue(ApplicationIconProperty, value); }
        }
        #endregion

        /**
         * Default Constructor
         */
        public PlaylistToggleButton()
        {
        }

        /**
         * Just switch if the current State is UnChecked
         */
        protected override void OnToggle()
        {
            // The following trick is used because of the little interference of
            //  the WorkSpace-Control, which turns of IsChecked-State on every change
            //  of the playlist-file.
            if ((IsChecked == false) || (IsChecked == null))
            {
                base.OnToggle();
            }
        }
    }
}
