// Replacement for the audio engine's exceptions (MusicStudio.Interop.Exceptions).
using System;

namespace MusicStudio.Interop.Exceptions
{
    /// <summary>
    /// An engine error; the message can be shown to the user.
    /// </summary>
    public class MusicStudioInteropException : Exception
    {
        public MusicStudioInteropException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// A file's tags could not be read or written.
    /// </summary>
    public class FileTagException : MusicStudioInteropException
    {
        public FileTagException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
