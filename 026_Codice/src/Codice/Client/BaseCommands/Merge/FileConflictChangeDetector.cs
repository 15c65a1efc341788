/*
 * Decides whether a workspace file counts as changed: it needs a workspace tree node for the path
 * and an existing file on disk, and then defers to ChangedFileChecker with the node's local info.
 */
using Codice.CM.Common;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class FileConflictChangeDetector
    {
        internal static bool IsFileConflictOnChanged(WorkspaceInfo wkInfo,
            string wkPath, IWorkspaceTreeHandler wkTreeHandler)
        {
            WorkspaceTreeNode wkTreeNode = wkTreeHandler.GetWorkspaceTree(
                wkInfo, wkPath, false);

            // A path unknown to the workspace tree, or missing from disk, counts as not changed
            // rather than as an error.
            if (wkTreeNode == null)
                return false;

            if (!BaseServices.FileExists(wkPath))
                return false;

            return ChangedFileChecker.IsChanged(wkTreeNode.LocalInfo, wkPath, true);
        }
    }
}
