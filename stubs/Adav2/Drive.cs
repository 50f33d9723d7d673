// Stand-in for the maker's drive and burning engine (Adav2): a virtual drive whose disc is the
// folder named by MUSICSTUDIO_DRIVE_DIR.
using System;
using System.Collections.ObjectModel;
using System.IO;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// A drive. Objects of the same handle share the drive's state (tray, lock, disc).
    /// </summary>
    public class Drive : IDisposable
    {
        #region Members
        private DriveState m_state;
        #endregion

        #region Constructor
        /// <summary>
        /// Opens the drive of a handle reported by the engine.
        /// </summary>
        public Drive(IntPtr handle)
        {
            m_state = ADAV.FindDrive(handle);
        }

        public Drive Clone()
        {
            return new Drive(m_state.Handle);
        }

        public void Dispose()
        {
            m_state = null;
        }

        public override string ToString()
        {
            return Name + " (" + Path + ")";
        }
        #endregion

        #region Properties
        /// <summary>
        /// The disc folder, ending with a separator.
        /// </summary>
        public string Path
        {
            get { return System.IO.Path.TrimEndingDirectorySeparator(m_state.Folder) + System.IO.Path.DirectorySeparatorChar; }
        }

        public string Name
        {
            get { return "Virtual CD-RW drive"; }
        }

        /// <summary>
        /// The file URI of the disc folder.
        /// </summary>
        public Peru.Uri URI
        {
            get { return Peru.Pathes.NativePathToUri(Path); }
        }

        public bool HasDisc
        {
            get { return m_state.HasDisc; }
        }

        public Disc Disc
        {
            get { return m_state.Disc; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Closes the tray and reads the disc again.
        /// </summary>
        public void Reload()
        {
            m_state.TrayOpen = false;
            m_state.Invalidate();
        }

        public void Lock()
        {
            m_state.Locked = true;
        }

        public void Unlock()
        {
            m_state.Locked = false;
        }

        /// <summary>
        /// Ejects the disc; it is back after the next <see cref="Reload"/>.
        /// </summary>
        public void Open()
        {
            if (m_state.Locked)
            {
                ADAV.BeginLog("Open tray: medium removal prevented");
                throw new ADAVException(Results.NOT_PREPARED);
            }
            m_state.TrayOpen = true;
        }

        public ReadOnlyCollection<double> GetReadSpeeds(MediumType type, DriveSpeedUnits unit)
        {
            return Utils.Speeds(unit, 8, 16, 24, 32, 40);
        }
        #endregion
    }
}
