/*
 * Contract for a main menu page button: its type, check state, images, content and tooltip.
 */
using System.Windows.Media;

namespace MusicStudio.Interfaces
{
    public interface IMainMenuPageButton
    {
        MainMenuPageButtonTypeEnum ButtonType { get; set; }

        /// <summary>
        /// Nullable, so a third indeterminate state is possible besides checked and unchecked.
        /// </summary>
        bool? IsChecked { get; set; }
       
        ImageSource MainWindowBackground { get; set; }
        ImageSource Icon { get; set; }

        object Content { get; set; }

        object ToolTip { get; set; }
    }
}
