// Stand-in for the maker's drive and burning engine (Adav2): the engine entry point. With the
// environment setting MUSICSTUDIO_DRIVE_DIR naming a folder there is one virtual drive whose
// disc is that folder; without it there are no drives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

[assembly: InternalsVisibleTo("MusicStudio.Interop")]

namespace Adav2.Interop
{
    /// <summary>
    /// The engine: drive list, drive change notification and the log of the last operation.
    /// </summary>
    public static class ADAV
    {
        #region Types
        /// <summary>
        /// What happened to a drive.
        /// </summary>
        public enum DriveChangeStatus
        {
            LOADING,
            LOADED
        }

        /// <summary>
        /// Called with the drive handle (for <see cref="Drive(IntPtr)"/>) when its disc changed.
        /// </summary>
        public delegate void DriveChangedCallback(IntPtr drive, DriveChangeStatus status);
        #endregion

        #region Members
        private static readonly List<DriveState> m_drives = new List<DriveState>();
        private static readonly StringBuilder m_log = new StringBuilder();
        private static DriveChangedCallback m_driveChangedCallback;
        #endregion

        #region Properties
        public static bool IsInitialized { get; private set; }

        public static int DriveCount
        {
            get { lock (m_drives) { return m_drives.Count; } }
        }

        /// <summary>
        /// Log of the last operation.
        /// </summary>
        public static string LogText
        {
            get { lock (m_log) { return m_log.ToString(); } }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts the engine; the handle comes from the program's audio engine and is not used.
        /// </summary>
        public static void Init(IntPtr engine)
        {
            IsInitialized = true;
        }

        public static void Deinit()
        {
            SetDriveChangedCallback(null);
            lock (m_drives)
            {
                m_drives.Clear();
            }
            IsInitialized = false;
        }

        /// <summary>
        /// Reads the drive list again from MUSICSTUDIO_DRIVE_DIR.
        /// </summary>
        public static void UpdateDrives()
        {
            string folder = Environment.GetEnvironmentVariable("MUSICSTUDIO_DRIVE_DIR");
            BeginLog("Update drives: " + (string.IsNullOrEmpty(folder) ? "none" : folder));
            lock (m_drives)
            {
                if (string.IsNullOrEmpty(folder) || m_drives.Count == 0 || m_drives[0].Folder != Path.GetFullPath(folder))
                {
                    m_drives.ForEach(d => d.Watch(false));
                    m_drives.Clear();
                }
                if (!string.IsNullOrEmpty(folder) && m_drives.Count == 0)
                {
                    m_drives.Add(new DriveState(new IntPtr(1), Path.GetFullPath(folder)));
                }
            }
            SetDriveChangedCallback(m_driveChangedCallback);
        }

        public static Drive GetDrive(int index)
        {
            lock (m_drives)
            {
                return new Drive(m_drives[index].Handle);
            }
        }

        /// <summary>
        /// Sets (or with null removes) the callback for disc changes. A virtual disc changes when
        /// files in its folder change.
        /// </summary>
        public static bool SetDriveChangedCallback(DriveChangedCallback callback)
        {
            m_driveChangedCallback = callback;
            lock (m_drives)
            {
                foreach (DriveState state in m_drives)
                {
                    state.Watch(callback != null);
                }
            }
            return true;
        }
        #endregion

        #region Internal
        internal static DriveState FindDrive(IntPtr handle)
        {
            lock (m_drives)
            {
                return m_drives.Find(d => d.Handle == handle);
            }
        }

        internal static void FireDriveChanged(DriveState state)
        {
            DriveChangedCallback callback = m_driveChangedCallback;
            if (callback != null)
            {
                callback(state.Handle, DriveChangeStatus.LOADED);
            }
        }

        internal static void BeginLog(string line)
        {
            lock (m_log)
            {
                m_log.Clear();
            }
            Log(line);
        }

        internal static void Log(string line)
        {
            lock (m_log)
            {
                m_log.AppendLine(line);
            }
        }
        #endregion
    }

    /// <summary>
    /// State of one virtual drive, shared by all <see cref="Drive"/> objects of its handle.
    /// </summary>
    internal class DriveState
    {
        #region Members
        private FileSystemWatcher m_watcher;
        private Timer m_timer;
        private Disc m_disc;
        #endregion

        public DriveState(IntPtr handle, string folder)
        {
            Handle = handle;
            Folder = folder;
            m_timer = new Timer(OnSettled);
        }

        #region Properties
        public IntPtr Handle { get; private set; }
        public string Folder { get; private set; }
        public bool TrayOpen { get; set; }
        public bool Locked { get; set; }

        /// <summary>
        /// True while a write or erase runs; changes are reported when it ends.
        /// </summary>
        public bool Busy { get; private set; }

        public bool HasDisc
        {
            get { return !TrayOpen && Directory.Exists(Folder); }
        }

        /// <summary>
        /// The disc as last read; read again after <see cref="Invalidate"/>.
        /// </summary>
        public Disc Disc
        {
            get
            {
                lock (this)
                {
                    if (m_disc == null && HasDisc)
                    {
                        m_disc = Disc.Read(this);
                    }
                    return HasDisc ? m_disc : null;
                }
            }
        }
        #endregion

        #region Methods
        public void Invalidate()
        {
            lock (this)
            {
                m_disc = null;
            }
        }

        public void SetBusy(bool busy)
        {
            Busy = busy;
            Invalidate();
            if (!busy)
            {
                m_timer.Change(1000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Starts or stops watching the folder for changes.
        /// </summary>
        public void Watch(bool on)
        {
            if (m_watcher != null)
            {
                m_watcher.Dispose();
                m_watcher = null;
            }
            if (on && Directory.Exists(Folder))
            {
                m_watcher = new FileSystemWatcher(Folder);
                m_watcher.IncludeSubdirectories = true;
                m_watcher.Changed += OnFolderChanged;
                m_watcher.Created += OnFolderChanged;
                m_watcher.Deleted += OnFolderChanged;
                m_watcher.Renamed += OnFolderChanged;
                m_watcher.EnableRaisingEvents = true;
            }
        }

        private void OnFolderChanged(object sender, FileSystemEventArgs e)
        {
            // Reports once the folder has been quiet for a second.
            m_timer.Change(1000, Timeout.Infinite);
        }

        private void OnSettled(object o)
        {
            if (!Busy)
            {
                Invalidate();
                ADAV.FireDriveChanged(this);
            }
        }
        #endregion
    }
}
