// Replacement for the maker's Common library: the About dialog (product, copyright, credits).
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;

namespace Common
{
    /// <summary>
    /// Shows the product text, the copyright and the added text blocks, with an OK button.
    /// </summary>
    public class AboutDialog : HeaderDialog
    {
        #region Fields

        private readonly TextBlock m_product = new TextBlock();
        private readonly TextBlock m_copyright = new TextBlock();
        private readonly StackPanel m_texts = new StackPanel();

        #endregion

        #region Construction

        /// <summary>
        /// A pre-release adds a line saying so.
        /// </summary>
        public AboutDialog(bool isPreRelease)
        {
            m_product.FontSize = 16;
            m_product.FontWeight = FontWeights.Bold;
            m_texts.Children.Add(m_product);
            if (isPreRelease)
                m_texts.Children.Add(new TextBlock { Text = Lang._("Common.AboutDialog.PreRelease", "Pre-release version") });
            m_texts.Children.Add(m_copyright);

            ScrollViewer scroller = new ScrollViewer();
            scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scroller.Content = m_texts;
            Body.Children.Add(scroller);

            AddButton(Lang._("Common.Dialog.OK", "OK"), (s, e) => DialogResult = true);
        }

        #endregion

        #region Properties

        public string ProductText
        {
            get { return m_product.Text; }
            set { m_product.Text = value; }
        }

        public string ProductCopyright
        {
            get { return m_copyright.Text; }
            set { m_copyright.Text = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a paragraph below the copyright.
        /// </summary>
        public void addStaticTextBlock(string text)
        {
            m_texts.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) });
        }

        #endregion
    }
}
