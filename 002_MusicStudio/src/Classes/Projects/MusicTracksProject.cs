/*
 * Base class for project types that hold a list of music tracks. Files are added on a background
 * worker: each one is checked for duplicates, opened as an audio source, has its tags read, and is
 * then offered to TrackLoaded subscribers, whose answer decides whether it counts as added.
 * Running totals of duration and estimated output size are kept up to date from the track
 * collection's change events. Main-window closing is blocked while files are being added. Dispose
 * or the finalizer unhooks the window event, cancels workers and clears the lists, and only the
 * first call does this work.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Common.Logging.Classes;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using Peru;
using Common;
using MusicStudio.Interop.Classes;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Security.Cryptography;
using LangID2.Interop;
using Uri = Peru.Uri;
using PeruSystem = Peru.System;

namespace MusicStudio.Classes.Projects
{
	public abstract class MusicTracksProject : BaseBindingItem, IProject, IMusicTracks, IDisposable
	{
		private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		
		/// <summary>
        /// Flag: Has Dispose already been called?
        /// </summary>
        bool m_bIsDisposed = false;

        /// <summary>
        /// Set only when a window close is allowed, and makes the add-files completion skip raising
        /// AddFilesFinished.
        /// </summary>
        private bool shutDown = false;

        protected ObservableCollection<MusicTrack> tracks;

        /// <summary>
        /// Non-null exactly while an add run is active; IsAddingFiles, and through it the
        /// window-closing check, reads this.
        /// </summary>
        private AddFilesWorker addFilesWorker = null;
        /// <summary>
        /// Workers are removed by their completion handler; CleanUp waits until this list is empty.
        /// </summary>
        private List<TrackConverterWorker> convertWorkerList;

        protected bool editFileTags = false;
        /// <summary>
        /// Sum of track lengths, plus 2 per track when trackPause is set, kept in the same units as
        /// MusicTrack.Length.
        /// </summary>
        protected int completeDuration = 0;
        /// <summary>
        /// What this sums depends on estimateType: codec-based estimates in CODEC mode, source file
        /// sizes in FILE mode.
        /// </summary>
        private long estimatedFileSize = 0;
        protected bool canReorderTracks = false;
        protected bool trackPause = false;
        protected bool canChangeTrackList = true;
        protected bool doAddAllFiles = false;

        /// <summary>
        /// Tracks still being tested, so that a second request for the same URI is refused while
        /// the first one is loading.
        /// </summary>
        protected List<MusicTrack> _pendingTracksToAdd;
        protected object trackListLock = new Object();

        public event EventHandler<AddFilesFinishedEventArgs> AddFilesFinished;
        public event Types.TrackLoaded TrackLoaded;

        public MusicTracksProject()
            : base()
		{
			// Subscribing here requires AppInfo.MainWindow to exist whenever a project is
			// constructed; DisposeInstance unsubscribes with the same delegate.
			_mainWindowClosingCallback = new System.ComponentModel.CancelEventHandler(MainWindow_MainWindowClosing);
			AppInfo.MainWindow.MainWindowClosing += _mainWindowClosingCallback;
			tracks = new ObservableCollection<MusicTrack>();
			tracks.CollectionChanged += tracks_CollectionChanged;
			convertWorkerList = new List<TrackConverterWorker>();
            _pendingTracksToAdd = new List<MusicTrack>();
			CloseAppWithoutMessage = true;
		}

        ~MusicTracksProject()
        {
            // Runs the same teardown as Dispose; the disposed flag turns any later call into a
            // no-op.
            Dispose();
        }

        private System.ComponentModel.CancelEventHandler _mainWindowClosingCallback;
        protected MusicStudio.Interfaces.EstimateType estimateType;

        public MusicStudio.Interfaces.EstimateType EstimateType
        {
            get { return estimateType; }
        }

		/// <summary>
		/// Blocks closing while files are being added. shutDown is set only when the close goes
		/// ahead, so a worker that finishes later raises no finished event.
		/// </summary>
		private void MainWindow_MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e) 
        {
			if(IsAddingFiles)
				e.Cancel = true;
			else
			{
				e.Cancel = false;
				shutDown = true;
			}
		}

        /// <summary>
        /// Rebuilds the total from scratch. Tracks only get estimates when the project implements
        /// ISelectedCodec and has a codec; otherwise the total stays 0.
        /// </summary>
        public void updateEstimatedSize() 
        {
            estimatedFileSize = 0;
            foreach (var item in Tracks)
            {
                if (this is ISelectedCodec)
                {
                    ICodec codec = (this as ISelectedCodec).Codec;
                    if (codec != null)
                    {
                        item.EstimatedFileSize = calcEstimatedFileSize(item,codec);
                        estimatedFileSize += item.EstimatedFileSize;
                    }
                }
            }
            if (estimateType == MusicStudio.Interfaces.EstimateType.CODEC)
                OnPropertyChanged("EstimatedFileSize");
        }

        /// <summary>
        /// Builds a temporary file with the codec's first extension, describes the codec's format
        /// on it with kbit rates scaled to bit/s (192 becomes 192000), and asks for the size at the
        /// track's length. Any exception, including a null codec, falls back to the source file
        /// size. The temporary file and native objects are released in finally.
        /// </summary>
        private static long calcEstimatedFileSize(MusicTrack track,ICodec codec)
        {
            long est = 0;

            String exten = null;

            Uri tmpURI = null;
            AudioFormat sdaudioformat = null;
            try
            {
                exten = codec.FileExtension[0];
                tmpURI = PeruSystem.CreateTempFile("ms", exten);
                sdaudioformat = new AudioFormat(tmpURI, codec.SampleRate, codec.Channels, codec.BytesPerSample, codec.AudioQuality, codec.KBitRateNominal * 1000, codec.KBitRateMin * 1000, codec.KBitRateMax * 1000);
                est = (sdaudioformat.getEstimatedFileSize(track.Length));
            }
            catch (Exception ex)
            {
                log.Warning("tracks_CollectionChanged - Exception (" + ex.GetType().ToString() + "): " + ex.Message);
                est = track.FileSize;
            }
            finally
            {
                if (sdaudioformat != null)
                    sdaudioformat.Dispose();
                sdaudioformat = null;
                if (tmpURI != null)
                {
                    if (PeruSystem.FileExists(tmpURI))
                        PeruSystem.DeleteFile(tmpURI);
                    tmpURI.Dispose();
                }
                tmpURI = null;
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return est;
        }

		/// <summary>
		/// Updates the totals incrementally. Replace passes through both branches, adding the new
		/// items and subtracting the old ones. Example with trackPause on: adding lengths 180 and
		/// 240 gives 424, and removing the 180 track gives 242. Reset zeroes both totals, because
		/// ObservableCollection.Clear raises Reset without listing the removed items.
		/// </summary>
		protected virtual void tracks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add
				|| e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				foreach (MusicTrack track in e.NewItems)
				{
                    completeDuration += track.Length;
					if (trackPause)
					{
						completeDuration += 2;
					}
                    // The estimate is stored on the track so that the same value is subtracted
                    // when the track is removed, even if the codec has changed since.
                    if (estimateType == MusicStudio.Interfaces.EstimateType.CODEC && this is ISelectedCodec)
                    {
                        ICodec codec = (this as ISelectedCodec).Codec;

                        track.EstimatedFileSize = calcEstimatedFileSize(track, codec);

                        estimatedFileSize += track.EstimatedFileSize;
                    }
                    else 
                        if (estimateType == MusicStudio.Interfaces.EstimateType.FILE)
                         estimatedFileSize += track.FileSize;
                }
			}
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove
				|| e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				foreach (MusicTrack track in e.OldItems)
				{
					completeDuration -= track.Length;
					if (trackPause)
					{
						completeDuration -= 2;
					}
					// Clamped because the subtraction can go below zero when trackPause changes
					// between adding and removing tracks.
					if (completeDuration < 0)
					{
						completeDuration = 0;
					}
                    if (estimateType == MusicStudio.Interfaces.EstimateType.CODEC)
                    {
                        estimatedFileSize -= track.EstimatedFileSize;
                        if (estimatedFileSize < 0)
                            estimatedFileSize = 0;
					}
                    else 
                        if (estimateType == MusicStudio.Interfaces.EstimateType.FILE)
                    {
                        estimatedFileSize -= track.FileSize;
                        if (estimatedFileSize < 0)
                            estimatedFileSize = 0;
                    }

				}
			}
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
			{
				estimatedFileSize = 0;
				completeDuration = 0;
			}
            OnPropertyChanged("CompleteDuration");
            if (estimateType == MusicStudio.Interfaces.EstimateType.CODEC || estimateType == MusicStudio.Interfaces.EstimateType.FILE)
                OnPropertyChanged("EstimatedFileSize");
		}

        public bool IsPreConverting
        {
            get { return (convertWorkerList.Count > 0); }
        }

        public bool IsAddingFiles
        {
            get { return (addFilesWorker != null); }
        }

        public virtual bool CanReorderTracks
        {
            get { return canReorderTracks; }
        }

        public virtual Style TrackListViewItemStyle { get; set;  }

        public abstract object TracklistDescription { get; }
        public abstract string ID { get; }

        public abstract IWorker CreateWorker();

        /// <summary>
        /// Cancelling the add worker only signals it and does not wait. Converters are marked
        /// aborted, and then this polls every 10 ms until their handlers have removed them all. The
        /// lists are cleared through the dispatcher because the track collection is bound to the
        /// UI.
        /// </summary>
        public virtual void CleanUp()
        {
            if (addFilesWorker != null)
            {
                addFilesWorker.CancelAsync();
            }
            if (convertWorkerList.Count > 0)
            {
                foreach (var worker in convertWorkerList)
                {
                    worker.TrackConverter.Aborted = true;
                    worker.CancelAsync();
                }
                while (convertWorkerList.Count > 0)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }

            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                tracks.Clear();
                _pendingTracksToAdd.Clear();
            }));   
        }

        public abstract void Load(string baseID);

        public abstract void Store(string baseID);

        public virtual bool CanLeavePage(bool nextPage, Common.IWizardPage page)
        {
            return true;
        }

        public virtual void OnEnterPage(bool nextPage, Common.IWizardPage page)
        {
        }

        public virtual void OnLeavePage(bool nextPage, Common.IWizardPage page)
        {
        }

        public void AddFiles(string sRootURI, string[] fileUris)
        {
            // The file list and root travel as worker properties and are read back in DoWork on
            // the background thread.
            addFilesWorker = new AddFilesWorker();
            addFilesWorker.WorkerSupportsCancellation = true;
            addFilesWorker.UserData = fileUris;
            addFilesWorker.RootURI = sRootURI;
            addFilesWorker.DoWork += addFilesWorker_DoWork;
            addFilesWorker.RunWorkerCompleted += addFilesWorker_RunWorkerCompleted;
            addFilesWorker.RunWorkerAsync();
        }

        public void CancelAddFilesProgress()
        {
            if (addFilesWorker != null)
                addFilesWorker.CancelAsync();
        }

        public virtual ObservableCollection<MusicTrack> Tracks
        {
            get { return tracks; }
            protected set { tracks = value; }
        }

        /// <summary>
        /// For each URI, a positive result counts as added, a negative one as failed, and zero as
        /// refused (duplicate or declined by a subscriber). Once cancellation is pending the loop
        /// keeps running but only sets e.Cancel, so the remaining files land in no list.
        /// </summary>
        private void addFilesWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var addFilesWorker = sender as AddFilesWorker;
            if (addFilesWorker != null)
            {
                Uri destRootURI = Utils.PeruUriFromString(addFilesWorker.RootURI);

                var fileUris = addFilesWorker.UserData as string[];

                foreach (string sFileUri in fileUris)
                {
                    if (addFilesWorker.CancellationPending)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        Uri fileUri = Utils.PeruUriFromString(sFileUri);
                        int result = addFile(destRootURI, fileUri);
                        fileUri.Dispose();
                        if (result > 0)
                            addFilesWorker.AddedFiles.Add(sFileUri);
                        else if (result < 0)
                            addFilesWorker.FailedFiles.Add(sFileUri);
                        else
                            addFilesWorker.RefusedFiles.Add(sFileUri);
                    }

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                destRootURI.Dispose();
            }
            else
                log.Warning("MusicTracksProject.addFilesWorker_DoWork: worker = null");
        }

		/// <summary>
		/// Raises the finished event unless the app is closing, then releases the worker so that
		/// IsAddingFiles turns false and closing is no longer blocked.
		/// </summary>
		private void addFilesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
            if (!shutDown)
            {
                AddFilesFinishedEventArgs args = new AddFilesFinishedEventArgs(sender as AddFilesWorker);
                OnAddFilesFinished(args);
                args = null;
            }
			if (addFilesWorker != null)
                addFilesWorker.Dispose();
            addFilesWorker = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
		}

        /// <summary>
        /// Returns 1 when accepted, 0 for a duplicate or a track declined by TrackLoaded, and -1
        /// when loading failed. The duplicate check and the entry into the pending list happen
        /// under one lock, so two concurrent requests for the same URI cannot both pass.
        /// </summary>
        private int addFile(Uri root, Uri uri)
        {
            MusicTrack track = new MusicTrack();

            track.SourceURI = uri;
            track.Filename = uri.Filename;
            track.FileSize = PeruSystem.GetFileSize(uri);

            bool bFileExists = false;
            string uri_str = uri.ToString();

            lock (trackListLock)
            {
                foreach (var item in Tracks)
                {
                    if (item.SourceURI != null && item.SourceURI.ToString().Equals(uri_str))
                    {
                        bFileExists = true;
                        break;
                    }
                }
                if (!bFileExists)
                {
                    foreach (var item in _pendingTracksToAdd)
                    {
                        if (item.SourceURI != null && item.SourceURI.ToString().Equals(uri_str))
                        {
                            bFileExists = true;
                            break;
                        }
                    }
                }
                if (!bFileExists)
                {
                    _pendingTracksToAdd.Add(track);
                }
            }

            if (bFileExists)
                return 0;

            // Without a root, MakeRelative runs against the file's own URI.
            Uri root2 = root;
            if (root2 == null)
                root2 = uri;
            Uri parentFolder = Pathes.GetParentFolderUri(uri);
            parentFolder.MakeRelative(root2);
            track.TargetPath = parentFolder.ToString();
            parentFolder.Dispose();

            track.IsPlayable = false;
            bool bCanAdd = false;
            // In this mode a track is accepted even if it cannot be opened; testLoadTrack still
            // fills IsPlayable and Length where it can.
            if (doAddAllFiles)
            {
                log.Info("Add all track - True");
                testLoadTrack(track);
                bCanAdd = true;
            }
            else
            {
                bCanAdd = testLoadTrack(track);
            }
            int result = -1;
            lock (trackListLock)
            {
                if (bCanAdd)
                {
                    track.Dirty = false;
                    if (OnTrackLoaded(track))
                        result = 1;
                    else
                        result = 0;
                }
                // The pending entry is dropped whatever the result, so a later request for this
                // URI is caught only through Tracks.
                _pendingTracksToAdd.Remove(track);
            }
            return result;
        }

        /// <summary>
        /// Succeeds only if the file opens as an audio source and, when the track supports tags,
        /// the tags load as well. Length is the source duration cast to int. A track that fails to
        /// open returns false without its tags being read.
        /// </summary>
        private bool testLoadTrack(MusicTrack track)
        {
            bool bRes = false;
            AudioSource audioSource = null;

            try
            {
                audioSource = new AudioSource(track.SourceURI, 44100, 2, 2, false);
                if (audioSource != null && audioSource.IsOk == true)
                {
                    track.IsPlayable = true;
                    track.Length = (int)audioSource.Duration;
                    bRes = true;
                }
            }
            catch (Exception ex)
            {
                if (audioSource != null)
                    audioSource.Dispose();
                audioSource = null;

                log.Info("AddFile: Could not create audio source");
                log.Exception(ex);
                track.IsPlayable = false;
                bRes = false;
            }
            finally
            {
                if (audioSource != null)
                    audioSource.Dispose();
                audioSource = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            {
                if (track.IsPlayable)
                {
                    if (track.SupportsFileTags)
                    {
                        TrackFileTag fileTag = null;
                        try
                        {
                            fileTag = new TrackFileTag(track, track.SourceURI);
                            fileTag.Load();
                            bRes = true;
                        }
                        catch (Exception ex)
                        {
                            log.Info("AddFile: Could not read file tags");
                            log.Exception(ex);
                            bRes = false;
                        }
                        finally
                        {
                            if (fileTag != null)
                                fileTag.Dispose();
                            fileTag = null; 
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    }
                    else
                        bRes = true;
                }
                return bRes;
            }
        }

        /// <summary>
        /// Without subscribers this returns false, so every loadable file is counted as refused.
        /// </summary>
        protected virtual bool OnTrackLoaded(MusicTrack track)
        {
            if (TrackLoaded != null)
            {
                return TrackLoaded(track);
            }
            return false;
        }

        protected virtual void OnAddFilesFinished(AddFilesFinishedEventArgs args)
        {
            if (args != null && this.AddFilesFinished != null)
            {
                this.AddFilesFinished(this, args);
            }
        }

        private void trackConverterWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When the last converter finishes, the shared temporary data memory manager is
            // cleared.
            convertWorkerList.Remove(sender as TrackConverterWorker);
            if (convertWorkerList.Count < 1)
            {
                MusicStudio.Interop.MusicStudio.ClearTempDataMemoryManager();
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Runs the conversion and writes the tags into the temporary output file. An aborted
        /// converter removes its worker here; the later Remove in the completion handler is then a
        /// no-op.
        /// </summary>
        private void trackConverterWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            TrackConverter converter = (sender as TrackConverterWorker).UserData as TrackConverter;
            
            if (converter != null)
            {
                converter.Execute();
                if (converter.Track.SupportsFileTags)
                {
                    TrackFileTag fileTag = new TrackFileTag(converter.Track, converter.Track.TempSourceURI);
                    fileTag.Store(true);
                    fileTag.Dispose();
                    fileTag = null;
                }

                if (converter.Aborted)
                {
                    convertWorkerList.Remove(sender as TrackConverterWorker);
                    converter = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    return;
                }
            }
            else
                log.Warning("MusicTracksProject.trackConverterWorker_RunWorkerCompleted: worker = null");
        }

        public virtual bool CanEditFileTags
        {
            get { return editFileTags; }
        }

        public virtual int CompleteDuration
        {
            get { return completeDuration; }
        }

        public virtual long EstimatedSize
        {
            get { return estimatedFileSize; }
        }

        public virtual bool CanChangeTrackList
        {
            get { return canChangeTrackList; }
        }

        public virtual bool DoAddAllFiles
        {
            get { return doAddAllFiles; }
        }


		/// <summary>
		/// Synchronized and lock(this) both lock on this instance. The unhooking of
		/// CollectionChanged happens before CleanUp, so clearing the tracks does not run the totals
		/// logic; the fields are nulled only afterwards.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
			lock(this)
			{
	            // Check to see if Dispose has already been called.
	            if(!m_bIsDisposed)
	            {
					if(_mainWindowClosingCallback != null)
						AppInfo.MainWindow.MainWindowClosing -= _mainWindowClosingCallback;
					_mainWindowClosingCallback = null;
					tracks.CollectionChanged -= tracks_CollectionChanged;
					CleanUp();
					tracks = null;
					convertWorkerList = null;
					_pendingTracksToAdd = null;
	            }
	            m_bIsDisposed = true;
			}
        }

        public virtual void Dispose()
        {
            DisposeInstance();
            // Teardown has already run, so the finalizer is suppressed to avoid a second pass.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The constructor sets this to true.
        /// </summary>
        public bool CloseAppWithoutMessage { get; set; }
	}
}
