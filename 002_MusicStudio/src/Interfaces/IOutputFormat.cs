/*
 * Contract for output settings: format, file name pattern, optional subfolder and target folder,
 * persisted under a base ID.
 */
using System;

namespace MusicStudio.Interfaces
{
    public interface IOutputFormat
    {
        string OutputFormat { get; }
        string OutputFileFormat { get; set; }
        string CustomSubfolder { get; set; }
        bool CreateSubfolder { get; set; }
        

        Peru.Uri SelectedFolder { get; }
        
        /// <summary>
        /// Accepts either a folder path or a URI and returns a bool, since the folder is only
        /// exposed read-only through SelectedFolder.
        /// </summary>
        bool SetSelectedFolder(string newFolderPathOrUri);

        void Load(string baseID);

        void Store(string baseID);
    }
}
