/*
 * Shows the results of an audio file analysis and offers fixes that run as short side trips
 * through the wizard. Each fix button sets the project's worker action and points
 * m_currentNextPage at a newly built page chain, either a file selection page and then a progress
 * page, or a progress page alone. Each chain leads back to this page. Next prefers that side trip
 * over the page assigned through the setter. When the wizard comes back, OnEnter clears the side
 * trip and sets the worker action back to analysis. Leaving backward gathers every track from the
 * result lists into the analysis queue again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using MusicStudio.Interop;
using Common;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using Common.Wizard;
using System.Windows.Forms;
using System.Xml.Serialization;
using MusicStudio.Controls;
using System.Windows.Threading;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Pages
{
    public partial class AnalyzeFilesPage : WizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// A side trip in progress. It takes priority in Next and is cleared on the way back or by
        /// assigning Next.
        /// </summary>
        private IWizardPage m_currentNextPage = null;
        /// <summary>
        /// The page assigned through Next; it is used whenever no side trip is set.
        /// </summary>
        private IWizardPage m_realNextPage = null;

        public AnalyzeFilesPage()
        {
            InitializeComponent();

            PageTitle = Lang._("MusicStudio.Pages.AnalyzeFilesPage.Title", "Analysis results");
            HelpTopic = Constants.HelpTopic_AnalyzeFilesPage;

            PageProperties.SetProject(AppInfo.Project);
        }

        #region overrides

        public override IWizardPage Next
        {
            get
            {
                if (m_currentNextPage != null)
                    return m_currentNextPage;

                return m_realNextPage;
            }
            set
            {
                m_realNextPage = value;
                // Assigning a new next page also drops any pending side trip.
                m_currentNextPage = null;
            }
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // A side trip that is still set means the wizard is coming back from a fix chain. The
            // project is therefore switched back to plain analysis for the next run.
            if (m_currentNextPage != null)
            {
                m_currentNextPage = null;

                // Forces a full collection and blocks until pending finalizers have run, before
                // the project is switched back.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                PageProperties.Project.CurrentWorkerAction = AnalyzeAudioFilesProject.WorkerActions.ACTION_Analyze;
            }

            // A project that is null stops entry with an exception before TriggerUpdate runs.
            if (PageProperties.Project == null)
                throw new ArgumentNullException("Project is not an AnalyzeFilesProject");

            PageProperties.TriggerUpdate();
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            if (nextPage == false)
            {
                AnalyzeAudioFilesProject project = PageProperties.Project;

                // Tracks from the analysis queue and from all five result lists are copied before
                // CleanUp runs. Afterwards they are added back one by one, so going back leaves
                // each of them queued for a new analysis.
                List<MusicTrack> temp = new List<MusicTrack>();
                temp.AddRange(project.Tracks_ForAnalysis);

                temp.AddRange(project.Tracks_MissingTags);
                temp.AddRange(project.Tracks_Ok);
                temp.AddRange(project.Tracks_WrongExtension);
                temp.AddRange(project.Tracks_TagsWithWrongSigns);
                temp.AddRange(project.Tracks_TagsWithWrongCovers);
                
                project.CleanUp();

                foreach (MusicTrack track in temp)
                {
                    project.Tracks_ForAnalysis.Add(track);
                }
            }
        }
        #endregion

        #region Event Handlers

        private void BackToMainPage_Button_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the side trip makes Next fall back to the assigned next page.
            m_currentNextPage = null;
            AppInfo.Wizard.NextPage();
        }

        private void EditFileTags_Button_Click(object sender, RoutedEventArgs e)
        {
            if (PageProperties.HasTracksWithMissingTags == false)
                return;

            log.Info("AnalyzeFilesPage -> Start edit file tags");
            
            PageProperties.Project.CurrentWorkerAction = AnalyzeAudioFilesProject.WorkerActions.ACTION_SaveUpdatedFileTags;

            // The chain runs from this page to file selection, then to progress, then back to this
            // page. Prev links let the user step back along the same path.
            IWizardPage selectFilesPage = new SelectFilesPage(false, false, false, Lang._("MusicStudio.Pages.SelectFilesPage.Title.AnalyzeFiles.EditFileTags", "Edit the file tags"));
            IWizardPage progressPage = new ProgressPage();

            selectFilesPage.Prev = this;
            selectFilesPage.Next = progressPage;

            progressPage.Prev = selectFilesPage;
            progressPage.Next = this;

            m_currentNextPage = selectFilesPage;
            AppInfo.Wizard.NextPage();
        }

        private void CorrectCovers_Button_Click(object sender, RoutedEventArgs e)
        {
            if (PageProperties.HasTracksWithWrongCoversInTags == false)
                return;

            log.Info("AnalyzeFilesPage -> Start auto correct of covers");

            PageProperties.Project.CurrentWorkerAction = AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongCoverArts;
            StartAutoCorrect();
        }

        private void CorrectFileTags_Button_Click(object sender, RoutedEventArgs e)
        {
            if (PageProperties.HasTracksWithControlCharactersInTags == false)
                return;

            log.Info("AnalyzeFilesPage -> Start auto correct of file tags");

            PageProperties.Project.CurrentWorkerAction = AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongSignsInFileTags;
            StartAutoCorrect();
        }

        private void CorrectExtensions_Button_Click(object sender, RoutedEventArgs e)
        {
            if (PageProperties.HasTracksWithWrongExtension == false)
                return;

            log.Info("AnalyzeFilesPage -> Start auto correct of file extensions");

            PageProperties.Project.CurrentWorkerAction = AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectFileExtension;
            StartAutoCorrect();
        }

        /// <summary>
        /// Both links of the progress page point back here, so the fix runs and then returns to the
        /// results whichever way the wizard goes.
        /// </summary>
        private void StartAutoCorrect()
        {
            IWizardPage progressPage = new ProgressPage();

            progressPage.Prev = this;
            progressPage.Next = this;

            m_currentNextPage = progressPage;
            AppInfo.Wizard.NextPage();
        }

        #endregion

    }

}
