/*
 * Builds a left-aligned button whose content is one horizontal row: a 32x32 icon, a bold title
 * with optional wrapped sub text, and a small red badge showing "1". The online-entry constructor
 * does all the layout. The in-app constructor chains to it with menu id -1, then sets its own
 * type, message type and index. A click handler can therefore read the button's properties to tell
 * which entry was chosen. The badge is visible from construction until SetNewsCountCollapsed hides
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MusicStudio.Interfaces;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Button of the service menu page: icon, text, sub text and a news badge. It stands either for
    /// an online menu entry or for an in-app message.
    /// </summary>
    public class ServiceMenuPageButton : Button, IServiceMenuPageButton
    {
        #region Fields
        /// <summary>
        /// The image exists from field initialization, so the constructor's Icon assignment works
        /// before layout; Icon just forwards to its Source.
        /// </summary>
        private readonly Image m_icon = new Image { Width = 32, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
        private readonly Border m_newsBadge;
        #endregion

        #region Constructors
        /// <summary>
        /// Button for an online menu entry.
        /// </summary>
        public ServiceMenuPageButton(int menuId, string text, string subText, ImageSource icon, RoutedEventHandler click)
        {
            ButtonType = ServiceMenuPageButtonTypeEnum.AinetMenu;
            AinetMenuID = menuId;
            Icon = icon;
            Click += click;

            StackPanel texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            texts.Children.Add(new TextBlock { Text = text, FontWeight = FontWeights.Bold });
            // With null or empty sub text only the title line is added, for example for an in-app
            // message with an empty name.
            if (!string.IsNullOrEmpty(subText))
            {
                texts.Children.Add(new TextBlock { Text = subText, TextWrapping = TextWrapping.Wrap });
            }

            // The badge text is fixed at "1" and never updated; only its visibility changes.
            m_newsBadge = new Border
            {
                Background = Brushes.Red,
                CornerRadius = new CornerRadius(7),
                MinWidth = 14,
                Height = 14,
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Child = new TextBlock { Text = "1", Foreground = Brushes.White, FontSize = 9, HorizontalAlignment = HorizontalAlignment.Center }
            };

            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(m_icon);
            content.Children.Add(texts);
            // The order of these additions sets the left-to-right order: icon, texts, badge.
            content.Children.Add(m_newsBadge);
            Content = content;
            HorizontalContentAlignment = HorizontalAlignment.Left;
            Margin = new Thickness(4);
            Padding = new Thickness(8);
        }

        /// <summary>
        /// Button for the in-app message at the given index; the message name is the sub text.
        /// </summary>
        public ServiceMenuPageButton(int inAppType, int index, string text, string name, ImageSource icon, RoutedEventHandler click)
            : this(-1, text, name, icon, click)
        {
            // This runs after the chained constructor and overwrites its AinetMenu type, while
            // AinetMenuID stays -1 for in-app buttons.
            ButtonType = ServiceMenuPageButtonTypeEnum.InAppMessage;
            InAppMessageType = inAppType;
            IndexOfMessage = index;
        }
        #endregion

        #region Properties
        public ServiceMenuPageButtonTypeEnum ButtonType { get; set; }

        public int AinetMenuID { get; set; }

        public int InAppMessageType { get; set; }

        public int IndexOfMessage { get; set; }

        public ImageSource Icon
        {
            get { return m_icon.Source; }
            set { m_icon.Source = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Hides the news badge.
        /// </summary>
        public void SetNewsCountCollapsed()
        {
            // Collapsed rather than Hidden, so the badge also gives up its margin and space in the
            // row.
            m_newsBadge.Visibility = Visibility.Collapsed;
        }
        #endregion
    }
}
