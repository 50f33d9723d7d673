// Replacement for the maker's online cover lookup (Portal.Discogs): searches the catalogue folder
// MUSICSTUDIO_CATALOG_DIR for entries with a cover image and returns the image's file URI.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Portal.Discogs
{
    /// <summary>
    /// The release search.
    /// </summary>
    public class Discogs : PortalObject
    {
        public Search CreateSearch()
        {
            return new Search();
        }

        /// <summary>
        /// Finds the entries with a cover whose album line and track titles contain every word of
        /// the artist and title searched for (case ignored).
        /// </summary>
        public SearchResult ExecuteSearch(Search search)
        {
            string[] words = (search.Artist + " " + search.Title).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            SearchResult result = new SearchResult();
            foreach (CatalogEntry entry in CatalogEntry.All())
            {
                string cover = entry.CoverFile;
                string text = entry.Get("DTITLE") + " " + string.Join(" ", entry.Titles);
                if (cover != null && words.All(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    result.Items.Add(new SearchResultItem(entry.Artist + " - " + entry.Album, new Uri(cover).AbsoluteUri));
                }
            }
            return result;
        }
    }

    /// <summary>
    /// What to search for.
    /// </summary>
    public class Search : PortalObject
    {
        internal string Artist { get; private set; }
        internal string Title { get; private set; }

        public void SetArtist(string artist)
        {
            Artist = artist;
        }

        public void SetTitle(string title)
        {
            Title = title;
        }
    }

    /// <summary>
    /// The releases found.
    /// </summary>
    public class SearchResult : PortalObject
    {
        private readonly List<SearchResultItem> m_items = new List<SearchResultItem>();

        internal List<SearchResultItem> Items
        {
            get { return m_items; }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public SearchResultItem this[int index]
        {
            get { return Items[index]; }
        }
    }

    /// <summary>
    /// One release: its title and the URL of its cover image.
    /// </summary>
    public class SearchResultItem : PortalObject
    {
        internal SearchResultItem(string title, string coverImage)
        {
            Title = title;
            CoverImage = coverImage;
        }

        public string Title { get; private set; }
        public string CoverImage { get; private set; }
    }
}
