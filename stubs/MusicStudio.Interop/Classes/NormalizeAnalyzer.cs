// Replacement for the audio engine's normalize analysis: computes the gain that brings a source
// to a target loudness from its decoded samples.
using System;
using System.Collections.Generic;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// Loudness analysis in the manner of ReplayGain: 50 ms RMS blocks, the 95th percentile as
    /// the loudness, 89 dB being a -14 dBFS RMS level.
    /// </summary>
    public static class NormalizeAnalyzer
    {
        /// <summary>
        /// Analysis progress 0..1; false stops the analysis.
        /// </summary>
        public delegate bool NormalizeAnalyzerProgressCallback(double progress);

        /// <summary>
        /// Returns the linear volume factor (the editor's fade value) that brings the source to
        /// targetDb, lowered so that the peak does not clip; 1 if stopped or silent.
        /// </summary>
        public static double ProcessAudioSource(AudioSource source, double targetDb, NormalizeAnalyzerProgressCallback progress)
        {
            int ch = source.Channels;
            int block = source.Rate / 20;
            float[] buf = new float[block * ch];
            List<double> levels = new List<double>();
            double peak = 0;
            double total = Math.Max(1.0, source.Duration * source.Rate);
            SampleStream stream = source.Open();
            try
            {
                int got;
                while ((got = stream.Read(buf, block)) > 0)
                {
                    double sum = 0;
                    for (int i = 0; i < got * ch; i++)
                    {
                        sum += buf[i] * buf[i];
                        peak = Math.Max(peak, Math.Abs(buf[i]));
                    }
                    levels.Add(sum / (got * ch));
                    if (progress != null && !progress(Math.Min(1.0, levels.Count * (double)block / total)))
                    {
                        return 1.0;
                    }
                }
            }
            finally
            {
                source.Close();
            }
            if (levels.Count == 0 || peak == 0)
            {
                return 1.0;
            }
            levels.Sort();
            double rms = Math.Sqrt(levels[Math.Min(levels.Count - 1, (int)(levels.Count * 0.95))]);
            double levelDb = 20 * Math.Log10(Math.Max(rms, 1e-9)) + 103;
            return Math.Min(Math.Pow(10, (targetDb - levelDb) / 20), 1.0 / peak);
        }
    }
}
