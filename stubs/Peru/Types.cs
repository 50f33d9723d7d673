// Replacement for the maker's base framework (Peru): enums of the sound-card input devices.
namespace Peru.Types
{
    /// <summary>
    /// The Windows audio API a device is reached through.
    /// </summary>
    public enum MediaAPI
    {
        UNKNOWN,
        MMSYSTEM,
        DIRECTSHOW,
        WASAPI
    }

    /// <summary>
    /// The state of an audio device.
    /// </summary>
    public enum AudioDeviceState
    {
        UNKNOWN,
        PRESENT,
        SELECTED,
        MISSING
    }
}
