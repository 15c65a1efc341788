/*
 * A file-system node reader bound to one workspace path. It adds calls that delete, move and
 * refresh nodes, either by parent path and name or by whole directory.
 */
using static Codice.Client.Common.FsReader;

namespace Codice.Client.Common.FsNodeReaders.ChangeTrackerService
{
    public interface IChangeTrackerFsNodeCache : IFsNodeReader
    {
        string WorkspacePath { get; }

        void DeleteFsNode(
            string parentPath,
            string name);

        void DeleteFsNodesInsideDir(string path);

        void MoveFsNode(
            string srcParentPath,
            string srcName,
            string dstParentPath,
            string dstName);

        /// <summary>
        /// Unlike MoveFsNode, which takes a parent and a name, this takes the paths of whole
        /// directories.
        /// </summary>
        void MovedFsNodesInsideDir(
            string srcPath,
            string dstPath);

        void UpdateDirContent(string dirPath);
    }
}
