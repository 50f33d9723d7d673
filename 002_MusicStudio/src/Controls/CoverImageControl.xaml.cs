/*
 * Shows a track's cover image and lets the user replace it from a file or an internet search
 * dialog, or clear it, through a context menu opened by clicking the control. Setting CoverArt
 * raises CoverChanged and normally redraws through UpdateDisplayedCoverImageSource. That method
 * prefers bytes read from the cover's Uri, scaled to MaxThumbnailWidth, and otherwise falls back
 * to the art's own image or a placeholder resource. LoadCoverFromUriString validates the chosen
 * source, builds a new TrackCoverArtWork and sets the bitmap itself. It clears
 * m_bDoUpdateImageSourceOnNewCoverArt around the CoverArt assignment so the data is not loaded
 * twice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Common.Logging.Interfaces;
using Common.Logging.Classes;

using Peru;


using Ash_Lang2.Interop;


using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Dialogs;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Controls
{
	/// <summary>
	/// Interaktionslogik für CoverImageControl.xaml
	/// </summary>
	public partial class CoverImageControl : UserControl
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		public CoverImageControl()
		{
			InitializeComponent();

			// The internet search entry stays hidden until a CoverSearchDataProvider is assigned.
			this.InternetSearchMenuItem.Visibility = System.Windows.Visibility.Collapsed;
		}

		#region CoverChanged Event

		public event EventHandler CoverChanged;

		#endregion

		#region MaxThumbnailWidth
		public static readonly DependencyProperty MaxThumbnailWidthProperty = DependencyProperty.Register("MaxThumbnailWidth",
																										   typeof(int),
																										   typeof(CoverImageControl),
																										   new UIPropertyMetadata(Constants.MAX_ONLINE_LOADED_COVER_SIZE,
																																  new PropertyChangedCallback(OnMaxThumbnailWidthPropertyChanged)));
		public int MaxThumbnailWidth
		{
			get { return (int)GetValue(MaxThumbnailWidthProperty); }
			set { SetValue(MaxThumbnailWidthProperty, value); }
		}

		/// <summary>
		/// A new width redraws the current cover, so an image read from the Uri is decoded again at
		/// the new size.
		/// </summary>
		public static void OnMaxThumbnailWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CoverImageControl coverImageControl = (CoverImageControl)d;

			coverImageControl.UpdateDisplayedCoverImageSource();
		}
		#endregion

		#region CoverArt
		public static readonly DependencyProperty CoverArtProperty = System.Windows.DependencyProperty.Register("CoverArt",
																												 typeof(TrackCoverArtWork),
																												 typeof(CoverImageControl),
																												 new System.Windows.FrameworkPropertyMetadata((TrackCoverArtWork)null,
																																							  new PropertyChangedCallback(OnCoverArtChanged)));
		/// <summary>
		/// Notified of changes in CoverArt.
		/// </summary>
		/// <param name="d">
		/// CoverImageControl
		/// </param>
		/// <param name="e"></param>
		public static void OnCoverArtChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CoverImageControl coverImageControl = (CoverImageControl)d;

			// Listeners are told of every change before the image is redrawn. This includes a
			// clear to null and changes where LoadCoverFromUriString has suppressed the redraw.
			if (coverImageControl.CoverChanged != null) coverImageControl.CoverChanged(coverImageControl, new System.EventArgs());

			// The flag is false only while LoadCoverFromUriString assigns a cover whose bitmap it
			// then sets directly.
			if (coverImageControl.m_bDoUpdateImageSourceOnNewCoverArt)
			{
				coverImageControl.UpdateDisplayedCoverImageSource();
			}
		}

		/// <summary>
		/// The TrackCoverArtWork to display (and set when chaning it).
		/// </summary>
		[System.ComponentModel.Category("Layout")]
		[System.ComponentModel.Description("Gets or sets the cover art work.")]
		public TrackCoverArtWork CoverArt
		{
			get { return (TrackCoverArtWork)GetValue(CoverArtProperty); }
			set { SetValue(CoverArtProperty, value); }
		}
		#endregion

		#region CoverSearchInitialArtist

		public static readonly DependencyProperty CoverSearchDataProviderProperty = System.Windows.DependencyProperty.Register("CoverSearchDataProvider",
																												 typeof(ICoverSearchDataProvider),
																												 typeof(CoverImageControl),
																												 new System.Windows.FrameworkPropertyMetadata(new System.Windows.PropertyChangedCallback(OnCoverSearchDataProviderChanged)));

		private static void OnCoverSearchDataProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CoverImageControl coverImageControl = (CoverImageControl)d;

			coverImageControl.InternetSearchMenuItem.Visibility = (e.NewValue == null) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
		}

		/// <summary>
		/// Provides the artist and album name used for the cover search.
		/// </summary>
		[System.ComponentModel.Category("Layout")]
		[System.ComponentModel.Description("Gets or sets the initial artist name for the cover internet search.")]
		public ICoverSearchDataProvider CoverSearchDataProvider
		{
			get { return (ICoverSearchDataProvider)GetValue(CoverSearchDataProviderProperty); }

			// The CLR setter shows or hides the menu item. A value set by binding or SetValue goes
			// straight to the property; the change callback then updates the visibility.
			set
			{
				SetValue(CoverSearchDataProviderProperty, value);

				if (value == null)
				{
					this.InternetSearchMenuItem.Visibility = System.Windows.Visibility.Collapsed;
				}
				else
				{
					this.InternetSearchMenuItem.Visibility = System.Windows.Visibility.Visible;
				}
			}
		}

		#endregion

		#region Utilities
		/// <summary>
		/// Only LoadCoverFromUriString clears and restores this flag. While it is false, a CoverArt
		/// change raises CoverChanged but leaves the displayed image alone.
		/// </summary>
		protected bool m_bDoUpdateImageSourceOnNewCoverArt = true;

		private void UpdateDisplayedCoverImageSource()
		{
			// No cover, or one whose IsOk is false, shows the placeholder image from the
			// application resources.
			if (CoverArt == null || !CoverArt.IsOk)
			{
				this.CoverImage.Source = (ImageSource)Application.Current.Resources["MusicStudio.Style.AudioCDCoverImage"];
			}
			else
			{
				bool bLoadedFromUrl = false;

				if (CoverArt.Uri != null && CoverArt.Uri.Length > 0)
				{
					Peru.Uri coverUri = Utils.PeruUriFromString(CoverArt.Uri);

					// An empty or folder URI is not read, and the code falls through to the image
					// held by CoverArt itself.
					if (coverUri != null && !coverUri.IsEmpty && !coverUri.IsFolder)
					{
						// Reads the raw bytes from the URI and decodes them limited to
						// MaxThumbnailWidth. The shown picture therefore follows the current width
						// rather than the stored CoverImage.
						this.CoverImage.Source = CoverArtWork.loadImageData(coverUri).byteArrayToBitmap(this.MaxThumbnailWidth);
						bLoadedFromUrl = true;

						coverUri.Dispose();
					}

					coverUri = null;
				}

				if (!bLoadedFromUrl && CoverArt != null)
				{
					this.CoverImage.Source = CoverArt.CoverImage;
				}
			}
		}
		#endregion

		#region UI stuff
		private void CoverImageControl_Clicked(object sender, RoutedEventArgs e)
		{
			// A disabled control opens no menu, and the menu handler below ignores clicks in the
			// same way.
			if (!this.IsEnabled) { return; }

			Button b = sender as Button;
			b.ContextMenu.IsOpen = true;
		}

		private void CoverImageControlButton_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (!this.IsEnabled) { return; }

			System.Windows.Controls.MenuItem m = sender as System.Windows.Controls.MenuItem;

			if (m == null) { return; }

			string sTag = m.Tag as string;

			if (sTag == null || sTag.Length < 1) { return; }

			// Menu items are told apart by their Tag: "file", "inet" or "clear", and any other tag
			// does nothing. Clearing assigns null, which through OnCoverArtChanged raises
			// CoverChanged and shows the placeholder.
			if (sTag == "file")
			{
				LoadFromFile();
			}
			else if (sTag == "inet")
			{
				LoadFromInternet();
			}
			else if (sTag == "clear")
			{
				CoverArt = null;
			}
		}

		private void LoadFromFile()
		{
			System.Windows.Forms.OpenFileDialog openDlg = new System.Windows.Forms.OpenFileDialog();

			openDlg.Title = Lang.@_("MusicStudio.Controls.CoverImageControl.SelectNewCover.Title", "Select new cover image");
			openDlg.Multiselect = false;

			openDlg.Filter = Utils.makeImageFilterStringForCoverArtsDialog();
			openDlg.RestoreDirectory = true;

			if (openDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Multiselect is off, so the first entry is the single chosen path.
				LoadCoverFromUriString(openDlg.FileNames[0]);
			}

			openDlg.Dispose();
			openDlg = null;
		}

		private void LoadFromInternet()
		{
			ICoverSearchDataProvider dataProvider = CoverSearchDataProvider;

			// The search text joins Artist and AlbumName with a space, and either may be null.
			// Trim removes the stray space: Artist null and AlbumName "B" give "B", and without a
			// provider the text stays empty.
			string sInitialArtist = "";

			if (dataProvider != null)
			{
				if (dataProvider.Artist != null)
				{
					sInitialArtist += dataProvider.Artist;
				}

				if (dataProvider.AlbumName != null)
				{
					sInitialArtist += " " + dataProvider.AlbumName;
				}
			}

			sInitialArtist = sInitialArtist.Trim();

			CoverSearchDialog dlg = new CoverSearchDialog(AppInfo.MainWindow, sInitialArtist);
			if (dlg.HandleShowModal())
			{
				string sUri = dlg.CoverUriString;

				// A confirmed dialog with a null CoverUriString shows a message and leaves the
				// cover unchanged.
				if (sUri == null)
				{
					MusicStudioMessagebox.ShowMessage(this.FindAnchestor<System.Windows.Window>(),
													  Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
													  Lang.@_("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.NoCoverSelected", "Could not set cover artwork. Please try again and select a release with a valid cover image."),
													  false);
					return;
				}

				LoadCoverFromUriString(sUri);
			}
		}

		/// <summary>
		/// Three checks run in order, and each shows its own message and returns with the cover
		/// unchanged. The string must give a non-empty, non-folder URI; its MIME type must map to a
		/// known image format GUID; and setImage must accept the loaded bytes and leave the new art
		/// IsOk.
		/// </summary>
		private void LoadCoverFromUriString(string sCoverUri)
		{
			Peru.Uri coverUri = null;

			try
			{

				coverUri = Utils.PeruUriFromString(sCoverUri);

				if (coverUri == null || coverUri.IsEmpty || coverUri.IsFolder)
				{
					MusicStudioMessagebox.ShowMessage(this.FindAnchestor<System.Windows.Window>(),
													  Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
													  Lang.@_("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.NoFileSelected", "Could not set cover artwork. Please try again and select a valid image file."),
													  false);
					return;
				}

				string sMimeType = CoverArtWork.getImageMimeType(coverUri);

				if (sMimeType == null || sMimeType.getImageFormatGuidFromMimeType() == System.Guid.Empty)
				{
					MusicStudioMessagebox.ShowMessage(this.FindAnchestor<System.Windows.Window>(),
													  Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
													  Lang.@_("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.WrongType", "Could not set cover artwork. The selected file is not a valid image file."),
													  false);
					return;
				}

				// The bytes are read once and used both for the new art and for the displayed
				// bitmap.
				byte[] imageData = CoverArtWork.loadImageData(coverUri);

				TrackCoverArtWork cov = new TrackCoverArtWork(CoverArtWork.Types.FrontCover);

				bool bResult = cov.setImage(coverUri, CoverArtWork.Types.FrontCover, imageData);

				if (bResult == false || !cov.IsOk)
				{
					MusicStudioMessagebox.ShowMessage(this.FindAnchestor<System.Windows.Window>(),
													  Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
													  Lang.@_("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.NoFileDataLoaded", "Could not set cover artwork. Maybe the selected file is not a valid image or corrupted."),
													  false);
					return;
				}

				// With the flag cleared, the assignment still raises CoverChanged, but
				// OnCoverArtChanged does not read the same URI again. The next line shows the
				// bytes already in memory.
				this.m_bDoUpdateImageSourceOnNewCoverArt = false;
				this.CoverArt = cov;
				this.CoverImage.Source = imageData.byteArrayToBitmap(this.MaxThumbnailWidth);

				// If an exception is thrown before this line, the finally block restores the flag.
				this.m_bDoUpdateImageSourceOnNewCoverArt = true;

				imageData = null;
			}
			catch (Exception exception)
			{
				// Failures are logged as warnings and not rethrown; no message box is shown.
				log.Warning("CoverImageControl: LoadFromUri Error.\n" + exception.ToString());
			}
			finally
			{
				this.m_bDoUpdateImageSourceOnNewCoverArt = true;

				// The URI is disposed on every path, including the early returns inside the try
				// block.
				if (coverUri != null)
				{
					coverUri.Dispose();
				}
			}

			// The early returns leave through finally and skip these calls. A full collection that
			// waits for finalizers therefore runs only after a successful load or a caught
			// exception.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
		}
		#endregion

		#region Style: CoverChangeGrid
		private void CoverChangeGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			// Marking the event handled keeps the tooltip from opening while the layout root is
			// disabled.
			if (this.LayoutRoot.IsEnabled == false)
			{
				e.Handled = true;
			}
		}
		#endregion
	}
}
