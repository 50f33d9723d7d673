/*
 * Contract for an output file name and target folder, with settings persisted under a base ID.
 */
using System;

namespace MusicStudio.Interfaces
{
    public interface ISelectedFilename
    {
        string Filename { get; set; }
        
        Peru.Uri SelectedFolder { get; }

        /// <summary>
        /// Takes either a folder path or a URI and returns a bool result.
        /// </summary>
        bool SetSelectedFolder(string newFolderPathOrUri);

        void Load(string baseID);

        void Store(string baseID);
    }
}
