// One test per job whose path runs without WPF: the editor's output rendered by its worker.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Classes.Worker;
using MusicStudio.Codecs;
using Xunit;
using Range = MusicStudio.Classes.Editor.Range;

namespace MusicStudio.Tests
{
    /// <summary>
    /// Builds the track XML the editor pages hand to their project and runs the project's worker.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own empty
        /// temp folder for its source and rendered files.
        /// </summary>
        private readonly string m_folder = Directory.CreateTempSubdirectory("jobs").FullName;

        public void Dispose()
        {
            // Deletes the folder recursively, taking the source WAV and every rendered part with
            // it.
            Directory.Delete(m_folder, true);
        }

        /// <summary>A manager holding the file as one track, as the editor pages load it.</summary>
        private TrackEditorManager Load(int rows, double seconds)
        {
            // The source is a sine WAV written into the test folder, so its length in seconds is
            // exact and outputs can be measured against it.
            string wav = TestAudio.Wav(Path.Combine(m_folder, "source.wav"), seconds);
            TrackEditorManager manager = new TrackEditorManager(rows);
            manager.CollectionChanged += delegate { };
            manager.AddTrack(TrackUtils.createTrackFromUri(Utils.PeruUriFromString(wav), true, null));
            return manager;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EditedTracksAreRenderedIntoOneFile(bool video2Music)
        {
            // Both projects get a source of 2 s; Video2Music runs with a single row and the edit
            // project with three.
            TrackEditorManager manager = Load(video2Music ? 1 : 3, 2);
            // The clone keeps the first clip's source file. Moving it to 2.5 s and ending its
            // source at 1 s makes it add 1 s of audio after a 0.5 s gap.
            Track second = (Track)manager.GetRow(0)[0].Clone();
            second.TrackStart = 2.5;
            second.SourceEndTime = 1;
            manager.AddTrack(second);
            // This serialises the manager to XML, and that XML is the only input the project and
            // its worker get.
            string xml = TrackXmlWriter.createXmlFromTrackManager(manager);

            WorkerBase worker;
            if (video2Music)
            {
                // The file name and the WAV codec decide the output name, so this renders to
                // video.wav in the test folder.
                Video2MusicProject project = new Video2MusicProject { Filename = "video", Codec = new WAVCodec(), TrackXml = xml };
                project.SetSelectedFolder(m_folder + Path.DirectorySeparatorChar);
                worker = (WorkerBase)project.CreateWorker();
            }
            else
            {
                EditTracksProject project = new EditTracksProject { Filename = "edit", Codec = new WAVCodec(), TrackXml = xml };
                project.SetSelectedFolder(m_folder + Path.DirectorySeparatorChar);
                worker = (WorkerBase)project.CreateWorker();
            }
            // Execute is called directly, and the error, done list and file are read as soon as it
            // returns.
            worker.Execute();

            Assert.Null(worker.LastError);
            string output = Path.Combine(m_folder, (video2Music ? "video" : "edit") + ".wav");
            // Exactly one done file is expected, given as the Peru URI string of the output path.
            Assert.Equal(new[] { Utils.PeruUriFromString(output).ToString() }, worker.DoneFiles);
            // The first clip covers 0 to 2 s and the clone covers 2.5 to 3.5 s, so the file lasts
            // 3.5 s. The check compares to one decimal place.
            Assert.Equal(3.5, TestAudio.Duration(output), 1);
        }

        [Fact]
        public void VolumeChangeInsideAFadeIsApplied()
        {
            TrackEditorManager manager = Load(3, 2);
            Track track = manager.GetRow(0)[0];
            // The first call fades from full level at 0 s to silence at 2 s. The second holds a
            // constant half volume from 1 s to 2 s.
            manager.FadeSelection(track, new Range { From = 0, To = 2 }, 1, 0);
            manager.FadeSelection(track, new Range { From = 1, To = 2 }, 0.5, 0.5);
            EditTracksProject project = new EditTracksProject { Filename = "edit", Codec = new WAVCodec(), TrackXml = TrackXmlWriter.createXmlFromTrackManager(manager) };
            project.SetSelectedFolder(m_folder + Path.DirectorySeparatorChar);
            ((WorkerBase)project.CreateWorker()).Execute();

            // At 1.0 s the fade is at half and the volume change halves that again.
            double ratio = TestAudio.Peaks(Path.Combine(m_folder, "edit.wav"))[10] / TestAudio.Peaks(Path.Combine(m_folder, "source.wav"))[10];
            // Peak index 10 covers the window from 1.0 to 1.1 s. Over it the fade drops from 0.5
            // to 0.45, so the expected ratio runs from about 0.25 down to 0.225, which this range
            // allows for.
            Assert.InRange(ratio, 0.2, 0.26);
        }

        [Fact]
        public void CutRoomWritesOnePartPerCutMark()
        {
            // A 6 s source in one row gives the cut marks room for parts of 1, 2 and 3 s.
            TrackEditorManager manager = Load(1, 6);
            Peru.Uri source = manager.GetRow(0)[0].Uri;
            List<double> marks = new List<double> { 3, 1 };
            // Sorting hands TrackSplitter the marks in ascending order, 1 then 3.
            marks.Sort();
            manager.TrackSplitter(marks);
            CutRoomProject project = new CutRoomProject { Filename = "part", Codec = new WAVCodec(), SourceUri = source };
            // The project gets one XML per track left after the split, plus the URI of the unsplit
            // source it reads from.
            project.TrackXmlList = TrackXmlWriter.createXmlListFromTrackManager(manager);
            project.SetSelectedFolder(m_folder + Path.DirectorySeparatorChar);

            WorkerBase worker = (WorkerBase)project.CreateWorker();
            worker.Execute();

            Assert.Empty(worker.FailedFiles);
            // The first part takes the plain name and later parts get (1) and (2). The source WAV
            // is the fourth file in the folder.
            string[] parts = { "part.wav", "part(1).wav", "part(2).wav", "source.wav" };
            Assert.Equal(parts.Take(3).Select(f => Utils.PeruUriFromString(Path.Combine(m_folder, f)).ToString()), worker.DoneFiles);
            // The sorted listing must match these four names exactly, so the job leaves no other
            // files behind.
            Assert.Equal(parts.OrderBy(f => f), Directory.GetFiles(m_folder).Select(Path.GetFileName).OrderBy(f => f));
            for (int i = 0; i < 3; i++)
            {
                // Cuts at 1 and 3 s split the 6 s source into 0–1, 1–3 and 3–6 s, which makes part
                // i last i + 1 seconds.
                Assert.Equal(i + 1, TestAudio.Duration(Path.Combine(m_folder, parts[i])), 1);
            }
        }
    }
}
