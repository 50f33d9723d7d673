/*
 * One clip on the editor timeline. TrackStart places it on the timeline, and SourceStartTime and
 * SourceEndTime choose the window of the source audio it plays, so Duration and TrackEnd follow
 * from them. A silent track has no Uri. CutAt splits a clip in two at a timeline time. It shortens
 * this instance in place, returns the right part as a clone, and splits the track modifiers
 * between them. The track owns its Uri: replacing or disposing the track disposes the old one, and
 * Dispose can be called more than once.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Peru;

using Common.Logging.Interfaces;
using Common.Logging.Classes;
using System.ComponentModel;
using System.Reflection;
using Uri = Peru.Uri;

namespace MusicStudio.Classes.Editor
{
    public class Track : ICloneable, IDisposable
    {

        // ##############################
        // log definition:
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        // ##############################


        bool m_bIsDisposed;

        public enum TrackTypeEnum { Normal, Silent }
        /// <summary>
        /// A silent track starts with no Uri and a zero-length source window.
        /// </summary>
        public Track()
        {
            TrackType = TrackTypeEnum.Silent;
            Uri = null;
            init(0, 0);
        }
        public Track(Uri uri, double fSourceStartTime, double fSourceEndTime)
        {
            TrackType = TrackTypeEnum.Normal;
            SetUri(uri);
            init(fSourceStartTime, fSourceEndTime);
        }
        public Track(double fSourceStartTime, double fSourceEndTime, string sUri)
        {
            TrackType = TrackTypeEnum.Normal;
            SetUri(sUri);
            init(fSourceStartTime, fSourceEndTime);
        }
        /// <summary>
        /// The finalizer goes through Dispose, which releases the Uri if Dispose was never called.
        /// </summary>
        ~Track()
        {
            Dispose();
        }

        void init(double fSourceStartTime, double fSourceEndTime)
        {
            SourceStartTime = fSourceStartTime;
            SourceEndTime = fSourceEndTime;
            TrackModifier = new List<ITrackModifier>();
        }

        public List<ITrackModifier> TrackModifier
        {
            get;
            set;
        }

        /// <summary>
        /// Matches the exact runtime type only, so a subclass of TrackModifierEqualizer is not
        /// found. The first match wins.
        /// </summary>
        public TrackModifierEqualizer GetTrackModifierEqualizer()
        {
            foreach (var mod in TrackModifier)
            {
                if (mod.GetType().Equals(typeof(TrackModifierEqualizer)))
                {
                    return mod as TrackModifierEqualizer;
                }
            }
            return null;
        }


        public TrackTypeEnum TrackType
        {
            get;
            set;
        }

        public Uri Uri
        {
            get;
            protected set;
        }

        public void SetUri(Uri uri)
        {
            // A null or empty Uri is stored as the Uri built from an empty string, not as null.
            if (uri == null || uri.IsEmpty)
            {
                SetUri(string.Empty);
                return;
            }
            SetUri(uri.ToString());
        }

        public void SetUri(string sUri)
        {
            // The previous Uri is disposed before the new one is built, because the track owns it.
            if (Uri != null) Uri.Dispose();
            Uri = Utils.PeruUriFromString(sUri);
        }

        public double SourceStartTime
        {
            get;
            set;
        }

        public double SourceEndTime
        {
            get;
            set;
        }

        public double Duration
        {
            get
            {
                return SourceEndTime - SourceStartTime;
            }
        }

        public double TrackStart
        {
            get;
            set;
        }

        public double TrackEnd
        {
            get
            {
                return TrackStart + Duration;
            }
        }

        public TrackAmplitudeData Amplitudes
        {
            get;
            set;
        }

        /// <summary>
        /// Lists every public property as "Name: value" through reflection. A getter that throws is
        /// skipped without a line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.Append("\n");
            PropertyInfo[] propInfos = GetType().GetProperties();
            object propValue;
            foreach (PropertyInfo propInfo in propInfos)
            {
                try
                {
                    propValue = propInfo.GetValue(this,null);
                    sb.AppendLine("" + propInfo.Name + ": " + ((propValue == null) ? "null" : propValue.ToString()));
                }
                catch(Exception)
                {
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Splits at a timeline time and returns the right half. For example, with TrackStart 10
        /// and source 5..25 (TrackEnd 30), cutting at 18 leaves this as source 5..13 and returns
        /// source 13..25 starting at 18 plus fSilenceBetweenTracks.
        /// </summary>
        public Track CutAt(double fAtTimeStamp, double fSilenceBetweenTracks = 0)
        {

            // The bounds are inclusive. Cutting at TrackStart leaves this track empty and returns
            // the whole clip as the right part.
            if (TrackStart > fAtTimeStamp || TrackEnd < fAtTimeStamp)
            {
                log.Warning("Track.CutAt: Track outside split timestamp (split time: " + fAtTimeStamp + " ): " + ToString());
                return null;
            }

            Track rightTrack = (Track)Clone();

            if (rightTrack == null)
            {
                log.Warning("could not split track (timestamp: " + fAtTimeStamp + ").");
            }

            double lengthOfLeft = fAtTimeStamp - TrackStart;
            this.SourceEndTime = this.SourceStartTime + lengthOfLeft;
            rightTrack.SourceStartTime += lengthOfLeft;
            rightTrack.TrackStart = fAtTimeStamp + fSilenceBetweenTracks;

            // Cutting at TrackEnd gives an empty right part, so null is returned. By then this
            // track's SourceEndTime has already been set, which here is the same value it had
            // before.
            if(rightTrack.Duration <= 0)
            {
                log.Info("Track.CutAt: Cut empty track (split time: " + fAtTimeStamp + " ): " + ToString());
                return null;
            }
            // cut track modifiers:
            List<ITrackModifier> tmBackup = TrackModifier;
            TrackModifier = new List<ITrackModifier>();
            // The modifier clones made by Clone are dropped, and the original modifiers are handed
            // out to the two halves.
            rightTrack.TrackModifier = new List<ITrackModifier>();

            // The cut point is turned into source time, because modifier timestamps are compared
            // in source time. In the example above it is 18 - 10 + 5 = 13.
            double splitTimestamp = fAtTimeStamp - TrackStart + SourceStartTime;
            foreach (var modifier in tmBackup)
            {
                double modStart = modifier.Timestamp;
                double modEnd = modStart + modifier.Duration;
                if (modEnd <= splitTimestamp)
                {
                    // left side
                    TrackModifier.Add(modifier);
                }
                else if (modStart >= splitTimestamp)
                {
                    // right side
                    rightTrack.TrackModifier.Add(modifier);
                }
                else if (modStart < splitTimestamp && splitTimestamp < modEnd)
                {
                    // modifier needs to be splitted:
                    var rightMod = modifier.CutAt(splitTimestamp);
                    if (rightMod == null)
                    {
                        log.Warning("could not split track modifier (modifier timestamp: " + splitTimestamp + " / track split time: " + fAtTimeStamp + " ): " + modifier.ToString());
                    }
                    // After CutAt the original modifier keeps its left half. A null right half is
                    // not added to the right track.
                    TrackModifier.Add(modifier);
                    if (rightMod != null) rightTrack.TrackModifier.Add(rightMod);
                }
            }
            return rightTrack;
        }

        /// <summary>
        /// Copies type, times and modifiers, and clones each modifier. The Uri is rebuilt from its
        /// string form through SetUri. Amplitudes is a class reference, so both tracks point to the
        /// same amplitude data.
        /// </summary>
        public object Clone()
        {
            Track clone = new Track();
            clone.TrackType = this.TrackType;
            clone.SetUri(this.Uri);
            clone.SourceStartTime = this.SourceStartTime;
            clone.SourceEndTime = this.SourceEndTime;
            clone.TrackStart = this.TrackStart;
            clone.Amplitudes = this.Amplitudes;
            clone.TrackModifier = new List<ITrackModifier>();
            foreach (var modifier in TrackModifier)
            {
                clone.TrackModifier.Add((ITrackModifier)modifier.Clone());
            }
            return clone;
        }


        // ###############################################################
        // PROTECTED METHODS
        // ###############################################################
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
            // Check to see if Dispose has already been called.
            if (!m_bIsDisposed)
            {
                // Clean up unmanaged resources here, call Release or other com functions
                if (Uri != null) Uri.Dispose(); 
                Uri = null;
            }
            m_bIsDisposed = true;
        }
        // ###############################################################

        // ###############################################################
        // PUBLIC METHODS
        // ###############################################################


        // This code added to correctly implement the disposable pattern.
        public virtual void Dispose()
        {
            // Suppressing finalization after an explicit dispose keeps the finalizer from running
            // Dispose again.
            DisposeInstance();
            System.GC.SuppressFinalize(this);
        }
        // ###############################################################



        // ###############################################################
        // END OF PUBLIC METHODS
        // ###############################################################


    }
}
