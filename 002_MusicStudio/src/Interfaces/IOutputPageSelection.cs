/*
 * Contract for choosing which output pages change and whether all output settings may be kept.
 */
using MusicStudio.Classes;
namespace MusicStudio.Interfaces
{
    public interface IOutputPageSelection
    {
        OutputPagesChangeOptions OutputPageSelection { get; set; }
        bool AllowKeepAllOutputSettings { get; }
    }
}
