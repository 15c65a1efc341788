/*
 * Works out the size and modification time shown for a pending change. It prefers the local item's
 * recorded info, then the file system for added or revision-less items, then the stored revision
 * data. The string helpers wrap the raw getters, so every printer sees the same numbers.
 */
using System;
using System.IO;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    public static class ChangeInfoPrinter
    {
        /// <summary>
        /// Directories get an empty size string rather than a formatted zero.
        /// </summary>
        public static string GetSizeString(ChangeInfo changeInfo)
        {
            if (changeInfo.IsDirectory)
                return string.Empty;

            return BaseServices.GetFileSizeStr(GetSize(changeInfo));
        }

        public static long GetSize(ChangeInfo changeInfo)
        {
            if (changeInfo.IsDirectory)
                return 0;

            if (!changeInfo.LocalInfo.IsMissing)
                return changeInfo.LocalInfo.Size;

            // A missing item with no revision, or an added one, has no stored size, so the size is
            // recalculated from its path on disk.
            if (changeInfo.RevInfo == null || ChangeInfoType.IsAdded(changeInfo))
                return BaseServices.CalcFileSize(changeInfo.Path, true);

            return changeInfo.RevInfo.Size;
        }

        public static string GetLastModifiedString(ChangeInfo change)
        {
            return Time.GetTimeAgoString(GetLastWriteTime(change));
        }

        public static DateTime GetLastWriteTime(ChangeInfo change)
        {
            return change.LocalInfo.IsMissing ?
                GetTimeStamp(change) :
                change.LocalInfo.LastModifiedUtc.ToLocalTime();
        }

        public static DateTime GetTimeStamp(ChangeInfo change)
        {
            if (!change.LocalInfo.IsMissing)
                return change.LocalInfo.LastModifiedUtc.ToLocalTime();

            // For missing items that are added or have no revision, the fallback order is
            // directory time, then file time, then DateTime.MinValue if nothing exists and there
            // is no revision. An added item with a revision but nothing on disk falls through to
            // the revision time.
            if (change.RevInfo == null || ChangeInfoType.IsAdded(change))
            {
                if (change.IsDirectory && Directory.Exists(change.Path))
                    return Directory.GetLastWriteTime(change.Path);

                if (File.Exists(change.Path))
                    return File.GetLastWriteTime(change.Path);

                if (change.RevInfo == null)
                    return DateTime.MinValue;
            }

            return change.RevInfo.LocalTimeStamp.ToLocalTime();
        }
    }
}
