/*
 * Declares the disk operations the client goes through. These cover checking, creating, moving and
 * deleting files and directories, and marking a path private. They also read and set file system
 * protection as an int, and get file sizes and hash codes.
 */
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public interface IDiskHandler
    {
        string MarkAsPrivate(string path);
        void MoveOnDisk(string oldPath, string newPath);
        bool FileExists(string path);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
        void DeleteFile(string path);
        bool DeleteDirectoryIfEmtpy(string path);
        int GetItemFSProtection(string path, bool bDir);
        void SetItemFsProtection(string path, bool bDir, int fsProtection, bool bForceKeepWritable);
        /// <summary>
        /// Gives both the size and the hash of one file through out parameters in a single call.
        /// </summary>
        void CalcLinkInfo(string filename, out long size, out string hash);
        long GetFileSize(string filename);
        string GetFileHashCode(string filename);
    }
}
