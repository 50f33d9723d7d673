using System.Linq;
using System.Collections.ObjectModel;
using Adav2.Interop;
using Adav2.Interop.Types;
using MusicStudio.Interfaces;
using System.Windows;
using MusicStudio.Dialogs;

namespace MusicStudio.Classes.Projects
{
    /// <summary>
    /// Common used base class for burn projects
    /// </summary>
    public abstract class BurnProjectBase : MusicTracksProject, ISelectedTargetDrive, IExtendedProjectSettings
    {
        /// <summary>
        /// Owns the AdavDrive objects; CleanUp disposes them before clearing the list.
        /// </summary>
        private ObservableCollection<AdavDrive> m_driveList;
        private ADAV.DriveChangedCallback _driveChangedCallback;
        // -1 => None, 0 => TAO, 1 => DAO
        private WriteModes writeMode = (WriteModes)(-1);

        /// <summary>
        /// Stores if the drives where the tracks resides on shall be used for burning
        /// </summary>
        protected bool m_bExcludeDrivesOfSourceTracks = true;

        /// <summary>
        /// Ctor
        /// </summary>
        public BurnProjectBase()
        {
            m_driveList = new ObservableCollection<AdavDrive>();
            Erase = false;
            // -1 means no write mode chosen; the setter also clears trackPause.
            ProjectWriteMode = (WriteModes)(- 1);
        }

        /// <summary>
        /// Dtor
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();

            // Setting null unregisters the callback through ADAV before the drives are disposed.
            DriveChangedCallback = null;
            SelectedTargetDrive = null;
            Erase = false;
            
            // Each drive is disposed before the list is emptied so no drive is left undisposed.
            foreach (var drive in m_driveList)
            {
                drive.Dispose();
            }
            
            m_driveList.Clear();
        }

        /// <summary>
        /// Gets or sets the currently selected drive to write.
        /// </summary>
        /// <value>The selected target drive.</value>
        public AdavDrive SelectedTargetDrive { get; set; }

        public virtual long DesiredSize
        {
            // Base projects impose no size limit; subclasses override with their estimate.
            get { return long.MaxValue; }
        }

        public bool Erase { get; set; }

        public virtual string DiscTitle { get; set; }

        /// <summary>
        /// Gets or sets delegate for a drive changed action
        /// </summary>
        /// <remarks>
        /// If drive list changes also any other UIElements which uses the list has to be refreshed!
        /// </remarks>
        public ADAV.DriveChangedCallback DriveChangedCallback
        {
            get
            {
                return _driveChangedCallback; 
            }
            
            set
            {
                // The field only changes if ADAV accepted the callback, so a failed registration
                // keeps the old one.
                if (_driveChangedCallback != value)
                {
                    if (ADAV.SetDriveChangedCallback(value) == true)
                        _driveChangedCallback = value;
                }
            }
        }

        /// <summary>
        /// Gets the collection of all available drives.
        /// </summary>
        /// <value>The drives.</value>
        public ObservableCollection<AdavDrive> Drives
        {
            get
            {
                return m_driveList;
            }
        }

        /// <summary>
        /// Gets if the source drives from file tracklist shall be excluded
        /// </summary>
        public bool ExcludeDrivesOfSourceTracks
        {
            get { return m_bExcludeDrivesOfSourceTracks; }
        }

        /// <summary>
        /// Gets the project write mode.
        /// </summary>
        /// <value>The project write mode.</value>
        public WriteModes ProjectWriteMode
        {
            get { return writeMode; }
            protected set
            {
                writeMode = value;
                // Only DAO writes the track pauses; TAO and the unset value -1 turn them off.
                if (writeMode == WriteModes.DAO)
                {
                    trackPause = true;
                }
                else
                { 
                    trackPause = false;
                }
            }
        }

        /// <summary>
        /// Any drive with a disc suits reading; for writing the disc must be writable and blank, or
        /// erasable.
        /// </summary>
        public virtual bool IsDriveOk(object driveToCheck, Types.DriveType driveMode)
        {
            AdavDrive chkDrive = driveToCheck as AdavDrive;
            if (chkDrive == null || !chkDrive.HasDisc)
                return false;
            if (driveMode == Types.DriveType.WRITE)
            {
                if (chkDrive.Disc == null)
                    return false;
                // Check if the disc is writable or the disc is erasable - that means the disc is not only readable
                if ( ( ( chkDrive.Disc.IsWritable == false) && ( chkDrive.Disc.IsErasable == false ) ) ||
                    (( chkDrive.Disc.IsWritable == true ) && ( chkDrive.Disc.IsEmpty == false && chkDrive.Disc.IsErasable == false )) )
                {
                        return false;
                }
            }
            return true;
        }

        public bool HasExtendedSettings
        {
            get { return true; }
        }

        public virtual void ShowExtendedSettingsDialog()
        {
            var dlg = new BurnBaseExtendedSettingsDialog(AppInfo.MainWindow, this);

            if (dlg.HandleShowModal())
            {
                ProjectWriteMode = dlg.ProjectWriteMode;
            }
        }
    }
}
