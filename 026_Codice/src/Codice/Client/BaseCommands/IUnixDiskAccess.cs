/*
 * Declares Unix disk operations: reading and setting an item's protection as an int, and handling
 * symbolic links themselves. For links it covers UTC or local write times, deleting, moving,
 * retargeting and detecting them on disk.
 */
using System;

namespace Codice.Client.BaseCommands
{
    public interface IUnixDiskAccess
    {
        int GetItemFSProtection(string path, bool bDir);
        void SetItemFSProtection(string path, bool bDir, int protection);
        DateTime GetSymlinkLastWriteTimeUtc(string path);
        DateTime GetSymlinkLastWriteTime(string path);
        void DeleteSymlink(string path);
        bool IsSymlinkOnDisk(string path);
        void MoveSymlinkOnDisk(string oldPath, string newPath);
        void UpdateSymlink(string path, string newTarget);
    }
}
