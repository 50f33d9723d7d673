/*
 * Supplies the artist and album name used to search for a cover.
 */
namespace MusicStudio.Interfaces
{
    public interface ICoverSearchDataProvider
    {
        string Artist { get; }

        string AlbumName { get; }
    }
}
