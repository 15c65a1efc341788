using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

using Codice.Utils;
using Mono.Unix;

namespace Codice.Client.Common
{
    /// <summary>
    /// Paths as the platform writes them, and the symbolic links found in them. Link targets are
    /// only read where Mono.Posix can read them (Linux and macOS).
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// The full path, without a trailing separator unless it is a root.
        /// </summary>
        public static string GetPath(string path)
        {
            string fullPath = Path.GetFullPath(path);
            string root = Path.GetPathRoot(fullPath);

            if (fullPath.Length > root.Length)
                fullPath = fullPath.TrimEnd(
                    Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return fullPath;
        }

        /// <summary>
        /// Like GetPath, for a path that may be a link itself: the link is never followed.
        /// </summary>
        public static string GetSymLinkPath(string path)
        {
            return GetPath(path);
        }

        public static string GetAbsolutePath(string path)
        {
            return GetPath(path);
        }

        public static string GetHomePath()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            if (string.IsNullOrEmpty(home))
                home = Environment.GetEnvironmentVariable("HOME");

            return home;
        }

        /// <summary>
        /// True for a bare drive such as "C:".
        /// </summary>
        public static bool IsWindowsVolumeSpecifier(string path)
        {
            return path != null && path.Length == 2 && char.IsLetter(path[0]) && path[1] == ':';
        }

        public static bool PathIsContainedOnExcludingItself(string path, string parentPath)
        {
            return PathHelper.IsContainedOn(path, parentPath) &&
                !PathHelper.IsSamePath(path, parentPath);
        }

        public static bool IsSymlink(string path)
        {
            if (PlatformIdentifier.IsWindows())
            {
                FileInfo info = new FileInfo(path);
                return info.Exists || Directory.Exists(path) ?
                    (info.Attributes & FileAttributes.ReparsePoint) != 0 : false;
            }

            UnixFileSystemInfo entry;
            return UnixFileSystemInfo.TryGetFileSystemEntry(path, out entry) &&
                entry.Exists && entry.IsSymbolicLink;
        }

        /// <summary>
        /// The contents of the link, as written when it was made; null when the path is no link
        /// or its target can't be read.
        /// </summary>
        public static string GetSymlinkTarget(string path)
        {
            if (PlatformIdentifier.IsWindows() || !IsSymlink(path))
                return null;

            return new UnixSymbolicLinkInfo(path).ContentsPath;
        }

        /// <summary>
        /// For a link: its target and the full path that target stands for.
        /// </summary>
        public static bool TryGetSymlinkTargetAndResolveFinalPath(
            string path, out string symlinkTarget, out string targetFinalPath)
        {
            symlinkTarget = GetSymlinkTarget(path);
            targetFinalPath = null;

            if (symlinkTarget == null)
                return false;

            targetFinalPath = GetPath(Path.Combine(
                Path.GetDirectoryName(GetPath(path)), symlinkTarget));
            return true;
        }

        /// <summary>
        /// A link target with the Windows separator.
        /// </summary>
        public static string FixSymlinkTargetSeparator(string symlinkTarget)
        {
            return symlinkTarget.Replace('/', '\\');
        }

        /// <summary>
        /// Windows only: replaces whatever stands at the path by a link to the target.
        /// </summary>
        public static void CreateOrUpdateSymlink(string path, string symlinkTarget, bool bIsDirectory)
        {
            if (Directory.Exists(path))
                Directory.Delete(path);
            else if (File.Exists(path))
                File.Delete(path);

            int flags = SYMBOLIC_LINK_FLAG_ALLOW_UNPRIVILEGED_CREATE |
                (bIsDirectory ? SYMBOLIC_LINK_FLAG_DIRECTORY : 0);

            if (!CreateSymbolicLink(path, symlinkTarget, flags))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, int dwFlags);

        const int SYMBOLIC_LINK_FLAG_DIRECTORY = 0x1;
        const int SYMBOLIC_LINK_FLAG_ALLOW_UNPRIVILEGED_CREATE = 0x2;

        /// <summary>
        /// Replaces a link by the full path of its target; other paths stay as they are.
        /// </summary>
        public static bool TryResolveSymlinkFinalPath(ref string path)
        {
            string symlinkTarget;
            string targetFinalPath;
            if (!TryGetSymlinkTargetAndResolveFinalPath(path, out symlinkTarget, out targetFinalPath))
                return false;

            path = targetFinalPath;
            return true;
        }
    }
}
