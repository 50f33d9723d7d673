// Replacement for the maker's localization library (Ash_Lang2): text lookup. No language files
// ship, so every text is the caller's fallback.
namespace Ash_Lang2.Interop
{
    /// <summary>
    /// Localized texts.
    /// </summary>
    public static class Lang
    {
        /// <summary>
        /// The text for a key in the current language; the fallback text, as there are no translations.
        /// </summary>
        public static string _(string key, string fallback)
        {
            return fallback;
        }
    }
}
