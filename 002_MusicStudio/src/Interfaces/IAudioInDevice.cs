/*
 * Contract for choosing an audio recording device from three separately listed device collections.
 */
using MusicStudio.Classes;
using System.Collections.ObjectModel;

namespace MusicStudio.Interfaces
{
    public interface IAudioInDevice
    {
        ObservableCollection<AudioRecordingDevice> MMSystemDevices { get; }
        ObservableCollection<AudioRecordingDevice> DirectShowDevices { get; }
        ObservableCollection<AudioRecordingDevice> WASAPIDevices { get; }
        /// <summary>
        /// The device currently chosen; it is settable and is declared independently of the three
        /// collections.
        /// </summary>
        AudioRecordingDevice AudioInDevice { get; set; }
    }
}
