/*
 * Connects a MusicTrack to the FileTag of the file at uri. Store copies the track's text fields
 * into the tag, optionally stripping control characters, syncs cover art when the format supports
 * it, then lets the base class write. Load goes the other way: it copies the tag's text fields
 * into the track (all except Comment) and fills the track's CoverArts with the entries that pass
 * IsOk. getTrackCoverArtWork wraps each tag entry in a TrackCoverArtWork and turns failures into
 * null.
 */
using System;
using System.Collections.Generic;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    public class TrackFileTag : FileTag
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private MusicTrack track;

        public TrackFileTag(MusicTrack track, Peru.Uri uri) : base(uri)
        {
            this.track = track;
        }
        public override void Store()
        {
            Store(true);
        }
        /// <summary>
        /// The parameterless override passes true, but the feature flag below can still turn repair
        /// off.
        /// </summary>
        public void Store(bool bAutoRepair = true)
        {
            if (!AppInfo.Features.AnalyzeAutoRepairSupport) bAutoRepair = false;

            if (bAutoRepair == true)
            {
                // Make sure the meta data is valid
                this.Album          = Utils.StripControlCharacters(track.Album);
                this.Artist         = Utils.StripControlCharacters(track.Artist);
                this.AlbumArtist    = Utils.StripControlCharacters(track.AlbumArtist);
                this.Genre          = Utils.StripControlCharacters(track.Genre);
                this.Title          = Utils.StripControlCharacters(track.Title);
                this.TrackNumber    = Utils.StripControlCharacters(track.TrackNumber);
                this.Year           = Utils.StripControlCharacters(track.Year);
                this.Comment        = Utils.StripControlCharacters(track.Comment);
            }
            else
            {
                this.Album          = track.Album;
                this.Artist         = track.Artist;
                this.AlbumArtist    = track.AlbumArtist;
                this.Genre          = track.Genre;
                this.Title          = track.Title;
                this.TrackNumber    = track.TrackNumber;
                this.Year           = track.Year;
                this.Comment        = track.Comment;
            }

            // Cover art is only touched when the tag format reports the CoverArt capability.
            if (canHave(FileTag.Caps.CoverArt))
            {
                // Decode cover arts
                Peru.Uri tagUri = track.SourceURI;
                // The URIs are compared as strings. When the tag belongs to a different file than
                // the track's source, art is first loaded from the source file. On the same file,
                // repair mode calls RepairAutoCorrectedCoverArtWorks instead.
                if (tagUri.ToString() != this.uri.ToString()) this.LoadAllCoverArtWorksFromFile(tagUri.ToString());
                else if (bAutoRepair) RepairAutoCorrectedCoverArtWorks();

                // Only valid entries that have a non-empty Uri are written through
                // setCoverArtWork. Entries without a Uri keep bOK true and leave whatever the tag
                // already holds from the step above.
                foreach(KeyValuePair<CoverArtWork.Types, TrackCoverArtWork> pair in track.CoverArts)
                {
                    if (pair.Value != null && pair.Value.IsOk)
                    {
                        string s = pair.Value.Uri;
                        bool bOK = true;
                        if (s != null && s.Length > 0)
                        {
                            bOK = setCoverArtWork(pair.Key, s);
                        }
                        if (!bOK)
                        {
                            // A failure is only logged and does not stop Store. The message names
                            // the front cover whatever the key was.
                            log.Warning("TrackFileTag.Store -> Could not set front cover");
                        }
                    }
                }
            }

            base.Store();
        }

        public void Load()
        {
            track.Album         = this.Album;
            track.Artist        = this.Artist;
            track.AlbumArtist   = this.AlbumArtist;
            track.Genre         = this.Genre;
            track.Title         = this.Title;
            track.TrackNumber   = this.TrackNumber;
            track.Year          = this.Year;

            int nCoverArts = NumCoverArts;
            // Entries failing IsOk are disposed. Two entries with the same CoverType leave the
            // later index in CoverArts.
            for (int i = 0; i < nCoverArts; i++)
            {
                TrackCoverArtWork art = getTrackCoverArtWork(i);
                if (art != null && art.IsOk) track.CoverArts[art.CoverType] = art;
                else
                {
                    if (art != null) art.Dispose();
                    art = null;
                }
            }
        }

        /// <summary>
        /// The tag's CoverArtWork is disposed once it is copied, and any exception returns null, so
        /// Load just skips that index. A garbage collection is forced after every call.
        /// </summary>
        protected TrackCoverArtWork getTrackCoverArtWork(int nIndex)
        {
            TrackCoverArtWork result = null;
            try
            {
                CoverArtWork art = this.getCoverArtWork(nIndex);
                if (art != null)
                {
                    result = new TrackCoverArtWork(art);
                    art.Dispose();
                }
                art = null;
            }
            catch(Exception)
            {
                result = null;
            }

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            return result;
        }
    }
}
