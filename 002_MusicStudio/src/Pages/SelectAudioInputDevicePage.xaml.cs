/*
 * Lets the user pick a recording device from one of three media APIs (MMSystem, DirectShow,
 * WASAPI) as one step of the wizard, working on the shared project from AppInfo. On the first
 * Loaded event it chooses a default API from the OS and the APIs that have devices. Entering the
 * page sends the user back when no devices exist, or reselects an already chosen device. Leaving
 * forward requires a selection, stops any running test recording and logs the choice, while the
 * test button starts or stops a test recording.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Win32;
using Peru;
using Peru.Types;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Dialogs;

namespace MusicStudio.Pages
{
	/// <summary>
	/// Interaction logic for SelectAudioInputDevicePage.xaml
	/// </summary>
	public partial class SelectAudioInputDevicePage : WizardPage
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Guards the Loaded handler so the default API is chosen only once, even if Loaded fires
		/// again when the page is shown again.
		/// </summary>
		private bool loaded = false;

		public SelectAudioInputDevicePage()
			: base()
		{
			InitializeComponent();

			this.PageTitle = Lang._("MusicStudio.Pages.SelectAudioInputDevicePage.Title", "Select the recording device");
			this.HelpTopic = MusicStudio.Constants.HelpTopic_SelectAudioInputDevicePage;
		}

		private void SelectAudioInputDevicePage_Loaded(object sender, RoutedEventArgs e)
		{
			if (!this.loaded)
			{
				// Setup the initial state of the page.
				this.PageProperties.SetProject(AppInfo.Project);

				// If the project does not implement IAudioInDevice, o is null and the media API is
				// left as it is.
				IAudioInDevice o = AppInfo.GetProjectAs<IAudioInDevice>();
				if (o != null)
				{
					MediaAPI? defaultMediaApi = null;

					// Preference order depends on the OS: with MMSystem and WASAPI devices both
					// present, XP gets MMSYSTEM and other versions get WASAPI.
					if (Peru.System.IsWinXP())
					{
						if (this.PageProperties.HasMMSystemDevices)
						{
							defaultMediaApi = MediaAPI.MMSYSTEM;
						}
						else if (this.PageProperties.HasDirectShowDevices)
						{
							defaultMediaApi = MediaAPI.DIRECTSHOW;
						}
						else if (this.PageProperties.HasWasapiDevices)
						{
							defaultMediaApi = MediaAPI.WASAPI;
						}
					}
					else
					{
						if (this.PageProperties.HasWasapiDevices)
						{
							defaultMediaApi = MediaAPI.WASAPI;
						}
						else if (this.PageProperties.HasMMSystemDevices)
						{
							defaultMediaApi = MediaAPI.MMSYSTEM;
						}
						else if (this.PageProperties.HasDirectShowDevices)
						{
							defaultMediaApi = MediaAPI.DIRECTSHOW;
						}
					}

					// Stays null when no API reports devices, so MediaApi keeps its current value.
					if (defaultMediaApi != null)
					{
						this.PageProperties.MediaApi = defaultMediaApi.Value;
					}
				}

				this.loaded = true;
			}
		}

		private void showNoDevicesFoundMessage()
		{
			MusicStudioMessagebox.ShowMessage(
				AppInfo.MainWindow,
				Lang._("MusicStudio.Messages.Information.Caption", "Information"),
				Lang._("MusicStudio.Projects.RecordProject.Message.NoDevicesFound.Text", "No recording devices found."), false);
			// Set before PreviousPage is called so the flag is in place for that navigation.
			this.GoBackToMainPageWithoutWarning = true;
			AppInfo.Wizard.PreviousPage();
		}

		/// <summary>
		/// Backward moves are allowed whenever the base class allows them; only forward moves are
		/// checked here.
		/// </summary>
		public override bool CanLeavePage(bool nextPage)
		{
			if (!base.CanLeavePage(nextPage))
			{
				return false;
			}

			if (nextPage)
			{
				// Make sure there are some devices to select.
				if (!this.PageProperties.HasMMSystemDevices && !this.PageProperties.HasDirectShowDevices && !this.PageProperties.HasWasapiDevices)
				{
					this.showNoDevicesFoundMessage();
					return false;
				}

				// Make sure something's selected.
				IAudioInDevice o = AppInfo.GetProjectAs<IAudioInDevice>();
				// Covers both a project without IAudioInDevice and one where no device has been
				// chosen yet.
				if (o == null || o.AudioInDevice == null)
				{
					// Alert the user that something needs to be selected, unless they want to go back.
					MusicStudioMessagebox.ShowMessage(
						AppInfo.MainWindow,
						Lang._("MusicStudio.Messages.Information.Caption", "Information"),
						Lang._("MusicStudio.Projects.RecordProject.Message.NoDeviceSelected.Text", "Please select a recording device."), false);
					return false;
				}
			}

			return true;
		}

		public override void OnEntered(bool nextPage)
		{
			base.OnEntered(nextPage);

			// Make sure there are some devices to select.
			if (!this.PageProperties.HasMMSystemDevices && !this.PageProperties.HasDirectShowDevices && !this.PageProperties.HasWasapiDevices)
			{
				this.showNoDevicesFoundMessage();
				return;
			}

			// Select the device if the device is already set.
			IAudioInDevice o = AppInfo.GetProjectAs<IAudioInDevice>();
			if (o != null && o.AudioInDevice != null)
			{
				// MediaApi is switched first so the list shows that API's devices; UpdateLayout
				// then forces item containers to be generated, since ContainerFromItem can return
				// null for items without a container.
				this.PageProperties.MediaApi = o.AudioInDevice.MediaAPI;

				this.AudioDeviceListView.UpdateLayout();

				DependencyObject container = this.AudioDeviceListView.ItemContainerGenerator.ContainerFromItem(o.AudioInDevice);
				ListViewItem item = container as ListViewItem;
				// If no container is found, nothing is selected and no error is raised.
				if (item != null)
				{
					item.IsSelected = true;
					item.Focus();
				}
			}
		}

		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			if (nextPage)
			{
				IAudioInDevice o = AppInfo.GetProjectAs<IAudioInDevice>();

				// Make sure that no recording is in progress.
				if (o.AudioInDevice.IsRecording)
				{
					// DontAddFile is set before StopRecording(true), the same order the test
					// button uses.
					o.AudioInDevice.DontAddFile = true;
					o.AudioInDevice.StopRecording(true);
				}

				// Any MediaAPI value not matched below is logged as UNKNOWN.
				string sApiName = "UNKNOWN";
				if (o.AudioInDevice.MediaAPI == MediaAPI.MMSYSTEM)
				{
					sApiName = "MMSystem";
				}
				else if (o.AudioInDevice.MediaAPI == MediaAPI.DIRECTSHOW)
				{
					sApiName = "DirectShow";
				}
				else if (o.AudioInDevice.MediaAPI == MediaAPI.WASAPI)
				{
					sApiName = "WASAPI";
				}

				log.Info("Selected recording device: [" + sApiName + "] " + o.AudioInDevice.Name);
			}
		}

		private void ApiButton_Click(object sender, RoutedEventArgs e)
		{
			ButtonBase button = sender as ButtonBase;
			if (button == null)
			{
				return;
			}

			// Tags are compared case-sensitively, so a button must carry exactly "MMSystem",
			// "DirectShow" or "Wasapi"; any other tag is ignored.
			string api = button.Tag as string;
			if (api == "MMSystem")
			{
				this.PageProperties.MediaApi = MediaAPI.MMSYSTEM;
			}
			else if (api == "DirectShow")
			{
				this.PageProperties.MediaApi = MediaAPI.DIRECTSHOW;
			}
			else if (api == "Wasapi")
			{
				this.PageProperties.MediaApi = MediaAPI.WASAPI;
			}
		}

		private void TestAudioDeviceButton_Click(object sender, System.EventArgs e)
		{
			IAudioInDevice o = AppInfo.GetProjectAs<IAudioInDevice>();
			if (o == null || o.AudioInDevice == null)
			{
				return;
			}

			// Disabled while the recording is toggled and re-enabled on every path that follows.
			this.TestAudioDeviceButton.IsEnabled = false;

			if (o.AudioInDevice.IsRecording)
			{
				o.AudioInDevice.DontAddFile = true;
				o.AudioInDevice.StopRecording(true);
			}
			else
			{
				// When the device cannot record, its last error is shown through the same handler
				// used for asynchronous errors, and no recording starts.
				if (!o.AudioInDevice.CanRecord)
				{
					this.AudioInDevice_OnRecordingError(this, o.AudioInDevice.LastRecordingErrorType, o.AudioInDevice.LastLocalizedRecordingErrorMessage);
					this.TestAudioDeviceButton.IsEnabled = true;
					return;
				}

				// Returns without waiting; errors during the test recording arrive through the
				// callback.
				o.AudioInDevice.StartTestRecordingAsync(new AudioRecordingDevice.RecordingErrorHandler(AudioInDevice_OnRecordingError));
			}

			this.TestAudioDeviceButton.IsEnabled = true;
		}

		/// <summary>
		/// Ignores the sender and error type and shows only the localized message under the
		/// Information caption.
		/// </summary>
		private void AudioInDevice_OnRecordingError(object sender, string sErrorType, string sLocalizedErrorMessage)
		{
			MusicStudioMessagebox.ShowMessage(
				AppInfo.MainWindow,
				Lang._("MusicStudio.Messages.Information.Caption", "Information"),
				sLocalizedErrorMessage, false);
		}
	}
}
