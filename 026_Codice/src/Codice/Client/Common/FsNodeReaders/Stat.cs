/*
 * Mirrors the native 64-bit x86 Linux stat layout so LinuxFtsNativeNodeReader can marshal an fts
 * entry's stat buffer into it. It also decodes the mode bits and timestamps.
 */
using System;
using Codice.Client.Common.Fs;

namespace Codice.Client.Common.FsNodeReaders
{
    internal struct Stat
    {
        internal int Dev;
        internal ulong Ino;
        internal ulong NLink;
        internal Mode Mode;
        internal uint Uid;
        internal uint Gid;
        /// <summary>
        /// Field order and widths, including this padding, must match the native struct exactly; a
        /// shifted field makes every later one, such as Size and the times, read the wrong bytes.
        /// </summary>
        readonly int pad0;
        internal int RDev;
        internal long Size;
        internal ulong BlkSize;
        internal ulong Blocks;
        readonly long _aTime;
        readonly long _aTimeNanosec;
        readonly long _mTime;
        readonly long _mTimeNanosec;
        readonly long _cTime;
        readonly long _cTimeNanosec;

        /// <summary>
        /// Only the seconds fields are converted, so the nanosecond parts are dropped and times
        /// have whole-second precision.
        /// </summary>
        internal DateTime ATimeUtc { get { return GetTime(_aTime); } }

        internal DateTime MTimeUtc { get { return GetTime(_mTime); } }

        internal DateTime CTimeUtc { get { return GetTime(_cTime); } }

        internal bool IsDir()
        {
            // Masks all four type bits and requires an exact match with Directory. A mode that
            // combines Directory with File, as the socket mask does, is therefore not a directory.
            return (Mode & mItemTypeFlag) == Codice.Client.Common.FsNodeReaders.Mode.Directory;
        }

        internal bool IsBlockDevice()
        {
            return HasFlagEnabled(mBlockDeviceFlag);
        }

        internal bool IsSymLink()
        {
            return HasFlagEnabled(mSymlinkFlag);
        }

        internal bool IsSocket()
        {
            return HasFlagEnabled(mSocketFlag);
        }

        internal bool HasFlagEnabled(Mode targetFlag)
        {
            // Every bit of the target must be set, so a combined mask such as the symlink one
            // needs both CharDevice and File bits.
            return (Mode & targetFlag) == targetFlag;
        }

        static DateTime GetTime(long seconds)
        {
            return UnixDateConverter.GetUtcDateTimeFromTime(seconds);
        }

        static readonly Mode mItemTypeFlag =
            Codice.Client.Common.FsNodeReaders.Mode.FIFO |
            Codice.Client.Common.FsNodeReaders.Mode.CharDevice |
            Codice.Client.Common.FsNodeReaders.Mode.Directory |
            Codice.Client.Common.FsNodeReaders.Mode.File;

        static readonly Mode mSymlinkFlag =
            Codice.Client.Common.FsNodeReaders.Mode.CharDevice |
            Codice.Client.Common.FsNodeReaders.Mode.File;

        static readonly Mode mSocketFlag =
            Codice.Client.Common.FsNodeReaders.Mode.Directory |
            Codice.Client.Common.FsNodeReaders.Mode.File;

        static readonly Mode mBlockDeviceFlag =
            Codice.Client.Common.FsNodeReaders.Mode.CharDevice |
            Codice.Client.Common.FsNodeReaders.Mode.Directory;
    }
}
