/*
 * Lists directory children and whole directory trees on Linux by calling libc's fts functions
 * through P/Invoke and marshalling each entry and its stat data into managed types. Child listings
 * take a shared mode lock without waiting, and return false so callers fall back if a tree walk
 * holds or awaits exclusive mode. Tree walks wait for exclusive mode. Both skip workspace config
 * directories, and any entry with an error or missing stat data fails the whole result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Mono.Unix;

using Codice.Client.Common.Fs;
using Codice.LogWrapper;

namespace Codice.Client.Common.FsNodeReaders
{
    /// <summary>
    /// File traversal implementation for Linux using low level C api calls (libc: fts_open, fts_read...)
    /// </summary>
    internal static class LinuxFtsNativeNodeReader
    {
        internal static bool TryGetDirectoryChildren(string directory, out List<FsNode> children)
        {
            children = null;

            // Not waiting here means a pending tree walk is never starved by a stream of child
            // listings; returning false sends the caller to the managed reader.
            if (!mModeLock.TryAcquireReadChildrenLock())
            {
                mLog.DebugFormat("Unable to acquire lock to use fts_children on '{0}', falling back to default", directory);
                return false;
            }

            try
            {
                // Child listings still exclude one another here, since the shared mode lock lets
                // several in at once.
                lock (mFtsLock)
                {
                    IntPtr ftsp = OpenFtsStream(directory);

                    if (ftsp == IntPtr.Zero)
                    {
                        LogLastError("fts_open");
                        return false;
                    }

                    try
                    {
                        // fts_read first yields the root entry itself, and fts_children only works
                        // after that call, returning the root's children.
                        IntPtr firstEntryPtr = Fts.Read(ftsp);

                        if (firstEntryPtr != IntPtr.Zero)
                            return TryGetChildren(ftsp, out children);

                        // A null entry with errno 0 means the stream ended with nothing, which
                        // counts as success with children left null.
                        int errno = Marshal.GetLastWin32Error();

                        if (errno == 0)
                            return true;

                        LogError("fts_read", errno);
                        return false;
                    }
                    finally
                    {
                        // Closing in finally releases the native stream on every return path,
                        // including the returns inside the try.
                        if (ftsp != IntPtr.Zero
                            && Fts.Close(ftsp) != 0)
                        {
                            LogLastError("fts_close");
                        }
                    }
                }
            }
            finally
            {
                mModeLock.ReleaseReadChildrenLock();
            }
        }

        internal static bool TryFindAllDirectoriesUnderPath(
            string path, out List<string> directories)
        {
            // Blocks until no child listing or other tree walk is active, so this walk has fts to
            // itself without taking mFtsLock.
            mModeLock.AcquireReadTreeLock();

            try
            {
                IntPtr ftsp = OpenFtsStream(path);

                if (ftsp == IntPtr.Zero)
                {
                    LogLastError("fts_open");
                    directories = null;
                    return false;
                }

                try
                {
                    return TrySelectFtsDirectoryEntries(ftsp, out directories);
                }
                finally
                {
                    if (ftsp != IntPtr.Zero
                        && Fts.Close(ftsp) != 0)
                    {
                        LogLastError("fts_close");
                    }
                }
            }
            finally
            {
                mModeLock.ReleaseReadTreeLock();
            }
        }

        static IntPtr OpenFtsStream(string path)
        {
            // fts_open expects a null-terminated array of paths, hence the trailing null;
            // FTS_PHYSICAL reports symbolic links themselves instead of following them.
            return Fts.Open(new string[] { path, null }, FtsOptions.FTS_PHYSICAL, IntPtr.Zero);
        }

        static bool TryGetChildren(IntPtr ftsPtr, out List<FsNode> children)
        {
            children = null;

            IntPtr childPtr;

            if (!TryReadFirstChild(ftsPtr, out childPtr))
                return false;

            children = new List<FsNode>();

            while (childPtr != IntPtr.Zero)
            {
                IntPtr ftsEntPtr = childPtr;
                FtsEnt ftsEnt = (FtsEnt)Marshal.PtrToStructure(ftsEntPtr, typeof(FtsEnt));
                // The next link is read before any skip, so continue still advances through the
                // list.
                childPtr = ftsEnt.Link;

                // An errored entry, or one without stat data, fails the whole listing rather than
                // returning a partial list.
                if (HasErrorResult(ftsEnt.Info))
                {
                    LogFtsEntryError(ref ftsEnt);
                    return false;
                }

                if (!ShouldProcessEntry(ref ftsEnt))
                    continue;

                Stat stat = (Stat)Marshal.PtrToStructure(ftsEnt.Statp, typeof(Stat));
                string name = GetName(ftsEntPtr, ref ftsEnt);

                if (IsMetadataDir(name, ref stat))
                    continue;

                children.Add(BuildFsNode(name, ref stat));
            }

            return true;
        }

        static bool TryReadFirstChild(IntPtr ftsPtr, out IntPtr childPtr)
        {
            childPtr = Fts.Children(ftsPtr, FtsOptions.FTS_NONE);

            if (childPtr != IntPtr.Zero)
                return true;

            int errno = Marshal.GetLastWin32Error();

            // Null with errno 0 means an empty directory: the loop in TryGetChildren then runs
            // zero times and an empty list is returned.
            if (errno == 0)
                return true;

            LogError("fts_children", errno);
            return false;
        }

        static bool TrySelectFtsDirectoryEntries(IntPtr ftsPtr, out List<string> entries)
        {
            entries = new List<string>();

            IntPtr ftsentPtr;

            // fts_read visits each directory twice, before and after its contents.
            // ShouldProcessEntry rejects the post-order visit's info value, so each directory is
            // added once, the starting path included.
            while ((ftsentPtr = Fts.Read(ftsPtr)) != IntPtr.Zero)
            {
                FtsEnt ftsEnt = (FtsEnt)Marshal.PtrToStructure(ftsentPtr, typeof(FtsEnt));

                if (HasErrorResult(ftsEnt.Info))
                {
                    LogFtsEntryError(ref ftsEnt);
                    return false;
                }

                if (!ShouldProcessEntry(ref ftsEnt))
                    continue;

                Stat stat = (Stat)Marshal.PtrToStructure(ftsEnt.Statp, typeof(Stat));

                if (!stat.IsDir()
                    || IsMetadataDir(GetName(ftsentPtr, ref ftsEnt), ref stat))
                {
                    continue;
                }

                entries.Add(GetPath(ref ftsEnt));
            }

            // The loop ends on a null entry, and errno tells whether that was the end of the walk
            // or a failure.
            int errno = Marshal.GetLastWin32Error();

            if (errno == 0)
                return true;

            LogError("fts_read", errno);
            return false;
        }

        static bool HasErrorResult(FtsInfo info)
        {
            return info == FtsInfo.FTS_ERR
                || info == FtsInfo.FTS_NS;
        }

        static bool ShouldProcessEntry(ref FtsEnt ftsEnt)
        {
            switch (ftsEnt.Info)
            {
                case FtsInfo.FTS_D:
                case FtsInfo.FTS_DEFAULT:
                case FtsInfo.FTS_F:
                case FtsInfo.FTS_SL:
                case FtsInfo.FTS_SLNONE:
                    return true;
                // Unreadable directories are logged and skipped rather than failing the walk,
                // unlike FTS_ERR and FTS_NS entries; cycles and any other info values are skipped
                // silently.
                case FtsInfo.FTS_DNR:
                    mLog.WarnFormat("Unreadable directory: '{0}'", GetPath(ref ftsEnt));
                    return false;
                case FtsInfo.FTS_DC:
                default:
                    return false;
            }
        }

        static bool IsMetadataDir(string name, ref Stat stat)
        {
            return stat.IsDir() && WkChecker.IsWkConfigDir(name);
        }

        static FsNode BuildFsNode(string name, ref Stat stat)
        {
            // The first FsNode argument is true when the user-write mode bit is clear.
            bool readable = !stat.HasFlagEnabled(Mode.UW);
            return new FsNode(readable, stat.IsDir(), stat.MTimeUtc, name, stat.Size, (int)stat.Mode, stat.IsSymLink());
        }

        static string GetName(IntPtr ftsEntPtr, ref FtsEnt ftsEnt)
        {
            // The name is stored inline in the native entry after its fixed fields, so it is read
            // from the entry's address plus the Name field offset rather than from the marshalled
            // copy.
            return Marshal.PtrToStringAuto(ftsEntPtr + mNameOffset, ftsEnt.NameLen);
        }

        static string GetPath(ref FtsEnt ftsEnt)
        {
            return Marshal.PtrToStringAuto(ftsEnt.Path, ftsEnt.PathLen);
        }

        static void LogLastError(string methodName)
        {
            // This reads the errno captured by the last P/Invoke, which works because each import
            // sets SetLastError.
            int errno = Marshal.GetLastWin32Error();
            LogError(methodName, errno);
        }

        static void LogFtsEntryError(ref FtsEnt ftsEnt)
        {
            LogError(string.Format("Item '{0}' with info {1}", GetPath(ref ftsEnt), ftsEnt.Info), ftsEnt.Errno);
        }

        static void LogError(string methodName, int errorCode)
        {
            mLog.ErrorFormat("{0} error {1}: {2}",
                methodName, errorCode, UnixMarshal.GetErrorDescription((Mono.Unix.Native.Errno)errorCode));
        }

        static class Fts
        {
            [DllImport(LIBC, EntryPoint = "fts_open", SetLastError = true)]
            internal static extern IntPtr Open(
                [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] paths, FtsOptions options, IntPtr comparationFunction);

            [DllImport(LIBC, EntryPoint = "fts_read", SetLastError = true)]
            internal static extern IntPtr Read(IntPtr ftsp);

            [DllImport(LIBC, EntryPoint = "fts_children", SetLastError = true)]
            internal static extern IntPtr Children(IntPtr ftsp, FtsOptions options);

            [DllImport(LIBC, EntryPoint = "fts_close", SetLastError = true)]
            internal static extern int Close(IntPtr ftsp);

            const string LIBC = "libc";
        }

        static readonly int mNameOffset = (int)Marshal.OffsetOf(typeof(FtsEnt), "Name");

        static readonly FtsModeLock mModeLock = new FtsModeLock();
        /// <summary>
        /// mModeLock arbitrates between child listings and tree walks; mFtsLock additionally
        /// serializes the child listings themselves.
        /// </summary>
        static readonly object mFtsLock = new object();

        static readonly ILog mLog = LogManager.GetLogger("LinuxFtsNativeNodeReader");
    }
}
