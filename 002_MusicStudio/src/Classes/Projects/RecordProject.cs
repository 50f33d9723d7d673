/*
 * Builds a recording project that, when constructed, asks Peru.Media for its audio input devices
 * and sorts each one into one of three observable lists by media API: MMSystem, DirectShow or
 * WASAPI. Devices of any other API are disposed. The page binds to these lists and picks one
 * wrapper as AudioInDevice, and changing that selection stops a recording that is running on the
 * old device. The output filename and folder go through Load and Store, whose baseID carries a
 * %SETTING% placeholder that is replaced by each setting key. CleanUp disposes the folder URI and
 * every device wrapper, then empties the lists.
 */
using System;
using System.Windows;
using Common.Logging;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Ash_Lang2.Interop;
using Ash_Inet;
using Peru;
using Peru.Types;
using Peru.Media;
using Common;
using MusicStudio.Interfaces;
using System.Collections.ObjectModel;

namespace MusicStudio.Classes.Projects
{
    public class RecordProject : MusicTracksProject, ISelectedCodec, IAudioInDevice, ISelectedFilename
    {
        /// <summary>
        /// Shared by all instances; here it only logs each device found during construction.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();


        /// <summary>
        /// The current choice, null until the page sets one. CleanUp resets it to null without
        /// calling Dispose on it.
        /// </summary>
        private AudioRecordingDevice selectedDevice;
        /// <summary>
        /// Holds wrappers for MMSystem devices; the next two lists hold DirectShow and WASAPI
        /// devices. Each list is created once per instance and filled only by the constructor.
        /// </summary>
        private ObservableCollection<AudioRecordingDevice> mmSystemDevices = new ObservableCollection<AudioRecordingDevice>();
        private ObservableCollection<AudioRecordingDevice> directShowDevices = new ObservableCollection<AudioRecordingDevice>();
        private ObservableCollection<AudioRecordingDevice> wasapiDevices = new ObservableCollection<AudioRecordingDevice>();

        /// <summary>
        /// Output folder; SetSelectedFolder replaces it and disposes the previous value first.
        /// </summary>
        private Peru.Uri m_selectedFolder;


        public RecordProject()
            : base()
        {
            AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RECORD);

            log.Info("Collecting recording devices");
            // Walks the device list by index and skips null entries. The continue in each branch
            // puts every device into at most one list, and stops later API checks from running
            // once a match is found.
            for (int i = 0; i < Peru.Media.System.AudioInDevices.Count; i++)
            {
                AudioInDevice dev = Peru.Media.System.AudioInDevices[i];
                if (dev == null)
                    continue;

                if (dev.MediaAPI == MediaAPI.MMSYSTEM)
                {
                    logDevice(dev, "MMSystem");
                    mmSystemDevices.Add(new AudioRecordingDevice(dev));
                    continue;
                }
                if (dev.MediaAPI == MediaAPI.DIRECTSHOW)
                {
                    logDevice(dev, "DirectShow");
                    directShowDevices.Add(new AudioRecordingDevice(dev));
                    continue;
                }
                if (dev.MediaAPI == MediaAPI.WASAPI)
                {
                    logDevice(dev, "WASAPI");
                    wasapiDevices.Add(new AudioRecordingDevice(dev));
                    continue;
                }
                else
                {
                    // A device of any other API is not kept, so it is released here. The null
                    // assignment only clears the loop variable.
                    dev.Dispose();
                    dev = null;
                }
            }
        }


        private void logDevice(Peru.Media.AudioInDevice device, string apiLayer)
        {
            // Writes the API layer in brackets before the device name, for example "[WASAPI]
            // Microphone".
            log.Info("[" + apiLayer + "] " + device.Name);
        }


        #region ---------- Properties ----------

        public override string ID
        {
            get { return "record"; }
        }


        #endregion



        /// <summary>
        /// Runs the base clean-up first, then releases what this class owns. Every wrapper is
        /// disposed before its list is cleared, so the lists end up empty but remain usable.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();

            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();
            m_selectedFolder = null;

            selectedDevice = null;

            for (int i = 0; i < mmSystemDevices.Count; i++)
            {
                AudioRecordingDevice dev = mmSystemDevices[i];
                dev.Dispose();
            }
            mmSystemDevices.Clear();

            for (int i = 0; i < directShowDevices.Count; i++)
            {
                AudioRecordingDevice dev = directShowDevices[i];
                dev.Dispose();
                dev = null;
            }
            directShowDevices.Clear();

            for (int i = 0; i < wasapiDevices.Count; i++)
            {
                AudioRecordingDevice dev = wasapiDevices[i];
                dev.Dispose();
                dev = null;
            }
            wasapiDevices.Clear();
        }

        /// <summary>
        /// Adds no condition of its own: the page can be left whenever the base class allows it.
        /// </summary>
        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            if (!base.CanLeavePage(nextPage, page))
                return false;

            return true;
        }

        public override IWorker CreateWorker()
        {
            return null;
        }


        #region ---------- ISelectedCodec ----------

        public ICodec Codec
        {
            get;
            set;
        }

        #endregion


        #region ---------- IAudioInDevice ----------

        public ObservableCollection<AudioRecordingDevice> MMSystemDevices
        {
            get { return mmSystemDevices; }
        }
        public ObservableCollection<AudioRecordingDevice> DirectShowDevices
        {
            get { return directShowDevices; }
        }
        public ObservableCollection<AudioRecordingDevice> WASAPIDevices
        {
            get { return wasapiDevices; }
        }


        public AudioRecordingDevice AudioInDevice
        {
            get
            {
                return selectedDevice;
            }
            // If the old device is recording, DontAddFile is set before StopRecording(true) is
            // called. The notification is raised even when the same device is assigned again;
            // RecordPageContext filters out that case before calling here.
            set
            {
                if ((selectedDevice != null) && selectedDevice.IsRecording)
                {
                    selectedDevice.DontAddFile = true;
                    selectedDevice.StopRecording(true);
                }

                selectedDevice = value;
                OnPropertyChanged("AudioInDevice");
            }
        }
        #endregion



        #region ---------- ISelectedFilename ----------

        public string Filename
        {
            get;
            set;
        }

        public Peru.Uri SelectedFolder
        {
            get
            {
                return m_selectedFolder;
            }
        }

        /// <summary>
        /// Disposes the old URI before converting the new string, so any reference to the old
        /// object is stale after this call. The method always returns true.
        /// </summary>
        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            if (m_selectedFolder != null)
                m_selectedFolder.Dispose();

            m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);
            return true;
        }

        #endregion



        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.classes.RecordProject.TracklistDescription", "Please record some tracks."); }
        }

        /// <summary>
        /// Each key is built by replacing %SETTING% in baseID with a setting name. The filename
        /// falls back to a localized default. A missing path loads as an empty string, which is
        /// still passed to SetSelectedFolder.
        /// </summary>
        public override void Load(string baseID)
        {
            // Output settings ------
            Filename = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Filename), Lang._("MusicStudio.Classes.RecordProject.DefaultFilename", "My New Record"));

            string sPath = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            SetSelectedFolder(sPath);
        }

        public override void Store(string baseID)
        {
            // Output settings ------
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Filename), Filename);

            // A null or empty folder is written as an empty string, and Load treats that the same
            // way as a missing value.
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            else
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
        }

    }
}
