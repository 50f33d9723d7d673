// Stand-in for the maker's drive and burning engine (Adav2): projects, and the writer and eraser
// that burn a project into / empty the folder of a virtual disc.
using System;
using System.IO;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// Something to write on a disc. Subclasses write their content into the disc folder.
    /// </summary>
    public abstract class ProjectBase : IDisposable
    {
        protected ProjectBase()
        {
            WriteMode = (WriteModes)(-1);
        }

        #region Properties
        internal Disc DestDisc { get; private set; }

        /// <summary>
        /// Write speed; 0 = automatic.
        /// </summary>
        internal double WriteSpeed { get; private set; }

        internal DriveSpeedUnits WriteSpeedUnit { get; private set; }

        /// <summary>
        /// Write mode; -1 = default.
        /// </summary>
        public WriteModes WriteMode { get; set; }
        #endregion

        #region Methods
        public void SetDestDisc(Disc disc)
        {
            DestDisc = disc;
        }

        public void SetWriteSpeed(double speed, DriveSpeedUnits unit)
        {
            WriteSpeed = speed;
            WriteSpeedUnit = unit;
        }

        /// <summary>
        /// Writes the project into the disc folder, reporting progress 0..1. Returns false when
        /// progress returned false (the user aborted).
        /// </summary>
        protected internal abstract bool WriteToFolder(string folder, Func<double, bool> progress);

        public virtual void Dispose()
        {
        }
        #endregion
    }

    /// <summary>
    /// Erasing a disc.
    /// </summary>
    public class EraseProject : ProjectBase
    {
        protected internal override bool WriteToFolder(string folder, Func<double, bool> progress)
        {
            string[] entries = Directory.GetFileSystemEntries(folder);
            for (int i = 0; i < entries.Length; i++)
            {
                if (!progress((double)i / entries.Length))
                {
                    return false;
                }
                if (Directory.Exists(entries[i]))
                {
                    Directory.Delete(entries[i], true);
                }
                else
                {
                    File.Delete(entries[i]);
                }
            }
            return progress(1.0);
        }
    }

    /// <summary>
    /// Common part of <see cref="DiscWriter"/> and <see cref="DiscEraser"/>: runs the project on
    /// its disc and reports progress.
    /// </summary>
    public abstract class DiscJob
    {
        #region Members
        private readonly ProjectBase m_project;
        #endregion

        protected DiscJob(ProjectBase project)
        {
            m_project = project;
        }

        /// <summary>
        /// Progress of the job; a handler returning false aborts it.
        /// </summary>
        public event ProgressCallbackHandler ProgressCallback;

        /// <summary>
        /// Runs the project (a write needs a blank disc); errors become <see cref="ADAVException"/>
        /// with failCode.
        /// </summary>
        protected void Run(string title, bool bWrite, Results failCode)
        {
            Disc disc = m_project.DestDisc;
            ADAV.BeginLog(title + string.Format(": Disk At Once:{0} Speed:{1}", m_project.WriteMode == WriteModes.DAO ? 1 : 0, m_project.WriteSpeed == 0 ? "auto" : m_project.WriteSpeed + " " + m_project.WriteSpeedUnit));
            if (disc == null || !disc.State.HasDisc)
            {
                throw new ADAVException(Results.NO_DISC_IN_DRIVE);
            }
            if (bWrite && !disc.IsWritable)
            {
                throw new ADAVException(Results.DISC_NOT_WRITABLE);
            }
            bool bDone;
            disc.State.SetBusy(true);
            try
            {
                bDone = (!bWrite || Report(Actions.PREPARE_BUFFERING, 0.0))
                    && m_project.WriteToFolder(disc.State.Folder, p => Report(Actions.WRITING_PROJECT, p));
            }
            catch (ADAVException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ADAVException(failCode, ex);
            }
            finally
            {
                disc.State.SetBusy(false);
            }
            if (!bDone)
            {
                throw new ADAVException(Results.BURN_ABORTED);
            }
            ADAV.Log(title + ": done");
        }

        private bool Report(Actions action, double progress)
        {
            ProgressCallbackHandler handler = ProgressCallback;
            return handler == null || handler(action, progress);
        }
    }

    /// <summary>
    /// Writes a project onto a blank disc.
    /// </summary>
    public class DiscWriter : DiscJob
    {
        public DiscWriter(ProjectBase project)
            : base(project)
        {
        }

        /// <summary>
        /// Finalize the disc after writing (a virtual disc is always closed).
        /// </summary>
        public bool FinalizePolicy { get; set; }

        public void Write()
        {
            Run("Write", true, Results.PROJECT_NOT_WRITTEN);
        }
    }

    /// <summary>
    /// Erases a disc.
    /// </summary>
    public class DiscEraser : DiscJob
    {
        #region Members
        private readonly EraseProject m_project;
        #endregion

        public DiscEraser(EraseProject project)
            : base(project)
        {
            m_project = project;
        }

        /// <summary>
        /// Eject the disc after erasing.
        /// </summary>
        public bool OpenTray { get; set; }

        public void Erase()
        {
            Run("Erase", false, Results.DEVICE);
            if (OpenTray)
            {
                m_project.DestDisc.State.TrayOpen = true;
            }
        }
    }
}
