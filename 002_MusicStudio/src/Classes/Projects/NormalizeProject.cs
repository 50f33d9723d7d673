/*
 * Normalizes the volume of a list of tracks to a target level, writing the results with a chosen
 * codec into an output folder under a file name pattern. The worker is built from this project,
 * and an optional dialog changes the target volume and whether the original files are deleted.
 * Load and Store persist only the file name pattern, the folder and the subfolder flag. Each key
 * is built by replacing the %SETTING% placeholder in baseID. The folder Uri is owned by this
 * object and is disposed when it is replaced and in CleanUp.
 */
namespace MusicStudio.Classes.Projects
{
    using Ash_Inet;
    using Ash_Lang2.Interop;
    using Common;
    using MusicStudio;
    using MusicStudio.Classes;
    using MusicStudio.Classes.Worker;
    using MusicStudio.Dialogs;
    using MusicStudio.Interfaces;
    using Peru;
    using System;

    public class NormalizeProject : MusicTracksProject, IProject, IDisposable, ISelectedCodec, IOutputFormat, IExtendedProjectSettings
    {
        private Peru.Uri m_selectedFolder;

        public NormalizeProject()
        {
            AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_NORMALIZE);
            this.CreateSubfolder = false;
            // Starting target level. It is replaced only when the extended settings dialog is
            // confirmed.
            this.TargetVolumeDB = 89.0;
        }

        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            return base.CanLeavePage(nextPage, page);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // Runs after the base cleanup and disposes the folder this object owns; the codec
            // reference is only cleared.
            if (this.m_selectedFolder != null)
            {
                this.m_selectedFolder.Dispose();
            }
            this.m_selectedFolder = null;
            this.Codec = null;
        }

        public override IWorker CreateWorker()
        {
            return new NormalizeWorker(this);
        }

        public override void Load(string baseID)
        {
            // With nothing stored, the pattern defaults to %FILENAME%. CustomSubfolder is neither
            // loaded nor stored, so it keeps its in-memory value.
            this.OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");
            string str = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            this.SetSelectedFolder(str);
            this.CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
        }

        public override void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), this.OutputFileFormat);
            // A null or empty folder is stored as an empty string.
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

        /// <summary>
        /// Defaults to false and changes only through a confirmed dialog or by direct assignment.
        /// </summary>
        public bool DeleteOriginalFiles { get; set; }

        public bool HasExtendedSettings
        {
            get
            {
                return true;
            }
        }

        public void ShowExtendedSettingsDialog()
        {
            NormalizeExtendedSettingsDialog dialog = new NormalizeExtendedSettingsDialog(AppInfo.MainWindow, this);
            // The dialog's values are copied back only when HandleShowModal returns true;
            // otherwise both settings keep their old values.
            if (dialog.HandleShowModal())
            {
                this.TargetVolumeDB = dialog.TargetVolume;
                this.DeleteOriginalFiles = dialog.DeleteOriginalFiles;
            }
            dialog = null;
        }

        public double TargetVolumeDB { get; set; }

        public ICodec Codec { get; set; }

        public string OutputFormat
        {
            get
            {
                // The output path pattern is rebuilt on every read, from the current subfolder and
                // file name pattern.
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
            // Disposes the old Uri before storing the new one. The call always returns true.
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
                return "normalize";
            }
        }

        public override object TracklistDescription
        {
            get
            {
                return Lang._("MusicStudio.classes.NormalizeProject.TracklistDescription", "Please add files to be normalized.");
            }
        }
    }
}
