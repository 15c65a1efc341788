/*
 * The caller opens the path with CreateFile and passes the returned SafeFileHandle to
 * GetFileInformationByHandle. Disposing the SafeFileHandle closes it. The enums hold only the flag
 * values that open call needs.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;

namespace Codice.Client.ChangeTrackerService
{
    /// <summary>
    /// The kernel32 calls the change tracker uses to find a file's reference number. Only
    /// Windows answers them.
    /// </summary>
    public static class Win32USN
    {
        [Flags]
        public enum EFileAccess : uint
        {
            /// <summary>
            /// Read access is enough to query file information.
            /// </summary>
            GenericRead = 0x80000000,
        }

        [Flags]
        public enum EFileShare : uint
        {
            /// <summary>
            /// Sharing read and write lets the open succeed while other processes have the file
            /// open.
            /// </summary>
            ReadWrite = 0x00000001 | 0x00000002,
        }

        public enum ECreationDisposition : uint
        {
            /// <summary>
            /// Opens only an existing path; a missing one fails rather than being created.
            /// </summary>
            OpenExisting = 3,
        }

        [Flags]
        public enum EFileAttributes : uint
        {
            /// <summary>
            /// Needed for CreateFile to return a handle to a directory.
            /// </summary>
            BackupSemantics = 0x02000000,
        }

        /// <summary>
        /// Marshaled as a whole, so field order and types must match the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BY_HANDLE_FILE_INFORMATION
        {
            public uint FileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            public uint VolumeSerialNumber;
            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint NumberOfLinks;
            /// <summary>
            /// The 64-bit index is (High &lt;&lt; 32) | Low: High 1 and Low 5 give 0x100000005.
            /// </summary>
            public uint FileIndexHigh;
            public uint FileIndexLow;
        }

        /// <summary>
        /// A failed open returns a handle whose IsInvalid is true; SetLastError lets
        /// Marshal.GetLastWin32Error report why. CharSet.Unicode binds to CreateFileW.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern SafeFileHandle CreateFile(
            string lpFileName,
            EFileAccess dwDesiredAccess,
            EFileShare dwShareMode,
            IntPtr lpSecurityAttributes,
            ECreationDisposition dwCreationDisposition,
            EFileAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        /// <summary>
        /// Returns false on failure; the reason is again in the last Win32 error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetFileInformationByHandle(
            SafeFileHandle hFile,
            out BY_HANDLE_FILE_INFORMATION lpFileInformation);
    }
}
