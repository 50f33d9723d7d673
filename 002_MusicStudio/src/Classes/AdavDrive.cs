/*
 * Wraps a native drive as a bindable item for a drive-selection view, filling drive speeds, disc
 * details and an audio track list on a background worker. TriggerReload sets IsLoading, which
 * resets the disc fields and raises OnLoadingStart. DoWork then reads speeds for the chosen read
 * or write mode and the tracks into a ReloadWorkerResult. The completion handler applies that
 * result through UpdateControls and clears IsLoading, which raises OnLoadingDone. UpdateControls
 * ends by asking OnDriveOkCheck subscribers whether the disc suits the mode, which feeds IsDiscOk
 * and DriveIcon. Disposal waits for a pending reload, unlocks the drive, detaches the callback and
 * disposes the held drive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Ash_Lang2.Interop;
using Common.Logging.Classes;

namespace MusicStudio.Classes
{
	public class AdavDrive : BaseBindingItem, IDisposable
	{
		private readonly static Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		/// <summary>
		/// Holds the most recently started worker; DoWork sets it back to null in its finally
		/// block, and DisposeInstance polls for that.
		/// </summary>
		private BackgroundWorker reloadWorker;


		#region Drive Ok Check
		/// <summary>
		/// Subscribers decide whether the drive's current disc suits the given read or write mode;
		/// UpdateControls stores the returned value as IsDiscOk, and with several subscribers the
		/// value of the last one invoked is used.
		/// </summary>
		public delegate bool DriveOkHandler(object driveToCheck, Types.DriveType driveMode);
		public event DriveOkHandler OnDriveOkCheck;
		#endregion


		#region Drive Loading
		/// <summary>
		/// OnLoadingStart is raised when IsLoading switches to true, OnLoadingDone when it switches
		/// back to false.
		/// </summary>
		public event EventHandler OnLoadingStart;
		public event EventHandler OnLoadingDone;
		#endregion


		#region Members
		private bool m_bIsDisposed = false;
		private bool m_bIsLoading = false;


		/// <summary>
		/// Chooses whether a reload fetches read or write speeds, and is passed to the OK check.
		/// </summary>
		private Types.DriveType m_speedTypeToRead;
		/// <summary>
		/// Kept so DisposeInstance can remove exactly this handler from OnDriveOkCheck.
		/// </summary>
		private DriveOkHandler m_onDriveOkCheckCallback;
		#endregion


		#region Constructor & Destructor
		/// <summary>
		/// Builds an item without a native drive, so no reload is started and m_drive stays null.
		/// </summary>
		public AdavDrive(string sPath, string sName, long nCapacityBytes, string sMediumTitle, bool bIsLoading = false)
		{
			m_sPath = sPath;
			m_sName = sName;
			m_nCapacityBytes = nCapacityBytes;
			// Any capacity of zero or more counts as a disc being present; -1 matches the value
			// that IsLoading and UpdateControls write when there is no disc.
			if (nCapacityBytes >= 0) {
				m_bHasDisc = true;
			}
			m_sMediumTitle = sMediumTitle;
			m_bIsLoading = bIsLoading;
			m_driveSpeeds = new ObservableCollection<DriveSpeed>();

			if (IsInDesignMode) {
				m_driveSpeeds.Add(new DriveSpeed(1, Adav2.Interop.Types.DriveSpeedUnits.DSU_KB));
				m_driveSpeeds.Add(new DriveSpeed(2, Adav2.Interop.Types.DriveSpeedUnits.DSU_KB));
				m_driveSpeeds.Add(new DriveSpeed(4, Adav2.Interop.Types.DriveSpeedUnits.DSU_KB));
				m_driveSpeeds.Add(new DriveSpeed(8, Adav2.Interop.Types.DriveSpeedUnits.DSU_KB));
				m_driveSpeeds.Add(new DriveSpeed(16, Adav2.Interop.Types.DriveSpeedUnits.DSU_KB));
				m_driveSpeeds.Add(new DriveSpeed(24, Adav2.Interop.Types.DriveSpeedUnits.DSU_KB));
				m_driveSpeeds.Add(new DriveSpeed(32, Adav2.Interop.Types.DriveSpeedUnits.DSU_KB));
				m_driveSpeeds.Add(new DriveSpeed(0, "Auto"));
				// Index 5 marks the sixth sample entry, the 24 KB speed.
				m_nSelectedDriveSpeedIndex = 5;
			}
		}

		/// <summary>
		/// Works on a clone of the given drive, and that clone is what DisposeInstance disposes;
		/// bMakeFullReload becomes TriggerReload's bReloadDrive, so true makes the worker call
		/// Reload before reading.
		/// </summary>
		public AdavDrive(Adav2.Interop.Drive drive, Types.DriveType speedTypeToRead, DriveOkHandler onDriveOkCheckCallback, bool bMakeFullReload = false)
		{
			m_speedTypeToRead = speedTypeToRead;
			m_drive = (Adav2.Interop.Drive)drive.Clone();
			m_driveSpeeds = new ObservableCollection<DriveSpeed>();

			if (m_drive == null) {
				return;
			}

			Path = m_drive.Path;
			Name = m_drive.Name;
			// The callback is subscribed before the first reload, so that reload's completion
			// already fills IsDiscOk.
			if (onDriveOkCheckCallback != null) {
				m_onDriveOkCheckCallback = onDriveOkCheckCallback;
				this.OnDriveOkCheck += m_onDriveOkCheckCallback;
			}

			TriggerReload(bMakeFullReload);
		}

		/// <summary>
		/// Runs the same cleanup as Dispose when the object is collected without being disposed.
		/// </summary>
		~AdavDrive()
		{
			Dispose();
		}

		public override string ToString()
		{
			// Concatenates path and name with no separator.
			return m_sPath + m_sName;
		}
		#endregion


		#region Section: General Data
		public Types.DriveType SpeedTypeToRead
		{
			get
			{
				return m_speedTypeToRead;
			}
			set
			{
				// An unchanged mode returns early; a new mode reloads without calling Reload on
				// the drive, so the speed list matches the mode.
				if (m_speedTypeToRead == value) {
					return;
				}
				m_speedTypeToRead = value;

				TriggerReload(false);
			}
		}

		private string m_sPath;
		public string Path
		{
			get { return m_sPath; }
			set 
			{ 
				m_sPath = value; 
				OnPropertyChanged("Path");
				// DriveLetter is derived from the path, so it is notified as well.
				OnPropertyChanged("DriveLetter");
			}
		}

		private string m_sName;
		public string Name
		{
			get { return m_sName; }
			set
			{
				m_sName = value;
				OnPropertyChanged("Name");
			}
		}

		public string DriveLetter
		{
			get
			{
				// Takes the first character of the path, e.g. "E:\" gives "E".
				return (m_sPath) == null ? null : m_sPath.Substring(0, 1);
			}
		}

		private bool m_bHasDisc;
		public bool HasDisc
		{
			get
			{
				return m_bHasDisc;
			}
			set
			{
				m_bHasDisc = value;
				OnPropertyChanged("HasDisc");
				// DriveIcon depends on this flag, so it is re-evaluated.
				OnPropertyChanged("DriveIcon");
			}
		}

		private long m_nCapacityBytes;
		public long CapacityBytes
		{
			get
			{
				return m_nCapacityBytes;
			}
			set 
			{ 
				m_nCapacityBytes = value;
				OnPropertyChanged("CapacityBytes");
			}
		}

		public bool IsAudioCd
		{
			get
			{
				// Depends only on the list being non-null; HasAudioTracks also requires at least
				// one entry.
				return m_trackList != null;
			}
		}

		public bool HasAudioTracks
		{
			get
			{
				return (m_trackList != null && m_trackList.Count > 0);
			}
		}

		private List<MusicTrack> m_trackList;
		public List<MusicTrack> TrackList
		{
			get
			{
				return m_trackList;
			}
			set
			{
				m_trackList = value;
				OnPropertyChanged("TrackList");
				OnPropertyChanged("IsAudioCd");
				OnPropertyChanged("TracksString");
			}
		}

		public string TracksString
		{
			get
			{
				int nCount = 0;
				if (m_trackList != null) {
					nCount = m_trackList.Count;
				}
				// Exactly one track uses the singular text; any other count, including 0, fills
				// %COUNT%, e.g. 12 gives "12 Tracks".
				if (nCount == 1) {
					return Lang._("MusicStudio.AdavDrive.AudioCd.OneTrack", "1 Track");
				} else {
					return Lang._("MusicStudio.AdavDrive.AudioCd.XTracks", "%COUNT% Tracks").Replace("%COUNT%", nCount.ToString());
				}
			}
		}

		private string m_sMediumTitle;
		public string MediumTitle
		{
			get
			{
				// A null or empty title falls back to the text for an unknown medium type, or to a
				// literal in design mode.
				if (m_sMediumTitle == null || m_sMediumTitle.Length < 1) {
					if (IsInDesignMode) {
						return "Unknown";
					} else {
						return Adav2.Interop.Utils.MediumTypeToString(Adav2.Interop.Types.MediumType.MT_UNKNOWN);
					}
				} else {
					return m_sMediumTitle;
				}
			}
			set
			{
				m_sMediumTitle = value;
				OnPropertyChanged("MediumTitle");
			}
		}
		#endregion


		#region Section: Drive Speeds
		public bool AreDriveSpeedsSelectable
		{
			get
			{
				// False while loading, or when the list is null or empty.
				return !IsLoading && m_driveSpeeds != null && m_driveSpeeds.Count > 0;
			}
		}

		private ObservableCollection<DriveSpeed> m_driveSpeeds;
		public ObservableCollection<DriveSpeed> DriveSpeeds
		{
			get { return m_driveSpeeds; }
		}

		private int m_nSelectedDriveSpeedIndex = -1;
		public int SelectedDriveSpeedIndex
		{
			get { return m_nSelectedDriveSpeedIndex; }
			set
			{
				m_nSelectedDriveSpeedIndex = value;
				// Resolves the index into the stored DriveSpeed; an index out of range, such as
				// -1, leaves no selection.
				if (m_nSelectedDriveSpeedIndex >= 0 && m_nSelectedDriveSpeedIndex < m_driveSpeeds.Count) {
					m_selectedDriveSpeed = m_driveSpeeds[m_nSelectedDriveSpeedIndex];
				} else {
					m_selectedDriveSpeed = null;
				}
				OnPropertyChanged("SelectedDriveSpeedIndex");
				OnPropertyChanged("SelectedDriveSpeed");
			}
		}

		private DriveSpeed m_selectedDriveSpeed;
		public DriveSpeed SelectedDriveSpeed
		{
			get
			{
				return m_selectedDriveSpeed;
			}
		}
		#endregion


		#region IsLoading
		public bool IsLoading
		{
			get
			{
				return m_bIsLoading;
			}
			set
			{
				// An unchanged value returns early, so each event fires once per transition.
				if (value == m_bIsLoading) {
					return;
				}

				m_bIsLoading = value;
				// Entering loading resets all disc-related display values to the "Loading" state
				// until UpdateControls fills them again.
				if (m_bIsLoading) {
					MediumTitle = Lang._("MusicStudio.AdavDrive.MediumTitle.Loading", "Loading...");
					HasDisc = false;
					TrackList = null;
					CapacityBytes = -1;

					// Cleared on the field directly, without notification, and the index keeps its
					// old value.
					m_selectedDriveSpeed = null;

					if (this.OnLoadingStart != null) {
						this.OnLoadingStart(this, new EventArgs());
					}
				}
				if (! m_bIsLoading && this.OnLoadingDone != null) {
					this.OnLoadingDone(this, new EventArgs());
				}
				OnPropertyChanged("IsLoading");
				OnPropertyChanged("AreDriveSpeedsSelectable");
				OnPropertyChanged("DriveIcon");
			}
		}
		#endregion


		#region Section: Drive Handling
		private Adav2.Interop.Drive m_drive;
		public Adav2.Interop.Drive BaseDrive
		{
			get { return m_drive; }
		}

		public Adav2.Interop.Disc Disc
		{
			get
			{
				// Null in design mode, without a drive, or when the drive reports no disc.
				if (IsInDesignMode || m_drive == null || ! m_drive.HasDisc) {
					return null;
				} else {
					return m_drive.Disc;
				}
			}
		}

		public string OpenTrayButtonText
		{
			get
			{
				return Lang._("MusicStudio.button.opentray", "Open Tray");
			}
		}

		public string SpeedLabelText
		{
			get
			{
				return Lang._("MusicStudio.pages.driveselectionpage.label.speed", "Speed:");
			}
		}

		private bool m_bIsSelected;
		public bool IsSelected
		{
			get
			{
				return m_bIsSelected;
			}
			set
			{
				if (value != m_bIsSelected) {
					m_bIsSelected = value;
					OnPropertyChanged("IsSelected");
					OnPropertyChanged("DriveIcon");
				}
			}
		}

		private bool m_bIsDiscOk;
		public bool IsDiscOk
		{
			get
			{
				return m_bIsDiscOk;
			}
			// Written by UpdateControls from the OnDriveOkCheck result.
			protected set
			{
				if (m_bIsDiscOk == value) {
					return;
				}
				m_bIsDiscOk = value;
				this.OnPropertyChanged("IsDiscOk");
				this.OnPropertyChanged("DriveIcon");
			}
		}

		/// <summary>
		/// Returns the image from Application.Current.Resources with the ID "MusicStudio.Style.DriveSelectionPage.Drive." depending on the current state of the drive
		/// </summary>
		public ImageSource DriveIcon
		{
			get
			{
				string sIconResourceKey = null;
				// Precedence is loading, then no disc, then OK, then not OK; a selected drive adds
				// ".Selected", e.g. a selected drive failing the check uses
				// "...Drive.NotOk.Selected".
				if (this.IsLoading) {
					sIconResourceKey = "MusicStudio.Style.DriveSelectionPage.Drive.Loading";
				} else if (! this.HasDisc) {
					sIconResourceKey = "MusicStudio.Style.DriveSelectionPage.Drive.NoDisc";
				} else if (this.IsDiscOk) {
					sIconResourceKey = "MusicStudio.Style.DriveSelectionPage.Drive.Ok";
				} else {
					sIconResourceKey = "MusicStudio.Style.DriveSelectionPage.Drive.NotOk";
				}

				if (sIconResourceKey != null && sIconResourceKey.Length > 0) {
					if (this.IsSelected) {
						sIconResourceKey += ".Selected";
					}

					return ((System.Windows.Media.ImageSource)System.Windows.Application.Current.Resources[sIconResourceKey]);
				} else {
					return null;
				}
			}
		}

		private bool m_bIsLocked;
		public bool IsLocked
		{
			get
			{
				return m_bIsLocked;
			}
			protected set
			{
				// Returns early without a drive or when the state is unchanged.
				if (m_drive == null || m_bIsLocked == value) {
					return;
				}

				// The flag changes only after the native Lock or Unlock call succeeds; an
				// exception is swallowed and the previous state is kept.
				try {
					if (value) {
						m_drive.Lock();
						m_bIsLocked = true;
					} else {
						m_drive.Unlock();
						m_bIsLocked = false;
					}
				} catch (Exception) {
					// do nothing
				}
			}
		}

		private bool m_bIsSourceDriveForProjectFile;
		public bool IsSourceDriveForProjectFile
		{
			get
			{
				return m_bIsSourceDriveForProjectFile;
			}
			set
			{
				if (m_bIsSourceDriveForProjectFile == value) {
					return;
				}
				m_bIsSourceDriveForProjectFile = value;
				this.OnPropertyChanged("IsSourceDriveForProjectFile");
			}
		}

		/// <summary>
		/// Returns whether the drive is now locked, so false means the lock call failed or there is
		/// no drive.
		/// </summary>
		public bool Lock()
		{
			this.IsLocked = true;
			return this.IsLocked;
		}

		/// <summary>
		/// Returns true once unlocked, including when the drive was never locked.
		/// </summary>
		public bool UnLock()
		{
			this.IsLocked = false;
			return ! this.IsLocked;
		}
		#endregion


		#region Drive: Actions
		/// <summary>
		/// Returns true without a drive; otherwise shows the loading state, unlocks and opens the
		/// tray.
		/// </summary>
		public bool OpenTray()
		{
			Adav2.Interop.Drive drive = m_drive;
			if (drive == null) {
				return true;
			}

			this.IsLoading = true;

			bool bResult = false;
			try {
				this.UnLock();
				drive.Open();
				bResult = true;
			} catch (Adav2.Interop.ADAVException ex) {
				log.Exception(ex);
				bResult = false;
			} catch (Exception ex) {
				log.Exception(ex);
				bResult = false;
			} finally {
				drive = null;
			}

			// On success a reload without Reload refreshes the item; on failure no worker runs, so
			// loading is cleared here.
			if (bResult) {
				TriggerReload(false);
			} else {
				this.IsLoading = false;
			}

			return bResult;
		}
		#endregion


		#region Drive Reloading

		#region Public Content
		/// <summary>
		/// Creates a new worker on each call and copies the drive and speed mode into the
		/// parameter, so the worker reads values fixed at this moment.
		/// </summary>
		public void TriggerReload(bool bReloadDrive = true)
		{
			Adav2.Interop.Drive workingDrive = m_drive;
			if (workingDrive == null) {
				return;
			}

			ReloadWorkerParameter workerParams = new ReloadWorkerParameter();
			workerParams.DoReloadDrive = bReloadDrive;
			workerParams.Drive = workingDrive;
			workerParams.DriveTypeSpeedToLoad = this.m_speedTypeToRead;

			this.reloadWorker = new BackgroundWorker();
			this.reloadWorker.DoWork += new DoWorkEventHandler(worker_ReloadWorkerDoWork);
			this.reloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_ReloadWorkerCompleted);

			// Loading is set before the worker starts, so OnLoadingStart handlers run on the
			// calling thread first.
			this.IsLoading = true;
			this.reloadWorker.RunWorkerAsync(workerParams);
		}
		#endregion


		#region Protected Code

		protected class ReloadWorkerParameter
		{
			public Adav2.Interop.Drive Drive { get; set; }
			public bool DoReloadDrive { get; set; }
			public Types.DriveType DriveTypeSpeedToLoad { get; set; }
		}


		/// <summary>
		/// DriveSpeeds starts empty and TrackList stays null unless DoWork finds tracks.
		/// </summary>
		protected class ReloadWorkerResult
		{
			public ReloadWorkerResult(string sDrivePath)
			{
				this.DrivePath = sDrivePath;
				this.DriveSpeeds = new List<double>();
				this.TrackList = null;
			}
			public string DrivePath { get; set; }
			public List<double> DriveSpeeds { get; protected set; }
			public List<MusicTrack> TrackList { get; set; }
		}

		/// <summary>
		/// Updates the drive and all disc related information from the reloaded data
		/// </summary>
		/// <param name="newDriveData"></param>
		protected void UpdateControls(ReloadWorkerResult newDriveData)
		{
			Adav2.Interop.Drive driveToUpdate = m_drive;
			if (driveToUpdate == null) {
				return;
			}

			Path = driveToUpdate.Path;
			Name = driveToUpdate.Name;
			// The list is rebuilt in place, so views bound to DriveSpeeds see the new entries.
			m_driveSpeeds.Clear();
			// If a selection is still set, the loop below reselects the entry with the same KB
			// speed.
			DriveSpeed selectedSpeed = this.SelectedDriveSpeed;
			int nNewSelectedSpeedIndex = -1;

			if (newDriveData != null && newDriveData.DriveSpeeds != null) {
				for (int i = 0; i < newDriveData.DriveSpeeds.Count; i++) {
					double d = newDriveData.DriveSpeeds[i];
					m_driveSpeeds.Add(new DriveSpeed(d, Adav2.Interop.Types.DriveSpeedUnits.DSU_KB));
					if (selectedSpeed != null && selectedSpeed.Speed == d && selectedSpeed.DriveSpeedUnits == Adav2.Interop.Types.DriveSpeedUnits.DSU_KB) {
						nNewSelectedSpeedIndex = m_driveSpeeds.Count() - 1;
					}
				}
				// An "Auto" entry with speed 0 is always appended after the reported speeds; e.g.
				// speeds 1764 and 3528 give three entries, and Auto at index 2 is selected unless
				// a previous speed matched.
				m_driveSpeeds.Add(new DriveSpeed(0, Lang._("MusicStudio.drivespeed.auto", "Auto")));
				if (nNewSelectedSpeedIndex < 0) {
					nNewSelectedSpeedIndex = m_driveSpeeds.Count() - 1;
				}
			}
			OnPropertyChanged("AreDriveSpeedsSelectable");

			// Without result data the list stays empty and index -1 clears the selection.
			selectedSpeed = null;
			this.SelectedDriveSpeedIndex = nNewSelectedSpeedIndex;

			if (driveToUpdate.HasDisc) {
				Adav2.Interop.Disc disc = m_drive.Disc;

				HasDisc = true;
				CapacityBytes = disc.CapacityBytes;
				// A missing result becomes an empty list, so the disc is described by medium type,
				// not as an audio CD.
				List<MusicTrack> trackList = newDriveData == null ? new List<MusicTrack>() : newDriveData.TrackList;
				if (trackList == null || trackList.Count <= 0) {
					TrackList = null;
					string sMediumType = Adav2.Interop.Utils.MediumTypeToString(disc.MediumType);
					// An unknown type or empty type text gives a fixed title; otherwise writable
					// and empty gives "Empty X", writable with data gives "Writable X", and any
					// other disc gives "X (Not writable)".
					if (disc.MediumType == Adav2.Interop.Types.MediumType.MT_UNKNOWN || sMediumType == null || sMediumType.Length < 1) {
						MediumTitle = Lang._("MusicStudio.AdavDrive.MediumTitle.UnknownDiscType", "Unknown disc type");
					} else {
						string sTitleFormat = "%DISC%";
						if (disc.IsWritable) {
							if (disc.IsEmpty) {
								sTitleFormat = Lang._("MusicStudio.AdavDrive.MediumTitle.EmptyDisc", "Empty %DISC%");
							} else {
								sTitleFormat = Lang._("MusicStudio.AdavDrive.MediumTitle.ErasableDisc", "Writable %DISC%");
							}
						} else {
							sTitleFormat = Lang._("MusicStudio.AdavDrive.MediumTitle.NotWritableDisc", "%DISC% (Not writable)");
						}
						MediumTitle = sTitleFormat.Replace("%DISC%", sMediumType);
					}
				} else {
					TrackList = trackList;
					MediumTitle = Lang._("MusicStudio.AdavDrive.MediumTitle.AudioCd", "Audio CD");
				}
			} else {
				HasDisc = false;
				TrackList = null;
				CapacityBytes = -1;
				// A null title makes the MediumTitle getter return the unknown-medium text.
				MediumTitle = null;
			}

			// Without subscribers the disc is never considered OK.
			if (this.OnDriveOkCheck != null) {
				this.IsDiscOk = this.OnDriveOkCheck(this, this.m_speedTypeToRead);
			} else {
				this.IsDiscOk = false;
			}
		}

		void worker_ReloadWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (m_bIsDisposed) {
				return;
			}

			// After an error the result is null, which UpdateControls handles as no speeds and no
			// tracks.
			ReloadWorkerResult result = e.Error == null ? e.Result as ReloadWorkerResult : null;
			UpdateControls(result);
			this.IsLoading = false;
		}

		/// <summary>
		/// Runs on a worker thread; e.Result stays null when there is no disc, so completion clears
		/// the speeds.
		/// </summary>
		void worker_ReloadWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			ReloadWorkerParameter workerParams = e.Argument as ReloadWorkerParameter;
			e.Result = null;
			try {
			if (workerParams != null && workerParams.Drive != null) {
				Adav2.Interop.Drive workingDrive = workerParams.Drive;
				ReloadWorkerResult newDriveData = new ReloadWorkerResult(workingDrive.Path);
				if (workerParams.DoReloadDrive) {
					workingDrive.Reload();
				}

				if (workingDrive.HasDisc) {
					ReadOnlyCollection<double> driveSpeeds = null;
					// Read mode asks for read speeds of the disc's medium type; write mode fetches
					// speeds only for writable or erasable discs, otherwise the list stays empty.
					if (workerParams.DriveTypeSpeedToLoad == Types.DriveType.READ) {
						driveSpeeds = workingDrive.GetReadSpeeds(workingDrive.Disc.MediumType, Adav2.Interop.Types.DriveSpeedUnits.DSU_KB);
					} else if (workerParams.DriveTypeSpeedToLoad == Types.DriveType.WRITE) {
						if (workingDrive.Disc.IsWritable || workingDrive.Disc.IsErasable) {
							driveSpeeds = workingDrive.Disc.GetWriteSpeeds(Adav2.Interop.Types.DriveSpeedUnits.DSU_KB);
						}
					}
					if (driveSpeeds != null && driveSpeeds.Count > 0) {
						newDriveData.DriveSpeeds.AddRange(driveSpeeds);
					}

					List<AdavHelper.TrackOnCd> trackList = AdavHelper.GetTrackListFromDrive(this);
					// Tracks are converted to MusicTrack only when at least one exists, so
					// TrackList stays null for non-audio discs.
					if (trackList != null && trackList.Count > 0) {
						List<MusicTrack> tracks = new List<MusicTrack>();
						foreach (var track in trackList) {
							tracks.Add(new MusicTrack(track));
						}
						newDriveData.TrackList = tracks;
					}

					e.Result = newDriveData;
				}
			} else {
				if (workerParams == null) {
					log.Warning("AdavDrive.worker_DoWork: workerParams==null");
				}
				if (workerParams != null && workerParams.Drive == null) {
					log.Warning("AdavDrive.worker_DoWork: workerParams.Drive = null");
				}
			}
			} finally {
			// Clearing the field lets the wait loop in DisposeInstance finish.
			reloadWorker = null;
			}
		}
		#endregion

		#endregion


		#region Cleanup
		/// <summary>
		/// Synchronized serialises concurrent disposal calls on this instance.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected void DisposeInstance()
		{
			if (! m_bIsDisposed) {
				if (m_bIsLoading) {
					if (reloadWorker != null) {
						// Polls every 50 ms until DoWork's finally block clears reloadWorker.
						while (reloadWorker != null) {
							System.Threading.Thread.Sleep(50);
						}
					}
					m_bIsLoading = false;
				}

				// Unlocks before the drive is disposed, because IsLocked needs m_drive.
				UnLock();

				if (m_onDriveOkCheckCallback != null) {
					this.OnDriveOkCheck -= m_onDriveOkCheckCallback;
				}
				m_onDriveOkCheckCallback = null;

				if (m_drive != null) {
					m_drive.Dispose();
				}
				m_drive = null;

				m_driveSpeeds = null;
			}
		}

		public void Dispose()
		{
			DisposeInstance();

			// Disposal has already run, so the finalizer is skipped.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
