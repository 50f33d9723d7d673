/*
 * Holds one cover image of a track: its art type, mime type string, decoded bitmap and optional
 * source URI. HasChanged records edits. The object is created either empty for a given type, or
 * from a CoverArtWork read from a tag, whose bytes ImageHelper decodes with a limit of
 * Constants.MAX_TAG_LOADED_COVER_SIZE. setImage replaces everything from an image file URI.
 * Setters mark HasChanged only when the value actually differs, and IsOk requires a defined type,
 * a non-empty mime type and a decoded image. Disposing drops the bitmap reference, and the
 * finalizer routes to the same Dispose.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using MusicStudio.Interop.Classes;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Classes
{
    public class TrackCoverArtWork : IDisposable
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private CoverArtWork.Types        m_artWorkType;
        private string                    m_mimetype;
        private BitmapSource              m_image;
        private string                    m_imageUri;
        private bool m_bIsDisposed;

        public TrackCoverArtWork(CoverArtWork.Types coverType)
        {
            init();
            m_artWorkType = coverType;
            HasChanged = false;
        }
        /// <summary>
        /// A null argument leaves the init defaults, so IsOk is false. Art loaded from a tag starts
        /// with HasChanged false.
        /// </summary>
        public TrackCoverArtWork(CoverArtWork coverArtWork)
        {
            init();
            if (coverArtWork == null) return;
            m_artWorkType = coverArtWork.Type;
            m_mimetype = coverArtWork.MimeType;
            m_image = ImageHelper.byteArrayToBitmap(coverArtWork.Data, Constants.MAX_TAG_LOADED_COVER_SIZE);
            WasCorrected = coverArtWork.WasCorrected;
            HasChanged = false;
        }
        ~TrackCoverArtWork()
        {
            Dispose();
        }
        void init()
        {
            m_image = null;
            m_artWorkType = CoverArtWork.Types.UNDEFINED;
            m_mimetype = "";
            m_imageUri = null;
            HasChanged = false;
            WasCorrected = false;
        }

        public bool HasChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Right after init, the type is UNDEFINED and the mime type is "", so this is false until
        /// a type, mime type and image are all set.
        /// </summary>
        public bool IsOk
        {
            get { return (m_artWorkType != CoverArtWork.Types.UNDEFINED && m_mimetype != null && m_mimetype.Length > 0 && CoverImage != null); }
        }

        public bool WasCorrected
        {
            get;
            protected set;
        }

        /// <summary>
        /// Exposes the mime string as an image format Guid via ImageHelper. The setter maps back
        /// and throws for Guid.Empty or a Guid with no mime type.
        /// </summary>
        public Guid MimeType
        {
            get { return ImageHelper.getImageFormatGuidFromMimeType(m_mimetype); }
            set
            {
                string s = ImageHelper.getMimeTypeFromImageFormatGuid(value);
                if (value == System.Guid.Empty || s == null || s.Length < 1) throw new System.ArgumentException("GUID \"" + value.ToString() + "\" is not a valid image format.");
                if (m_mimetype == s) return;
                m_mimetype = s;
                HasChanged = true;
            }
        }
        public string MimeTypeString
        {
            get { return m_mimetype; }
            set {
                // A null value is stored as "", but the format check runs on the value as passed.
                string s = (value != null) ? value : "";
                Guid format = ImageHelper.getImageFormatGuidFromMimeType(value);
                if (format == System.Guid.Empty) throw new System.ArgumentException((value == null ? "<empty>" : value) + ") is not a valid image mime type.");
                if (m_mimetype == s) return;
                m_mimetype = s;
                HasChanged = true;
            }
        }

        public CoverArtWork.Types CoverType
        {
            get { return m_artWorkType; }
            set {
                if (m_artWorkType == value) return;
                m_artWorkType = value;
                HasChanged = true;
            }
        }
        public BitmapSource CoverImage
        {
            get { return m_image; }
        }
        public string Uri
        {
            get { return m_imageUri; }
            set {
                string val = value;
                // IsNullOrWhiteSpace already covers empty strings. Blank input becomes null, so
                // setting "" or "  " on an unset Uri changes nothing and leaves HasChanged alone.
                if (string.IsNullOrEmpty(val) == true || string.IsNullOrWhiteSpace(val) == true) val = null;
                if (m_imageUri == val) return;
                m_imageUri = val;
                HasChanged = true;
            }
        }

        /// <summary>
        /// A null, empty or folder URI returns false and leaves every field as it was. Otherwise
        /// all fields are overwritten. Passing imgData skips reading the file again.
        /// </summary>
        public bool setImage(Peru.Uri imgUri, CoverArtWork.Types coverType, byte[] imgData = null)
        {
            if (imgUri == null || imgUri.IsEmpty || imgUri.IsFolder) return false;
            m_imageUri = imgUri.ToString();
            m_mimetype = CoverArtWork.getImageMimeType(imgUri);
            if (imgData == null) imgData = CoverArtWork.loadImageData(imgUri);
            m_image = ImageHelper.byteArrayToBitmap(imgData, Constants.MAX_TAG_LOADED_COVER_SIZE);
            m_artWorkType = coverType;
            HasChanged = true;

            imgData = null;
            // Forces a collection after loading image bytes, with the local reference cleared
            // first.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            return true;
        }

        /// <summary>
        /// Synchronized locks on the instance, so a Dispose from the finalizer thread and one from
        /// the caller run one after the other, and m_bIsDisposed makes later calls do nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
            if (!m_bIsDisposed)
            {
                m_image = null;
            }
            m_bIsDisposed = true;
         }
        public virtual void Dispose()
        {
            DisposeInstance();
            // Suppressing finalization stops the finalizer from calling Dispose again after an
            // explicit Dispose.
            System.GC.SuppressFinalize(this);
        }
    }
}
