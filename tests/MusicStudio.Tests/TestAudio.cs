// Shared helpers of the program tests: tiny WAV files and reading a rendered file's length and levels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MusicStudio.Classes;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Tests
{
    /// <summary>Writes short PCM WAV files and measures audio through the engine.</summary>
    internal static class TestAudio
    {
        /// <summary>Writes a 44.1 kHz 16-bit stereo sine of the given length and returns the path.</summary>
        public static string Wav(string path, double seconds)
        {
            int frames = (int)(44100 * seconds);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + frames * 4); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(44100); w.Write(44100 * 4); w.Write((short)4); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(frames * 4);
                for (int i = 0; i < frames * 2; i++) w.Write((short)(Math.Sin(i * 0.03) * 8000));
            }
            return path;
        }

        /// <summary>The first channel's peak in each tenth of a second the engine decodes from a file.</summary>
        public static List<float> Peaks(string path)
        {
            List<float> peaks = new List<float>();
            using (AudioSource source = new AudioSource(Utils.PeruUriFromString(path), 44100, 2, 2, true))
            {
                source.FetchStreamSamples(delegate(AudioSource s, double progress, float[] samples)
                {
                    for (int i = 0; i < samples.Length; i += 2) peaks.Add(samples[i]);
                    return true;
                }, 0.1);
            }
            return peaks;
        }

        /// <summary>The length in seconds the engine decodes from a file.</summary>
        public static double Duration(string path)
        {
            using (AudioSource source = new AudioSource(Utils.PeruUriFromString(path), 44100, 2, 2, false))
            {
                return source.IsOk ? source.Duration : -1;
            }
        }
    }
}
