/*
 * Contract for holding the selected codec, which is settable.
 */
using MusicStudio.Classes;

namespace MusicStudio.Interfaces
{
    public interface ISelectedCodec
    {
        ICodec Codec { get; set; }
    }
}
