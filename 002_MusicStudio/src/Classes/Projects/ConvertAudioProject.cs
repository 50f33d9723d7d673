/*
 * Holds the settings for converting audio files and hands them to a ConvertAudioWorker. The output
 * path pattern is built from a custom subfolder and a file-name format. Load and Store persist
 * only the file format, the output folder and the subfolder flag, using keys made by substituting
 * a setting name into a template. The selected output folder is a disposable Uri that the project
 * owns and releases whenever it is replaced or cleaned up.
 */
using System;
using System.Windows;
using Peru;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;
using MusicStudio.Dialogs;

namespace MusicStudio.Classes.Projects
{
    /// <summary>
    /// Conctrete project class to convert audio files
    /// </summary>
    public class ConvertAudioProject : MusicTracksProject, ISelectedCodec, IOutputFormat, IOutputPageSelection, IExtendedProjectSettings
    {
        /// <summary>
        /// Owned by this project. SetSelectedFolder and CleanUp dispose the old value before
        /// dropping it.
        /// </summary>
        private Peru.Uri m_selectedFolder;

        public ConvertAudioProject()
        {
            Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO);

            // The placeholder form is also the default used by Load, so a fresh project and an
            // unsaved one start the same.
            OutputFileFormat = "%FILENAME%";
            CustomSubfolder = "";
            CreateSubfolder = false;
            OutputPageSelection = OutputPagesChangeOptions.KeepAll;
            AllowKeepAllOutputSettings = true;
        }

        public override string ID
        {
            get { return "convertaudio"; }
        }

        public override void CleanUp()
        {
            base.CleanUp();
            
            Codec = null;
            // The field is nulled after disposal so a repeated CleanUp or a later
            // SetSelectedFolder does not dispose the same object twice.
            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();
            m_selectedFolder = null;
        }

        public override bool CanLeavePage(bool nextPage, Common.IWizardPage page)
        {
            return base.CanLeavePage(nextPage, page);
        }

        public override IWorker CreateWorker()
        {
            return new ConvertAudioWorker(this);
        }

        public ICodec Codec
        {
            get;
            set;
        }

        public string OutputFormat
        {
            get 
            {
                // Each read recombines the current CustomSubfolder and OutputFileFormat, so later
                // edits to either are always reflected.
                return Utils.CombineSubFolderAndFileFormatToSubPath(CustomSubfolder, OutputFileFormat);
            }
        }

        public string OutputFileFormat
        {
            get;
            set;
        }

        public string CustomSubfolder
        {
            get;
            set;
        }

        public bool CreateSubfolder
        {
            get;
            set;
        }

 
        public Peru.Uri SelectedFolder
        {
            get 
            {
                return m_selectedFolder;
            }
        }

        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();
            // This always reports success. The result of parsing the string is stored as given,
            // without any check.
            m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
            return true;
        }

        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.classes.convertaudioproject.TracklistDescription", "Please add files which will be converted."); }
        }

        public override void Load(string baseID)
        {
            // baseID must contain the %SETTING% placeholder. It is replaced by each setting's name
            // to form a separate key, and a missing key falls back to the default passed here.
            OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");
            string selectFolder = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            SetSelectedFolder(selectFolder);
            CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
        }

        public override void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), OutputFileFormat);
            // A null or empty folder is stored as an empty string. Load then reads that back and
            // passes it to SetSelectedFolder.
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            else
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            // CustomSubfolder, DeleteOriginalFiles and Codec are not saved here, so they keep only
            // their in-memory values.
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), CreateSubfolder);
        }

        public OutputPagesChangeOptions OutputPageSelection
        {
            get;
            set;
        }

        public bool AllowKeepAllOutputSettings
        {
            get; 
            protected set;
        }

        /// <summary>
        /// Gets or sets if the original files shall be deleted after conversion
        /// </summary>
        public bool DeleteOriginalFiles
        {
            get;
            set;
        }

        public bool HasExtendedSettings
        {
            get { return true; }
        }

        public void ShowExtendedSettingsDialog()
        {
            var dlg = new ConvertFilesExtendedSettingsDialog(AppInfo.MainWindow, this);
            if (dlg != null)
            {
                // The dialog's result is ignored, and nothing is copied back into the project
                // after it closes.
                dlg.HandleShowModal();
            }
            dlg = null;
        }
    }
}
