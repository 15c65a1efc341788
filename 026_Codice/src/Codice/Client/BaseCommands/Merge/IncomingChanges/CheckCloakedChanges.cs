/*
 * Refuses incoming changes when a changed or checked-out item in the workspace lies under a
 * cloaked path. The one-argument overload builds the filter from global config for the workspace
 * root. The other returns at once when no cloaking rules apply to the root. Otherwise it reads the
 * internal changes tree under the tree handler's reader lock and walks it breadth-first, throwing
 * CmClientException on the first cloaked match. The finally block releases the lock on every exit,
 * including that throw.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge.IncomingChanges
{
    public static class CheckCloakedChanges
    {
        public static void Check(WorkspaceInfo wkInfo)
        {
            WkCloakedFilesFilter filter =
                WkCloakedFilesFilter.CreateForWorkspace(
                    GlobalConfig.Instance,
                    wkInfo.ClientPath, true);

            Check(wkInfo, filter);
        }

        public static void Check(WorkspaceInfo wkInfo, ICloakedFilter filter)
        {
            if (!filter.AreRulesDefinedForPath(wkInfo.ClientPath))
                return;

            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            wkTreeHandler.AcquireReaderLock(wkInfo);
            try
            {
                TreeChangedNode root = wkTreeHandler.
                    UnsafeGetInternalChangesTree(wkInfo);

                // Changed tree can be null if the config changes.
                // A new config may delete a locally changed directory from the xlink
                if (root == null)
                    return;

                Queue<TreeChangedNode>
                    pending = new Queue<TreeChangedNode>();

                pending.Enqueue(root);

                while (pending.Count > 0)
                {
                    TreeChangedNode currentNode = pending.Dequeue();

                    // Only nodes that are not Normal or are checked out are tested; unchanged
                    // nodes are still expanded so that changes below them are reached.
                    if (!currentNode.Normal || currentNode.CheckedOut)
                    {
                        if (filter.IsCloaked(currentNode.GetClientPath(
                            wkInfo.ClientPath)))
                            throw new CmClientException(
                                "INCOMING_CHANGES_CLOAKED_CHECKOUTS_NOT_SUPPORTED");
                    }

                    if (!currentNode.HasChildren)
                        continue;

                    foreach (TreeChangedNode node in currentNode.Children)
                        pending.Enqueue(node);
                }
            }
            finally
            {
                wkTreeHandler.ReleaseReaderLock(wkInfo);
            }
        }
    }
}
