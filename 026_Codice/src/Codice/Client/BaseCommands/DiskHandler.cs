/*
 * Implements IDiskHandler by passing each call straight to the static BaseServices helpers, so
 * callers can use an instance in place of those helpers. The class keeps no state, and every
 * result and side effect comes from BaseServices.
 */
using System.IO;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class DiskHandler : IDiskHandler
    {
        public string MarkAsPrivate(string path)
        {
            return BaseServices.MarkAsPrivate(path);
        }

        public void MoveOnDisk(string oldPath, string newPath)
        {
            BaseServices.MoveOnDisk(oldPath, newPath);
        }

        public bool FileExists(string path)
        {
            return BaseServices.FileExists(path);
        }

        public bool DirectoryExists(string path)
        {
            return BaseServices.DirectoryExists(path);
        }

        public void CreateDirectory(string path)
        {
            BaseServices.CreateDirectory(path);
        }

        public void DeleteFile(string path)
        {
            BaseServices.DeleteFile(path);
        }

        public bool DeleteDirectoryIfEmtpy(string path)
        {
            return BaseServices.DeleteDirectoryIfEmtpy(path);
        }

        /// <summary>
        /// The protection value is an int, and bDir tells BaseServices whether path names a
        /// directory.
        /// </summary>
        public int GetItemFSProtection(string path, bool bDir)
        {
            return BaseServices.GetItemFSProtection(path, bDir);
        }

        public void SetItemFsProtection(
            string path, bool bDir, int fsProtection, bool bForceKeepWritable)
        {
            BaseServices.SetItemFSProtection(
                path, bDir, fsProtection, bForceKeepWritable);
        }

        /// <summary>
        /// Size and hash for a link come from BaseServices.Symlink, not from the content helpers
        /// used by GetFileSize and GetFileHashCode.
        /// </summary>
        public void CalcLinkInfo(string filename, out long size, out string hash)
        {
            BaseServices.Symlink.CalcInfoPreservingTargetSeparator(
                filename, out size, out hash);
        }

        public long GetFileSize(string filename)
        {
            return BaseServices.CalcFileSize(filename, false);
        }

        public string GetFileHashCode(string filename)
        {
            return BaseServices.CalcFileHashCode(filename);
        }
    }
}
