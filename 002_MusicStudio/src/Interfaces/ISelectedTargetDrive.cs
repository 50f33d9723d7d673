/*
 * Extends ISelectedDrive with a settable target drive, erase flag and disc title, plus read-only
 * desired size and drive-exclusion setting.
 */
using MusicStudio.Classes;

namespace MusicStudio.Interfaces
{
  public interface ISelectedTargetDrive : ISelectedDrive
  {
    AdavDrive SelectedTargetDrive { get; set; }


    long DesiredSize { get; }

    bool Erase { get; set; }

    string DiscTitle { get; set; }

    bool ExcludeDrivesOfSourceTracks { get; }
  }
}
