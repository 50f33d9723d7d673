/*
 * Lets the user choose the output codec and shows that codec's settings page in a frame below the
 * buttons. The constructor goes through CodecFactory.Codecs and loads each codec's settings from a
 * key built from the project and codec IDs. It then binds each codec to a toggle button, reusing a
 * XAML button named after the codec or creating a styled one. If a codec is passed in, only its
 * button is kept. The choice is written to the project's ISelectedCodec.Codec when the page is
 * entered or a button is clicked. Leaving the page clears the settings frame and stores every
 * codec's settings back under the same keys.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Common;
using Common.Wizard;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;

using Ash_Lang2.Interop;
using MusicStudio.Interfaces;
using System.Windows.Threading;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using MusicStudio.Interop;

namespace MusicStudio.Pages
{
    public partial class CodecPage : WizardPage 
    {
        /// <summary>
        /// The button whose codec is currently chosen. Clicks and OnEnter read it to set the
        /// project's codec.
        /// </summary>
        private ToggleButton selectedButton;
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public CodecPage(ICodec preSelectedCodec = null)
        {
            InitializeComponent();
            
            PageTitle = Lang._("MusicStudio.Pages.CodecPage.Title", "Select output format and quality");
            HelpTopic = Constants.HelpTopic_CodecPage;

            // Collapses the XAML buttons of formats turned off in AppInfo.Features. Collapsed
            // buttons are still bound to their codec below.
            checkFeaturesSupported();

            // The project's codec is cleared here and set only in OnEnter or by a click, so it
            // always matches a button on this page.
            if (AppInfo.Project is ISelectedCodec)
            {
                (AppInfo.Project as ISelectedCodec).Codec = null;
            }

            for (int i = 0; i < CodecFactory.Codecs.Count; i++)
            {
                ICodec codec = CodecFactory.Codecs[i];

                // The settings key comes from Constants.Registry_Codec_Settings, with %PROJECTID%
                // and %CODECID% replaced. Each project therefore keeps separate settings for each
                // codec, and OnLeave stores them under the same key.
                var settingString = Constants.Registry_Codec_Settings.Replace("%PROJECTID%", AppInfo.Project.ID).Replace("%CODECID%", codec.ID);
                codec.Load(settingString);
                
                var button = GetAvailableCodecButton(codec.Name);

                // The casts to object make this a reference comparison. A preselected codec
                // therefore matches only its own instance in the factory list.
                if (preSelectedCodec == null || (object)preSelectedCodec == (object)codec)
                {
                    if (button == null)
                    {
                        button = CreateNewCodecButton(codec.Name);
                        CodecStackPanel.Children.Add(button);
                    }

                    button.DataContext = codec;

                    // With no preselection, the first codec in the factory list is checked, even
                    // if its button was collapsed above.
                    if ((preSelectedCodec == null && i == 0) || (object)preSelectedCodec == (object)codec)
                    {
                        button.IsChecked = true;
                        selectedButton = button;
                    }
                    else
                    {
                        button.IsChecked = false;
                    }
                }
                else
                {
                    // With a preselection, the XAML buttons of every other codec are removed, so
                    // only the preselected codec can be picked.
                    if (button != null)
                    {
                        CodecStackPanel.Children.Remove(button);
                    }
                }
            }
        }

        #region Overrides
        
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
                return false;

            // The project decides whether leaving is allowed, once the base page has agreed.
            return AppInfo.Project.CanLeavePage(nextPage, this);
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // Re-applies the checked button's codec to the project and opens its settings page.
            // This covers entering the page again after the constructor's choice.
            if (selectedButton != null)
            {
                var p = AppInfo.GetProjectAs<ISelectedCodec>();
                if(p != null)
                {
                    var c = (selectedButton.DataContext as ICodec);
                    p.Codec = c;
                    NavigateToCodecSettingsPage(c.SettingsPage);
                }
            }
        }



        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // A null settings page fades the frame out and clears it.
            NavigateToCodecSettingsPage(null);

            for (int i = 0; i < CodecFactory.Codecs.Count; i++)
            {
                ICodec codec = CodecFactory.Codecs[i];
                var settingString = Constants.Registry_Codec_Settings.Replace("%PROJECTID%", AppInfo.Project.ID).Replace("%CODECID%", codec.ID);
                codec.Store(settingString);
            }

            if (nextPage == true && AppInfo.Project is ISelectedCodec)
            {
                ISelectedCodec project = AppInfo.GetProjectAs<ISelectedCodec>();

                log.Info("Selected Codec: " + Utils.printCodec(project.Codec));
            }

            if (nextPage == true)
            {
                IProject project = AppInfo.GetProjectAs<IProject>();

                // When the user goes forward, the project's CloseAppWithoutMessage flag is
                // cleared.
                if (project != null && project.CloseAppWithoutMessage == true)
                {
                    project.CloseAppWithoutMessage = false;
                }
            }
        }

        #endregion Overrides

        private void checkFeaturesSupported()
        {
            if (AppInfo.Features.EnableMp3Support == false)
            {
                CodecButton_MP3.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (AppInfo.Features.EnableWmaSupport == false)
            {
                CodecButton_WMA.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (AppInfo.Features.EnableOggSupport == false)
            {
                CodecButton_OGG.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (AppInfo.Features.EnableWavSupport == false)
            {
                CodecButton_WAV.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (AppInfo.Features.EnableFlacSupport == false)
            {
                CodecButton_FLAC.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (AppInfo.Features.EnableOpusSupport == false)
            {
                CodecButton_OPUS.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (AppInfo.Features.EnableAacSupport == false)
            {
                CodecButton_AAC.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            CodecStackPanel.IsEnabled = false;

            var p = AppInfo.GetProjectAs<ISelectedCodec>();
            if (p != null)
            {
                var b = sender as ToggleButton;
                // Clicking a checked ToggleButton unchecks it. Checking it again keeps exactly one
                // codec selected.
                if (b.IsChecked == false || !b.IsChecked.HasValue)
                {
                    b.IsChecked = true;
                }

                var c = (b.DataContext as ICodec);
                // Clicking the codec that is already selected changes nothing and starts no fade.
                if ((object)p.Codec != (object)c)
                {
                    p.Codec = c;

                    if (selectedButton != null && (object)selectedButton != (object)b)
                    {
                        selectedButton.IsChecked = false;
                    }

                    selectedButton = b;
                    NavigateToCodecSettingsPage(c.SettingsPage);
                }
            }
            else
            {
                throw new Exception("ISelectedCodec not found");
            }

            CodecStackPanel.IsEnabled = true;
        }

        private ToggleButton GetAvailableCodecButton(string codecName)
        {
            // Finds buttons declared in XAML under the name CodecButton_ plus the codec name.
            return CodecStackPanel.FindName("CodecButton_" + codecName) as ToggleButton;
        }

        private ToggleButton CreateNewCodecButton(string codecName)
        {
            ToggleButton button = new ToggleButton();
            button.Content = null;
            // The button has no content, so the style supplies its look. For example, a codec
            // named MP3 would use the resource key MusicStudio.Style.PageButtons.MP3.
            String styleString = String.Format("MusicStudio.Style.PageButtons.{0}", codecName);
            button.Style = System.Windows.Application.Current.Resources[styleString] as System.Windows.Style;
            button.Click += new System.Windows.RoutedEventHandler(button_Click);

            return button;
        }

        private void NavigateToCodecSettingsPage(string codecSettingsPage)
        {
            var fadeout = this.Resources["SettingsFadeOut"] as Storyboard;
            // Each call adds its Completed handler to a new clone. Handlers therefore don't pile
            // up on the shared resource, and only this call's navigation runs when the fade ends.
            fadeout = fadeout.Clone();

            // Null or empty leaves the frame blank after the fade out, with no fade in.
            if (codecSettingsPage == null || codecSettingsPage.Length < 1)
                fadeout.Completed += (s2, e2) => this.CodecSettings.Navigate(null);
            else
                fadeout.Completed += (s2, e2) =>
                {
                    // The settings pages are compiled under "src/"; the leading slash keeps the frame
                    // from resolving the path against this page's own folder.
                    this.CodecSettings.Navigate(new Uri("/src/" + codecSettingsPage, UriKind.Relative));
                    // The fade in starts right after the new settings page is requested, at the
                    // end of the fade out.
                    this.BeginStoryboard(this.Resources["SettingsFadeIn"] as Storyboard);
                };

            this.BeginStoryboard(fadeout);
        }
    }
}
