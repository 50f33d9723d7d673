/*
 * Wizard step where two checkboxes choose whether the following output pages change the folders,
 * the filenames, both or neither. The Selection property maps the checkboxes to and from
 * OutputPagesChangeOptions flags. OnEnter reads those flags from the project's
 * IOutputPageSelection, and CanLeavePage writes them back. Next and Prev pass their stored pages
 * through OutputPageNavigationHelper. Leaving forward resets the project's folder or file format
 * for each unchecked option, and going back reloads the stored output settings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common;
using Ash_Lang2.Interop;

using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Classes;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for OutputSelectionPage.xaml
    /// </summary>
    public partial class OutputSelectionPage : WizardPage
    {

        /// <summary>
        /// Pages assigned through the Next and Prev setters; the getters hand them to the
        /// navigation helper instead of returning them directly.
        /// </summary>
        private IWizardPage realPrevPage = null;
        private IWizardPage realNextPage = null;

        public OutputSelectionPage(bool doShowFileMoveWarning = false)
        {
            InitializeComponent();
            this.PageTitle = "";
            this.HelpTopic = Constants.HelpTopic_OutputSelectionPage;
            if (doShowFileMoveWarning == false)
            {
                this.warningGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Get or set the state of the checkboxes. Set shows the given options.
        /// </summary>
        public OutputPagesChangeOptions Selection
        {
            get
            {
                // Starts from KeepAll and ORs in one flag per checked box; for example, both boxes
                // checked gives KeepAll | ChangeFolders | ChangeFilenames.
                OutputPagesChangeOptions retVal = OutputPagesChangeOptions.KeepAll;

                if (cbChangeFolders.IsChecked == true)
                {
                    retVal |= OutputPagesChangeOptions.ChangeFolders;
                }

                if (cbChangeFilenames.IsChecked == true)
                {
                    retVal |= OutputPagesChangeOptions.ChangeFilenames;
                }

                return retVal;
            }
            set
            {

                // Each checkbox shows whether its flag is set in the value; any other bits are
                // ignored.
                cbChangeFolders.IsChecked = (value & OutputPagesChangeOptions.ChangeFolders) != 0;
                cbChangeFilenames.IsChecked = (value & OutputPagesChangeOptions.ChangeFilenames) != 0;
            }
        }

        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }

            // nothing to do on previous page
            if (!nextPage)
            {
                return true;
            }

            // we just check if the selection of the checkboxes is acceptable
            IOutputPageSelection outputSelection = AppInfo.GetProjectAs<IOutputPageSelection>();
            // The selection is written to the project before validation, so it is kept even when
            // the page then refuses to leave.
            outputSelection.OutputPageSelection = this.Selection;

            // Nothing checked (KeepAll) is rejected only when the project does not allow keeping
            // all output settings.
            if (!outputSelection.AllowKeepAllOutputSettings &&
                this.Selection == OutputPagesChangeOptions.KeepAll)
            {
                string msg = Lang._("MusicStudio.Pages.OutputSelectionPage.Message.NoOptionSelected.text",
                    "No option selected. Please select at least one option.");

                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    msg, false);

                return false;
            }

            return AppInfo.Project.CanLeavePage(nextPage, this);
        }

        // these use/replace the same properties but from the base class (WizardPage)

        public override IWizardPage Next
        {
            get { return OutputPageNavigationHelper.GetNextWizardPage(realNextPage); }
            set { realNextPage = value; }
        }

        public override IWizardPage Prev
        {
            get { return OutputPageNavigationHelper.GetPrevWizardPage(realPrevPage); }
            set { realPrevPage = value; }
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            IOutputPageSelection outputSelection = AppInfo.GetProjectAs<IOutputPageSelection>();
            // get the values from the current project
            this.Selection = outputSelection.OutputPageSelection;
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            if (!nextPage)
            {
                // Going back reloads the stored per-project output settings.
                string outputsettingsKey = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);
                AppInfo.Project.Load(outputsettingsKey);
            }
            else
            {
                IOutputPageSelection outputSelection = AppInfo.GetProjectAs<IOutputPageSelection>();
                IOutputFormat outputFormat = AppInfo.GetProjectAs<IOutputFormat>();

                if (outputFormat != null)
                {
                    // When folders are not to change, the selected folder is set to null; when
                    // filenames are not to change, the file format becomes "%FILENAME%".
                    if ((outputSelection.OutputPageSelection & OutputPagesChangeOptions.ChangeFolders) == 0)
                    {
                        outputFormat.SetSelectedFolder(null);
                    }

                    if ((outputSelection.OutputPageSelection & OutputPagesChangeOptions.ChangeFilenames) == 0)
                    {
                        outputFormat.OutputFileFormat = "%FILENAME%";
                    }
                }
            }
        }
    }
}
