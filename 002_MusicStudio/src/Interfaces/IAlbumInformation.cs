namespace MusicStudio.Interfaces
{
    /// <summary>
    /// Project that carries the album information of an audio CD.
    /// </summary>
    public interface IAlbumInformation
    {
        string AlbumName { get; set; }
        string Artist { get; set; }
        string Genre { get; set; }
        /// <summary>
        /// Year as entered; the rip page parses it as a number.
        /// </summary>
        string Year { get; set; }

        /// <summary>
        /// Clears all album fields.
        /// </summary>
        void Reset();
    }
}
