// Replacement for the audio engine's command interface (MusicStudio.Interop.Interfaces).
using System;

namespace MusicStudio.Interop.Interfaces
{
    /// <summary>
    /// A command sent to a playing track.
    /// </summary>
    public interface ITrackCommand : IDisposable
    {
    }
}
