/*
 * Runs the application's start menu, a wizard page whose task buttons each store a new project in
 * AppInfo.Project, link a fresh chain of wizard pages and hand control to AppInfo.Wizard. A plain
 * button click first plays a hide animation for the button bar, then queues the task setup on the
 * dispatcher. Toggle buttons swap the open submenu (BURN or MODIFY) with a hide-then-show
 * animation pair. The click, toggle and hover handlers share m_bBlockEvents to drop input while an
 * animation runs, and a 300 ms timer also clears that flag after a click or toggle starts.
 * AutoOpenFile reuses the click path, so a project file path reaches the edit page through
 * m_sAutoOpenFile.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ash_Inet;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Pages.Editor;
using Common;
using Common.Wizard;
using MusicStudio.Controls;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;
using static MusicStudio.Types;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for MainMenuPage.xaml
    /// </summary>
    public partial class MainMenuPage : WizardPage
    {
        /// <summary>
        /// Set once per page instance. The first toggle checked makes itself the current button
        /// before its hide storyboard is chosen, so that very first toggle plays its own submenu's
        /// hide animation ahead of the show animation. It is never set back to true, not even in
        /// OnEnter.
        /// </summary>
        private bool bFirstToggleMove = true;

        /// <summary>
        /// Shared class logger; here it is used only to warn about file names that AutoOpenFile
        /// does not recognise.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Created on the first cover editor request and kept for the page's lifetime, so later
        /// requests reuse the same page and only start a new project in it; the finalizer drops the
        /// reference.
        /// </summary>
        private CoverEditorPage         m_coverEditorPage = null;
        
        // stop view flip wacky behavior
        // toggle buttons don't seem to respect the control IsActive property
        private bool                    m_bBlockEvents = false;
        /// <summary>
        /// Fallback that clears m_bBlockEvents 300 ms after an animated click or toggle starts.
        /// StartBlockResetTimer replaces it with a new timer on each start, and StopBlockResetTimer
        /// stops it and sets the field to null.
        /// </summary>
        private Timer                   m_blockResetTimer = null;

        /// <summary>
        /// Holds the currently checked toggle button
        /// </summary>
        private IMainMenuPageButton     m_currentlyCheckedButton;

        /// <summary>
        /// Path handed in by AutoOpenFile. The edit and video flows pass it to EditTracksPage, and
        /// the dispatched action in OnButtonClick sets it back to null after any flow is built, so
        /// it applies to one launch only.
        /// </summary>
        private string                  m_sAutoOpenFile;

        /// <summary>
        /// Sets the page title from the language table with an English fallback. It registers this
        /// instance as AppInfo.MainPage, which several flows below use as their start and end page.
        /// It also hides the audio splitter and playlist generator buttons when their feature
        /// modules are off.
        /// </summary>
        public MainMenuPage()
        {
            InitializeComponent();

            PageTitle               =  Lang._("MusicStudio.Pages.MainWindow.Title", "What would you like to do?");
            HelpTopic               =  Constants.HelpTopic_MainMenuPage;
            AppInfo.MainPage        =  this;

            // we have to look up all buttons in order to find and hide buttons that should not be displayed
            foreach (UIElement element in this.MainFunctionsPanel.Children)
            {
                // Direct cast: every child of MainFunctionsPanel must implement
                // IMainMenuPageButton, or the constructor throws InvalidCastException. Collapsed
                // buttons take no layout space.
                IMainMenuPageButton mainMenuButton = (IMainMenuPageButton)element;
                
                if(mainMenuButton.ButtonType == MainMenuPageButtonTypeEnum.AUDIO_SPLITTER && !AppInfo.Features.ModuleAudioSplitter)
                {
                    element.Visibility = Visibility.Collapsed;
                    continue;
                }
                if(mainMenuButton.ButtonType == MainMenuPageButtonTypeEnum.PLAYLIST_GENERATOR && !AppInfo.Features.ModulePlaylistGenerator)
                {
                    element.Visibility = Visibility.Collapsed;
                    continue;
                }
            }
        }

        /// <summary>
        /// Runs on the finalizer thread once the page is collected. It stops any pending reset
        /// timer, drops the cached cover editor page and calls Equalizer.Release.
        /// </summary>
        ~MainMenuPage()
        {
            StopBlockResetTimer();
            m_coverEditorPage = null;
            Equalizer.Release();
        }
        
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            
            // Runs each time the wizard returns to the menu, so clearing the flag here makes the
            // menu accept clicks again even if it was still set when the page was left.
            m_bBlockEvents          = false;
            
            // reset the next and prev in case we have wandered off somewhere
            Next                    = null;
            Prev                    = null;

            // Reset all project info
            AppInfo.Clear();
            
            // Undone in OnLeave, where the navigation control is shown again and the service
            // button is disabled once a task page takes over.
            AppInfo.Wizard.HideNavigationControl(false);
            AppInfo.MainWindowTitleControl.IsServiceButtonEnabled = true;
            // A null background and a null WizardTitle reset what OnButtonClick and the toggle
            // handler set for the last chosen function.
            AppInfo.MainWindow.setFunctionBackground(null, true);
            AppInfo.MainWindowTitleControl.WizardTitle          = null;

            // Forces a full collection and then blocks until pending finalizers have run, so pages
            // from the flow just left that nothing references any more are finalized before the
            // menu is used again.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        
        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);
            // Stopping the timer here keeps it from clearing m_bBlockEvents after the page has
            // been left; OnEnter clears the flag itself on return.
            StopBlockResetTimer();
            
            AppInfo.Wizard.ShowNavigationControl(true);
            AppInfo.MainWindowTitleControl.IsServiceButtonEnabled = false;
        }
        
        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);
            
            // showButtonBar brings back the button bar that OnButtonClick slid away with
            // hideButtonBar. It starts in OnEntered, after the transition into the page, not in
            // OnEnter.
            BeginStoryboard( (Storyboard)Resources["showButtonBar"]);
        }
        
        /// <summary>
        /// Exposed through the HomeButton enable override and always false, so this page reports
        /// its Home button as disabled.
        /// </summary>
        [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.HomeButton)]
        public bool HomeButtonEnabled
        {
            get { return false; }
        }
        
        public void AutoOpenFile(string sOpenFile)
        {
            // Null or empty input returns with no effect. A name ending in amsproj in any letter
            // case, such as Song.AMSPROJ, is kept in m_sAutoOpenFile and a click is raised on
            // Button_Modify_EditFiles. That click runs OnButtonClick like a user's, so if
            // m_bBlockEvents is set at that moment it is dropped and the path stays stored. Any
            // other name is only logged as a warning.
            if(sOpenFile == null || sOpenFile.Length <= 0)
            {
                return;
            }

            // if this is an .amsproj file
            if (sOpenFile.ToLower().EndsWith("amsproj"))
            {
                m_sAutoOpenFile = sOpenFile;
                Button_Modify_EditFiles.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                return;
            }
            
            log.Warning("MainMenuPage: Unknown Auto open file: " + sOpenFile);
        }
        
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Flow: the button bar hides; when that ends, any open submenu starts hiding and the
            // flow setup for the button's type is queued, without waiting for the submenu hide.
            // The flag is set first, so a second click during the animations returns at once. It
            // is cleared after queuing, when the bar animation is removed, on an exception or by
            // the 300 ms timer, whichever comes first.
            e.Handled               = true;

            if(m_bBlockEvents)
            {
                return;
            }
            m_bBlockEvents          = true;
            
            IMainMenuPageButton button = sender as IMainMenuPageButton;
            if(button == null)
            {
                return;
            }
            // The background changes at once, before any animation, so it switches with the click.
            AppInfo.MainWindow.setFunctionBackground(button.MainWindowBackground, true);

            try
            {
                // clone the storyboard because we are reusing it. 
                // otherwise we encounter weirdness wit the startpoint and endpoint of the slide
                Storyboard  sb          = ((Storyboard)Resources["hideButtonBar"]).Clone();
                
                // Handler for the end of the bar slide. It starts hiding the open submenu, if any,
                // and queues the flow setup on the dispatcher instead of running it inline, so the
                // setup runs after this Completed callback returns.
                sb.Completed            += new EventHandler(delegate(object s2, EventArgs e2)
                {   
                    try
                    {
                        BeginStoryboard(GetStoryBoardToHideCurrentSubMenu());
                        
                        Dispatcher.BeginInvoke(
                                new Action(() =>
                        {
                            // The title is the button's Content as text, so non-string content is
                            // shown through its ToString.
                            AppInfo.MainWindowTitleControl.WizardTitle  = button.Content.ToString();
                            
                            // Any toggle still checked is unchecked and forgotten.
                            // GetStoryBoardToHideCurrentSubMenu already read it before this queued
                            // action runs, so the submenu hide started above still matches it.
                            if(m_currentlyCheckedButton != null)
                            {
                                m_currentlyCheckedButton.IsChecked  = false;
                            }
                            m_currentlyCheckedButton = null;
                            
                            // At most one branch runs per button type. A type with no branch here,
                            // such as BURN or MODIFY, builds no flow, and only the title and
                            // unchecking take effect.
                            if(button.ButtonType == MainMenuPageButtonTypeEnum.RIP_DISC)
                            {
                                RipAudioCDButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.BURN_AUDIO)
                            {
                                BurnAudioCDButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.BURN_COPY_AUDIO)
                            {
                                CopyAudioCdButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.BURN_MP3)
                            {
                                BurnMP3DiscButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.BURN_WMA)
                            {
                                BurnWMADiscButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.BURN_MIXED)
                            {
                                BurnMixedFormatDiscButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.ORGANIZE)
                            {
                                Organize_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.RECORD)
                            {
                                RecordButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.COVER_EDITOR)
                            {
                                RunCoverstudioButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.TRACK_MIXER)
                            {
                                TrackMixerButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.VIDEO2MUSIC)
                            {
                                Video2MusicButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY_ANALYZE)
                            {
                                AnalyzeFiles_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY_CONVERT)
                            {
                                ConvertAudioButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY_FILE_TAGS)
                            {
                                EditFileTagsButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY_EDIT_FILES)
                            {
                                EditFilesButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY_NORMALIZE)
                            {
                                NormalizeButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.PLAYLIST_GENERATOR)
                            {
                                PlaylistGeneratorButton_Click();
                            }
                            else if(button.ButtonType == MainMenuPageButtonTypeEnum.AUDIO_SPLITTER)
                            {
                                CutRoomButton_Click();
                            }
                            
                            // Cleared after the chosen method has built its pages, so
                            // EditTracksPage has already received the path and a later click
                            // starts without it.
                            m_sAutoOpenFile = null;
                        }));

                        // after we dispatch the event, allow buttons to be clicked again
                        m_bBlockEvents          = false; 
                    }
                    catch(Exception)
                    {
                        // An exception while starting the submenu hide or while queuing still
                        // releases input.
                        m_bBlockEvents = false;
                    }
                });
                
                // in case the animation is interrupted, make sure events are reset
                sb.RemoveRequested      += new EventHandler(delegate(object s2, EventArgs e2)
                {
                    m_bBlockEvents = false;
                });

                // The timer starts before the storyboard, so input is released after 300 ms even
                // if neither Completed nor RemoveRequested fires. A fresh clone gets fresh
                // handlers on each click.
                StartBlockResetTimer();
                BeginStoryboard(sb);
            }
            catch(Exception)
            {
                // A failure to clone or start the bar animation releases input at once, and no
                // flow is built.
                m_bBlockEvents = false;
            }
        }
        
        private void RunCoverstudioButton_Click()
        {
            // Reports the feature start through AshInetManager, then reuses m_coverEditorPage if
            // it exists, starting a new project in CoverEditor rather than building a new page.
            // The first call constructs the page with the main window and this menu. ResizeContent
            // runs after NextPage and only for a reused page.
            AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_COVEREDITOR);

            bool bNewCoverStudioInstance = false;
            if(m_coverEditorPage == null)
            {
                bNewCoverStudioInstance = true;

                m_coverEditorPage = new CoverEditorPage(AppInfo.MainWindow, this);    
            }
            else
            {
                CoverEditor.NewProject(true);
            }

            Next     = m_coverEditorPage;
            AppInfo.Wizard.NextPage();

            if(!bNewCoverStudioInstance)
            {
                m_coverEditorPage.ResizeContent();
            }
        }
        
        /// <summary>
        /// User wants to rip tracks from audio CD
        /// </summary>
        private void RipAudioCDButton_Click()
        {
            // Builds read drive, track selection, codec, output folder, output file, progress and
            // result pages, linking each page's Prev and Next both ways. The project is assigned
            // first, before the pages are constructed.
            AppInfo.Project                 = new RipAudioCDProject();
            IWizardPage selectReadDrivePage = new DriveSelectionPage(DriveType.READ);
            IWizardPage ripTracksPage       = new RipAudioCDPage();
            IWizardPage codecPage           = new CodecPage();
            IWizardPage outputFolderPage    = new OutputFolderPage();
            IWizardPage outputFilePage      = new OutputFilePage();
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Next = selectReadDrivePage;
            
            selectReadDrivePage.Prev        = this;
            selectReadDrivePage.Next        = ripTracksPage;
            
            ripTracksPage.Prev              = selectReadDrivePage;
            ripTracksPage.Next              = codecPage;

            codecPage.Prev                  = ripTracksPage;
            codecPage.Next                  = outputFolderPage;

            outputFolderPage.Prev           = codecPage;
            outputFolderPage.Next           = outputFilePage;

            outputFilePage.Prev             = outputFolderPage;
            outputFilePage.Next             = progressPage;

            // No back link from the progress or result pages: from here the chain only leads
            // forward, to the result page and then to this menu. The same pattern repeats in most
            // flows below.
            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = this;

            AppInfo.Wizard.NextPage();
        }
        
        private void Video2MusicButton_Click()
        {
            // Same tail as the edit flow, but EditTracksPage opens in Video2AudioMode with
            // m_sAutoOpenFile, and CodecPage receives an explicit null codec.
            AppInfo.Project                 = new Video2MusicProject();
            IWizardPage editTracks          = new Editor.EditTracksPage(Editor.EditTracksPage.DialogModeEnum.Video2AudioMode, m_sAutoOpenFile);
            IWizardPage codecPage           = new CodecPage(null);
            IWizardPage outputPage          = new OutputPage(false, true);
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = this;
            Next                            = editTracks;

            editTracks.Prev                 = this;
            editTracks.Next                 = codecPage;

            codecPage.Prev                  = editTracks;
            codecPage.Next                  = outputPage; 

            outputPage.Prev                 = codecPage;
            outputPage.Next                 = progressPage;

            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = this;

            AppInfo.Wizard.NextPage();
        }

        private void TrackMixerButton_Click()
        {
            // Select files, codec, output, progress, result. SelectFilesPage gets (true, true,
            // false) and CodecPage an explicit null, as in the Video2Music flow.
            AppInfo.Project                 = new TrackMixerProject();
            IWizardPage selectFilesPage     = new SelectFilesPage(true, true, false);
            IWizardPage codecPage           = new CodecPage(null);
            IWizardPage outputPage          = new OutputPage(false, true);
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = this;
            Next                            = selectFilesPage;

            selectFilesPage.Prev            = this;
            selectFilesPage.Next            = codecPage;

            codecPage.Prev                  = selectFilesPage;
            codecPage.Next                  = outputPage; 

            outputPage.Prev                 = codecPage;
            outputPage.Next                 = progressPage;

            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = this;

            AppInfo.Wizard.NextPage();
        }

        private void RecordButton_Click()
        {
            // Device selection, codec, output, then RecordPage, which takes the place of a
            // progress page and keeps a Prev link to the output page; only the result page has
            // Prev null. OutputPage gets (false, false) here, unlike the (false, true) of the edit
            // and mixer flows.
            AppInfo.Project                 = new RecordProject();
            IWizardPage codecPage           = new CodecPage();
            IWizardPage outputPage          = new OutputPage(false, false);
            IWizardPage selectDevicePage    = new SelectAudioInputDevicePage();
            IWizardPage recordPage          = new RecordPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = this;
            Next                            = selectDevicePage;

            selectDevicePage.Prev           = this;
            selectDevicePage.Next           = codecPage; 

            codecPage.Prev                  = selectDevicePage;
            codecPage.Next                  = outputPage;  

            outputPage.Prev                 = codecPage;
            outputPage.Next                 = recordPage;

            recordPage.Prev                 = outputPage;
            recordPage.Next                 = resultPage;

            resultPage.Prev                 = null;
            resultPage.Next                 = this;

            AppInfo.Wizard.NextPage();
        }
        
        private void CopyAudioCdButton_Click()
        {
            // Rips and burns in one chain with two separate ProgressPage instances: checkRip after
            // track selection and burnProgressPage after the write drive.
            AppInfo.Project                 = new CopyAudioCDProject();

            IWizardPage selectReadDrivePage = new DriveSelectionPage(DriveType.READ);
            IWizardPage ripTracksPage       = new RipAudioCDPage();
            IWizardPage checkRip            = new ProgressPage();     
            IWizardPage selectWriteDrivePage= new DriveSelectionPage(DriveType.WRITE);
            IWizardPage burnProgressPage    = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = this;
            Next                            = selectReadDrivePage;
            
            selectReadDrivePage.Prev        = this;
            selectReadDrivePage.Next        = ripTracksPage;
            
            ripTracksPage.Prev              = selectReadDrivePage;
            ripTracksPage.Next              = checkRip;

            checkRip.Prev                   = ripTracksPage;    
            checkRip.Next                   = selectWriteDrivePage;       

            // This Prev skips checkRip, so going back from the write drive lands on the track
            // list, not on the finished rip progress.
            selectWriteDrivePage.Prev       = ripTracksPage;
            selectWriteDrivePage.Next       = burnProgressPage;

            burnProgressPage.Prev           = null;
            burnProgressPage.Next           = resultPage;

            resultPage.Prev                 = null;
            resultPage.Next                 = this;

            AppInfo.Wizard.NextPage();
        }
        
        /// <summary>
        /// All four transition overrides resolve through NextOutStoryboard, so entering or leaving
        /// this page in either direction uses a new 1 ms empty storyboard from GetDummyAnimation
        /// rather than a visible transition.
        /// </summary>
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.PREV_OUT)]
        public Storyboard PrevOutStoryboard
        {
            get
            {
                return NextOutStoryboard;
            }
        }
        
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.PREV_IN) ]
        public Storyboard PrevInStoryboard
        {
            get
            {
                return NextOutStoryboard;
            }
        }
        
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.NEXT_IN)] 
        public Storyboard NextInStoryboard
        {
            get
            {
                return NextOutStoryboard;
            }
        }
        
        
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.NEXT_OUT)]
        public Storyboard NextOutStoryboard
        {
            get
            {
                // Every read builds a new storyboard, so no instance is shared between
                // transitions.
                return GetDummyAnimation();
            }
        }
        
        /// <summary>
        /// This is a dummy storyboard. We are simply using it toseed a sleep be
        /// before firing some particular code. By doing this, we keep the normal flow
        /// so that stuff works correctly (like the double click problem)
        /// </summary>
        private Storyboard GetDummyAnimation()
        {
            // An empty storyboard with only a 1 ms Duration. It changes no property but still
            // raises Completed, so callers can chain handlers to it the same way as to a real
            // animation, as GetStoryBoardToHideCurrentSubMenu does when no submenu is open.
            return new Storyboard()
            {
                Duration = TimeSpan.FromMilliseconds(1)
            };
        }
        
        /// <summary>
        /// Organize tracks
        /// </summary>
        private void Organize_Click()
        {
            // Select files, output selection (true), output folder, output file, progress, result;
            // there is no codec page. As in the rip flow, this page's own Prev is left untouched.
            AppInfo.Project                 = new OrganizeProject();
            IWizardPage selectFilesPage     = new SelectFilesPage(false, true, false);
            IWizardPage outputSelectionP    = new OutputSelectionPage(true);
            IWizardPage outputFolderP       = new OutputFolderPage();
            IWizardPage outputFileP         = new OutputFilePage();
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Next = selectFilesPage;
            
            selectFilesPage.Prev            = this;
            selectFilesPage.Next            = outputSelectionP;

            outputSelectionP.Prev           = selectFilesPage;
            outputSelectionP.Next           = outputFolderP;

            outputFolderP.Prev              = outputSelectionP;
            outputFolderP.Next              = outputFileP;

            outputFileP.Prev                = outputFolderP;
            outputFileP.Next                = progressPage;

            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = this;

            AppInfo.Wizard.NextPage();
        }
        
        /// <summary>
        /// Analyze files
        /// </summary>
        private void AnalyzeFiles_Click()
        {
            // Unlike the other flows there is no result page. Progress keeps a back link to file
            // selection, and AnalyzeFilesPage follows it, linking back to file selection as well
            // and forward to this menu. The selection page title comes from the language table
            // with an English fallback.
            AppInfo.Project                 = new AnalyzeAudioFilesProject();
            IWizardPage selectFilesPage     = new SelectFilesPage(true, true, false, Lang._("MusicStudio.Pages.SelectFilesPage.Title.AnalyzeFiles.AddFiles", "Select files to be analyzed"));
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage analyzeFilesPage    = new AnalyzeFilesPage();

            Next = selectFilesPage;
            
            selectFilesPage.Prev            = this;
            selectFilesPage.Next            = progressPage;

            progressPage.Prev               = selectFilesPage;
            progressPage.Next               = analyzeFilesPage;

            analyzeFilesPage.Prev           = selectFilesPage;   
            analyzeFilesPage.Next           = this;

            AppInfo.Wizard.NextPage();
        }
        
        /// <summary>
        /// Convert audio, even if its already CD Quality
        /// </summary>
        private void ConvertAudioButton_Click()
        {
            // Full chain with a codec page and output selection (false). AppInfo.MainPage, set to
            // this page in the constructor, serves as both this page's Prev and the result page's
            // Next.
            AppInfo.Project                 = new ConvertAudioProject();
            IWizardPage selectFilesPage     = new SelectFilesPage(true, true, false);
            IWizardPage codecPage           = new CodecPage();
            IWizardPage outputSelectionP    = new OutputSelectionPage(false);
            IWizardPage outputFolderPage    = new OutputFolderPage();
            IWizardPage outputFilePage      = new OutputFilePage();
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = AppInfo.MainPage;
            Next                            = selectFilesPage;
            
            selectFilesPage.Prev            = this;
            selectFilesPage.Next            = codecPage;
            
            codecPage.Prev                  = selectFilesPage;
            codecPage.Next                  = outputSelectionP;

            outputSelectionP.Prev           = codecPage;
            outputSelectionP.Next           = outputFolderPage;

            outputFolderPage.Prev           = outputSelectionP;
            outputFolderPage.Next           = outputFilePage;

            outputFilePage.Prev             = outputFolderPage;
            outputFilePage.Next             = progressPage;

            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }
        
        /// <summary>
        /// Tags in files
        /// </summary>
        private void EditFileTagsButton_Click()
        {
            // Shortest chain: selection, progress, result. The selection page carries its own
            // title text, and there is no codec or output step.
            AppInfo.Project                 = new EditFileTagsProject();
            IWizardPage selectFilesPage     = new SelectFilesPage(false, true, false, Lang._("MusicStudio.Pages.SelectFilesPage.Title.EditFileTags", "Select audio files and edit the file tags"));
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = AppInfo.MainPage;
            Next                            = selectFilesPage;
            
            selectFilesPage.Prev            = this;
            selectFilesPage.Next            = progressPage;
            
            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }
        
        /// <summary>
        /// Edit Tracks
        /// </summary>
        private void EditFilesButton_Click()
        {
            AppInfo.Project                 = new EditTracksProject();
            // The editor is created in NormalEditorMode with the pending auto-open path, which is
            // null unless AutoOpenFile stored one; the dispatched action clears that path after
            // this method returns.
            IWizardPage editTracks          = new Editor.EditTracksPage(Editor.EditTracksPage.DialogModeEnum.NormalEditorMode, m_sAutoOpenFile);
            IWizardPage codecPage           = new CodecPage();
            IWizardPage outputPage          = new OutputPage(false, true);
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = AppInfo.MainPage;
            Next                            = editTracks;

            editTracks.Prev                 = this;
            editTracks.Next                 = codecPage;

            codecPage.Prev                  = editTracks;
            codecPage.Next                  = outputPage; 

            outputPage.Prev                 = codecPage;
            outputPage.Next                 = progressPage;

            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Normalize
        /// </summary>
        private void NormalizeButton_Click()
        {
            // Same chain as the convert flow, minus the output selection page.
            AppInfo.Project                 = new NormalizeProject();
            IWizardPage selectFilesPage     = new SelectFilesPage(true, true, false);
            IWizardPage codecPage           = new CodecPage();
            IWizardPage outputFolderPage    = new OutputFolderPage();
            IWizardPage outputFilePage      = new OutputFilePage();
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = AppInfo.MainPage;
            Next                            = selectFilesPage;
            
            selectFilesPage.Prev            = this;
            selectFilesPage.Next            = codecPage;
            
            codecPage.Prev                  = selectFilesPage;
            codecPage.Next                  = outputFolderPage;

            outputFolderPage.Prev           = codecPage;
            outputFolderPage.Next           = outputFilePage;

            outputFilePage.Prev             = outputFolderPage;
            outputFilePage.Next             = progressPage;

            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }
        
        private void BurnAudioCDButton_Click()
        {
            // File selection, then the write drive, straight to progress and result; there is no
            // codec page.
            AppInfo.Project                 = new BurnAudioCDProject();
            IWizardPage selectFilesPage     = new SelectFilesPage(true, true, false);
            IWizardPage selectWriteDrivePage= new DriveSelectionPage(DriveType.WRITE);
            IWizardPage burnProgressPage    = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = AppInfo.MainPage;
            Next                            = selectFilesPage;
            
            selectFilesPage.Prev            = this;
            selectFilesPage.Next            = selectWriteDrivePage;
             
            selectWriteDrivePage.Prev       = selectFilesPage;
            selectWriteDrivePage.Next       = burnProgressPage;
            
            burnProgressPage.Prev           = null;
            burnProgressPage.Next           = resultPage;
            
            resultPage.Prev                 = null;
            resultPage.Next                 = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        private void PlaylistGeneratorButton_Click()
        {
            // The only flow that uses PlaylistFormatPage and passes true as the first OutputPage
            // argument.
            AppInfo.Project                 = new PlaylistGeneratorProject();
            IWizardPage selectFilesPage     = new SelectFilesPage(true, true, false);
            IWizardPage playlistFormatPage  = new PlaylistFormatPage();
            IWizardPage outputFolderPage    = new OutputPage(true, true);
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = AppInfo.MainPage;
            Next                            = selectFilesPage;
            
            selectFilesPage.Prev            = this;
            selectFilesPage.Next            = playlistFormatPage;

            playlistFormatPage.Prev         = selectFilesPage;
            playlistFormatPage.Next         = outputFolderPage;

            outputFolderPage.Prev           = playlistFormatPage;
            outputFolderPage.Next           = progressPage;

            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        private void CutRoomButton_Click()
        {
            // Starts in CutRoomEditorPage, then codec, output, progress, result. It is reached
            // from the AUDIO_SPLITTER type, whose button the constructor collapses when that
            // module is off.
            AppInfo.Project                 = new CutRoomProject();

            IWizardPage cutroomEditor       = new CutRoomEditorPage();
            IWizardPage codec               = new CodecPage();
            IWizardPage output              = new OutputPage(false, true);
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = AppInfo.MainPage;
            Next                            = cutroomEditor;
           
            cutroomEditor.Prev              = this;
            cutroomEditor.Next              = codec;

            codec.Prev                      = cutroomEditor;
            codec.Next                      = output;

            output.Prev                     = codec;
            output.Next                     = progressPage;

            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        private void BurnMP3DiscButton_Click()
        {
            // The result of FindCodecByName goes straight into BurnFormatXDisc as both the project
            // codec and the CodecPage preselection; the WMA variant below differs only in the name
            // string.
            BurnFormatXDisc(CodecFactory.FindCodecByName("mp3"));
        }

        private void BurnWMADiscButton_Click()
        {
            BurnFormatXDisc(CodecFactory.FindCodecByName("wma"));
        }
        
        private void BurnFormatXDisc(ICodec codec)
        {
            // The codec page comes first here, then file selection with a third argument of true,
            // which no other flow passes, then write drive, progress and result.
            AppInfo.Project                 = new BurnFormatProject(codec);
            IWizardPage selectCodec         = new CodecPage(codec);
            IWizardPage selectFilesPage     = new SelectFilesPage(true, true, true);
            IWizardPage selectWriteDrivePage= new DriveSelectionPage(DriveType.WRITE);
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = AppInfo.MainPage;
            Next                            = selectCodec;
            
            selectCodec.Prev                = this;
            selectCodec.Next                = selectFilesPage;

            selectFilesPage.Prev            = selectCodec;
            selectFilesPage.Next            = selectWriteDrivePage;

            selectWriteDrivePage.Prev       = selectFilesPage;
            selectWriteDrivePage.Next       = progressPage;

            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }
        
        private void BurnMixedFormatDiscButton_Click()
        {
            // Mixed format uses the same project type with a null codec and leaves out the codec
            // page, starting at file selection.
            AppInfo.Project                 = new BurnFormatProject(null);
            IWizardPage selectFilesPage     = new SelectFilesPage(true, true, false);
            IWizardPage selectWriteDrivePage= new DriveSelectionPage(DriveType.WRITE);
            IWizardPage progressPage        = new ProgressPage();
            IWizardPage resultPage          = new ResultPage();

            Prev                            = AppInfo.MainPage;
            Next                            = selectFilesPage;
            
            selectFilesPage.Prev            = this;
            selectFilesPage.Next            = selectWriteDrivePage;

            selectWriteDrivePage.Prev       = selectFilesPage;
            selectWriteDrivePage.Next       = progressPage;

            progressPage.Prev               = null;    
            progressPage.Next               = resultPage;       

            resultPage.Prev                 = null;
            resultPage.Next                 = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        private Storyboard GetStoryBoardToHideCurrentSubMenu()
        {
            // Returns a clone for a checked BURN or MODIFY toggle and the 1 ms dummy otherwise, so
            // callers can always attach Completed and begin it. Cloning gives each call its own
            // instance, so handlers added by one caller do not stay on the shared resource. It
            // reads m_currentlyCheckedButton, so callers must call it before replacing or clearing
            // that field.
            if (m_currentlyCheckedButton == null)
            {
                return GetDummyAnimation();
            }

            if(m_currentlyCheckedButton.ButtonType == MainMenuPageButtonTypeEnum.BURN )
            {
                return ((Storyboard)Resources["hideBurnSelectionSubMenu"]).Clone();
            }
            else if(m_currentlyCheckedButton.ButtonType == MainMenuPageButtonTypeEnum.MODIFY )
            {
                return ((Storyboard)Resources["hideModifySubMenu"]).Clone();
            }

            return GetDummyAnimation();
        }

        private void MainMenuPageToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Swaps submenus: it hides the one belonging to the current toggle and, when that hide
            // completes, shows the one for the newly checked toggle. For example, with MODIFY
            // open, checking BURN plays a clone of hideModifySubMenu and then
            // showBurnSelectionSubMenu; with nothing open, the hide is the 1 ms dummy.
            e.Handled                                       = true;

            IMainMenuPageButton button = sender as IMainMenuPageButton;
            // Re-checking the current toggle, or a sender without the interface, is ignored
            // without touching the block flag.
            if(button == null || button == m_currentlyCheckedButton)
            {
                return;
            }

            if(m_bBlockEvents)
            {
                // While blocked, the check is undone by unchecking the button, so its visual state
                // stays in step with m_currentlyCheckedButton.
                if(button != null)
                {
                    button.IsChecked = false;
                }
                return;
            }
            m_bBlockEvents                                  = true;

            AppInfo.MainWindow.setFunctionBackground(button.MainWindowBackground, true);
            
            Storyboard showBoard    = null;
            // Toggles other than BURN and MODIFY get the dummy, so they open no submenu but still
            // go through the same flag handling.
            if(button.ButtonType == MainMenuPageButtonTypeEnum.BURN)
            {
                showBoard           = ((Storyboard)Resources["showBurnSelectionSubMenu"]).Clone();
            } 
            else if(button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY)
            {
                showBoard           = ((Storyboard)Resources["showModifySubMenu"]).Clone();
            }
            else
            {
                showBoard           = GetDummyAnimation();
            }           

            // Input is released when the show animation ends or is removed, not when the hide
            // ends.
            showBoard.Completed     += new EventHandler(delegate(Object s2, EventArgs e2)
            {
                m_bBlockEvents = false;
            });

            showBoard.RemoveRequested  += new EventHandler(delegate(Object s3, EventArgs e3)
            {
                m_bBlockEvents = false;
            });

            // clone the storyboard because we are reusing it
            // otherwise we encounter weirdness wit the startpoint and endpoint of the slide
            try
            {
                // First toggle only. The current button is null until now, so this makes the hide
                // storyboard below belong to the button being opened; on a first BURN check that
                // is hideBurnSelectionSubMenu, played before showBurnSelectionSubMenu.
                if (bFirstToggleMove)
                {
                    if (m_currentlyCheckedButton != null)
                    {
                        m_currentlyCheckedButton.IsChecked = false;
                    }
                    m_currentlyCheckedButton = button;                    
                    bFirstToggleMove = false;
                }
                // Taken before m_currentlyCheckedButton is replaced below, so it hides the submenu
                // that was open.
                Storyboard hideCurrentSubMenu = GetStoryBoardToHideCurrentSubMenu();
                hideCurrentSubMenu.Completed += new EventHandler(delegate(Object s1, EventArgs e1)
                {
                    BeginStoryboard(showBoard);
                });
                hideCurrentSubMenu.RemoveRequested += new EventHandler(delegate(Object s4, EventArgs e4)
                {
                    m_bBlockEvents = false;
                });

                // The previous toggle is unchecked and the new one recorded before the animations
                // run, so the field names the toggle whose submenu is about to be shown.
                if (m_currentlyCheckedButton != null)
                {
                    m_currentlyCheckedButton.IsChecked = false;
                }
                m_currentlyCheckedButton = button;

            
                // As in OnButtonClick, the timer releases input after 300 ms if no storyboard
                // event does.
                StartBlockResetTimer();
                BeginStoryboard(hideCurrentSubMenu);
            }
            catch(Exception)
            {
                m_bBlockEvents = false;
            }
        }
        
        private void MainMenuPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Design mode returns before reading features. The MP3 and WMA burn buttons are
            // collapsed here by feature switches, in addition to the splitter and playlist buttons
            // the constructor collapses.
            if(AppInfo.IsDesignMode)
            {
                return;
            }

            if(!AppInfo.Features.EnableMp3Support)
            {
                BurnMP3DiscButton.Visibility = Visibility.Collapsed;
            }

            if(!AppInfo.Features.EnableWmaSupport)
            {
                BurnWMADiscButton.Visibility = Visibility.Collapsed;
            }
        }

        private void StartBlockResetTimer()
        {
            // Any earlier timer is stopped first, so the field holds at most one timer and the 300
            // ms are measured from the latest start.
            StopBlockResetTimer();
            
            // System.Timers.Timer repeats by default, and its Elapsed is raised on a thread-pool
            // thread because no SynchronizingObject is set.
            m_blockResetTimer           = new Timer();
            m_blockResetTimer.Interval  = 300;
            m_blockResetTimer.Elapsed  += new ElapsedEventHandler(m_blockResetTimer_Elapsed);
            m_blockResetTimer.Start();
        }
        private void StopBlockResetTimer()
        {
            // Handles a null field, stops a running timer and always drops the reference, so the
            // next start builds a new timer.
            if(m_blockResetTimer != null && m_blockResetTimer.Enabled)
            {
                m_blockResetTimer.Stop();
            }
            m_blockResetTimer           = null; 
        }
        
        private void  m_blockResetTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stops the timer that fired, since it would otherwise repeat every 300 ms. It then
            // clears the block flag and stops and drops whatever timer the field holds, which may
            // be a newer one if a restart happened in between.
            Timer t                     = (sender as Timer);
            t.Stop();
            m_bBlockEvents              = false;
            StopBlockResetTimer();
        }

        public void ServiceMenuPageShow()
        {
            // Public entry that links a ServiceMenuPage after this one with no onward page and
            // advances the wizard. Unlike the task flows, it creates no project.
            IWizardPage serviceMenu         = new ServiceMenuPage();  

            Next                            = serviceMenu; 
            
            serviceMenu.Prev                = this; 
            serviceMenu.Next                = null;

            AppInfo.Wizard.NextPage();
        }

        private void MainMenuPageButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Closes an open submenu when the pointer enters a button wired to this handler; with
            // no checked toggle, nothing happens. The flag is set, but no reset timer is started
            // and no RemoveRequested handler is added, so only the hide storyboard's Completed, or
            // an exception, releases input.
            if (m_currentlyCheckedButton == null)
            {
                return;
            }

            m_bBlockEvents = true;
            try
            {
                Storyboard storyboardHideCurrentSubMenu             = GetStoryBoardToHideCurrentSubMenu();

                storyboardHideCurrentSubMenu.Completed              += new EventHandler(delegate(Object s4, EventArgs e4)
                {
                    m_bBlockEvents = false;
                });

                if (m_currentlyCheckedButton != null)
                {
                    m_currentlyCheckedButton.IsChecked = false;
                }
                // Cleared after the storyboard was obtained above, so the hide matches the submenu
                // that was open, and a later toggle starts from no current button.
                m_currentlyCheckedButton = null;

                BeginStoryboard(storyboardHideCurrentSubMenu);
            }
            catch(Exception)
            {
                m_bBlockEvents = false;
            }
        }
    }
}
