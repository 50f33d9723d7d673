/*
 * Builds a playlist from a list of tracks that the user can reorder, and the worker is created
 * from this project. Load and Store persist the file name pattern, the output folder and the
 * subfolder flag. Each key is built by replacing the %SETTING% placeholder in baseID. The playlist
 * file name, its extension and the custom subfolder are not persisted and keep their in-memory
 * values.
 */
namespace MusicStudio.Classes.Projects
{
    using Ash_Lang2.Interop;
    using Common;
    using MusicStudio.Classes;
    using MusicStudio.Classes.Worker;
    using MusicStudio.Interfaces;
    using System;
    using System.Windows;

    public class PlaylistGeneratorProject : MusicTracksProject, ISelectedFilename, ISelectedPlaylistExtension
    {
        private Peru.Uri m_selectedFolder;

        public PlaylistGeneratorProject()
        {
            // Starting values that Load overwrites, except CustomSubfolder, which Load does not
            // touch.
            this.OutputFileFormat = "%FILENAME%";
            this.CustomSubfolder = "";
            this.CreateSubfolder = false;
            // Unlike the other track projects in this folder, reordering is enabled, because the
            // order of the list is the order of the playlist.
            this.canReorderTracks = true;
        }

        public override void Load(string baseID)
        {
            // With nothing stored, the pattern falls back to %FILENAME%, which matches the
            // constructor's value.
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
        /// Set elsewhere and read by the worker; neither Load nor Store touches it.
        /// </summary>
        public string Filename { get; set; }

        public IExtension PlaylistExtension { get; set; }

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
            // Disposes the previous Uri before storing the new one. The call always returns true.
            if (this.m_selectedFolder != null)
            {
                this.m_selectedFolder.Dispose();
            }
            this.m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
            return true;
        }

        public override IWorker CreateWorker()
        {
            return new PlaylistGeneratorWorker(this);
        }

        public override string ID
        {
            get
            {
                return "playlistgenerator";
            }
        }

        public override object TracklistDescription
        {
            get
            {
                return Lang._("MusicStudio.classes.playlistgeneratorproject.TracklistDescription", "Please add files which will be added to the playlist.");
            }
        }
    }
}
