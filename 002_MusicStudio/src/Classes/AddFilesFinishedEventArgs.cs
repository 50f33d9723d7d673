using System;
using System.Collections.Generic;
using MusicStudio.Classes.Worker;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Arguments for the '<see cref="AddFilesFinished"/>' event.
    /// </summary>
    public class AddFilesFinishedEventArgs : EventArgs
    {
        #region Members

        // The internal lists
        private List<string> aAddedFiles;
        private List<string> aFailedFiles;
        private List<string> aRefusedFiles;

        #endregion

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AddFilesFinishedEventArgs(AddFilesWorker worker)
        {
            // With a null worker all three lists stay null, so the properties return null rather
            // than empty lists.
            if (worker == null)
            {
                return;
            }

            // The lists are copies, so handlers see a snapshot that does not change if the
            // worker's lists change later.
            aAddedFiles   = new List<string>();
            aFailedFiles  = new List<string>();
            aRefusedFiles = new List<string>();

            aAddedFiles.AddRange(worker.AddedFiles);
            aFailedFiles.AddRange(worker.FailedFiles);
            aRefusedFiles.AddRange(worker.RefusedFiles);
        }

        #region Public Methods

        /// <summary>
        ///  Destructor
        /// </summary>
        ~AddFilesFinishedEventArgs()
        {
            // The finalizer only drops references; it frees nothing beyond what the GC already
            // reclaims.
            aAddedFiles   = null;
            aFailedFiles  = null;
            aRefusedFiles = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the list of all files, which have been added to a project successfully.
        /// </summary>
        public List<string> AddedFiles
        {
            get
            {
                return aAddedFiles;
            }
        }

        /// <summary>
        /// Gets the list of all files, which have been tried to add to a project but failed without any UI notification.
        /// </summary>
        public List<string> FailedFiles
        {
            get
            {
                return aFailedFiles;
            }
        }

        /// <summary>
        /// Gets the list of all files, which have been refused to add to a project by the arguments set on the worker instance.
        /// </summary>
        public List<string> RefusedFiles
        {
            get
            {
                return aRefusedFiles;
            }
        }

        #endregion
    }
}
