// Stand-in for the maker's drive and burning engine (Adav2): enums, delegates, the engine's
// exception and its small utilities.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Adav2.Interop.Types;

namespace Adav2.Interop.Types
{
    /// <summary>
    /// Write modes. -1 (no member) means the engine's default; a dialog lists them as value + 1.
    /// </summary>
    public enum WriteModes
    {
        TAO = 0,
        DAO = 1
    }

    /// <summary>
    /// Medium types of a disc.
    /// </summary>
    public enum MediumType
    {
        MT_UNKNOWN = 0,
        CD_R = 1,
        CD_RW = 2
    }

    /// <summary>
    /// Error codes carried by <see cref="Adav2.Interop.ADAVException"/>.
    /// </summary>
    public enum Results
    {
        BURN_ABORTED = 1,
        DEVICE,
        DEVICE_CANNOT_WRITE,
        DISC_CONTENTS_IN_USE,
        DISC_EMPTY,
        DISC_NOT_EMPTY,
        DISC_NOT_ERASABLE,
        DISC_NOT_WRITABLE,
        NO_DISC_IN_DRIVE,
        NOT_ENOUGH_SPACE_ON_DEST_DISC,
        NOT_PREPARED,
        NOT_SUPPORTED,
        PROJECT_NOT_WRITTEN,
        UNSUPPORTED_DISC_TYPE,
        DISC_LOST,
        SOURCE_DISC_LOST,
        DEST_DISC_LOST,
        BUFFER_UNDERRUN
    }

    /// <summary>
    /// What a write or erase is doing when it reports progress.
    /// </summary>
    public enum Actions
    {
        A_NONE = 0,
        PREPARE_BUFFERING,
        WRITING_PROJECT
    }

    /// <summary>
    /// Units of drive speeds: kB/s (1000 bytes) or multiples of the CD speed (176.4 kB/s).
    /// </summary>
    public enum DriveSpeedUnits
    {
        DSU_KB = 0,
        DSU_X = 1
    }

    /// <summary>
    /// Progress of a write or erase (progress 0..1). Returning false aborts it.
    /// </summary>
    public delegate bool ProgressCallbackHandler(Actions action, double progress);
}

namespace Adav2.Interop
{
    /// <summary>
    /// Error of the engine; ErrorCode tells what went wrong.
    /// </summary>
    public class ADAVException : Exception
    {
        internal ADAVException(Results code, Exception inner = null)
            : base("ADAV error " + code, inner)
        {
            ErrorCode = code;
            ADAV.Log("Error: " + code + (inner == null ? "" : " (" + inner.Message + ")"));
        }

        /// <summary>
        /// The error code.
        /// </summary>
        public Results ErrorCode { get; private set; }
    }

    /// <summary>
    /// Small helpers of the engine.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Speed of a single-speed audio CD drive in kB/s.
        /// </summary>
        private const double SINGLE_SPEED_KB = 176.4;

        /// <summary>
        /// Display text of a medium type.
        /// </summary>
        public static string MediumTypeToString(MediumType type)
        {
            switch (type)
            {
                case MediumType.CD_R:
                    return "CD-R";
                case MediumType.CD_RW:
                    return "CD-RW";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Converts CD speed factors into the given unit.
        /// </summary>
        internal static ReadOnlyCollection<double> Speeds(DriveSpeedUnits unit, params double[] factors)
        {
            List<double> speeds = new List<double>();
            foreach (double factor in factors)
            {
                speeds.Add(unit == DriveSpeedUnits.DSU_X ? factor : Math.Round(factor * SINGLE_SPEED_KB, 1));
            }
            return speeds.AsReadOnly();
        }
    }
}
