/*
 * Contract for a codec control that exposes only a display name.
 */
namespace MusicStudio.Interfaces
{
    public interface ICodecControl
    {
        string DisplayName { get; }
    }
}
