/*
 * Looks up metadata for an audio CD from its track layout and returns it as an AlbumInfo.
 * QueryCDInfo sends the track start, pregap and length blocks to FreeDB and keeps only the first
 * match. It then uses the Discogs portal to find a cover image for that match and saves it to a
 * local image cache. The Discogs search steps are also exposed for a free-text release search,
 * whose results come back as bindable DiscogsResult items. Every portal object is disposed inside
 * the method that created or received it, so nothing native is handed back to callers except a
 * Discogs SearchResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static MusicStudio.Classes.AdavHelper;
using Ash_Inet.Interop;
using Common.Logging.Interfaces;
using Portal;
using Portal.Discogs;
using Portal.FreeDB;
using Portal.Types;
using Param = Portal.Types.Param;

namespace MusicStudio.Classes
{
    public static class DiscInfoHelper
    {
        /// <summary>
        /// Holds the album data the lookups collect. Text fields start as empty strings, CoverUri
        /// starts as null, and Tracks starts as an empty list.
        /// </summary>
        public class AlbumInfo
        {
            public AlbumInfo()
            {
                AlbumName = "";
                Artist = "";
                Genre = "";
                Year = "";
                CoverUri = null;
                Tracks = new List<TrackInfo>();
            }
            public string         AlbumName { get; set; }
            public string         Artist { get; set; }
            public string         Genre { get; set; }
            public string         Year { get; set; }
            public string         CoverUri { get; set; }
            /// <summary>
            /// The setter is protected, so callers fill the existing list and never replace it.
            /// </summary>
            public List<TrackInfo> Tracks { get; protected set; }

            /// <summary>
            /// One track of the looked-up album. TrackNumber is 1-based when it is built by
            /// QueryFreeDbInfo.
            /// </summary>
            public class TrackInfo
            {
                public TrackInfo(int trackNumber, string title, string artist)
                {
                    TrackNumber = trackNumber;
                    Title = title;
                    Artist = artist;
                }
                public int    TrackNumber { get; set; }
                public string Title { get; set; }
                public string Artist { get; set; }
            }
        }

        
        // ##### ##### ##### #####
        static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Subdirectory name handed to ImageManager for cached covers: the application name without
        /// spaces plus ".cover.cache".
        /// </summary>
        static readonly string COVER_CACHE_SUB_DIR = Codeman.ApplicationNameNoSpace + ".cover.cache";
        // ##### ##### ##### #####


        // ##### ##### ##### #####
        // PUBLIC METHODS
        // ##### ##### ##### #####

        public static AlbumInfo QueryCDInfo(List<TrackOnCd> trackList, TrackOnCd dataTrack = null)
        {
            // A null or empty track list gives null before any portal is contacted.
            if (trackList == null || trackList.Count <= 0) return null;
            // Query FreeDB:
            AlbumInfo albumInfo = QueryFreeDbInfo(trackList, dataTrack);
            // Discogs only adds CoverUri to an album FreeDB has already matched. Its bool result
            // is ignored, so a failed cover lookup still returns the FreeDB data.
            if (albumInfo != null) UpdateInfoFromDiscOgs(albumInfo, trackList);
            return albumInfo;
        }
        public static List<DiscogsResult> QueryDiscogsForReleases(string queryString)
        {
            List<DiscogsResult> result = new List<DiscogsResult>();
            // The whole query string is used as the artist with an empty title.
            // DoPerformDiscogsSearch returns null when there are no hits, so this method returns
            // null rather than an empty list in that case.
            using (SearchResult sr = DoPerformDiscogsSearch(queryString, ""))
            {
                if (sr == null) return null;
                int count = sr.Count;
                for (int i = 0; i < count; i++)
                {
                    var item = sr[i];
                    try
                    {
                        if (item == null) continue;
                        result.Add(new DiscogsResult(item));
                    }
                    finally
                    {
                        // Each item is disposed right after its Title and CoverImage have been
                        // copied into a DiscogsResult, so the returned list holds no portal
                        // objects.
                        if (item != null) item.Dispose();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the local URI string that ImageManager gives for the online cover. It returns
        /// null when that call throws, and the exception is logged instead of rethrown.
        /// </summary>
        public static string DownloadCoverImageToCache(string sOnlineCoverUri)
        {
            string localCoverUri = null;
            ImageManager iMgr = null;
            try
            {
                iMgr = new ImageManager(COVER_CACHE_SUB_DIR);
                if (iMgr == null) 
                {
                    log.Info("Discogs-Warning: No ImageManager");
                    return null;
                }
                
                localCoverUri = iMgr.GetImageUriString(sOnlineCoverUri);
            }
            catch (Exception ex)
            {
                log.Info("Discogs-Exception (DownloadCoverImageToCache):");
                log.Exception(ex);
            }
            finally
            {
                // The manager is disposed on every path, including the early return and the
                // exception path.
                if (iMgr != null) { iMgr.Dispose(); iMgr = null; }
            }
            return localCoverUri;
        }

        /// <summary>
        /// Empties the cover cache directory through a short-lived ImageManager. It returns true
        /// once ClearCache has been called.
        /// </summary>
        public static bool ClearCoverImageCache()
        {
            using (ImageManager iMgr = new ImageManager(COVER_CACHE_SUB_DIR))
            {
                if (iMgr == null) return false;
                iMgr.ClearCache();
            }
            return true;
        }

        // ##### ##### ##### #####
        // END OF PUBLIC METHODS
        // ##### ##### ##### #####



        // ##### ##### ##### #####
        // PRIVATE METHODS
        // ##### ##### ##### #####


        static AlbumInfo QueryFreeDbInfo(List<TrackOnCd> trackList, TrackOnCd dataTrack = null)
        {
            // Every entry of trackList is added to the query in list order, and the optional data
            // track is appended after them. The submitted disc layout therefore ends with the data
            // track when one is given.
            if (trackList == null || trackList.Count <= 0) return null;
            FreeDB f = PortalManager.CreatePortalByName("freedb") as FreeDB;
            if (f == null) return null;
            f.SetParam(Param.ApplicationName, Codeman.ApplicationNameNoSpace);
            f.SetParam(Param.ApplicationVersion, Codeman.VersionShort);
            // Create a new query object
            Query q = f.CreateQuery();
            if (q == null || q.Instance == IntPtr.Zero)
            {
                return null;
            }
            string sQueryInfos = "FreeDB DiscQueryInfos\n";
            // Add all tracks to query
            for (int i = 0, count = trackList.Count; i < count; i++)
            {
                long lStartBlock  = trackList[i].StartBlock;
                long lLengthBlock = trackList[i].LengthBlocks;
                long lPregapBlock = trackList[i].Pregap;
                q.AddTrack(lStartBlock, lPregapBlock, lLengthBlock);
                // The block values are also gathered into one log entry, one line per track.
                sQueryInfos += string.Format("Index: {0} Start: {1} Pregap: {2} Length: {3}\n", i, lStartBlock, lPregapBlock, lLengthBlock);
            }
            // Add datatrack
            if (dataTrack != null)
            {
                long lStartBlock  = dataTrack.StartBlock;
                long lLengthBlock = dataTrack.LengthBlocks;
                long lPregapBlock = dataTrack.Pregap;
                q.AddTrack(lStartBlock, lPregapBlock, lLengthBlock);
                sQueryInfos += string.Format("DataTrack: Start: {0} Pregap: {1} Length: {2}\n", lStartBlock, lPregapBlock, lLengthBlock);
            }

            log.Info(sQueryInfos);
            AlbumInfo albumInfo = null;
            // Execute query
            var lQueryResponse = f.Query(q);

            // Check if we found some disc
            if (!lQueryResponse.Instance.Equals(IntPtr.Zero) && lQueryResponse.Count >= 1)
            {
                // Get the first result
                QueryResult lQueryResult = lQueryResponse.getResult(0);
                // Only result 0 is used even when FreeDB reports several matches.
                if (lQueryResult != null && lQueryResult.Instance != IntPtr.Zero)
                {
                    log.Info(String.Format("FreeDB found Artist: \"{0}\" AlbumName: \"{1}\"" ,lQueryResult.Artist , lQueryResult.AlbumName));
                    albumInfo = new AlbumInfo();
                    // Album name and artist are trimmed and null becomes an empty string. Genre is
                    // copied as returned.
                    albumInfo.AlbumName = (lQueryResult.AlbumName != null) ? lQueryResult.AlbumName.Trim() : "";
                    albumInfo.Artist    = (lQueryResult.Artist != null) ? lQueryResult.Artist.Trim() : "";
                    albumInfo.Genre     = lQueryResult.Genre;
                    // Read more details about it
                    ReadResponse lReadResponse = f.Read(lQueryResult);
                    if (lReadResponse != null && lReadResponse.Instance != IntPtr.Zero)
                    {
                        albumInfo.Year = lReadResponse.Year;
                        int trackCount = lReadResponse.TrackCount;
                        for(int i = 0; i < trackCount; i++)
                        {
                            // Tracks come from the read response, not from trackList. For example,
                            // read index 0 becomes TrackNumber 1 with that index's title and
                            // artist.
                            albumInfo.Tracks.Add(new AlbumInfo.TrackInfo((i+1), lReadResponse.getTitle(i), lReadResponse.getArtist(i)));
                        }
                        lReadResponse.Dispose();
                    }
                    lQueryResult.Dispose();
                }
            }
            else
            {
                log.Info("FreeDB query found no disc");
            }

            // Free memory
            if (lQueryResponse != null && lQueryResponse.Instance != IntPtr.Zero) lQueryResponse.Dispose();
            q.Dispose();
            return albumInfo;
        }


        static bool UpdateInfoFromDiscOgs(AlbumInfo cdInfo, List<TrackOnCd> trackList)
        {
            if (cdInfo == null)
            {
                log.Info("Discogs-Error: No AlbumInfo");
                return false;
            }
            string fTrackTitle = "";
            // The title of the last track both lists share is used to narrow the Discogs search.
            // For example, with 12 FreeDB tracks and 10 disc tracks, count is 10 and the title at
            // index 9 is used.
            int count = Math.Min(cdInfo.Tracks.Count, trackList.Count);
            if(cdInfo.Tracks != null && cdInfo.Tracks.Count > 0)
            {
                AlbumInfo.TrackInfo ti = cdInfo.Tracks[count-1];
                if(ti != null && ti.Title != null) fTrackTitle = ti.Title;
            }

            SearchResult       sr = null;
            SearchResultItem it = null;
            try
            {
                sr = PerformDiscogsSearch(cdInfo.Artist, cdInfo.AlbumName, fTrackTitle);
                if (sr == null || sr.Count < 1)
                {
                    log.Info("Discogs: Found no release");
                    // No Discogs release is not treated as a failure. It returns true and leaves
                    // CoverUri null.
                    return true;
                }

                it = sr[0];
                // Only the first item is kept, and the search result is released at once. The
                // finally block then skips it because it is null.
                sr.Dispose(); sr = null;

                if (it == null)
                {
                    log.Info("Discogs-Error: No result item in search result");
                    return false;
                }

                string onlineCoverUri = it.CoverImage;
                log.Info(string.Format("Discogs result: {0}\n", onlineCoverUri));
                it.Dispose(); it = null;
                // CoverUri gets the local cache URI, or null when the download failed.
                cdInfo.CoverUri = DownloadCoverImageToCache(onlineCoverUri);
            }
            catch (Exception ex)
            {
                log.Info("Discogs-Exception:");
                log.Exception(ex);
            }
            finally
            {
                if (sr != null) { sr.Dispose(); sr = null; }
                if (it != null) { it.Dispose(); it = null; }
            }
            return true;
        }
        /// <summary>
        /// Tries up to three Discogs searches in turn, and each later one runs only if the one
        /// before found nothing. For example, with artist "A", album "B" and track "C", it tries
        /// artist "A" with title "B C", then "A" with "B", then "B" as the artist with an empty
        /// title.
        /// </summary>
        static SearchResult PerformDiscogsSearch(string artist, string albumName, string trackTitle)
        {
            if ((artist == null || artist.Length < 1) && (albumName == null || albumName.Length < 1))
            {
                log.Info("Discogs-Error: No Artist and no album name");
                return null;
            }
            // The track title is appended with a space only when it is non-empty. Otherwise
            // combined equals albumName and the first retry is skipped.
            string combined = albumName + ((trackTitle == null || trackTitle.Length < 1)? "" : (" " + trackTitle));
            
            // Try exact title:
            SearchResult sr = DoPerformDiscogsSearch(artist, combined);

            // Discogs finds better 'Release' than 'Master':
            if (sr == null && combined != albumName) 
            {
                log.Info("Discogs: Retry search without track title");
                sr = DoPerformDiscogsSearch(artist, albumName);
                if (sr != null && sr.Count < 1) { sr.Dispose(); sr = null; }
            }

            if (sr == null && artist != null && artist.Length > 0)
            {
                log.Info("Discogs: Retry search only with album name");
                // The album name is passed in the artist slot with no title. If the album name is
                // empty, DoPerformDiscogsSearch rejects it and sr stays null.
                sr = DoPerformDiscogsSearch(albumName, "");
                if (sr != null && sr.Count < 1) { sr.Dispose(); sr = null; }
            }
            return sr;
        }
        /// <summary>
        /// Runs a single Discogs search for one artist and title. The artist must be non-empty, and
        /// a null title becomes empty. It returns null on any failure and when the search has zero
        /// hits, so a non-null result always has at least one item. The caller must dispose it.
        /// </summary>
        static SearchResult DoPerformDiscogsSearch(string artist, string title)
        {
            if (artist == null || artist.Length < 1)
            {
                log.Info("Discogs-Error: No artist");
                return null;
            }
            if (title == null) title = "";

            Discogs u = PortalManager.CreatePortalByName("discogs") as Discogs;
            if (u == null)
            {
                log.Info("Discogs-Error: No portal instance");
                return null;
            }

            Search s = u.CreateSearch();
            if (s == null)
            {
                u.Dispose();
                log.Info("Discogs-Error: No search created");
                return null;
            }

            // Set the data
            s.SetArtist(artist);
            s.SetTitle(title);

            string searchInfos = "Discogs: SearchInfos\n";
            searchInfos += "Artist: " + artist + "\n";
            searchInfos += "Title: " + title + "\n";
            log.Info(searchInfos);

            SearchResult r = null;
            try
            {
                r = u.ExecuteSearch(s);
            }
            catch (Exception ex)
            {
                log.Info("Discogs-Exception:");
                log.Exception(ex);
                if (r != null) { r.Dispose(); r = null; }
            }
            finally
            {
                if (s != null) { s.Dispose(); s = null; }
                if (u != null) { u.Dispose(); u = null; }
                // The search and portal are released before returning, and an empty result is
                // released here so it is never returned.
                if (r != null && r.Count < 1) { r.Dispose(); r = null; }
            }
            if (r == null)
            {
                log.Info("Discogs: Found NO results!");
            }
            else
            {
                log.Info("Discogs: Found " + r.Count + " results!");
            }
            return r;
        }


        // ##### ##### ##### #####
        // UI Binding Class
        // ##### ##### ##### #####

        public class DiscogsResult : BaseBindingItem
        {
            /// <summary>
            /// Builds a result for the UI from a plain title and an optional online cover URL.
            /// </summary>
            public DiscogsResult(string title, string onlineCoverImage = "")
            {
                init(title, onlineCoverImage);
            }
            /// <summary>
            /// Copies the item's title and cover URL, so the item can be disposed afterwards.
            /// </summary>
            public DiscogsResult(Portal.Discogs.SearchResultItem item)
            {
                init(item.Title, item.CoverImage);
            }
            /// <summary>
            /// Sets both properties and raises change notifications for each, so bound views
            /// refresh when they are created.
            /// </summary>
            void init(string title, string onlineCoverImage)
            {
                Title = title;
                OnlineCoverImage = onlineCoverImage;
                OnPropertyChanged("Title");
                OnPropertyChanged("OnlineCoverImage");
            }
            public string Title
            {
                get;
                protected set;
            }
            public string OnlineCoverImage
            {
                get;
                protected set;
            }

            /// <summary>
            /// List controls that show the object directly display the release title.
            /// </summary>
            public override string ToString()
            {
                return Title;
            }
        }
    }
}
