// Tests of the track editor's logic as the edit-files, video-to-music and cut-room pages drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using Xunit;
using Range = MusicStudio.Classes.Editor.Range;

namespace MusicStudio.Tests
{
    /// <summary>
    /// TrackEditorManager, Track, TrackXmlWriter and the undo stacks, called as the editor pages
    /// call them.
    /// </summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// Each xUnit test runs on a fresh instance, so every test gets its own temporary folder
        /// for the WAV files it writes.
        /// </summary>
        private readonly string m_folder = Directory.CreateTempSubdirectory("editor").FullName;

        public void Dispose()
        {
            // The delete is recursive, so it also removes any files a test left in the folder.
            Directory.Delete(m_folder, true);
        }

        #region Helpers

        /// <summary>A manager with the canvas's no-op listener, which the manager requires.</summary>
        private static TrackEditorManager Manager(int rows)
        {
            TrackEditorManager manager = new TrackEditorManager(rows);
            manager.CollectionChanged += delegate { };
            return manager;
        }

        /// <summary>A clip of a.wav at the given timeline start playing source from..to.</summary>
        private static Track Clip(double start, double from, double to)
        {
            // The two numbers passed to the constructor are the source range, from and to, in
            // seconds. The timeline position is set separately through TrackStart.
            return new Track(from, to, "file:///C:/music/a.wav") { TrackStart = start };
        }

        /// <summary>Every row as "start:from-to" clips, sorted by start.</summary>
        private static string Layout(TrackEditorManager manager)
        {
            List<string> rows = new List<string>();
            // Clips in a row are joined by spaces and rows by " | ", so an empty row adds nothing.
            // Three rows with the last one empty give "1.5:0.25-8 | 2:1-3 | ".
            for (int i = 0; i < manager.GetRowCount(); i++)
            {
                // The invariant culture keeps the decimal point a dot, and 0.### rounds to three
                // places, which is what makes the 0.001 offsets in the expected strings visible.
                rows.Add(string.Join(" ", manager.GetRow(i).OrderBy(t => t.TrackStart)
                    .Select(t => FormattableString.Invariant($"{t.TrackStart:0.###}:{t.SourceStartTime:0.###}-{t.SourceEndTime:0.###}"))));
            }
            return string.Join(" | ", rows);
        }

        #endregion

        [Fact]
        public void AddedFilesBecomeTracksInTheFirstFreeRow()
        {
            // This writes a two-second sine into the test's own folder.
            string wav = TestAudio.Wav(Path.Combine(m_folder, "a.wav"), 2);
            Track track = TrackUtils.createTrackFromUri(Utils.PeruUriFromString(wav), true, null);
            Assert.Equal(2, track.Duration, 2);
            // Two seconds give about 200 amplitude values, and the range allows one value either
            // way.
            Assert.InRange(track.Amplitudes.LeftChannelAmplitude.Length, 199, 201);

            TrackEditorManager manager = Manager(3);
            // AddTrack returns the row it chose. The clone covers the same 0..2 span, so it cannot
            // share row 0 and goes to row 1.
            Assert.Equal(0, manager.AddTrack(track));
            Assert.Equal(1, manager.AddTrack((Track)track.Clone()));
            Track later = (Track)track.Clone();
            later.TrackStart = 3;
            // Starting at 3, after the first clip ends at 2, this clone fits back into row 0.
            Assert.Equal(0, manager.AddTrack(later));
            Assert.Equal(wav, Utils.PeruUriToString(later.Uri));
        }

        [Fact]
        public void CutTakesTheRangeOutAndClosesTheGap()
        {
            TrackEditorManager manager = Manager(1);
            Track track = Clip(0, 0, 10);
            manager.AddTrack(track);

            List<Track> cut = manager.CutTrack(new List<Track> { track }, new Range { From = 2, To = 5 });

            Assert.Equal("2-5", string.Join(" ", cut.Select(t => t.SourceStartTime + "-" + t.SourceEndTime)));
            // The front piece keeps 0-2. The back piece's source starts 0.001 before the cut's end
            // at 5, and it is placed 0.001 after the front piece, at 2.001.
            Assert.Equal("0:0-2 2.001:4.999-10", Layout(manager));
        }

        [Fact]
        public void PasteInsertsTheCopyAndPushesTheRestOfTheRowBack()
        {
            TrackEditorManager manager = Manager(1);
            Track track = Clip(0, 0, 10);
            manager.AddTrack(track);
            manager.AddTrack(Clip(12, 0, 4));
            // The copy holds source 2..4, and the paste uses a clone of the buffer.
            manager.CopyPasteBuffer = manager.CopyTrack(new List<Track> { track }, new Range { From = 2, To = 4 });

            Assert.True(manager.PasteTrack(track, 6, manager.CloneCopyPasteBuffer(), new List<int> { 0 }));

            // Pasting at 6 splits the clip there. The two-second copy lands at 6.001, the rest of
            // the split clip follows at 8.002, and the clip that started at 12 moves back by the
            // same 2.002 to 14.002.
            Assert.Equal("0:0-6 6.001:2-4 8.002:6-10 14.002:0-4", Layout(manager));
        }

        [Fact]
        public void DeleteAndSilenceLeaveTheRestInPlace()
        {
            TrackEditorManager manager = Manager(1);
            Track track = Clip(0, 0, 10);
            manager.AddTrack(track);
            manager.DeleteSelection(track, new Range { From = 2, To = 5 });
            // Deleting leaves a gap: the back piece stays at 4.999 instead of closing up to 2.
            Assert.Equal("0:0-2 4.999:4.999-10", Layout(manager));

            manager = Manager(1);
            track = Clip(0, 0, 10);
            manager.AddTrack(track);
            manager.ReplaceWithSilence(track, 2, 5);
            // Silence keeps every sample at its old timeline position, with nothing overlapping
            // the cut range.
            Assert.Equal("0:0-2 5:5-10", Layout(manager));

            // A track that starts within the silence length behind the cut one moves on with it.
            manager = Manager(1);
            track = Clip(0, 0, 10);
            manager.AddTrack(track);
            manager.AddTrack(Clip(11, 0, 2));
            manager.InsertSilence(track, 4, 3);
            // The back piece moves from 4 to 7. The clip at 11 starts 1 second after the cut
            // track's end at 10, which is within the 3-second silence, so it also moves 3, from 11
            // to 14.
            Assert.Equal("0:0-4 7:4-10 14:0-2", Layout(manager));
        }

        [Fact]
        public void FadesAndVolumeAreKeptAcrossASplit()
        {
            TrackEditorManager manager = Manager(1);
            Track track = Clip(0, 0, 10);
            manager.AddTrack(track);

            // With no level arguments, FadeSelection gives a fade from 0 to 1 over the range.
            manager.FadeSelection(track, new Range { From = 0, To = 4 });
            // Equal start and end levels of 1.5 make a constant volume change, not a fade.
            manager.FadeSelection(track, new Range { From = 6, To = 8 }, 1.5, 1.5);
            TrackModifierFade fadeIn = (TrackModifierFade)track.TrackModifier[0];
            TrackModifierFade volume = (TrackModifierFade)track.TrackModifier[1];
            Assert.Equal((0d, 4d, 0d, 1d), (fadeIn.Timestamp, fadeIn.Duration, fadeIn.StartValue, fadeIn.EndValue));
            Assert.Equal((6d, 2d, 1.5, 1.5), (volume.Timestamp, volume.Duration, volume.StartValue, volume.EndValue));

            // Splitting inside the fade-in gives two halves that meet at the same level.
            manager.InsertSilence(track, 2, 1);
            Track back = manager.GetRow(0).Single(t => t != track);
            TrackModifierFade backFade = (TrackModifierFade)back.TrackModifier[0];
            // The fade-in ran linearly from 0 to 1 over 4 seconds. Cut at 2, the front half keeps
            // 2 seconds and ends at 0.5.
            Assert.Equal((2d, 0.5), (fadeIn.Duration, fadeIn.EndValue));
            // The back half's fade begins at source time 2, lasts the remaining 2 seconds and
            // starts from 0.5.
            Assert.Equal((2d, 2d, 0.5), (backFade.Timestamp, backFade.Duration, backFade.StartValue));
            // Assert.Same shows the volume modifier is the same object on both halves, not a copy.
            Assert.Same(volume, back.TrackModifier[1]);
        }

        [Fact]
        public void UndoAndRedoWalkTheEditHistory()
        {
            TrackEditorManager manager = Manager(1);
            Track track = Clip(0, 0, 10);
            manager.AddTrack(track);
            // Each CreateUndoPoint records the state after an edit. Undoing steps back from one
            // recorded point to the previous one.
            manager.CreateUndoPoint();
            manager.CutTrack(new List<Track> { track }, new Range { From = 2, To = 5 });
            manager.CreateUndoPoint();
            string afterCut = Layout(manager);

            manager.Undo();
            Assert.Equal("0:0-10", Layout(manager));
            Assert.True(manager.CanDoRedo);
            manager.Redo();
            Assert.Equal(afterCut, Layout(manager));
            manager.Undo();
            manager.Undo();
            // The second undo reaches the empty layout from before any track was added, and no
            // further undo is possible.
            Assert.Equal("", Layout(manager));
            Assert.False(manager.CanDoUndo);

            // A new edit after undo drops the redo history.
            manager.AddTrack(Clip(1, 0, 3));
            manager.CreateUndoPoint();
            Assert.False(manager.CanDoRedo);

            manager.CutMarkers.Add(3);
            // Cut markers have their own history, kept by CreateUndoPointCut, UndoCut and RedoCut,
            // apart from the track history.
            manager.CreateUndoPointCut();
            manager.CutMarkers.Add(6);
            manager.CreateUndoPointCut();
            manager.UndoCut();
            Assert.Equal(new[] { 3d }, manager.CutMarkers);
            manager.RedoCut();
            Assert.Equal(new[] { 3d, 6d }, manager.CutMarkers);
        }

        [Fact]
        public void SavedProjectOpensWithTheSameTracks()
        {
            TrackEditorManager manager = Manager(3);
            Track track = Clip(1.5, 0.25, 8);
            track.TrackModifier.Add(new TrackModifierFade { Timestamp = 0.25, Duration = 2, StartValue = 0, EndValue = 1 });
            track.TrackModifier.Add(new TrackModifierEqualizer(new double[] { 1, 2, 3, 4, 5, -1, -2, -3, -4, -5.5 }));
            manager.AddTrack(track);
            manager.AddTrack(Clip(2, 1, 3));

            string xml = TrackXmlWriter.createXmlFromTrackManager(manager);
            TrackEditorManager opened = Manager(3);
            // The XML reader returns a list of rows, which the new manager loads as its row
            // layout.
            opened.LoadManagerRowListFromSavedProject(TrackXmlWriter.readTrackManagerFromXml(xml));

            Assert.Equal("1.5:0.25-8 | 2:1-3 | ", Layout(opened));
            Track reopened = opened.GetRow(0)[0];
            Assert.Equal(track.Uri.ToString(), reopened.Uri.ToString());
            TrackModifierFade fade = (TrackModifierFade)reopened.TrackModifier[0];
            Assert.Equal((0.25, 2d, 0d, 1d), (fade.Timestamp, fade.Duration, fade.StartValue, fade.EndValue));
            // Ten equalizer values, including a negative fraction, must survive the round trip
            // exactly.
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, -1, -2, -3, -4, -5.5 }, ((TrackModifierEqualizer)reopened.TrackModifier[1]).DBValues);
        }

        [Fact]
        public void OldProjectsGetFadesInSourceTime()
        {
            string xml = "<MusicStudio><Tracks><Track><TrackStart>0</TrackStart><SourceStartTime>5</SourceStartTime><SourceEndTime>9</SourceEndTime>"
                + "<Modifiers><Modifier><Timestamp>1</Timestamp><Duration>2</Duration><TrackModifierFade><StartValue>0</StartValue><EndValue>1</EndValue></TrackModifierFade></Modifier></Modifiers>"
                + "</Track></Tracks></MusicStudio>";

            // In this older format, the fade's Timestamp of 1 is counted from the clip start. On
            // reading, it becomes source time, 5 + 1 = 6.
            Assert.Equal(6, TrackXmlWriter.readTrackManagerFromXml(xml)[0][0].TrackModifier[0].Timestamp);
            Assert.Equal(6, TrackXmlWriter.readTracklistFromXml(xml)[0].TrackModifier[0].Timestamp);
            // An unclosed document makes readTracklistFromXml return null.
            Assert.Null(TrackXmlWriter.readTracklistFromXml("<MusicStudio>"));
        }

        #region Edges of silence, split and paste

        [Fact]
        public void InsertSilenceBeforeTheTrackKeepsIt()
        {
            TrackEditorManager manager = Manager(1);
            Track track = Clip(5, 0, 10);
            manager.AddTrack(track);

            // Silence inserted at 2, before the track's start at 5, leaves the track in row 0.
            manager.InsertSilence(track, 2, 3);

            Assert.Equal(0, manager.GetRowOf(track));
        }

        [Fact]
        public void SplitterCutsEveryTrackOfTheRow()
        {
            TrackEditorManager manager = Manager(1);
            manager.AddTrack(Clip(0, 0, 10));
            manager.AddTrack(Clip(20, 0, 10));

            // The cuts are in timeline time. 5 falls inside the first clip and 25 falls 5 seconds
            // into the second, so each clip is cut at source time 5.
            manager.TrackSplitter(new List<double> { 5, 25 });

            Assert.Equal("0:0-5 0:5-10 0:0-5 0:5-10", Layout(manager));
        }

        [Fact]
        public void PasteOutsideTheSelectedTrackChangesNothing()
        {
            TrackEditorManager manager = Manager(1);
            Track track = Clip(0, 0, 10);
            manager.AddTrack(track);
            manager.AddTrack(Clip(20, 0, 10));

            // Position 15 is past the selected track's end at 10, so the paste is refused and both
            // clips stay as they were.
            Assert.False(manager.PasteTrack(track, 15, new List<Track> { Clip(0, 0, 2) }, new List<int> { 0 }));

            Assert.Equal("0:0-10 20:0-10", Layout(manager));
        }

        #endregion
    }
}
