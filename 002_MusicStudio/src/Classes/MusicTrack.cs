/*
 * Holds one audio track for binding: its tag text, conversion progress and sizes, cover art keyed
 * by type, and source, temporary and target locations. Every setter stores the value and raises a
 * change event under the property's own name. Some setters raise extra names for values derived
 * from theirs: FrontCover raises CoverArt and DisplayCoverArt, and the selection flags raise
 * DisplayCoverArt. The track keeps its own clones of the source and temporary URIs and disposes
 * the old clone whenever one is replaced. Disposal ends playability and clears cover art and the
 * temporary source before the base class cleans up.
 */
namespace MusicStudio.Classes {
    using Ash_Lang2.Interop;
    using MusicStudio.Interop.Classes;
    using Peru;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Media.Imaging;

    public class MusicTrack : TrackBase {
        private double progress;
        private bool converted;
        private long estimatedFileSize;

        /// <summary>
        /// Display purpose when it's converting to file. We put the actual file size
        /// here when it's finished converting.
        /// </summary>
        private long fileSize;

        /// <summary>
        /// Holds at most one entry per cover art type. The FrontCover getter reads it with a
        /// fallback to another entry, and DisposeInstance sets the field to null.
        /// </summary>
        private Dictionary<CoverArtWork.Types, TrackCoverArtWork> coverArts;
        private string m_sCorrectFileExtension;
        private bool m_bSupportsFileTags;
        private bool m_bIsSelected;
        private bool m_bIsSingleSelected;
        private string m_sTargetFileName;
        /// <summary>
        /// Stores a clone made by the TempSourceURI setter, which disposes it when a new value is
        /// set.
        /// </summary>
        private Peru.Uri m_tempSourceURI;

        private bool _checked = true;
        private string genre = "";
        private string year = "";
        private string albumArtist = "";
        private string progressText = "";

        /// <summary>
        /// Starts true and is cleared as the first step of DisposeInstance.
        /// </summary>
        private bool m_bIsPlayable = true;

        public MusicTrack() {
            this.IsChecked = true;
            this.coverArts = new Dictionary<CoverArtWork.Types, TrackCoverArtWork>();
        }

        /// <summary>
        /// Dirty is copied explicitly as the last step, taken from baseTrack, or false when
        /// baseTrack is null.
        /// </summary>
        public MusicTrack(TrackBase baseTrack)
            : base(baseTrack) {
            this.IsChecked = true;
            this.coverArts = new Dictionary<CoverArtWork.Types, TrackCoverArtWork>();
            this.Dirty = baseTrack != null ? baseTrack.Dirty : false;
        }

        ~MusicTrack() {
            this.Dispose();
        }

        public long EstimatedFileSize {
            get { return this.estimatedFileSize; }
            set {
                this.estimatedFileSize = value;
                this.OnPropertyChanged("EstimatedFileSize");
            }
        }

        public long FileSize {
            get { return this.fileSize; }
            set {
                this.fileSize = value;
                this.OnPropertyChanged("FileSize");
            }
        }

        public string Artist {
            get { return this.artist; }
            set {
                this.artist = value;
                this.OnPropertyChanged("Artist");
            }
        }

        public string AlbumArtist {
            get { return this.albumArtist; }
            set {
                this.albumArtist = value;
                this.OnPropertyChanged("AlbumArtist");
            }
        }

        /// <summary>
        /// Computed on every read and uses the first non-empty value. For example, artist "" and
        /// albumArtist "Band" gives "Band", and both empty gives the localized "Unknown artist".
        /// The Artist and AlbumArtist setters raise only their own names.
        /// </summary>
        public string DisplayArtist {
            get {
                if (this.artist != null && this.artist.Length > 0) {
                    return this.artist;
                } else if (this.albumArtist != null && this.albumArtist.Length > 0) {
                    return this.albumArtist;
                }
                return Lang._("MusicStudio.FilenameGenerator.UnknownArtist", "Unknown artist");
            }
        }

        public string Comment { get; set; }

        public string Genre {
            get { return this.genre; }
            set {
                this.genre = value;
                this.OnPropertyChanged("Genre");
            }
        }

        public string Year {
            get { return this.year; }
            set {
                this.year = value;
                this.OnPropertyChanged("Year");
            }
        }

        public bool IsChecked {
            get { return this._checked; }
            set {
                this._checked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        public Dictionary<CoverArtWork.Types, TrackCoverArtWork> CoverArts {
            get { return this.coverArts; }
        }

        /// <summary>
        /// An explicit FrontCover key always wins, even when its stored value is null, as it is
        /// after DisposeInstance. With no such key, the getter falls back to whichever entry the
        /// dictionary enumerates first, but only if that value is non-null and IsOk. Otherwise it
        /// returns null.
        /// </summary>
        public TrackCoverArtWork FrontCover {
            get {
                if (this.coverArts.ContainsKey(CoverArtWork.Types.FrontCover)) {
                    return this.coverArts[CoverArtWork.Types.FrontCover];
                } else if (this.coverArts.Count > 0) {
                    var front = this.coverArts.FirstOrDefault();
                    if (front.Value != null && front.Value.IsOk) {
                        return front.Value;
                    }
                }
                return null;
            }
            set {
                // The indexer adds or replaces, so setting null stores a null entry under
                // FrontCover instead of removing the key.
                coverArts[CoverArtWork.Types.FrontCover] = value;
                this.OnPropertyChanged("CoverArt");
                this.OnPropertyChanged("DisplayCoverArt");
            }
        }

        /// <summary>
        /// Returns null in the designer and when FrontCover is null. Otherwise it hands back the
        /// front cover's own image.
        /// </summary>
        public BitmapSource CoverArt {
            get {
                if (BaseBindingItem.IsInDesignMode || FrontCover == null) {
                    return null;
                }
                return FrontCover.CoverImage;
            }
        }

        /// <summary>
        /// When there is no cover image, a shared placeholder from the application resources is
        /// used instead, with the dark variant while IsSelected is true. The "as" cast yields null
        /// if the resource is missing or is not a BitmapSource.
        /// </summary>
        public BitmapSource DisplayCoverArt {
            get {
                BitmapSource bmpSrc = this.CoverArt;
                if (bmpSrc == null) {
                    if (this.IsSelected) {
                        bmpSrc = Application.Current.Resources["MusicStudio.Style.AudioTrackCoverImage.Small.Dark"] as BitmapSource;
                    } else {
                        bmpSrc = Application.Current.Resources["MusicStudio.Style.AudioTrackCoverImage.Small"] as BitmapSource;
                    }
                }
                return bmpSrc;
            }
        }

        public String Filename { get; set; }

        /// <summary>
        /// The previous URI is disposed before the clone is stored, so the track owns its copy and
        /// the caller keeps ownership of the value it passed. The extension is lowercased, so "MP3"
        /// becomes "mp3". With a null URI or one without an extension, CorrectFileExtension becomes
        /// null. Tag support is asked of FileTag only for a non-null, non-empty URI and is false
        /// otherwise.
        /// </summary>
        public Peru.Uri SourceURI {
            get { return this.m_sourceURI; }
            set {
                if (this.m_sourceURI != null) {
                    this.m_sourceURI.Dispose();
                }
                this.m_sourceURI = Utils.ClonePeruUri(value);
                this.OnPropertyChanged("SourceURI");

                if (this.m_sourceURI != null && this.m_sourceURI.HasFileExtension) {
                    this.CorrectFileExtension = this.m_sourceURI.FileExtension.ToLower();
                } else {
                    this.CorrectFileExtension = null;
                }

                if (this.m_sourceURI != null && !this.m_sourceURI.IsEmpty) {
                    this.SupportsFileTags = FileTag.AreSupported(this.m_sourceURI);
                } else {
                    this.SupportsFileTags = false;
                }
            }
        }

        public string TargetPath { get; set; }

        public String TargetFilename {
            get { return this.m_sTargetFileName; }
            set {
                this.m_sTargetFileName = value;
                this.OnPropertyChanged("TargetFilename");
            }
        }

        /// <summary>
        /// Follows the same clone-and-dispose ownership as SourceURI but raises no change event.
        /// Setting null, as disposal does, releases the held clone.
        /// </summary>
        public Peru.Uri TempSourceURI {
            get { return this.m_tempSourceURI; }
            set {
                if (this.m_tempSourceURI != null) {
                    this.m_tempSourceURI.Dispose();
                }
                this.m_tempSourceURI = Utils.ClonePeruUri(value);
            }
        }

        public double Progress {
            get { return this.progress; }
            set {
                this.progress = value;
                this.OnPropertyChanged("Progress");
            }
        }

        public string ProgressText {
            get { return this.progressText; }
            set {
                this.progressText = value;
                this.OnPropertyChanged("ProgressText");
            }
        }

        public bool Converted {
            get { return this.converted; }
            set {
                this.converted = value;
                this.OnPropertyChanged("Converted");
            }
        }

        /// <summary>
        /// A backslash is appended unless TargetPath already ends with "/", and then every
        /// backslash is turned into "/". Example: "C:\Music" with "a.mp3" becomes "C:\Music\a.mp3"
        /// and then "C:/Music/a.mp3". With "out/" the result is "out/a.mp3".
        /// </summary>
        public string FullTargetFilename {
            get {
                string str = this.TargetPath;
                if (!str.EndsWith("/")) {
                    str += "\\";
                }
                str += this.TargetFilename;

                str = str.Replace("\\", "/");

                return str;
            }
        }

        public String CorrectFileExtension {
            get { return this.m_sCorrectFileExtension; }
            set {
                this.m_sCorrectFileExtension = value;
                this.OnPropertyChanged("CorrectFileExtension");
            }
        }

        public bool IsPlayable {
            get { return this.m_bIsPlayable; }
            set {
                this.m_bIsPlayable = value;
                this.OnPropertyChanged("IsPlayable");
            }
        }

        public bool SupportsFileTags {
            get { return this.m_bSupportsFileTags; }
            set {
                this.m_bSupportsFileTags = value;
                this.OnPropertyChanged("SupportsFileTags");
            }
        }

        /// <summary>
        /// Quick access to this music track itself. Is used to update
        /// converter bindings for selections
        /// </summary>
        public MusicTrack ItSelf {
            get { return this; }
        }

        /// <summary>
        /// Raises events only on an actual change. DisplayCoverArt is raised too because its
        /// placeholder choice depends on this flag.
        /// </summary>
        public bool IsSelected {
            get { return this.m_bIsSelected; }
            set {
                if (value != this.m_bIsSelected) {
                    this.m_bIsSelected = value;
                    this.OnPropertyChanged("IsSelected");
                    this.OnPropertyChanged("DisplayCoverArt");
                }
            }
        }

        /// <summary>
        /// Raises events only on an actual change, and also raises DisplayCoverArt.
        /// </summary>
        public bool IsSingleSelectedItem {
            get { return this.m_bIsSingleSelected; }
            set {
                if (value != this.m_bIsSingleSelected) {
                    this.m_bIsSingleSelected = value;
                    this.OnPropertyChanged("IsSingleSelectedItem");
                    this.OnPropertyChanged("DisplayCoverArt");
                }
            }
        }

        /// <summary>
        /// Raising "ItSelf" makes bindings that pass the whole track through a converter evaluate
        /// again, even though the reference itself has not changed.
        /// </summary>
        public void FireItSelfChanged() {
            this.OnPropertyChanged("ItSelf");
        }

        /// <summary>
        /// Synchronized locks on the instance, so the finalizer and an explicit disposal cannot run
        /// this body at the same time. The m_bIsDisposed guard turns any later call into a no-op.
        /// FrontCover must be cleared before coverArts is set to null, because its setter writes
        /// into the dictionary and raises CoverArt and DisplayCoverArt.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override void DisposeInstance() {
            if (!this.m_bIsDisposed) {
                this.IsPlayable = false;

                //
                // Set properties to null so that sub objects in object
                // are disposed too. Just to be sure...
                //
                this.FrontCover = null;
                this.TempSourceURI = null;

                this.coverArts = null;

                // And of course base based ressources
                base.DisposeInstance();
            }
            this.m_bIsDisposed = true;
        }
    }
}
