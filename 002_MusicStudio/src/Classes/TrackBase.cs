using System;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Bindable track data. It owns a private copy of its source URI, which is released on dispose
    /// or when it is replaced.
    /// </summary>
    public class TrackBase : BaseBindingItem, IDisposable
    {
        /// <summary>
        /// The track number of the song.
        /// </summary>
        protected string trackNumber = "";

        /// <summary>
        /// The title of the song.
        /// </summary>
        protected string title = "";

        /// <summary>
        /// The artist(s) of the song.
        /// </summary>
        protected string artist  = "";

        /// <summary>
        /// The album of the song.
        /// </summary>
        protected string album = "";

        /// <summary>
        /// The length of the song.
        /// </summary>
        protected int length = 0;

        /// <summary>
        /// The URI to read this track.
        /// </summary>
        protected Peru.Uri m_sourceURI = null;

        /// <summary>
        /// <c>true</c> if instance was disposed before. <c>false</c> in other cases.
        /// </summary>
        protected bool m_bIsDisposed = false;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public TrackBase() : base()
        {
        }

        /// <summary>
        /// Creates a new instance from the given instance data.
        /// </summary>
        /// <param name="baseTrack"></param>
        public TrackBase(TrackBase baseTrack)
        {
            // A null source leaves every field at its default: empty strings, length 0 and no URI.
            if (baseTrack == null)
            {
                return;
            }

            this.Title        = baseTrack.Title;
            this.Artist       = baseTrack.Artist;
            this.Album        = baseTrack.Album;
            this.Length       = baseTrack.Length;
            this.SourceURI    = baseTrack.SourceURI;
            // The formatted string is copied directly, so the zero padding is kept exactly as it
            // is.
            this.TrackNumber = baseTrack.TrackNumber;
        }

        /// <summary>
        /// Gets or sets the tracknumber of this track.
        /// </summary>
        public string TrackNumber
        {
            get
            {
                return this.trackNumber;
            }
            set
            {
                this.trackNumber = value;

                // Notify frameworks
                OnPropertyChanged("TrackNumber");
            }
        }

        /// <summary>
        /// Set the track number by an integer value and generates an string
        /// with a starting zero for all tracks below 10.
        /// </summary>
        /// <param name="nTrackNumber">The new track number.</param>
        public void SetTrackNumber(int nTrackNumber)
        {
            // Check
            if (nTrackNumber < 0)
            {
                // Negative numbers are clamped to "00"; numbers 0 to 9 get a leading zero, e.g. 7
                // becomes "07", and 10 or more are stored unpadded.
                this.TrackNumber = "00";
            }
            else if (nTrackNumber < 10)
            {
                this.TrackNumber = "0" + nTrackNumber.ToString();
            }
            else
            {
                this.TrackNumber = nTrackNumber.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the title of this track.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;

                // Notify frameworks
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Gets or sets the artist(s) of this track.
        /// </summary>
        public string Artist
        {
            get
            {
                return this.artist;
            }
            set
            {
                this.artist = value;

                // Notify frameworks
                OnPropertyChanged("Artist");
            }
        }

        /// <summary>
        /// Gets or sets the album of this track.
        /// </summary>
        public string Album
        {
            get
            {
                return this.album;
            }
            set
            {
                this.album = value;

                // Notify frameworks
                OnPropertyChanged("Album");
            }
        }

        /// <summary>
        /// Gets or sets the length in seconds of this track.
        /// </summary>
        public int Length
        {
            get
            {
                return this.length;
            }
            set
            {
                this.length = value;

                // Notify frameworks
                OnPropertyChanged("Length");
            }
        }

        /// <summary>
        /// Gets or sets the source Uri of the track.
        /// </summary>
        public Peru.Uri SourceURI
        {
            get
            {
                return this.m_sourceURI;
            }
            set
            {
                // Dispose old uri instance
                if (this.m_sourceURI != null)
                {
                    // The old URI is disposed before it is replaced, so no caller should still
                    // hold the instance returned by the getter.
                    this.m_sourceURI.Dispose();
                }

                // Create copy to internal member
                this.m_sourceURI = Utils.ClonePeruUri(value); 
            }
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected virtual void DisposeInstance()
        {
            // Only dispose once
            if (!this.m_bIsDisposed)
            {
                // Setting null disposes the held URI through the setter. The lock from
                // MethodImplOptions.Synchronized stops two threads disposing it twice.
                this.SourceURI = null;
            }

            // The flag is set after the release, so later calls skip the SourceURI reset.
            this.m_bIsDisposed = true;
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public virtual void Dispose()
        {
            // Dispose
            this.DisposeInstance();
            // No finalizer is shown on TrackBase, so this only matters for subclasses that declare
            // one.
            GC.SuppressFinalize(this);
        }  
    }
}
