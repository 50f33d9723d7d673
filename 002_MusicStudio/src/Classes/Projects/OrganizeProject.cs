/*
 * Copies or renames a list of tracks into an output folder, naming them with a tag-based file name
 * pattern and an optional subfolder. The output wizard pages are limited to changing folders and
 * file names, and keeping all output settings is turned off. Load and Store persist the file name
 * pattern, the folder and the subfolder flag. Each key is built by replacing the %SETTING%
 * placeholder in baseID. The folder Uri is owned by this object and is disposed when it is
 * replaced and in CleanUp.
 */
namespace MusicStudio.Classes.Projects
{
    using Ash_Inet;
    using Ash_Lang2.Interop;
    using Common;
    using MusicStudio;
    using MusicStudio.Classes;
    using MusicStudio.Classes.Worker;
    using MusicStudio.Interfaces;
    using Peru;
    using System;

    internal class OrganizeProject : MusicTracksProject, IProject, IDisposable, IOutputFormat, IOutputPageSelection
    {
        private Peru.Uri m_selectedFolder;

        public OrganizeProject()
        {
            AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_ORGANIZE);
            // This default pattern lasts only until Load, which replaces it with the stored
            // pattern or with %FILENAME% when nothing is stored.
            this.OutputFileFormat = "%TRACK% - %ARTIST% - %TITLE%";
            this.CustomSubfolder = "";
            this.CreateSubfolder = false;
            // A flag combination that lets the output pages change folders and file names.
            this.OutputPageSelection = OutputPagesChangeOptions.ChangeFolders | OutputPagesChangeOptions.ChangeFilenames;
            // The protected setter means only this class or a subclass can turn this back on.
            this.AllowKeepAllOutputSettings = false;
        }

        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            return base.CanLeavePage(nextPage, page);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // Runs after the base cleanup and releases the folder this object owns.
            if (this.m_selectedFolder != null)
            {
                this.m_selectedFolder.Dispose();
            }
            this.m_selectedFolder = null;
        }

        public override IWorker CreateWorker()
        {
            return new OrganizeWorker(this);
        }

        public override void Load(string baseID)
        {
            this.OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");
            string str = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            this.SetSelectedFolder(str);
            // CustomSubfolder is not persisted, so after Load it keeps whatever it already held,
            // which is empty from the constructor.
            this.CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
        }

        public override void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), this.OutputFileFormat);
            // A null or empty folder is stored as an empty string, which Load passes back through
            // SetSelectedFolder.
            if ((this.SelectedFolder != null) && (this.SelectedFolder.IsEmpty == false))
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), this.SelectedFolder.ToString());
            }
            else
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), this.CreateSubfolder);
        }

        public string OutputFormat
        {
            get
            {
                // Joins the subfolder and the file name pattern on each read. Example: an empty
                // subfolder with the default pattern combines "" and "%TRACK% - %ARTIST% -
                // %TITLE%".
                return Utils.CombineSubFolderAndFileFormatToSubPath(this.CustomSubfolder, this.OutputFileFormat);
            }
        }

        public string OutputFileFormat { get; set; }

        public string CustomSubfolder { get; set; }

        public bool CreateSubfolder { get; set; }

        public Peru.Uri SelectedFolder
        {
            get
            {
                return this.m_selectedFolder;
            }
        }

        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            // Disposes the previous Uri before taking the new one. The call always returns true.
            if (this.m_selectedFolder != null)
            {
                this.m_selectedFolder.Dispose();
            }
            this.m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
            return true;
        }

        public override string ID
        {
            get
            {
                return "organize";
            }
        }

        public override object TracklistDescription
        {
            get
            {
                return Lang._("MusicStudio.classes.OrganizeProject.TracklistDescription", "Please add files to be organized.");
            }
        }

        public OutputPagesChangeOptions OutputPageSelection { get; set; }

        public bool AllowKeepAllOutputSettings { get; protected set; }
    }
}
