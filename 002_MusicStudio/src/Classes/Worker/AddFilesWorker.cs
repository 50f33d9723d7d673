/*
 * Holds a root location string and three lists of file entries, split into failed, refused and
 * added, on a background worker that allows cancellation.
 */
using System.Collections.Generic;
using System.Windows;
using Common;
using Playlist.Interop;
using MusicStudio.Dialogs; 
using MusicStudio.Interop.Classes;
using Ash_Lang2.Interop;
using Peru;
using MusicStudio.Classes;
using MusicStudio.Pages;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Common.Logging;
using MusicStudio.Interop;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Worker
{
  public class AddFilesWorker : AshBackgroundWorker
  {
    public AddFilesWorker()
    {
      // Enabled so that a running add can be asked to stop.
      this.WorkerSupportsCancellation = true;
    }

    public string RootURI { get; set; }

    /// <summary>
    /// Each list starts empty rather than null, so callers can add entries without checking first;
    /// the setters can replace a list, including with null.
    /// </summary>
    private List<string> failedFiles = new List<string>();
    public List<string> FailedFiles { get { return failedFiles; } set { failedFiles = value; } }

    private List<string> refusedFiles = new List<string>();
    public List<string> RefusedFiles { get { return refusedFiles; } set { refusedFiles = value; } }

    private List<string> addedFiles = new List<string>();
    public List<string> AddedFiles { get { return addedFiles; } set { addedFiles = value; } }
  }
}
