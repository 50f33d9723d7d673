/*
 * Contract for holding the selected playlist extension, which is settable.
 */
namespace MusicStudio.Interfaces
{
    public interface ISelectedPlaylistExtension
    {
        IExtension PlaylistExtension { get; set; }
    }
}
