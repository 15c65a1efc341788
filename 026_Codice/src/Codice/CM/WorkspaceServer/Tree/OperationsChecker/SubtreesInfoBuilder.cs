/*
 * Gathers the subtrees a checker works on for one mount. These are the mount's own path plus the
 * destination of each move transformer rule for that mount, each resolved to its internal node. A
 * missing node stops the build with an ISNOT_WK error. When there is more than one subtree, the
 * list is sorted with SubTreeInfoPathReverseComparer so that path lookups hit the deepest matching
 * subtree first.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using System.Collections.Generic;

namespace Codice.CM.WorkspaceServer.Tree.OperationsChecker
{
    internal static class SubtreesInfoBuilder
    {
        internal static List<SubtreeInfo> BuildSubtrees(MountPointWithPath mount, WorkspaceTree wkTree)
        {
            List<SubtreeInfo> result = new List<SubtreeInfo>();
            result.Add(BuildSubtree(mount.MountPath, wkTree));

            IList<ExtendedTransformerRule> transfs = wkTree.UnsafeGetTransformerRules();
            if (transfs == null)
                return result;

            foreach (ExtendedTransformerRule transf in transfs)
            {
                if (!transf.MountId.Equals(mount.Id))
                    continue;

                // Only move rules add a subtree; other transformations are skipped.
                if (transf.Rule.Transformation != Transformations.Move)
                    continue;

                result.Add(BuildSubtree(((TransformerMoveRule)transf.Rule).Destination, wkTree));
            }

            if (result.Count == 1)
                return result;

            result.Sort(new SubTreeInfoPathReverseComparer(PathHelper.GetPathSorter()));
            return result;
        }

        static SubtreeInfo BuildSubtree(string cmPath, WorkspaceTree wkTree)
        {
            WorkspaceTreeNode subTree = wkTree.UnsafeGetInternalNodeFromCmPath(cmPath);
            if (subTree == null)
                throw new CmException("ISNOT_WK", cmPath);
            return new SubtreeInfo(cmPath, subTree);
        }
    }
}
