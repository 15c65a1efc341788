/*
 * Checker obtained through IWorkspaceTreeHandler.GetWorkspaceTreeOperationsChecker for one
 * workspace and mount. It takes add, delete and move steps by cm path, inherits the merge path
 * finder and path-in-use contracts, and has a Close member.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using static Codice.CM.Common.Merge.ConflictPath;
using Codice.CM.Common.Tree;

namespace Codice.Client.Commands
{
    public interface IWorkspaceTreeOperationsChecker :
        MergePathResolver.IPathFinder,
        ICheckPathInUse
    {
        void Add(
            string cmPath,
            RevisionInfo revInfo,
            Xlink xlink,
            int itemfsprot);

        void Delete(string cmPath);

        void Move(
            string srcCmPath,
            string dstCmPath);

        void Close();
    }
}
