using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Codice.Client.Common.FsNodeReaders
{
    public class WindowsFsNodeReader : FsReader.IFsNodeReader
    {
        public List<FsNode> GetDirectoryChildren(string directory)
        {
            const string append = @"\*";

            string searchDirectory = directory + append;
            // A UNC path such as \\srv\share becomes \\?\UNC\srv\share\*, dropping its two leading
            // backslashes; a local path just gets \\?\ so long paths are not cut at MAX_PATH.
            if (directory.StartsWith(@"\\"))
                searchDirectory = @"\\?\UNC\" + searchDirectory.Substring(2, searchDirectory.Length - 2);
            else
                searchDirectory = @"\\?\" + searchDirectory;

            WIN32_FIND_DATA findData;
            IntPtr findHandle = FindFirstFile(searchDirectory, out findData);

            if (findHandle == INVALID_HANDLE_VALUE)
            {
                // If the extended-length form is refused, retry with the plain path; when both
                // fail the caller gets null, not an empty list.
                findHandle = FindFirstFile(directory + append, out findData);
                if (findHandle == INVALID_HANDLE_VALUE)
                    return null;
            }

            List<FsNode> children = new List<FsNode>();

            try
            {
                do
                {
                    if ((findData.dwFileAttributes & FileAttributes.Directory) != 0)
                    {
                        // Skip the "." and ".." entries and the workspace config directory; files
                        // with those names are still listed.
                        if (findData.cFileName == "." || findData.cFileName == "..")
                        {
                            continue;
                        }
                        if (WkChecker.IsWkConfigDir(findData.cFileName))
                        {
                            continue;
                        }
                    }

                    bool isSymlink = ClientConfig.Get().IsSymlinkSupportEnabledOnWindows() &&
                        IsMountPointOrWindowsSymlink(findData);

                    FsNode child = new FsNode(
                        (findData.dwFileAttributes & FileAttributes.ReadOnly) != 0,
                        (findData.dwFileAttributes & FileAttributes.Directory) != 0 && !isSymlink,
                        DateTime.FromFileTimeUtc(findData.ftLastWriteTime.dwLowDateTime | ((long)findData.ftLastWriteTime.dwHighDateTime << 32)),
                        findData.cFileName,
                        findData.nFileSizeLow + ((long)findData.nFileSizeHigh << 32),
                        -1,
                        isSymlink);

                    children.Add(child);
                }
                while (FindNextFile(findHandle, out findData));
                return children;
            }
            finally
            {
                // The find handle is closed on every exit, including exceptions while building
                // nodes.
                FindClose(findHandle);
            }

        }

        static bool IsMountPointOrWindowsSymlink(WIN32_FIND_DATA findData)
        {
            // https://msdn.microsoft.com/en-us/library/windows/desktop/gg258117(v=vs.85).aspx
            // https://msdn.microsoft.com/en-us/library/windows/desktop/aa365511(v=vs.85).aspx
            if (0 == ((int)findData.dwFileAttributes & 0x00000400))
                return false;

            // dwReserved0 holds the reparse tag only when the reparse-point attribute 0x400 is
            // set, which is why that bit is checked first.
            return findData.dwReserved0 == IO_REPARSE_TAG_MOUNT_POINT ||
                   findData.dwReserved0 == IO_REPARSE_TAG_SYMLINK;
        }

        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FindClose(IntPtr hFindFile);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern IntPtr FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        /// <summary>
        /// Field order and Unicode marshalling must match the native struct, or every field after a
        /// mismatch reads garbage.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WIN32_FIND_DATA
        {
            public FileAttributes dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string cFileName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ALTERNATE)]
            public string cAlternate;
        }

        struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        }

        const int MAX_PATH = 260;
        const int MAX_ALTERNATE = 14;

        const uint IO_REPARSE_TAG_MOUNT_POINT = (0xA0000003); // winnt
        const uint IO_REPARSE_TAG_SYMLINK     = (0xA000000C);
    }
}
