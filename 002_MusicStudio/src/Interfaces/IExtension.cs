/*
 * Describes a playlist file format, together with the application associated with it and that
 * application's icon.
 */
using System.Windows.Media.Imaging;

namespace MusicStudio.Interfaces
{
    public interface IExtension
    {
        string Name { get; set; }
        string ID { get; set; }
        string FileExtension { get; set; }
        string ApplicationName { get; set; }
        string DisplayName { get; set; }
        BitmapSource ApplicationIcon { get; set; }
        /// <summary>
        /// Tells whether paths are written relative to the playlist file; each playlist class shown
        /// sets this to false.
        /// </summary>
        bool IsRelativePath { get; set; }
    }
}
