/*
 * Maps ChangeInfo objects to the PendingChangeInfo entries already held in a pending changes tree,
 * matching by category and then by path. Changes not found in the tree are dropped, and the result
 * keeps input order.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class GetPendingChangesInfo
    {
        public static List<IPlasticTreeNode> FromChanges(
            PendingChangesTree pendingChangesTree,
            List<ChangeInfo> changeInfos)
        {
            List<IPlasticTreeNode> result = new List<IPlasticTreeNode>();

            PendingChangeInfo pendingChange;

            foreach (ChangeInfo changeInfo in changeInfos)
            {
                if (!TryToFindChange(pendingChangesTree, changeInfo, out pendingChange))
                    continue;

                result.Add(pendingChange);
            }

            return result;
        }

        /// <summary>
        /// Scans the nodes in order. Only a node's first change is tested for category, so every
        /// change in a node is treated as sharing it. Within a matching node, paths are compared
        /// with ordinal, case-sensitive string equality, and the first hit wins.
        /// </summary>
        static bool TryToFindChange(
            PendingChangesTree pendingChangesTree,
            ChangeInfo changeInfo,
            out PendingChangeInfo result)
        {
            List<PendingChangeInfo> changes;

            foreach (IPendingChangesNode node in pendingChangesTree.GetNodes())
            {
                changes = node.GetCurrentChanges();

                // Empty nodes are skipped because they have no first change to test.
                if (changes.Count == 0)
                    continue;

                if (!ChangeInfoView.AreChangesInSameCategory(changeInfo, changes[0].ChangeInfo))
                {
                    continue;
                }

                foreach (PendingChangeInfo change in changes)
                {
                    if (changeInfo.Path != change.ChangeInfo.Path)
                        continue;

                    result = change;
                    return true;
                }
            }

            result = null;
            return false;
        }
    }
}
