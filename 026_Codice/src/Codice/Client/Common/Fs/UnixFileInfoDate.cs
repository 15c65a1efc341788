using System;

using Mono.Unix;
using Mono.Unix.Native;

namespace Codice.Client.Common.Fs
{
    /// <summary>
    /// The modification date of a Unix file with the sub-second part that stat gives.
    /// </summary>
    public static class UnixFileInfoDate
    {
        public static DateTime GetLastWriteTimeUtc(UnixFileSystemInfo fileSystemInfo)
        {
            Stat stat = fileSystemInfo.ToStat();
            return UnixDateConverter.GetUtcDateTimeFromTime(stat.st_mtime, stat.st_mtime_nsec);
        }
    }
}
