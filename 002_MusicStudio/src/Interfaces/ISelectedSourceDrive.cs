/*
 * Adds a selected source drive and an eject-after-read option to drive selection.
 */
using MusicStudio.Classes;

namespace MusicStudio.Interfaces
{
    public interface ISelectedSourceDrive : ISelectedDrive
    {
        AdavDrive SelectedSourceDrive { get; set; }
        bool EjectSourceDiscAfterReading { get; set; }
    }
}
