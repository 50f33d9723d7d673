// Stand-in for the maker's drive and burning engine (Adav2): the disc in a virtual drive. The
// folder's *.wav files (ordinal name order) are the tracks of an audio CD; an empty folder is a
// blank CD-RW; other files make a data disc (a mixed-mode disc beside WAV files).
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// A disc: an 80 minute CD-RW.
    /// </summary>
    public class Disc
    {
        #region Members
        private readonly bool m_bIsEmpty;
        #endregion

        internal Disc(DriveState state, bool bIsEmpty)
        {
            State = state;
            m_bIsEmpty = bIsEmpty;
        }

        /// <summary>
        /// Reads the disc from its folder.
        /// </summary>
        internal static Disc Read(DriveState state)
        {
            string[] files = Directory.GetFiles(state.Folder, "*", SearchOption.AllDirectories);
            string[] wavs = Directory.GetFiles(state.Folder, "*.wav");
            Array.Sort(wavs, StringComparer.Ordinal);
            if (wavs.Length == 0)
            {
                return new Disc(state, files.Length == 0);
            }
            if (wavs.Length == files.Length)
            {
                return new AudioCDDisc(state, wavs);
            }
            long dataBytes = files.Except(wavs).Sum(f => new FileInfo(f).Length);
            return new MixedModeDisc(state, wavs, dataBytes);
        }

        #region Properties
        internal DriveState State { get; private set; }

        public MediumType MediumType
        {
            get { return MediumType.CD_RW; }
        }

        /// <summary>
        /// Only a blank disc is writable (written discs are finalized).
        /// </summary>
        public bool IsWritable
        {
            get { return m_bIsEmpty; }
        }

        public bool IsErasable
        {
            get { return true; }
        }

        public bool IsEmpty
        {
            get { return m_bIsEmpty; }
        }

        /// <summary>
        /// 360000 blocks of 2048 bytes.
        /// </summary>
        public long CapacityBytes
        {
            get { return 737280000L; }
        }
        #endregion

        public ReadOnlyCollection<double> GetWriteSpeeds(DriveSpeedUnits unit)
        {
            return Utils.Speeds(unit, 4, 10, 16, 24);
        }
    }

    /// <summary>
    /// CD-Text of a track.
    /// </summary>
    public class AudioCDTrackMetaData
    {
        public string Title { get; internal set; }
        public string Performer { get; internal set; }
    }

    /// <summary>
    /// An audio CD. Track i is the i-th WAV file; its CD-Text comes from the file name
    /// ("NN Performer - Title.wav", number and performer optional).
    /// </summary>
    public class AudioCDDisc : Disc
    {
        #region Members
        private readonly long[] m_startBlocks;
        private readonly long[] m_lengthBlocks;
        private readonly AudioCDTrackMetaData[] m_metaData;
        #endregion

        internal AudioCDDisc(DriveState state, string[] wavs)
            : base(state, false)
        {
            int count = wavs.Length;
            m_startBlocks = new long[count];
            m_lengthBlocks = new long[count];
            m_metaData = new AudioCDTrackMetaData[count];
            long start = 0;
            for (int i = 0; i < count; i++)
            {
                long dataBytes;
                int byteRate;
                ReadWavLength(wavs[i], out dataBytes, out byteRate);
                m_startBlocks[i] = start;
                m_lengthBlocks[i] = (dataBytes * 75 + byteRate - 1) / byteRate;
                m_metaData[i] = MetaDataFromName(Path.GetFileNameWithoutExtension(wavs[i]));
                start += m_lengthBlocks[i];
            }
        }

        #region Properties
        public int TrackCount
        {
            get { return m_startBlocks.Length; }
        }

        /// <summary>
        /// File URI of the disc folder; track n is "URI/Tracknn.cda".
        /// </summary>
        public Peru.Uri URI
        {
            get { return Peru.Pathes.NativePathToUri(Path.TrimEndingDirectorySeparator(State.Folder) + Path.DirectorySeparatorChar); }
        }

        /// <summary>
        /// First block after the last track.
        /// </summary>
        internal long EndBlock
        {
            get { return TrackCount == 0 ? 0 : m_startBlocks[TrackCount - 1] + m_lengthBlocks[TrackCount - 1]; }
        }
        #endregion

        #region Methods
        public AudioCDTrackMetaData GetMetaData(int index)
        {
            return m_metaData[index];
        }

        /// <summary>
        /// Start in blocks of 1/75 s; the first track starts at 0.
        /// </summary>
        public long GetStartBlock(int index)
        {
            return m_startBlocks[index];
        }

        public long GetLengthBlocks(int index)
        {
            return m_lengthBlocks[index];
        }

        /// <summary>
        /// The first track has the standard 2 s pregap (150 blocks), the others none.
        /// </summary>
        public long GetPregap(int index)
        {
            return index == 0 ? 150 : 0;
        }

        /// <summary>
        /// Length in whole seconds.
        /// </summary>
        public int GetLengthSeconds(int index)
        {
            return (int)(m_lengthBlocks[index] / 75);
        }

        /// <summary>
        /// Reads the size of the data chunk and the byte rate of a WAV file. A file that cannot be
        /// read as WAV counts as CD audio after a 44 byte header.
        /// </summary>
        private static void ReadWavLength(string file, out long dataBytes, out int byteRate)
        {
            long fileLength = new FileInfo(file).Length;
            dataBytes = Math.Max(0, fileLength - 44);
            byteRate = 176400;
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
                {
                    reader.BaseStream.Position = 12;
                    while (reader.BaseStream.Position + 8 <= fileLength)
                    {
                        string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        long size = reader.ReadUInt32();
                        long next = reader.BaseStream.Position + size + (size & 1);
                        if (id == "fmt ")
                        {
                            reader.BaseStream.Position += 8;
                            byteRate = Math.Max(1, reader.ReadInt32());
                        }
                        else if (id == "data")
                        {
                            dataBytes = Math.Min(size, fileLength - reader.BaseStream.Position);
                            return;
                        }
                        reader.BaseStream.Position = next;
                    }
                }
            }
            catch (IOException)
            {
                // keep the defaults
            }
        }

        /// <summary>
        /// "01 Artist - Title" gives performer "Artist" and title "Title".
        /// </summary>
        private static AudioCDTrackMetaData MetaDataFromName(string name)
        {
            string text = name.TrimStart("0123456789".ToCharArray());
            if (text.Length < name.Length)
            {
                text = text.TrimStart(' ', '.', '-', '_');
            }
            AudioCDTrackMetaData meta = new AudioCDTrackMetaData();
            int split = text.IndexOf(" - ", StringComparison.Ordinal);
            meta.Performer = split < 0 ? "" : text.Substring(0, split);
            meta.Title = split < 0 ? text : text.Substring(split + 3);
            return meta;
        }
        #endregion
    }

    /// <summary>
    /// An audio CD with a data session: WAV files and other files in the folder.
    /// </summary>
    public class MixedModeDisc : AudioCDDisc
    {
        #region Members
        private readonly long m_dataBytes;
        #endregion

        internal MixedModeDisc(DriveState state, string[] wavs, long dataBytes)
            : base(state, wavs)
        {
            m_dataBytes = dataBytes;
        }

        #region Audio tracks
        public int TrackCountAudio
        {
            get { return TrackCount; }
        }

        public AudioCDTrackMetaData GetMetaDataAudio(int index)
        {
            return GetMetaData(index);
        }

        public long GetStartBlockAudio(int index)
        {
            return GetStartBlock(index);
        }

        public long GetLengthBlocksAudio(int index)
        {
            return GetLengthBlocks(index);
        }

        public long GetPregapAudio(int index)
        {
            return GetPregap(index);
        }

        public int GetLengthSecondsAudio(int index)
        {
            return GetLengthSeconds(index);
        }
        #endregion

        #region Data track
        /// <summary>
        /// The data session starts 11400 blocks after the audio (lead-out, lead-in, pregap).
        /// </summary>
        public long GetStartBlockData()
        {
            return EndBlock + 11400;
        }

        /// <summary>
        /// Blocks of 2048 bytes needed by the other files.
        /// </summary>
        public long GetLengthBlocksData()
        {
            return (m_dataBytes + 2047) / 2048;
        }

        public long GetPregapData()
        {
            return 150;
        }
        #endregion
    }
}
