// Replacement for the maker's Common library: frame of the framework's own dialogs (header, body, buttons).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Common
{
    /// <summary>
    /// A chromeless dialog with a header on top, a body and a row of buttons at the bottom.
    /// </summary>
    public class HeaderDialog : ChromelessWindow
    {
        #region Fields

        private readonly ContentControl m_header = new ContentControl();
        private readonly StackPanel m_buttons = new StackPanel();

        #endregion

        #region Construction

        public HeaderDialog()
        {
            Init();
            Resizable = false;
            ShowInTaskbar = false;

            Body = new DockPanel();
            Body.Margin = new Thickness(12);
            m_buttons.Orientation = Orientation.Horizontal;
            m_buttons.HorizontalAlignment = HorizontalAlignment.Right;
            m_buttons.Margin = new Thickness(8);

            DockPanel frame = new DockPanel();
            DockPanel.SetDock(m_header, Dock.Top);
            DockPanel.SetDock(m_buttons, Dock.Bottom);
            frame.Children.Add(m_header);
            frame.Children.Add(m_buttons);
            frame.Children.Add(Body);

            Border border = new Border();
            border.Background = SystemColors.WindowBrush;
            border.BorderBrush = Brushes.Gray;
            border.BorderThickness = new Thickness(1);
            border.Child = frame;
            Content = border;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Content shown above the body (the program puts its title control here).
        /// </summary>
        public object Header
        {
            get { return m_header.Content; }
            set { m_header.Content = value; }
        }

        /// <summary>
        /// The dialog's own content.
        /// </summary>
        protected DockPanel Body { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a button running <paramref name="click"/>; without one it is the cancel button, closing the dialog.
        /// </summary>
        protected void AddButton(string text, RoutedEventHandler click)
        {
            Button button = new Button();
            button.Content = text;
            button.MinWidth = 80;
            button.Margin = new Thickness(4, 0, 0, 0);
            button.IsDefault = click != null;
            button.IsCancel = click == null;
            if (click != null)
                button.Click += click;
            m_buttons.Children.Add(button);
        }

        #endregion
    }
}
