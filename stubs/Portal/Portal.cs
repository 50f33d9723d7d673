// Replacement for the maker's online album and cover lookup (Portal): the portals read a local
// catalogue folder named by the environment setting MUSICSTUDIO_CATALOG_DIR. An entry is a file
// "<freedb disc id>.txt" in xmcd form (DTITLE=Artist / Album, DYEAR=, DGENRE=, TTITLEn=Title or
// Artist / Title); its cover is "<disc id>.jpg" (or .jpeg, .png) beside it. No folder: no results.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Portal.Types
{
    /// <summary>
    /// Parameters of a portal.
    /// </summary>
    public enum Param
    {
        ApplicationName,
        ApplicationVersion
    }
}

namespace Portal
{
    /// <summary>
    /// Creates the portals.
    /// </summary>
    public static class PortalManager
    {
        /// <summary>
        /// Identifies the product to the server; the local catalogue does not need it.
        /// </summary>
        public static void SetProductNumber(string productNumber)
        {
        }

        /// <summary>
        /// "freedb" or "discogs"; null for other names.
        /// </summary>
        public static PortalObject CreatePortalByName(string name)
        {
            switch (name)
            {
                case "freedb":
                    return new FreeDB.FreeDB();
                case "discogs":
                    return new Discogs.Discogs();
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Base of all portal objects. Instance is a non-zero handle until the object is disposed.
    /// </summary>
    public class PortalObject : IDisposable
    {
        #region Members
        private static long m_lastHandle;
        #endregion

        public PortalObject()
        {
            Instance = new IntPtr(Interlocked.Increment(ref m_lastHandle));
        }

        public IntPtr Instance { get; private set; }

        public void Dispose()
        {
            Instance = IntPtr.Zero;
        }
    }

    /// <summary>
    /// One catalogue entry.
    /// </summary>
    internal class CatalogEntry
    {
        #region Members
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();
        #endregion

        private CatalogEntry(string file)
        {
            File = file;
            Titles = new List<string>();
            Artists = new List<string>();
            foreach (string line in System.IO.File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0)
                {
                    continue;
                }
                string key = line.Substring(0, eq).Trim();
                string value;
                m_values.TryGetValue(key, out value);
                m_values[key] = value + line.Substring(eq + 1);
            }
            string[] title = Split(Get("DTITLE"), null);
            Artist = title[0];
            Album = title[1];
            while (m_values.ContainsKey("TTITLE" + Titles.Count))
            {
                string[] track = Split(m_values["TTITLE" + Titles.Count], Artist);
                Artists.Add(track[0]);
                Titles.Add(track[1]);
            }
        }

        #region Properties
        public string File { get; private set; }
        public string Artist { get; private set; }
        public string Album { get; private set; }
        public List<string> Titles { get; private set; }
        public List<string> Artists { get; private set; }

        /// <summary>
        /// The cover image beside the entry, or null.
        /// </summary>
        public string CoverFile
        {
            get
            {
                string stem = Path.ChangeExtension(File, null);
                return new[] { ".jpg", ".jpeg", ".png" }.Select(ext => stem + ext).FirstOrDefault(System.IO.File.Exists);
            }
        }
        #endregion

        #region Methods
        public string Get(string key)
        {
            string value;
            return m_values.TryGetValue(key, out value) ? value.Trim() : null;
        }

        /// <summary>
        /// Reads the entry of a disc id, or null.
        /// </summary>
        public static CatalogEntry Load(string discId)
        {
            string folder = Environment.GetEnvironmentVariable("MUSICSTUDIO_CATALOG_DIR");
            string file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, discId + ".txt");
            return file != null && System.IO.File.Exists(file) ? new CatalogEntry(file) : null;
        }

        /// <summary>
        /// All entries, in file name order.
        /// </summary>
        public static IEnumerable<CatalogEntry> All()
        {
            string folder = Environment.GetEnvironmentVariable("MUSICSTUDIO_CATALOG_DIR");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new CatalogEntry[0];
            }
            return Directory.GetFiles(folder, "*.txt").OrderBy(f => f, StringComparer.Ordinal).Select(f => new CatalogEntry(f));
        }

        /// <summary>
        /// "Artist / Title" gives both; without " / " the artist is the fallback (or the text).
        /// </summary>
        private static string[] Split(string text, string fallbackArtist)
        {
            text = text ?? "";
            int split = text.IndexOf(" / ", StringComparison.Ordinal);
            if (split < 0)
            {
                return new[] { fallbackArtist ?? text.Trim(), text.Trim() };
            }
            return new[] { text.Substring(0, split).Trim(), text.Substring(split + 3).Trim() };
        }
        #endregion
    }
}
