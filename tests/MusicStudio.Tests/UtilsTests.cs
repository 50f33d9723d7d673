// Tests of the program's pure helpers in Classes/Utils.cs that the jobs rest on.
using System;
using System.Collections.Generic;
using System.IO;
using MusicStudio.Classes;
using Xunit;

namespace MusicStudio.Tests
{
    /// <summary>
    /// URI and path rules of the file lists and outputs, progress sums and playlist import.
    /// </summary>
    public class UtilsTests : IDisposable
    {
        private readonly string m_folder = Directory.CreateTempSubdirectory("utils").FullName;

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        /// <summary>Non-file URIs are shown without their scheme and fragment.</summary>
        [Theory]
        [InlineData("http://host/music/a.mp3#2", "host/music/a.mp3")]
        public void DisplayPathDropsSchemeAndFragment(string uri, string expected)
        {
            // The scheme and the fragment "#2" are removed, leaving host/music/a.mp3.
            Assert.Equal(expected, Utils.PeruUriToDisplayPath(new Peru.Uri(uri)));
        }

        [Theory]
        [InlineData(0.5, 2, 4, 0.625)]
        [InlineData(double.NaN, 1, 4, 0.0)]
        public void OverallProgressCountsFinishedFiles(double progress, int index, int count, double expected)
        {
            // With three files done and half of the fourth, index 2 of 4 with progress 0.5 gives
            // (2 + 0.5) / 4 = 0.625. A NaN progress gives 0 overall, not NaN.
            Assert.Equal(expected, Utils.calculateAllProgress(progress, index, count), 6);
        }

        [Theory]
        [InlineData("Artist//Album", "%TITLE%", "Artist\\Album\\%TITLE%")]
        [InlineData("Artist/Album/", "%TITLE%", "Artist\\Album\\%TITLE%")]
        [InlineData("", "%TITLE%", "%TITLE%")]
        public void SubFolderAndNamePatternMakeOneSubPath(string subFolder, string format, string expected)
        {
            // Doubled and trailing slashes collapse, forward slashes come out as backslashes, and
            // an empty subfolder leaves the pattern alone.
            Assert.Equal(expected, Utils.CombineSubFolderAndFileFormatToSubPath(subFolder, format));
        }

        [Theory]
        [InlineData(3, "Track03.cda")]
        public void CdTracksGetNumberedUris(int index, string expected)
        {
            // Index 3 becomes the two-digit name Track03.cda, and the drive URI prints with a
            // single slash after the scheme.
            Assert.Equal("cda:/D:/" + expected, Utils.makeTrackURI(new Peru.Uri("cda:///D:/"), index).ToString());
        }

        [Fact]
        public void PlaylistImportListsTheEntries()
        {
            string first = Path.Combine(m_folder, "one.mp3");
            string second = Path.Combine(m_folder, "two.wav");
            string playlist = Path.Combine(m_folder, "list.m3u");
            File.WriteAllLines(playlist, new[] { "#EXTM3U", first, second });
            File.WriteAllText(Path.Combine(m_folder, "list.txt"), first);

            // The #EXTM3U header is skipped and both paths come back in file order.
            Assert.Equal(new List<string> { first, second }, Utils.getPlaylistPathsForFile(playlist));
            // A .txt file holding a path gives no entries.
            Assert.Empty(Utils.getPlaylistPathsForFile(Path.Combine(m_folder, "list.txt")));
        }
    }
}
