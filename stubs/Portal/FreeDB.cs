// Replacement for the maker's online album lookup (Portal.FreeDB): computes the freedb disc id
// of the TOC and reads "<disc id>.txt" from the catalogue folder MUSICSTUDIO_CATALOG_DIR.
using System.Collections.Generic;
using Portal.Types;

namespace Portal.FreeDB
{
    /// <summary>
    /// The album lookup by disc TOC.
    /// </summary>
    public class FreeDB : PortalObject
    {
        /// <summary>
        /// Identifies the caller to the server; the local catalogue needs no parameters.
        /// </summary>
        public void SetParam(Param param, string value)
        {
        }

        public Query CreateQuery()
        {
            return new Query();
        }

        /// <summary>
        /// Finds the catalogue entry of the query's disc id (0 or 1 result).
        /// </summary>
        public QueryResponse Query(Query query)
        {
            QueryResponse response = new QueryResponse();
            CatalogEntry entry = CatalogEntry.Load(query.DiscId);
            if (entry != null)
            {
                response.Results.Add(new QueryResult(entry));
            }
            return response;
        }

        public ReadResponse Read(QueryResult result)
        {
            return new ReadResponse(result.Entry);
        }
    }

    /// <summary>
    /// The TOC of a disc.
    /// </summary>
    public class Query : PortalObject
    {
        #region Members
        private readonly List<long> m_starts = new List<long>();
        private long m_leadOut;
        #endregion

        /// <summary>
        /// Adds the next track; start, pregap and length are in blocks of 1/75 s.
        /// </summary>
        public void AddTrack(long start, long pregap, long length)
        {
            m_starts.Add(start);
            m_leadOut = start + length;
        }

        /// <summary>
        /// The freedb disc id (8 hex digits) of the tracks added; offsets count the 150 block
        /// lead-in.
        /// </summary>
        public string DiscId
        {
            get
            {
                if (m_starts.Count == 0)
                {
                    return "00000000";
                }
                long sum = 0;
                foreach (long start in m_starts)
                {
                    for (long seconds = (start + 150) / 75; seconds > 0; seconds /= 10)
                    {
                        sum += seconds % 10;
                    }
                }
                long length = (m_leadOut + 150) / 75 - (m_starts[0] + 150) / 75;
                return ((sum % 0xff) << 24 | length << 8 | (long)m_starts.Count).ToString("x8");
            }
        }
    }

    /// <summary>
    /// The albums found for a query.
    /// </summary>
    public class QueryResponse : PortalObject
    {
        private readonly List<QueryResult> m_results = new List<QueryResult>();

        internal List<QueryResult> Results
        {
            get { return m_results; }
        }

        public int Count
        {
            get { return Results.Count; }
        }

        public QueryResult getResult(int index)
        {
            return Results[index];
        }
    }

    /// <summary>
    /// One album found.
    /// </summary>
    public class QueryResult : PortalObject
    {
        internal QueryResult(CatalogEntry entry)
        {
            Entry = entry;
        }

        internal CatalogEntry Entry { get; private set; }

        public string Artist
        {
            get { return Entry.Artist; }
        }

        public string AlbumName
        {
            get { return Entry.Album; }
        }

        public string Genre
        {
            get { return Entry.Get("DGENRE"); }
        }
    }

    /// <summary>
    /// Details of an album: year and tracks.
    /// </summary>
    public class ReadResponse : PortalObject
    {
        #region Members
        private readonly CatalogEntry m_entry;
        #endregion

        internal ReadResponse(CatalogEntry entry)
        {
            m_entry = entry;
        }

        public string Year
        {
            get { return m_entry.Get("DYEAR") ?? ""; }
        }

        public int TrackCount
        {
            get { return m_entry.Titles.Count; }
        }

        public string getTitle(int index)
        {
            return m_entry.Titles[index];
        }

        public string getArtist(int index)
        {
            return m_entry.Artists[index];
        }
    }
}
