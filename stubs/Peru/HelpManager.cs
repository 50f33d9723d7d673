// Replacement for the maker's base framework (Peru): opens topics of a compiled help (.chm) file.
using System;

namespace Peru
{
    /// <summary>
    /// Creates help file objects.
    /// </summary>
    public static class HelpManager
    {
        /// <summary>Opens a help file.</summary>
        public static HelpFile CreateHelp(Uri chmFile)
        {
            return new HelpFile(Pathes.UriToNativePath(chmFile));
        }
    }

    /// <summary>
    /// A .chm file. Topics open through WinForms Help in the Windows build; the plain net10.0
    /// build (for libraries only) shows nothing.
    /// </summary>
    public class HelpFile : IDisposable
    {
        private readonly string m_path;

        internal HelpFile(string path)
        {
            m_path = path;
        }

        /// <summary>Shows a topic page (e.g. "page.htm") of the help file.</summary>
        public void ShowTopic(string topic)
        {
#if WINDOWS
            global::System.Windows.Forms.Help.ShowHelp(null, m_path, global::System.Windows.Forms.HelpNavigator.Topic, topic);
#endif
        }

        /// <summary>Nothing to release; the help window stays open.</summary>
        public void Dispose()
        {
        }
    }
}
