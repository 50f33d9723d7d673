/*
 * Backs the cover search dialog: it runs a release search for the entered text, then downloads the
 * cover the user picks, each job on a BackgroundWorker. Both jobs share the single m_LoadingWorker
 * field. A new job starts only while that field is null, and each DoWork handler sets it back to
 * null before its completion handler runs. IsLoading, m_isLoadingReleases and the cover size
 * together decide the status text the dialog shows. After a download, CurrentCoverToLoad is
 * compared with CurrentLoadedCover, so a cover picked during a download is fetched next instead of
 * the stale one being shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Interop.Classes;
using Peru;

namespace MusicStudio.Classes
{
	internal class CoverSearchDialogContext : BaseBindingItem
	{
		private string m_currentSearchString;

		private bool m_isLoading;

		private bool m_isLoadingReleases;

		private System.Windows.Media.ImageSource m_currentCoverImage;

		private System.Drawing.Size m_currentCoverImageSize = System.Drawing.Size.Empty;

		private ObservableCollection<DiscInfoHelper.DiscogsResult> m_searchResults;

		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Shared by both jobs; while it is non-null, DoLoadSearchResultsAsync and
		/// DoGetSelectedCoverImageAsync ignore calls.
		/// </summary>
		private BackgroundWorker m_LoadingWorker = null;

		public delegate void WorkerErrorEventHandler(object sender, string errorMessage);

		public CoverSearchDialogContext()
		{
			this.m_searchResults = new ObservableCollection<DiscInfoHelper.DiscogsResult>();
			this.CurrentSelectedCoverUriString = null;
			if (BaseBindingItem.IsInDesignMode)
			{
				this.CurrentSearchString = "Artist Album name";
				this.m_isLoadingReleases = false;
				this.IsLoading = true;
			}
		}

		~CoverSearchDialogContext()
		{
			// Cancels a running job, then polls every 50 ms until that job's DoWork handler clears
			// the field.
			if (this.m_LoadingWorker != null)
			{
				this.m_LoadingWorker.CancelAsync();
				while (this.m_LoadingWorker != null)
				{
					System.Threading.Thread.Sleep(50);
				}
			}
			this.m_currentCoverImage = null;
			this.m_currentCoverImageSize = System.Drawing.Size.Empty;
			this.m_searchResults = null;
		}

		public string CurrentSearchString
		{
			get
			{
				return this.m_currentSearchString;
			}
			set
			{
				this.m_currentSearchString = value;
				base.OnPropertyChanged("CurrentSearchString");
			}
		}

		public bool IsLoading
		{
			get
			{
				return this.m_isLoading;
			}
			set
			{
				// Turning loading on drops the shown image and the selected URI, so the fallback
				// cover appears. The size text is re-raised either way because it depends on this
				// flag.
				if (this.m_isLoading == value)
				{
					return;
				}
				this.m_isLoading = value;
				if (value)
				{
					this.m_currentCoverImage = null;
					this.CurrentSelectedCoverUriString = null;
				}
				base.OnPropertyChanged("IsLoading");
				base.OnPropertyChanged("CurrentCoverImage");
				base.OnPropertyChanged("CurrentCoverImageSizeText");
			}
		}

		public System.Windows.Media.ImageSource CurrentCoverImage
		{
			get
			{
				// Falls back to the application's audio CD resource image when no cover is loaded
				// or when running in the designer.
				if (this.m_currentCoverImage == null || BaseBindingItem.IsInDesignMode)
				{
					return (System.Windows.Media.ImageSource)System.Windows.Application.Current.Resources["MusicStudio.Style.AudioCDCoverImage"];
				}
				return this.m_currentCoverImage;
			}
			set
			{
				if (value == this.m_currentCoverImage)
				{
					return;
				}
				this.m_currentCoverImage = value;
				base.OnPropertyChanged("CurrentCoverImage");
			}
		}

		public System.Drawing.Size CurrentCoverImageSize
		{
			get
			{
				return this.m_currentCoverImageSize;
			}
			set
			{
				if (this.m_currentCoverImageSize == value)
				{
					return;
				}
				this.m_currentCoverImageSize = value;
				base.OnPropertyChanged("CurrentCoverImageSize");
				base.OnPropertyChanged("CurrentCoverImageSizeText");
			}
		}

		public string CurrentCoverImageSizeText
		{
			get
			{
				// While loading, m_isLoadingReleases picks the label: true during a release
				// search, false during a cover download. Example: a 600 x 600 cover with loading
				// off yields "Size: 600 x 600" from the default pattern.
				if (this.m_isLoading)
				{
					if (this.m_isLoadingReleases)
					{
						return Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.SearchingReleases", "Searching...");
					}
					return Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.LoadingImage", "Loading image...");
				}
				if (this.m_currentCoverImageSize.IsEmpty)
				{
					return Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.NoImage", "No image");
				}
				string newValue = Lang._("MusicStudio.Dialogs.CoverSearchDialog.Label.Size", "Size: %WIDTH% x %HEIGHT%");
				newValue = newValue.Replace("%WIDTH%", string.Format("{0:F0}", m_currentCoverImageSize.Width));
				newValue = newValue.Replace("%HEIGHT%", string.Format("{0:F0}", m_currentCoverImageSize.Height));
				return newValue;
			}
		}

		public ObservableCollection<DiscInfoHelper.DiscogsResult> SearchResults
		{
			get
			{
				// In the designer, each read appends three more placeholder results.
				if (BaseBindingItem.IsInDesignMode)
				{
					this.m_searchResults.Add(new DiscInfoHelper.DiscogsResult("Search Result 1", ""));
					this.m_searchResults.Add(new DiscInfoHelper.DiscogsResult("Search Result 2", ""));
					this.m_searchResults.Add(new DiscInfoHelper.DiscogsResult("Search Result 3", ""));
				}
				return this.m_searchResults;
			}
		}

		public string CurrentSelectedCoverUriString { get; set; }

		/// <summary>
		/// This class only reads it, comparing it with CurrentLoadedCover when a download
		/// completes.
		/// </summary>
		public string CurrentCoverToLoad { get; set; }

		/// <summary>
		/// The URI most recently passed to DoGetSelectedCoverImageAsync.
		/// </summary>
		public string CurrentLoadedCover { get; set; }

		public event WorkerErrorEventHandler OnWorkerError;

		public void DoLoadSearchResultsAsync()
		{
			if (this.m_LoadingWorker != null)
			{
				return;
			}
			this.m_LoadingWorker = new BackgroundWorker();
			this.m_LoadingWorker.WorkerSupportsCancellation = true;
			this.m_LoadingWorker.DoWork += LoadSearchResults_DoWork;
			this.m_LoadingWorker.RunWorkerCompleted += LoadSearchResults_RunWorkerCompleted;
			// Old results and the size are reset first. m_isLoadingReleases must be set before
			// IsLoading, because IsLoading raises the size-text change that reads it.
			this.m_searchResults.Clear();
			this.m_isLoadingReleases = true;
			this.CurrentCoverImageSize = System.Drawing.Size.Empty;
			this.IsLoading = true;
			// Passes this instance as the argument; DoWork reads the search string from it.
			this.m_LoadingWorker.RunWorkerAsync(this);
		}

		private void LoadSearchResults_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = null;
			var context = e.Argument as CoverSearchDialogContext;
			if (context == null)
			{
				throw new Exception("Missing context in LoadSearchResults worker");
			}
			string searchString = context.CurrentSearchString;
			// A null or empty search raises OnWorkerError on the worker thread and leaves e.Result
			// null. The completion handler then just ends loading, with the list left empty.
			if (searchString == null || searchString.Length < 1)
			{
				if (context.OnWorkerError != null)
				{
					context.OnWorkerError(sender, Lang._("MusicStudio.CoverSearchDialog.Message.EnterArtistOrAlbumName.Text", "Please enter at least the searched artist or album name."));
				}
				// The field is cleared here, before RunWorkerCompleted runs, so a new job can be
				// started from a completion handler.
				this.m_LoadingWorker.Dispose();
				this.m_LoadingWorker = null;
			}
			else
			{
				e.Result = DiscInfoHelper.QueryDiscogsForReleases(searchString);
				GC.Collect();
				GC.WaitForPendingFinalizers();
				this.m_LoadingWorker.Dispose();
				this.m_LoadingWorker = null;
			}
		}

		private void LoadSearchResults_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				return;
			}
			// A null or non-list result ends here, with loading off and the already cleared list
			// left empty. Null entries in a list are skipped.
			this.IsLoading = false;
			this.m_isLoadingReleases = false;
			List<DiscInfoHelper.DiscogsResult> results = e.Result as List<DiscInfoHelper.DiscogsResult>;
			if (results == null)
			{
				return;
			}
			this.m_searchResults.Clear();
			foreach (DiscInfoHelper.DiscogsResult result in results)
			{
				if (result != null)
				{
					this.m_searchResults.Add(result);
				}
			}
			results = null;
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		public void DoGetSelectedCoverImageAsync(string sCoverUriToLoad)
		{
			if (this.m_LoadingWorker != null)
			{
				return;
			}
			this.m_LoadingWorker = new BackgroundWorker();
			this.m_LoadingWorker.WorkerSupportsCancellation = true;
			this.m_LoadingWorker.DoWork += GetSelectedCoverImage_DoWork;
			this.m_LoadingWorker.RunWorkerCompleted += GetSelectedCoverImage_RunWorkerCompleted;
			this.m_isLoadingReleases = false;
			this.CurrentCoverImageSize = System.Drawing.Size.Empty;
			this.IsLoading = true;
			// Records which URI this download is for, so the completion handler can tell whether
			// the selection changed meanwhile.
			this.CurrentLoadedCover = sCoverUriToLoad;
			this.m_LoadingWorker.RunWorkerAsync(sCoverUriToLoad);
		}

		private void GetSelectedCoverImage_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = null;
			string sCoverURI = (string)e.Argument;
			// The completion handler reads this result as a string URI; any other type becomes
			// null there.
			e.Result = DiscInfoHelper.DownloadCoverImageToCache(sCoverURI);
			GC.Collect();
			GC.WaitForPendingFinalizers();
			this.m_LoadingWorker.Dispose();
			this.m_LoadingWorker = null;
		}

		private void GetSelectedCoverImage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				return;
			}
			// The downloaded image is applied only if the selection has not changed; otherwise
			// this result is dropped.
			if (this.CurrentLoadedCover == this.CurrentCoverToLoad)
			{
				Peru.Uri coverUri = null;
				try
				{
					this.CurrentSelectedCoverUriString = (e.Result as string);
					if (this.CurrentSelectedCoverUriString == null)
					{
						// No cached URI: stop loading and return, skipping the reload check below.
						this.IsLoading = false;
						return;
					}
					coverUri = new Peru.Uri(this.CurrentSelectedCoverUriString);
					// The bytes are loaded once and used both for the bitmap, capped by
					// MAX_ONLINE_LOADED_COVER_SIZE, and for the reported size.
					if (coverUri != null && !coverUri.IsEmpty && !coverUri.IsFolder)
					{
						var imageData = CoverArtWork.loadImageData(coverUri);
						this.CurrentCoverImage = ImageHelper.byteArrayToBitmap(imageData, Constants.MAX_ONLINE_LOADED_COVER_SIZE);
						this.CurrentCoverImageSize = ImageHelper.tryGetSizeOfImageInByteArray(imageData);
						imageData = null;
					}
				}
				catch (Exception ex)
				{
					// Failures are logged and loading still ends; the Uri is disposed in finally
					// either way.
					log.Info("Exception in GetSelectedCoverImage_RunWorkerCompleted");
					log.Exception(ex);
				}
				finally
				{
					if (coverUri != null)
					{
						coverUri.Dispose();
						coverUri = null;
					}
				}
			}
			// Setting IsLoading to false keeps the new image, since the setter clears the image
			// only when loading is turned on.
			this.IsLoading = false;
			GC.Collect();
			GC.WaitForPendingFinalizers();
			// If the user picked another cover meanwhile, its download starts now. This works
			// because DoWork has already cleared m_LoadingWorker.
			if (this.CurrentLoadedCover != this.CurrentCoverToLoad)
			{
				log.Info("GetSelectedCoverImage_RunWorkerCompleted: Reload other release cover");
				this.DoGetSelectedCoverImageAsync(this.CurrentCoverToLoad);
			}
		}
	}
}
