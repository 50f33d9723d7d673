/*
 * View-model for a page where the user picks an audio recording input device. It keeps the chosen
 * media API and a project. When that project also implements IAudioInDevice, it supplies one
 * device list per API (MMSystem, WASAPI, DirectShow) and stores the chosen device. Setting the
 * project or the API raises change notifications so bound views re-read Devices and
 * SelectedDevice, and choosing a different API clears the current selection first. When
 * IsInDesignMode is true, most properties return fixed sample data instead of reading the project.
 */
using System.Collections.ObjectModel;
using Ash_Lang = Ash_Lang2.Interop.Lang;

namespace MusicStudio.Classes
{
    using Peru = Peru.Types;

    public class SelectAudioInputDevicePageContext : BaseBindingItem
    {
        /// <summary>
        /// Starts as UNKNOWN, for which Devices returns an empty collection until MediaApi or one
        /// of the Is...ApiSelected setters picks an API.
        /// </summary>
        private Peru.MediaAPI m_selectedApi = Peru.MediaAPI.UNKNOWN;
        private MusicStudio.Interfaces.IProject m_project;
        /// <summary>
        /// This is the same object as m_project, cast to IAudioInDevice. It is null when the
        /// project does not implement that interface, which makes every Has...Devices false,
        /// Devices empty and SelectedDevice null.
        /// </summary>
        private MusicStudio.Interfaces.IAudioInDevice m_audioProject;

        public SelectAudioInputDevicePageContext()
        {
            if (IsInDesignMode == true) m_selectedApi = Peru.MediaAPI.DIRECTSHOW;
        }

        public void SetProject(MusicStudio.Interfaces.IProject project)
        {
            // Passing the current project again returns early, so no notifications are raised.
            if (project == m_project) return;
            m_project = project;
            // Using "as" yields null instead of throwing when the project has no audio-in support.
            m_audioProject = project as MusicStudio.Interfaces.IAudioInDevice;
            OnPropertyChanged("HasMMSystemDevices");
            OnPropertyChanged("HasDirectShowDevices");
            OnPropertyChanged("HasWasapiDevices");
            OnPropertyChanged("Devices");
            OnPropertyChanged("SelectedDevice");
        }

        public Peru.MediaAPI MediaApi
        {
            get { return m_selectedApi; }
            set {
                if (m_selectedApi == value) return;
                m_selectedApi = value;
                // Going through the SelectedDevice setter writes null into the project's
                // AudioInDevice and raises SelectedDevice and IsDeviceSelected before Devices is
                // re-announced. A device from the previous API therefore never stays selected
                // against another API's list.
                SelectedDevice = null;
                OnPropertyChanged("MediaApi");
                OnPropertyChanged("IsMMSystemApiSelected");
                OnPropertyChanged("IsWasapiApiSelected");
                OnPropertyChanged("IsDirectShowApiSelected");
                OnPropertyChanged("Devices");
            }
        }

        public bool IsMMSystemApiSelected
        {
            get { return (m_selectedApi == Peru.MediaAPI.MMSYSTEM); }
            // Only true has an effect and false is ignored. A flag turns false only because
            // another API was chosen, so the three flags act as one exclusive choice.
            set { if (value == true) MediaApi = Peru.MediaAPI.MMSYSTEM; }
        }
        public bool HasMMSystemDevices
        {
            get {
                if (IsInDesignMode == true) return true;
                return (m_audioProject != null) && (m_audioProject.MMSystemDevices.Count > 0);
            }
        }
        public bool IsWasapiApiSelected
        {
            get { return (m_selectedApi == Peru.MediaAPI.WASAPI); }
            set { if (value == true) MediaApi = Peru.MediaAPI.WASAPI; }
        }
        public bool HasWasapiDevices
        {
            get {
                if (IsInDesignMode == true) return true;
                return (m_audioProject != null) && (m_audioProject.WASAPIDevices.Count > 0);
            }
        }
        public bool IsDirectShowApiSelected
        {
            get { return (m_selectedApi == Peru.MediaAPI.DIRECTSHOW); }
            set { if (value == true) MediaApi = Peru.MediaAPI.DIRECTSHOW; }
        }
        public bool HasDirectShowDevices
        {
            get {
                // Unlike the other two Has...Devices properties, design mode reports false here.
                if (IsInDesignMode == true) return false;
                return (m_audioProject != null) && (m_audioProject.DirectShowDevices.Count > 0);
            }
        }

        public ObservableCollection<AudioRecordingDevice> Devices
        {
            get {
                if (IsInDesignMode == true)
                {
                    var d = new ObservableCollection<AudioRecordingDevice>();
                    d.Add(new AudioRecordingDevice("Audio Device 1", Peru.MediaAPI.MMSYSTEM, Peru.AudioDeviceState.UNKNOWN));
                    d.Add(new AudioRecordingDevice("Audio Device 2", Peru.MediaAPI.MMSYSTEM, Peru.AudioDeviceState.PRESENT));
                    // One sample entry is flagged IsSelected, so the design-time list includes a
                    // selected item.
                    AudioRecordingDevice s = new AudioRecordingDevice("Audio Device with very very long name", Peru.MediaAPI.WASAPI, Peru.AudioDeviceState.SELECTED);
                    s.IsSelected = true;
                    d.Add(s);
                    d.Add(new AudioRecordingDevice("Audio Device 4", Peru.MediaAPI.DIRECTSHOW, Peru.AudioDeviceState.MISSING));
                    return d;
                }
                // With no device project, or with UNKNOWN selected, each read returns a new empty
                // collection. Otherwise it returns whatever collection the project exposes for the
                // selected API.
                if (m_audioProject == null) return new ObservableCollection<AudioRecordingDevice>();
                if (m_selectedApi == Peru.MediaAPI.MMSYSTEM) return m_audioProject.MMSystemDevices;
                if (m_selectedApi == Peru.MediaAPI.WASAPI) return m_audioProject.WASAPIDevices;
                if (m_selectedApi == Peru.MediaAPI.DIRECTSHOW) return m_audioProject.DirectShowDevices;
                return new ObservableCollection<AudioRecordingDevice>();
            }
        }

        public AudioRecordingDevice SelectedDevice
        {
            get {
                if (IsInDesignMode == true) return new AudioRecordingDevice("Selected Recording Device", Peru.MediaAPI.DIRECTSHOW, Peru.AudioDeviceState.PRESENT);
                if (m_audioProject == null) return null;
                return m_audioProject.AudioInDevice;
            }
            // Without a device project the value is silently dropped, including the null that
            // MediaApi assigns.
            set {
                if (m_audioProject == null) return;
                // Assigning the device that is already set raises nothing.
                if (m_audioProject.AudioInDevice == value) return;
                m_audioProject.AudioInDevice = value;
                OnPropertyChanged("SelectedDevice");
                OnPropertyChanged("IsDeviceSelected");
            }
        }

        public bool IsDeviceSelected
        {
            // There is no design-mode branch here, so this is false in the designer even though
            // SelectedDevice returns a sample device there.
            get { return ( (m_audioProject != null) && (m_audioProject.AudioInDevice != null) ); }
        }

        public string DefaultTestButtonText
        {
            get {
                // Passes a key and a default text to Ash_Lang.@_.
                return Ash_Lang.@_("MusicStudio.AudioRecordingDevice.TestButtonText.Start", "Start Test");
            }
        }
    }
}
