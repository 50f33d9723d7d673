// Replacement for the audio engine's track renderer: mixes the clips of the editor's track XML
// (source range, timeline start, fade and 10-band equalizer modifiers) into one stream.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// The mix of the clips described by a track XML, in the asked rate and channel count.
    /// </summary>
    internal class TrackMixStream : SampleStream
    {
        #region Clip
        /// <summary>
        /// One clip: a range of a source file placed on the timeline, with its modifiers.
        /// </summary>
        private class Clip
        {
            public string Path;
            public double TrackStart;
            public double SourceStart;
            public double SourceEnd;
            public List<double[]> Fades = new List<double[]>();         // timestamp, duration, start, end
            public List<Equalizer.Band[]> Equalizers = new List<Equalizer.Band[]>();
            public List<double[]> EqualizerSpans = new List<double[]>(); // timestamp, duration
            public SampleStream Stream;
            public bool Done;
        }
        #endregion

        #region Members
        private readonly List<Clip> m_clips = new List<Clip>();
        private float[] m_tmp = new float[0];
        private long m_pos;
        #endregion

        /// <summary>
        /// Reads the clips; throws if the XML or a clip's file cannot be read.
        /// </summary>
        public TrackMixStream(string trackXml, int rate, int channels)
        {
            Rate = rate;
            Channels = channels;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(trackXml);
            foreach (XmlElement track in doc.DocumentElement.GetElementsByTagName("Track"))
            {
                Clip clip = new Clip();
                clip.Path = AudioSource.ToNativePath(new Peru.Uri(track["Uri"].InnerText));
                clip.TrackStart = Number(track["TrackStart"]);
                clip.SourceStart = Number(track["SourceStartTime"]);
                clip.SourceEnd = Number(track["SourceEndTime"]);
                foreach (XmlElement modifier in track.GetElementsByTagName("Modifier"))
                {
                    double[] span = { Number(modifier["Timestamp"]), Number(modifier["Duration"]) };
                    XmlElement fade = modifier["TrackModifierFade"];
                    if (fade != null)
                    {
                        clip.Fades.Add(new[] { span[0], span[1], Number(fade["StartValue"]), Number(fade["EndValue"]) });
                    }
                    if (modifier["TrackModifierEqualizer"] != null)
                    {
                        double[] db = new double[10];
                        foreach (XmlElement value in modifier.GetElementsByTagName("Value"))
                        {
                            db[int.Parse(value.GetAttribute("Index"), CultureInfo.InvariantCulture)] = Number(value);
                        }
                        clip.Equalizers.Add(Equalizer.CreateBands(db, rate, channels));
                        clip.EqualizerSpans.Add(span);
                    }
                }
                new DecoderStream(clip.Path).Dispose();
                m_clips.Add(clip);
                Duration = Math.Max(Duration, clip.TrackStart + clip.SourceEnd - clip.SourceStart);
            }
            if (m_clips.Count == 0)
            {
                throw new XmlException("No tracks");
            }
        }

        /// <summary>
        /// Length of the mix in seconds.
        /// </summary>
        public double Duration { get; private set; }

        private static double Number(XmlElement element)
        {
            return element == null ? 0 : double.Parse(element.InnerText, CultureInfo.InvariantCulture);
        }

        public override int Read(float[] buf, int frames)
        {
            int ch = Channels;
            long total = (long)Math.Round(Duration * Rate);
            frames = (int)Math.Min(frames, total - m_pos);
            if (frames <= 0)
            {
                return 0;
            }
            Array.Clear(buf, 0, frames * ch);
            if (m_tmp.Length < frames * ch)
            {
                m_tmp = new float[frames * ch];
            }
            foreach (Clip clip in m_clips)
            {
                long start = (long)Math.Round(clip.TrackStart * Rate);
                long end = start + (long)Math.Round((clip.SourceEnd - clip.SourceStart) * Rate);
                long from = Math.Max(start, m_pos);
                long to = Math.Min(end, m_pos + frames);
                if (clip.Done || from >= to)
                {
                    continue;
                }
                if (clip.Stream == null)
                {
                    clip.Stream = ConvertStream.To(new DecoderStream(clip.Path), Rate, ch);
                    Skip(clip.Stream, (long)Math.Round(clip.SourceStart * Rate) + from - start);
                }
                int got = clip.Stream.Read(m_tmp, (int)(to - from));
                for (int f = 0; f < got; f++)
                {
                    double sourceTime = clip.SourceStart + (double)(from + f - start) / Rate;
                    float gain = (float)Gain(clip, sourceTime);
                    int o = (int)(from - m_pos + f) * ch;
                    for (int e = 0; e < clip.Equalizers.Count; e++)
                    {
                        double[] span = clip.EqualizerSpans[e];
                        if (span[0] <= sourceTime && sourceTime <= span[0] + span[1])
                        {
                            Equalizer.Process(clip.Equalizers[e], m_tmp, f * ch, ch);
                        }
                    }
                    for (int c = 0; c < ch; c++)
                    {
                        buf[o + c] += m_tmp[f * ch + c] * gain;
                    }
                }
                if (to >= end || got < to - from)
                {
                    clip.Stream.Dispose();
                    clip.Stream = null;
                    clip.Done = true;
                }
            }
            m_pos += frames;
            return frames;
        }

        /// <summary>
        /// Volume factor at a source time: the product of the fades covering it (each a linear
        /// ramp from its start up to its end, so a fade cut in two applies once), 1 where none does.
        /// </summary>
        private static double Gain(Clip clip, double sourceTime)
        {
            double gain = 1.0;
            foreach (double[] fade in clip.Fades)
            {
                if (fade[0] <= sourceTime && sourceTime < fade[0] + fade[1])
                {
                    gain *= fade[2] + (sourceTime - fade[0]) / fade[1] * (fade[3] - fade[2]);
                }
            }
            return gain;
        }

        private void Skip(SampleStream stream, long frames)
        {
            float[] scratch = new float[4096 * Channels];
            while (frames > 0)
            {
                int got = stream.Read(scratch, (int)Math.Min(4096, frames));
                if (got == 0)
                {
                    break;
                }
                frames -= got;
            }
        }

        public override void Dispose()
        {
            foreach (Clip clip in m_clips)
            {
                if (clip.Stream != null)
                {
                    clip.Stream.Dispose();
                    clip.Stream = null;
                }
            }
        }
    }
}
