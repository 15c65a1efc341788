/*
 * Collects merge tree nodes related to given nodes, where related means sharing a path or a
 * move-source path. ForNodes feeds each node to ForNode, which flattens every category's changes
 * into one list and matches each selected change against it. All results go into one shared
 * HashSet, so a change reached from several starting nodes appears once.
 */
using System.Collections.Generic;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class GetRelatedChanges
    {
        public static HashSet<IPlasticTreeNode> ForNodes(
            MergeChangesTree tree,
            List<IPlasticTreeNode> nodes)
        {
            HashSet<IPlasticTreeNode> result = new HashSet<IPlasticTreeNode>();

            foreach (IPlasticTreeNode node in nodes)
                ForNode(tree, node, result);

            return result;
        }

        /// <summary>
        /// The flattened list of all changes is rebuilt on each call, so ForNodes rebuilds it once
        /// per node.
        /// </summary>
        public static void ForNode(
            MergeChangesTree tree,
            IPlasticTreeNode node,
            HashSet<IPlasticTreeNode> result)
        {
            List<MergeChangeInfo> allChanges = GetMergeChanges(tree);

            if (node is MergeChangeInfo)
            {
                GetRelatedNodes(allChanges, (MergeChangeInfo)node, result);
                return;
            }

            // Any node that is not a MergeChangeInfo is cast to MergeChangesCategory, and every
            // change in it is expanded. A node of any other type throws InvalidCastException.
            foreach (MergeChangeInfo change in ((MergeChangesCategory)node).GetChanges())
                GetRelatedNodes(allChanges, change, result);
        }

        static void GetRelatedNodes(
            List<MergeChangeInfo> allChanges,
            MergeChangeInfo change,
            HashSet<IPlasticTreeNode> result)
        {
            // The change itself is always included. It would also match itself in the loop, and
            // the set absorbs the repeat.
            result.Add(change);

            string path = change.GetPath();
            string moveSrcPath = change.GetMoveSrcPath();

            foreach (MergeChangeInfo loopChange in allChanges)
            {
                if (!PathsMatch(loopChange, path, moveSrcPath))
                    continue;

                result.Add(loopChange);
            }
        }

        static List<MergeChangeInfo> GetMergeChanges(MergeChangesTree tree)
        {
            List<MergeChangeInfo> allChanges = new List<MergeChangeInfo>();

            foreach (MergeChangesCategory category in tree.GetNodes())
                allChanges.AddRange(category.GetChanges());

            return allChanges;
        }

        /// <summary>
        /// Compares both paths of the candidate with both paths of the target. For example, a
        /// change moved from /a to /b is related to another change at /a, and to one moved from /b.
        /// A null target moveSrcPath makes Equals return false and never matches.
        /// </summary>
        static bool PathsMatch(
            MergeChangeInfo change,
            string path,
            string moveSrcPath)
        {
            string changePath = change.GetPath();

            if (changePath.Equals(path) ||
                changePath.Equals(moveSrcPath))
                return true;

            string changeMoveSrcPath = change.GetMoveSrcPath();

            // A candidate that was not moved can match only through its current path, already
            // checked above.
            if (changeMoveSrcPath == null)
                return false;

            if (changeMoveSrcPath.Equals(path) ||
                changeMoveSrcPath.Equals(moveSrcPath))
                return true;

            return false;
        }
    }
}
