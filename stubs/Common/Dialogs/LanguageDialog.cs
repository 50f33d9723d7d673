// Replacement for the maker's Common library: the dialog that picks the user interface language.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2;
using Ash_Lang2.Interop;
using LangID2.Interop;

namespace Common
{
    /// <summary>
    /// Lists the languages of a language module; OK makes the chosen one the current language.
    /// </summary>
    public class LanguageDialog : HeaderDialog
    {
        #region Fields

        private readonly ListBox m_list = new ListBox();

        #endregion

        #region Construction

        /// <summary>
        /// Lists the languages of <paramref name="module"/>; a non-empty title and text are shown.
        /// </summary>
        public LanguageDialog(string module, string title, string text)
        {
            Width = 360;
            Height = 420;
            if (!string.IsNullOrEmpty(title))
                Title = title;
            if (!string.IsNullOrEmpty(text))
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = text;
                textBlock.TextWrapping = TextWrapping.Wrap;
                textBlock.Margin = new Thickness(0, 0, 0, 8);
                DockPanel.SetDock(textBlock, Dock.Top);
                Body.Children.Add(textBlock);
            }
            Body.Children.Add(m_list);

            LanguageID current = AshLangManager.CurrentLanguage;
            foreach (LanguageID language in AshLangManager.GetLanguages(module))
            {
                ListBoxItem item = new ListBoxItem();
                item.Content = displayName(language);
                item.Tag = language;
                item.MouseDoubleClick += (s, e) => accept();
                m_list.Items.Add(item);
                if (current != null && string.Equals(current.FullID, language.FullID, System.StringComparison.OrdinalIgnoreCase))
                    m_list.SelectedItem = item;
            }

            AddButton(Lang._("Common.Dialog.OK", "OK"), (s, e) => accept());
            AddButton(Lang._("Common.Dialog.Cancel", "Cancel"), null);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the dialog modally; true when a language was chosen with OK.
        /// </summary>
        public bool HandleShowModal()
        {
            return ShowDialog() == true;
        }

        private void accept()
        {
            ListBoxItem item = m_list.SelectedItem as ListBoxItem;
            if (item == null)
                return;
            AshLangManager.CurrentLanguage = (LanguageID)item.Tag;
            DialogResult = true;
        }

        private static string displayName(LanguageID language)
        {
            try
            {
                return CultureInfo.GetCultureInfo(language.FullID).NativeName;
            }
            catch (CultureNotFoundException)
            {
                return language.FullID;
            }
        }

        #endregion
    }
}
