/*
 * Dialog that lets the user search for cover images and pick one; after OK, CoverUriString gives
 * the chosen cover's address. Searching, loading a preview of the selected result and error
 * reporting all run through PageProperties. Its worker errors are shown as a message box queued on
 * the UI thread.
 */
using System.Windows;
using System.Windows.Controls;

using Common.Logging.Interfaces;
using Common.Logging.Classes;
using static MusicStudio.Classes.DiscInfoHelper;


namespace MusicStudio.Dialogs
{
    public partial class CoverSearchDialog : BaseDialog
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public CoverSearchDialog(Window owner, string initialSearchString) : base()
        {
            InitializeComponent();

            this.Owner = owner;
            this.PageProperties.CurrentSearchString = initialSearchString;
            this.PageProperties.OnWorkerError += PageProperties_OnWorkerError;

            log.Info("Created CoverSearchDialog");
        }

        /// <summary>
        /// Null unless the dialog ended with OK and a non-empty cover address is selected.
        /// </summary>
        public string CoverUriString
        {
            get
            {
                if (!this.Result)
                    return null;

                string coverUriString = PageProperties.CurrentSelectedCoverUriString;
                if (null == coverUriString || coverUriString.Length == 0)
                    return null;

                return coverUriString;
            }
        }

        private void ResultsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is used; a deselection, or an item that is not a
            // DiscogsResult, leaves the current cover as it is.
            var selectedItem = e.AddedItems.Count > 0 ? e.AddedItems[0] as DiscogsResult : null;
            if (selectedItem == null)
                return;

            PageProperties.CurrentCoverToLoad = selectedItem.OnlineCoverImage;
            PageProperties.DoGetSelectedCoverImageAsync(selectedItem.OnlineCoverImage);
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Focus moves to the button before the search starts, so the control that had focus
            // loses it first.
            if (!this.searchButton.IsFocused)
            {
                this.searchButton.Focus();
            }
            this.PageProperties.DoLoadSearchResultsAsync();
        }

        /// <summary>
        /// Raised on the worker thread, so the message is shown through the dispatcher.
        /// </summary>
        private void PageProperties_OnWorkerError(object sender, string errorMessage)
        {
            Dispatcher.BeginInvoke(new System.Action(() => MusicStudioMessagebox.ShowMessage(this, Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"), errorMessage, false)));
        }

        private void CoverSearchDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes the default role away from OK, so pressing Enter does not trigger it.
            setOkButtonAsDefault(false);
        }
    }
}
