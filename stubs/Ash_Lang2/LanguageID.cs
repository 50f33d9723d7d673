// Replacement for the maker's localization library (LangID2): language ids.
using System.Globalization;

namespace LangID2.Interop
{
    /// <summary>
    /// A language id such as "en-us" (language, optionally a region); kept in lower case with '-'.
    /// </summary>
    public class LanguageID
    {
        /// <summary>Parses "en-us", "en_US" or "de".</summary>
        public LanguageID(string id)
        {
            FullID = id.Trim().Replace('_', '-').ToLowerInvariant();
        }

        /// <summary>The id, e.g. "en-us".</summary>
        public string FullID { get; }

        /// <summary>The user's UI language; "en-us" when the system names none.</summary>
        public static LanguageID SystemLanguageID
        {
            get
            {
                string name = CultureInfo.CurrentUICulture.Name;
                return new LanguageID(name.Length > 0 ? name : "en-us");
            }
        }
    }
}
