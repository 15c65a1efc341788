/*
 * Reads directory listings on Unix through Mono.Unix. GetDirectoryChildren turns the entries of
 * one directory into FsNode values, and it skips subdirectories for which WkChecker.IsWkConfigDir
 * holds. FindAllDirectoriesUnderPath gathers the full paths of a root and every directory below
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Mono.Unix;

using Codice.Client.Common.Fs;

namespace Codice.Client.Common.FsNodeReaders
{
    public static class UnixFsNodeReader
    {
        internal static List<FsNode> GetDirectoryChildren(string directory)
        {
            List<FsNode> result = new List<FsNode>();

            UnixFileSystemInfo[] unixFileSystemInfos = GetFileSystemEntries(directory);

            // A missing directory gives null here, not an empty list, so callers can tell it apart
            // from an empty directory.
            if (unixFileSystemInfos == null)
                return null;

            foreach (UnixFileSystemInfo unixFileSystemInfo in unixFileSystemInfos)
            {
                if (unixFileSystemInfo.IsDirectory &&
                    WkChecker.IsWkConfigDir(unixFileSystemInfo.Name))
                    continue;

                // Only the owner's write bit counts; group or other write permission leaves the
                // node read-only.
                bool bIsWritable =
                    (unixFileSystemInfo.FileAccessPermissions & FileAccessPermissions.UserWrite)
                    == FileAccessPermissions.UserWrite;

                FsNode fsNode = new FsNode(
                    bIsWritable,
                    unixFileSystemInfo.IsDirectory,
                    UnixFileInfoDate.GetLastWriteTimeUtc(unixFileSystemInfo),
                    unixFileSystemInfo.Name.Normalize(NormalizationForm.FormD),
                    unixFileSystemInfo.Length,
                    (int)unixFileSystemInfo.Protection,
                    unixFileSystemInfo.IsSymbolicLink);

                result.Add(fsNode);
            }

            return result;
        }

        internal static List<string> FindAllDirectoriesUnderPath(string path)
        {
            List<string> result = new List<string>();

            // A missing root gives an empty list rather than null.
            if (!Directory.Exists(path))
                return result;

            // An explicit stack walks the tree depth-first without recursion, and the root comes
            // first in the result.
            Stack<UnixDirectoryInfo> directories = new Stack<UnixDirectoryInfo>();

            directories.Push(new UnixDirectoryInfo(path));

            while (directories.Count > 0)
            {
                UnixDirectoryInfo directoryInfo = directories.Pop();

                result.Add(directoryInfo.FullName);

                foreach (UnixFileSystemInfo childInfo in
                    directoryInfo.GetFileSystemEntries())
                {
                    if (!childInfo.IsDirectory)
                        continue;

                    directories.Push((UnixDirectoryInfo)childInfo);
                }
            }

            return result;
        }

        static UnixFileSystemInfo[] GetFileSystemEntries(string directory)
        {
            UnixDirectoryInfo di = new UnixDirectoryInfo(directory);

            if (di == null || !di.Exists)
                return null;

            try
            {
                return di.GetFileSystemEntries();
            }
            catch (Exception ex)
            {
                // The directory is appended to the message, as in "Permission denied (/tmp/x)",
                // and the original exception is kept as the inner one.
                throw new Exception(string.Format("{0} ({1})", ex.Message, directory), ex);
            }
        }
    }
}
