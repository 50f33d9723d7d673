/*
 * Extends playlist extension selection with a create flag and a file name.
 */
namespace MusicStudio.Interfaces
{
    public interface IPlaylistSettings : ISelectedPlaylistExtension
    {
        bool DoCreatePlaylist { get; set; }
        string PlaylistFileName { get; set; }
    }
}
