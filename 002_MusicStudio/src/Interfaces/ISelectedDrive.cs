using System;
using MusicStudio.Classes;
using System.Collections.ObjectModel;
using Adav2.Interop;

namespace MusicStudio.Interfaces
{
    /// <summary>
    /// Interface for projects that use compact disc drives. Two different drives can be chosen for reading and writing as it is needed 
    /// to burn audio or different audio formats to compact discs.
    /// </summary>
    public interface ISelectedDrive
    {
        /// <summary>
        /// Called when drives are added or removed.
        /// </summary>
        ADAV.DriveChangedCallback DriveChangedCallback { get; set; }

        ObservableCollection<AdavDrive> Drives { get; }

        /// <summary>
        /// Checks whether a drive can be used in the given read or write mode.
        /// </summary>
        bool IsDriveOk(Object driveToCheck, Types.DriveType driveMode);
    }
}
