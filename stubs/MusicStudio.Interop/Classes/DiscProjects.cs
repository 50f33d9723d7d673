// Replacement for the audio engine's burn projects: what a burn writes, handed to the stand-in
// drive engine (Adav2), which calls WriteToFolder with the virtual disc's folder.
using System;
using System.Collections.Generic;
using System.IO;
using Adav2.Interop;
using Uri = Peru.Uri;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// An audio CD: each added source becomes TrackNN.wav (44.1 kHz, 16 bit, stereo PCM).
    /// </summary>
    public class AudioCDDiscProject : ProjectBase
    {
        #region Members
        private readonly List<AudioSource> m_tracks = new List<AudioSource>();
        #endregion

        /// <summary>
        /// Adds a track (the project disposes the source); the pause between tracks is not kept
        /// by a folder disc.
        /// </summary>
        public void AddTrack(AudioSource source, double pauseSeconds)
        {
            m_tracks.Add(source);
        }

        protected internal override bool WriteToFolder(string folder, Func<double, bool> progress)
        {
            double total = 0;
            foreach (AudioSource track in m_tracks)
            {
                total += track.Duration * 44100;
            }
            long done = 0;
            float[] buf = new float[4096 * 2];
            for (int i = 0; i < m_tracks.Count; i++)
            {
                SampleStream stream = ConvertStream.To(m_tracks[i].Open(), 44100, 2);
                using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(folder, string.Format("Track{0:00}.wav", i + 1)))))
                {
                    writer.Write(new byte[44]);
                    int got;
                    while ((got = stream.Read(buf, 4096)) > 0)
                    {
                        for (int s = 0; s < got * 2; s++)
                        {
                            writer.Write((short)Math.Round(Math.Clamp(buf[s], -1f, 1f) * 32767));
                        }
                        done += got;
                        if (!progress(Math.Min(1.0, done / Math.Max(1.0, total))))
                        {
                            return false;
                        }
                    }
                    WriteWavHeader(writer, (int)writer.BaseStream.Length - 44);
                }
                m_tracks[i].Close();
            }
            return true;
        }

        /// <summary>
        /// Writes the 44-byte header of a 44.1 kHz 16-bit stereo PCM WAV at the start.
        /// </summary>
        private static void WriteWavHeader(BinaryWriter writer, int dataBytes)
        {
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write("RIFF".ToCharArray());
            writer.Write(36 + dataBytes);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)2);
            writer.Write(44100);
            writer.Write(44100 * 4);
            writer.Write((short)4);
            writer.Write((short)16);
            writer.Write("data".ToCharArray());
            writer.Write(dataBytes);
        }

        public override void Dispose()
        {
            foreach (AudioSource track in m_tracks)
            {
                track.Dispose();
            }
            m_tracks.Clear();
        }
    }

    /// <summary>
    /// A data disc: files copied under their paths on the disc.
    /// </summary>
    public class DataDiscProject : ProjectBase
    {
        /// <summary>
        /// The disc's label.
        /// </summary>
        public class DiscInfo
        {
            public string Title { get; set; }
        }

        #region Members
        private readonly List<KeyValuePair<string, string>> m_files = new List<KeyValuePair<string, string>>();
        #endregion

        public DataDiscProject()
        {
            VirtualDisc = new DiscInfo();
        }

        public DiscInfo VirtualDisc { get; private set; }

        /// <summary>
        /// Adds a file to be written at pathOnDisc ("/" separated).
        /// </summary>
        public bool AddFileFromAudioSource(Uri file, string pathOnDisc)
        {
            string path = AudioSource.ToNativePath(file);
            if (!File.Exists(path))
            {
                return false;
            }
            m_files.Add(new KeyValuePair<string, string>(path, pathOnDisc));
            return true;
        }

        protected internal override bool WriteToFolder(string folder, Func<double, bool> progress)
        {
            for (int i = 0; i < m_files.Count; i++)
            {
                if (!progress((double)i / m_files.Count))
                {
                    return false;
                }
                string target = Path.Combine(folder, Path.Combine(m_files[i].Value.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(m_files[i].Key, target, true);
            }
            return progress(1.0);
        }
    }
}
