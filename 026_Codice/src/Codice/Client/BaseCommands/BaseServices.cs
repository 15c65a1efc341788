/*
 * Wraps System.IO for the client commands, adding the symlink, read-only and protection handling
 * they need. Platform checks send symlinks and Unix protections to UnixBaseServices. On Windows
 * IsSymlinkOnDisk is always false and protections reduce to the read-only attribute. Hashes are
 * Base64 MD5 digests, taken over a file's bytes or over a symlink's target text in UTF-8.
 * MoveAside and CorrectPathCase build on MoveOnDisk, and the controlled delete builds on
 * DeleteFile and DeleteDirectoryIfEmtpy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Codice.Client.BaseCommands.Unix;
using Codice.Client.BaseCommands.Update;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// File system services of the client commands: existence checks, temporary files, hashes,
    /// protections and symlinks. Protections and symlinks go to UnixBaseServices.
    /// </summary>
    public static class BaseServices
    {
        /// <summary>
        /// 4 * 1024 * 1024 = 4,194,304 bytes.
        /// </summary>
        public const long MAX_FRAGMET_SIZE = 4 * 1024 * 1024;

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public static bool IsOnDisk(string path)
        {
            return File.Exists(path) || Directory.Exists(path) || Symlink.IsSymlinkOnDisk(path);
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void DeleteFile(string path)
        {
            if (!File.Exists(path))
                return;

            // Clearing the attributes first lets a read-only file be deleted, which File.Delete
            // refuses on Windows.
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }

        public static void DeleteDirectory(string path)
        {
            // The delete is recursive, so everything under the path goes, controlled or not.
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        public static bool DeleteDirectoryIfEmtpy(string path)
        {
            if (!Directory.Exists(path))
                return false;

            // Hidden entries count as content too, so a folder holding only hidden files stays.
            if (Directory.GetFileSystemEntries(path).Length > 0)
                return false;

            Directory.Delete(path);
            return true;
        }

        /// <summary>
        /// Deletes the controlled items under the node's directory, depth first, and then the
        /// directory when it ends up empty. With bPreserveChangedFiles, files changed on disk
        /// stay. Returns whether everything was deleted.
        /// </summary>
        public static bool DeleteControlledDirectoryRecursively(
            WorkspaceTreeNode wkNode, bool bPreserveChangedFiles)
        {
            return DeleteControlledDirectory(
                WorkspaceTreeNodePathResolver.GetNodePath(wkNode), wkNode, bPreserveChangedFiles);
        }

        static bool DeleteControlledDirectory(
            string path, WorkspaceTreeNode node, bool bPreserveChangedFiles)
        {
            // One kept or failed child makes the whole result false, though the remaining siblings
            // are still processed.
            bool bAllDeleted = true;

            if (node.Children != null)
            {
                foreach (WorkspaceTreeNode child in node.Children)
                {
                    string childPath = Path.Combine(path, child.Name);

                    // A symlink to a directory is not descended into; it falls through to the file
                    // handling below.
                    if (Directory.Exists(childPath) && !Symlink.IsSymlinkOnDisk(childPath))
                    {
                        bAllDeleted &= DeleteControlledDirectory(
                            childPath, child, bPreserveChangedFiles);
                        continue;
                    }

                    // Only files that exist are compared with their LocalInfo. A changed one stays
                    // and makes the result false.
                    if (bPreserveChangedFiles && File.Exists(childPath) &&
                        ChangedFileChecker.IsChanged(child.LocalInfo, childPath, true))
                    {
                        bAllDeleted = false;
                        continue;
                    }

                    // DeleteFile does nothing when the file is already gone.
                    DeleteFile(childPath);
                }
            }

            // The directory delete is attempted first, even when a child was kept, and it removes
            // the folder only if nothing is left in it.
            return DeleteDirectoryIfEmtpy(path) && bAllDeleted;
        }

        public static void MoveOnDisk(string oldPath, string newPath)
        {
            // Symlinks are checked first so a link to a directory moves as a link and not through
            // Directory.Move.
            if (Platform.IsSymlink(oldPath))
            {
                UnixBaseServices.MoveSymlinkOnDisk(oldPath, newPath);
                return;
            }

            if (Directory.Exists(oldPath))
            {
                Directory.Move(oldPath, newPath);
                return;
            }

            File.Move(oldPath, newPath);
        }

        public static void CopyFile(string src, string dst, bool bOverwrite)
        {
            File.Copy(src, dst, bOverwrite);
        }

        public static void WriteFile(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
        }

        public static void WriteFile(string path, string content)
        {
            File.WriteAllText(path, content);
        }

        /// <summary>
        /// Moves the item aside to the first free name "path.private.N" and returns that name.
        /// </summary>
        public static string MarkAsPrivate(string path)
        {
            return MoveAside(path, ".private.");
        }

        public static string MarkAsDeleted(string path)
        {
            return MoveAside(path, ".deleted.");
        }

        static string MoveAside(string path, string mark)
        {
            string newPath;
            int i = 0;

            do
            {
                // Example: for "a.txt" the candidates are "a.txt.private.0", then
                // "a.txt.private.1", and so on until a name is free on disk.
                newPath = path + mark + i++;
            }
            while (IsOnDisk(newPath));

            MoveOnDisk(path, newPath);
            return newPath;
        }

        /// <summary>
        /// When the name on disk differs only in case from the right name, the item is renamed
        /// through a temporary name, as case-insensitive file systems need.
        /// </summary>
        public static void CorrectPathCase(string path, string rightName, string diskName)
        {
            // Returns early unless the names differ only in case, e.g. "Readme.txt" on disk when
            // "README.txt" is right.
            if (diskName == null || rightName == diskName ||
                !string.Equals(rightName, diskName, StringComparison.OrdinalIgnoreCase))
                return;

            string dir = Path.GetDirectoryName(path);
            string diskPath = Path.Combine(dir, diskName);
            // A GUID name cannot clash with a sibling in the same folder.
            string tmpPath = Path.Combine(dir, Guid.NewGuid().ToString());

            MoveOnDisk(diskPath, tmpPath);
            MoveOnDisk(tmpPath, Path.Combine(dir, rightName));
        }

        public static string[] FixPaths(string[] paths)
        {
            string[] result = new string[paths.Length];

            for (int i = 0; i < paths.Length; i++)
                result[i] = Path.GetFullPath(paths[i]);

            return result;
        }

        /// <summary>
        /// The path of a workspace item as the server names it: relative to the workspace root,
        /// starting with "/" and with "/" as separator.
        /// </summary>
        public static string GetItemServerPath(string wkPath, string path)
        {
            // The workspace root loses its trailing separator before ClientToCM makes the item
            // path relative to it.
            return WorkspacePath.ClientToCM(Path.GetFullPath(path),
                Path.GetFullPath(wkPath).TrimEnd(Path.DirectorySeparatorChar));
        }

        public static string GetTmpFilePath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        }

        public static string GetTmpFilePathWithExtension(string extension)
        {
            string result = GetTmpFilePath();

            if (string.IsNullOrEmpty(extension))
                return result;

            // Example: "txt" and ".txt" both end the temporary path in ".txt".
            return result + (extension.StartsWith(".") ? extension : "." + extension);
        }

        public static void DeleteTmpFile(string path)
        {
            try
            {
                DeleteFile(path);
            }
            catch (Exception)
            {
                // A temporary file still in use stays behind.
            }
        }

        public static void DeleteTmpFiles(IEnumerable<string> paths)
        {
            if (paths == null)
                return;

            foreach (string path in paths)
                DeleteTmpFile(path);
        }

        /// <summary>
        /// Units are binary (1 KB = 1024 bytes) with up to two decimals. For example, 1536 gives
        /// "1.5 KB" and 1023 gives "1023 bytes".
        /// </summary>
        public static string GetFileSizeStr(long size)
        {
            const double KB = 1024;
            const double MB = KB * 1024;
            const double GB = MB * 1024;

            if (size >= GB)
                return string.Format("{0:0.##} GB", size / GB);
            if (size >= MB)
                return string.Format("{0:0.##} MB", size / MB);
            if (size >= KB)
                return string.Format("{0:0.##} KB", size / KB);

            return string.Format("{0} bytes", size);
        }

        public static long CalcFileSize(string path, bool bFollowSymlinks)
        {
            // Without following links, a symlink's size is the UTF-8 byte count of its target
            // text.
            if (!bFollowSymlinks && Platform.IsSymlink(path))
            {
                long size;
                string hash;
                Symlink.CalcInfoPreservingTargetSeparator(path, out size, out hash);
                return size;
            }

            // A folder, or a path that is gone, has no length.
            FileInfo fileInfo = new FileInfo(path);
            return fileInfo.Exists ? fileInfo.Length : 0;
        }

        public static string CalcHashCode(string path)
        {
            // The result is the MD5 of the file bytes in Base64, always 24 characters for the
            // 16-byte digest.
            using (FileStream stream = File.OpenRead(path))
            using (MD5 md5 = MD5.Create())
                return Convert.ToBase64String(md5.ComputeHash(stream));
        }

        public static string CalcFileHashCode(string path)
        {
            return CalcHashCode(path);
        }

        public static string CalcHashCodeForString(string content)
        {
            // The text is hashed as UTF-8 bytes, so the result matches CalcHashCode on a file
            // holding that text with no byte order mark.
            using (MD5 md5 = MD5.Create())
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(content)));
        }

        public static void CalcFileInfo(string path, out long size, out string hash)
        {
            // Both the size and File.OpenRead follow symlinks, so the two values describe the
            // target file.
            size = CalcFileSize(path, true);
            hash = CalcHashCode(path);
        }

        /// <summary>
        /// The encoding its byte order mark tells; with no mark, the default one.
        /// </summary>
        public static Encoding CalcFileEncoding(string path, Encoding defaultEncoding)
        {
            return EncodingManager.CalcFileEncoding(path, defaultEncoding, false);
        }

        public static DateTime GetLastWriteTimeUtc(string path)
        {
            if (Symlink.IsSymlinkOnDisk(path))
                return Symlink.GetSymlinkLastWriteTimeUtc(path);

            // A directory needs Directory's timestamp call. For a missing path,
            // File.GetLastWriteTimeUtc returns a fixed default instead of throwing.
            return Directory.Exists(path) ?
                Directory.GetLastWriteTimeUtc(path) :
                File.GetLastWriteTimeUtc(path);
        }

        public static bool IsReadOnly(string path)
        {
            // Throws when the path does not exist, unlike SetNonReadOnlyAttributes, which skips a
            // missing file.
            return (File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }

        public static void SetReadOnlyAttributes(string path)
        {
            File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.ReadOnly);
        }

        public static void SetNonReadOnlyAttributes(string path)
        {
            // Missing paths are skipped, and so are directories, since File.Exists is false for
            // them.
            if (!File.Exists(path))
                return;

            File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
        }

        public static int GetItemFSProtection(string path, bool bDir)
        {
            return UnixBaseServices.GetItemFSProtection(path, bDir);
        }

        public static int GetItemFSProtection(FsNode fsNode)
        {
            // On Windows this returns -1, which SetItemFSProtection reads as nothing to set.
            if (PlatformIdentifier.IsWindows())
                return -1;

            return UnixBaseServices.GetItemFSProtection(fsNode.Protection);
        }

        /// <summary>
        /// -1 means no protection to set; on Windows only the read-only attribute is kept.
        /// </summary>
        public static void SetItemFSProtection(
            string path, bool bDir, int protection, bool bForceKeepWritable)
        {
            if (protection == -1 || PlatformIdentifier.IsWindows())
            {
                // Only files are made read-only, and only when the client config asks for it and
                // the caller does not force them writable. Directories are left as they are.
                if (!bDir && !bForceKeepWritable && ClientConfig.Get().SetFilesAsReadOnly())
                    SetReadOnlyAttributes(path);
                return;
            }

            UnixBaseServices.SetItemFSProtection(path, bDir, protection, bForceKeepWritable);
        }

        /// <summary>
        /// Sets the protection of a file just written and returns its last write time, which the
        /// workspace keeps as the file's local timestamp.
        /// </summary>
        public static DateTime AdjustFile(
            string path,
            RevisionInfo revInfo,
            bool bModifyOnlyTimestamp,
            int itemFsProtection,
            bool bForceKeepWritable)
        {
            // A symlink keeps its protection, and its own timestamp is returned, not its target's.
            if (revInfo != null && revInfo.Type == EnumRevisionType.enSymLink)
                return Symlink.GetSymlinkLastWriteTimeUtc(path);

            SetItemFSProtection(path, false, itemFsProtection, bForceKeepWritable);

            return File.GetLastWriteTimeUtc(path);
        }

        public static class Symlink
        {
            public static bool IsSymlinkOnDisk(string path)
            {
                // On Windows no path is reported as a symlink, so callers there never take the
                // symlink branches.
                if (PlatformIdentifier.IsWindows())
                    return false;

                return UnixBaseServices.IsSymlinkOnDisk(path);
            }

            public static DateTime GetSymlinkLastWriteTimeUtc(string path)
            {
                return UnixBaseServices.GetSymlinkLastWriteTimeUtc(path);
            }

            public static void Delete(string path)
            {
                UnixBaseServices.DeleteSymlink(path);
            }

            public static bool Update(string path, string newTarget)
            {
                // The method returns true whenever UnixBaseServices.UpdateSymlink returns.
                UnixBaseServices.UpdateSymlink(path, newTarget);
                return true;
            }

            /// <summary>
            /// The size and hash of a symlink are those of its target text, with "/" as the
            /// separator.
            /// </summary>
            public static void CalcInfoAndFixTargetSeparator(
                string path, out long size, out string hash)
            {
                // Example: a target "..\lib\a.so" is sized and hashed as "../lib/a.so".
                CalcInfo(GetTarget(path).Replace('\\', '/'), out size, out hash);
            }

            public static void CalcInfoPreservingTargetSeparator(
                string path, out long size, out string hash)
            {
                // The hash differs from CalcInfoAndFixTargetSeparator's whenever the target holds
                // a backslash. The size does not differ, because both separators take one UTF-8
                // byte.
                CalcInfo(GetTarget(path), out size, out hash);
            }

            public static string WriteTargetToTmpFile(string path)
            {
                string result = GetTmpFilePath();
                // WriteAllText writes the target text as UTF-8 without a byte order mark.
                File.WriteAllText(result, GetTarget(path));
                return result;
            }

            static void CalcInfo(string target, out long size, out string hash)
            {
                // The size counts bytes, not characters, so a target "é" counts 2.
                size = Encoding.UTF8.GetByteCount(target);
                hash = CalcHashCodeForString(target);
            }

            static string GetTarget(string path)
            {
                return Platform.GetSymlinkTarget(path);
            }
        }
    }
}
