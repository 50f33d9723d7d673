// Replacement for the maker's localization library (Ash_Lang2): language sources and the current language.
using System;
using System.Collections.Generic;
using System.IO;
using LangID2.Interop;

namespace Ash_Lang2
{
    /// <summary>
    /// Keeps the language folders of each module and the current language. A module offers a
    /// language when one of its folders holds a file "&lt;module&gt;-&lt;lang&gt;.&lt;any extension&gt;",
    /// e.g. "MusicStudioCS-de-de.lng".
    /// </summary>
    public static class AshLangManager
    {
        #region Fields

        private static readonly List<KeyValuePair<string, string>> m_sources = new List<KeyValuePair<string, string>>();
        private static LanguageID m_currentLanguage = LanguageID.SystemLanguageID;

        #endregion

        #region Events and properties

        /// <summary>Raised after <see cref="CurrentLanguage"/> was set.</summary>
        public static event EventHandler LanguageChanged;

        /// <summary>The current language; the system's until set.</summary>
        public static LanguageID CurrentLanguage
        {
            get { return m_currentLanguage; }
            set
            {
                m_currentLanguage = value;
                if (LanguageChanged != null)
                {
                    LanguageChanged(null, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>Adds a language folder (a URI string) for a module.</summary>
        public static void AddEx(string folderUri, string module)
        {
            lock (m_sources)
                m_sources.Add(new KeyValuePair<string, string>(folderUri, module));
        }

        /// <summary>
        /// The file "&lt;prefix&gt;&lt;current language&gt;&lt;suffix&gt;&lt;ext&gt;" in the folder, null if it does not exist.
        /// </summary>
        public static Peru.Uri FindLocalizedFile(Peru.Uri folder, string prefix, string suffix, string ext)
        {
            string path = Path.Combine(Peru.Pathes.UriToNativePath(folder), prefix + m_currentLanguage.FullID + suffix + ext);
            return File.Exists(path) ? Peru.Pathes.NativePathToUri(path) : null;
        }

        /// <summary>
        /// The languages a module offers (see the class comment), always with the current one,
        /// sorted by id.
        /// </summary>
        public static List<LanguageID> GetLanguages(string module)
        {
            SortedSet<string> ids = new SortedSet<string> { m_currentLanguage.FullID };
            lock (m_sources)
            {
                foreach (KeyValuePair<string, string> source in m_sources)
                {
                    string folder = Peru.Pathes.UriToNativePath(new Peru.Uri(source.Key));
                    if (!string.Equals(source.Value, module, StringComparison.OrdinalIgnoreCase) || !Directory.Exists(folder))
                        continue;
                    foreach (string file in Directory.GetFiles(folder, module + "-*.*"))
                    {
                        string name = Path.GetFileNameWithoutExtension(file);
                        ids.Add(new LanguageID(name.Substring(module.Length + 1)).FullID);
                    }
                }
            }
            List<LanguageID> languages = new List<LanguageID>();
            foreach (string id in ids)
                languages.Add(new LanguageID(id));
            return languages;
        }

        #endregion
    }
}
