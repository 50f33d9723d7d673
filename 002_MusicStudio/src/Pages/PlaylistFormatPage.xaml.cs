/*
 * Shows one toggle button per playlist extension from PlaylistExtensionFactory and records the
 * chosen extension on the current project when that project implements ISelectedPlaylistExtension.
 * The constructor clears the project's selection, then reuses a button already named in the panel
 * or creates a styled one for each extension, checking only the first. Each button's DataContext
 * holds its extension, so OnEnter and the click handler can read the extension back from
 * selectedButton. OnEnter writes the remembered choice back to the project, clicks swap the
 * choice, and OnLeave logs the final choice when moving forward.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using MusicStudio.Interfaces;
using MusicStudio.Classes;
using Ash_Lang2.Interop;

using MusicStudio.Controls;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for PlaylistFormatPage.xaml
    /// </summary>
    public partial class PlaylistFormatPage : WizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Currently checked button; its DataContext is the extension pushed to the project in
        /// OnEnter. Stays null if the factory has no extensions.
        /// </summary>
        ToggleButton selectedButton = null;

        public PlaylistFormatPage()
        {
            InitializeComponent();

            this.PageTitle = Lang._("MusicStudio.Pages.PlaylistFormatPage.Title", "Select playlist format");
            this.HelpTopic = Constants.HelpTopic_PlaylistFormatPage;

            // Deselect selection 
            if (AppInfo.Project is ISelectedPlaylistExtension)
            {
                (AppInfo.Project as ISelectedPlaylistExtension).PlaylistExtension = null;
            }

            // fill buttons

            for (int i = 0; i < PlaylistExtensionFactory.Extensions.Count; i++)
            {
                IExtension playlistExtension = PlaylistExtensionFactory.Extensions[i];
                // Every extension is switched to relative paths before it is shown, whether or not
                // it is later chosen.
                playlistExtension.IsRelativePath = true;

                // A button declared in XAML as PlaylistButton_<name> is reused; only extensions
                // without one get a new button appended to the panel.
                PlaylistToggleButton button = GetAvailableExtensionButton(playlistExtension.Name);

                if (button == null)
                {
                    button = CreateNewExtensionButton(playlistExtension.Name);
                    PlaylistStackPanel.Children.Add(button);
                }

                button.ApplicationName = playlistExtension.ApplicationName;
                button.DisplayName = playlistExtension.DisplayName;
                button.ApplicationIcon = playlistExtension.ApplicationIcon;
                // Storing the extension here is what lets OnEnter and button_Click map a button
                // back to its extension.
                button.DataContext = playlistExtension;

                // set first as checked
                if (i == 0)
                {
                    // Only index 0 starts checked, giving a default choice without a click;
                    // OnEnter copies it to the project because the project's selection was cleared
                    // above.
                    button.IsChecked = true;
                    selectedButton = button;
                }
                else
                {
                    button.IsChecked = false;
                }

            } // loop extensions
        }

        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }

            // Both the base wizard rules and the project must allow leaving; either one can block
            // navigation.
            return AppInfo.Project.CanLeavePage(nextPage, this);
        }


        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // Runs on every entry, so returning to this page restores the project's selection from
            // the button last chosen.
            if (selectedButton != null)
            {
                ISelectedPlaylistExtension ext = AppInfo.GetProjectAs<ISelectedPlaylistExtension>();

                if (ext != null)
                {
                    IExtension selectedExtension = selectedButton.DataContext as IExtension;
                    ext.PlaylistExtension = selectedExtension;
                }
            }
        }
        

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            if (nextPage && AppInfo.Project is ISelectedPlaylistExtension)
            {
                ISelectedPlaylistExtension ext = AppInfo.GetProjectAs<ISelectedPlaylistExtension>();

                // Logged only when moving forward, not when going back.
                log.Info("Selected playlist extension: " + ext.PlaylistExtension.Name);
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // The panel is disabled while the selection is updated and re-enabled at the end.
            PlaylistStackPanel.IsEnabled = false;

            ISelectedPlaylistExtension ext = AppInfo.GetProjectAs<ISelectedPlaylistExtension>();

            if (ext != null)
            {
                PlaylistToggleButton button = sender as PlaylistToggleButton;

                // Clicking a checked ToggleButton unchecks it, so it is forced back on;
                // re-clicking the current choice leaves it selected rather than leaving nothing
                // checked.
                if (button.IsChecked != true)
                {
                    button.IsChecked = true;
                }

                IExtension selectedExtension = button.DataContext as IExtension;

                // The project and the old button change only when a different extension was
                // picked; re-clicking the same button changes nothing here.
                if (selectedExtension != ext.PlaylistExtension)
                {
                    ext.PlaylistExtension = selectedExtension;

                    if (selectedButton != null && selectedButton != button)
                    {
                        // Unchecking the old button keeps exactly one button checked, acting like
                        // a radio group.
                        selectedButton.IsChecked = false;
                    }

                    selectedButton = button;
                }
            }
            else
            {
                throw new Exception("PlaylistProject not found");
            }

            PlaylistStackPanel.IsEnabled = true;
        }

        private PlaylistToggleButton CreateNewExtensionButton(string extensionName)
        {
            PlaylistToggleButton button = new PlaylistToggleButton();

            // remove defaultText
            button.Content = null;

            // For an extension named X the key is "MusicStudio.Style.PageButtons.X"; if no such
            // resource exists, the cast yields a null Style.
            string styleKey = string.Format("MusicStudio.Style.PageButtons.{0}", extensionName);
            button.Style = Application.Current.Resources[styleKey] as Style;

            button.Click += new RoutedEventHandler(button_Click);

            return button;
        }

        private PlaylistToggleButton GetAvailableExtensionButton(string extName)
        {
            // Any name containing both "M3U" and "8" is looked up as "M3U8", so "M3U8 (UTF-8)"
            // resolves to PlaylistButton_M3U8.
            if (extName.Contains("M3U") && extName.Contains("8"))
            {
                extName = "M3U8";
            }

            return PlaylistStackPanel.FindName("PlaylistButton_" + extName) as PlaylistToggleButton;
        }
    }
}
