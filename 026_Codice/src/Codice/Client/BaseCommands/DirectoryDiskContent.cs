/*
 * Holds the child entries of one directory as read from disk, keyed by child name, so callers can
 * look children up without further disk reads. Build creates the instance and loads the entries,
 * and ReloadDirectoryContent reads them again from the same path and reader. A null child map
 * means the directory is not on disk, and lookups then report missing nodes. Each load is timed
 * under the get-fs-nodes timer.
 */
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal class DirectoryDiskContent
    {
        internal static DirectoryDiskContent Build(
            string dirPath, FsReader fsReader)
        {
            DirectoryDiskContent result = new DirectoryDiskContent(dirPath, fsReader);
            // The constructor only stores the path and reader so that reloads can use them again.
            result.mChildrenFsNodes = LoadDirectoryContent(dirPath, fsReader);

            return result;
        }

        internal bool IsDirectoryOnDisk()
        {
            return mChildrenFsNodes != null;
        }

        internal FsNode FindChild(string childName)
        {
            // With no map, every name reports FsNode.Missing rather than null.
            if (mChildrenFsNodes == null)
                return FsNode.Missing;

            FsNode result;
            if (mChildrenFsNodes.TryGetValue(childName, out result))
                return result;

            return FsNode.Missing;
        }

        internal bool ContainsChild(string childName)
        {
            // Gives false both for an unknown name and when the directory is not on disk.
            return mChildrenFsNodes != null && mChildrenFsNodes.ContainsKey(childName);
        }

        internal void ReloadDirectoryContent()
        {
            // Replaces the whole map, so entries created or removed on disk since the last load
            // become visible.
            mChildrenFsNodes = LoadDirectoryContent(mDirPath, mFsReader);
        }

        static Dictionary<string, FsNode> LoadDirectoryContent(
            string dirPath, FsReader fsReader)
        {
            int start = StatTimer.GetTime();
            // Only the reader call falls inside the timed span.
            Dictionary<string, FsNode> result = fsReader.GetNodesHashed(dirPath);

            StatTimer.UpdateTimer(
                StatTimer.KnownTimers.timerGetFsNodes,
                start);

            return result;
        }

        DirectoryDiskContent(string dirPath, FsReader fsReader)
        {
            mDirPath = dirPath;
            mFsReader = fsReader;
        }

        readonly string mDirPath;
        readonly FsReader mFsReader;

        /// <summary>
        /// Null when the reader returned no map; IsDirectoryOnDisk and the lookups rely on this.
        /// </summary>
        Dictionary<string, FsNode> mChildrenFsNodes;
    }
}
