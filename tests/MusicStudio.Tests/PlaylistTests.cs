// Tests of the playlist library: Playlist.Interop over the native playlist_shared replacement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Playlist.Interop;
using Xunit;

namespace MusicStudio.Tests
{
    /// <summary>
    /// Saves and loads playlists the way the playlist generator and the file import do.
    /// </summary>
    public class PlaylistTests : IDisposable
    {
        private readonly string m_folder = Directory.CreateTempSubdirectory("playlist").FullName;

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        #region Helpers

        /// <summary>The "scheme:" URI of a path below the test folder.</summary>
        private string FileUri(params string[] parts)
        {
            // Goes from native path to URI through Peru.Pathes, so the expected strings match what
            // the library gives back for local files.
            return Peru.Pathes.NativePathToUri(Path.Combine(m_folder, Path.Combine(parts))).ToString();
        }

        /// <summary>Loads a playlist and returns its items as (URI, title).</summary>
        private static List<(string, string)> Load(string uri)
        {
            List<(string, string)> items = new List<(string, string)>();
            PlaylistFile playlist = PlaylistFactory.LoadPlaylist(new Peru.Uri(uri));
            Assert.NotNull(playlist);
            // Copies each item's URI string and title, then disposes the item. The playlist is
            // disposed once the loop is done.
            for (int i = 0; i < playlist.ItemCount; i++)
            {
                PlaylistItem item = playlist.GetItem(i);
                items.Add((item.Uri.ToString(), item.Title));
                item.Dispose();
            }
            playlist.Dispose();
            // The tuples compare by value, so tests can match the whole list with a single
            // Assert.Equal.
            return items;
        }

        #endregion

        /// <summary>
        /// Round trips every supported format. WPL stores no titles, so its items come back with
        /// null titles.
        /// </summary>
        [Theory]
        [InlineData(".m3u8", true)]
        [InlineData(".m3u", true)]
        [InlineData(".pls", true)]
        [InlineData(".wpl", false)]
        [InlineData(".xspf", true)]
        public void SavedPlaylistLoadsBackWithTheSameItems(string extension, bool keepsTitles)
        {
            Peru.Uri playlistUri = new Peru.Uri(FileUri("list" + extension));
            // The entries test a plain local file, a name with a non-ASCII letter, '#', a space
            // and '%' that must survive escaping, a remote URI that already holds an escape, and a
            // file in a subfolder.
            string[] uris = { FileUri("a.mp3"), FileUri("sub", "b ü #1 50%.flac"), "http://example.org/c%20d.ogg", FileUri("sub", "d.mp3") };
            PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist();
            for (int i = 0; i < uris.Length; i++)
            {
                Peru.Uri uri = new Peru.Uri(uris[i]);
                if (i == 3)
                {
                    // Written relative to the playlist's folder, as the generator does.
                    uri.MakeRelative(playlistUri.ParentFolderURI);
                    // The item is stored relative to the playlist's folder. The expected list
                    // still holds the absolute URI, so loading must resolve it against that
                    // folder.
                    Assert.Equal("sub/d.mp3", uri.ToString());
                }
                Assert.True(playlist.AddItem(uri, "Title " + i));
            }
            Assert.True(PlaylistFactory.SavePlaylist(playlist, playlistUri));
            playlist.Dispose();

            // Item i is expected back with its own URI and the title "Title i", or null where the
            // format drops titles.
            List<(string, string)> expected = uris.Select((u, i) => (u, keepsTitles ? "Title " + i : null)).ToList();
            Assert.Equal(expected, Load(playlistUri.ToString()));
        }

        /// <summary>
        /// The hand-written files test backslash separators, a blank line, a BOM with CRLF endings,
        /// PLS entries out of number order, and an XSPF location with a percent escape and
        /// whitespace around it. All of them must give the same two items.
        /// </summary>
        [Theory]
        [InlineData(".m3u", "#EXTM3U\n#EXTINF:12,First\nsub\\a.mp3\n\nhttp://example.org/b.ogg\n", true)]
        [InlineData(".m3u8", "\uFEFF#EXTM3U\r\n#EXTINF:-1,First\r\nsub/a.mp3\r\nhttp://example.org/b.ogg\r\n", true)]
        [InlineData(".pls", "[playlist]\nFile2=http://example.org/b.ogg\nFile1=sub/a.mp3\nTitle1=First\nNumberOfEntries=2\nVersion=2\n", true)]
        [InlineData(".wpl", "<?wpl version=\"1.0\"?>\n<smil><head><title>x</title></head><body><seq>\n<media src=\"sub\\a.mp3\"/>\n<media src=\"http://example.org/b.ogg\" />\n</seq></body></smil>", false)]
        [InlineData(".xspf", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<playlist version=\"1\" xmlns=\"http://xspf.org/ns/0/\"><trackList>\n<track><title>First</title><location>\n  sub/%61.mp3\n</location></track>\n<track><location>http://example.org/b.ogg</location></track>\n</trackList></playlist>", true)]
        public void HandWrittenPlaylistLoads(string extension, string text, bool hasTitle)
        {
            File.WriteAllText(Path.Combine(m_folder, "list" + extension), text);

            List<(string, string)> expected = new List<(string, string)>
            {
                (FileUri("sub", "a.mp3"), hasTitle ? "First" : null),
                ("http://example.org/b.ogg", null),
            };
            // The relative entry resolves against the playlist's folder to sub/a.mp3. Only the
            // first item has a title.
            Assert.Equal(expected, Load(FileUri("list" + extension)));
        }

        [Fact]
        public void PlaylistSupportGoesByExtension()
        {
            // The uppercase .XSPF is accepted, so the extension is matched without regard to case.
            Assert.True(PlaylistFactory.IsPlaylistSupported(new Peru.Uri("file:/music/new.XSPF")));
            Assert.False(PlaylistFactory.IsPlaylistSupported(new Peru.Uri("file:/music/new.txt")));
        }

        [Fact]
        public void EmptyPlaylistIsNotSaved()
        {
            string file = Path.Combine(m_folder, "empty.m3u");
            PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist();

            // An item with a null URI is refused, so the playlist stays empty.
            Assert.False(playlist.AddItem(null, "No URI"));
            Assert.False(PlaylistFactory.SavePlaylist(playlist, new Peru.Uri(FileUri("empty.m3u"))));
            // A failed save must not leave even an empty file on disk.
            Assert.False(File.Exists(file));
            playlist.Dispose();
        }
    }
}
