/*
 * Fetches, for each mount point, the directory-only tree of its changeset. It resolves the
 * repository and server separately for each mount point and returns the trees in mount-point
 * order.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands.Merge
{
    internal static class LoadDirectoryTrees
    {
        internal static List<TreeNode> Load(
            List<MountPoint> mountPoints,
            List<long> csets)
        {
            List<TreeNode> result = new List<TreeNode>(mountPoints.Count);

            for (int i = 0; i < mountPoints.Count; i++)
            {
                RepositoryInfo repInfo = RepositorySpecResolverProvider.
                    Get().GetRepInfo(mountPoints[i].RepSpec);

                Codice.CM.Interfaces.IItemHandler itemHandler =
                    CmConnection.Get().GetItemHandler(repInfo.Server);

                // csets is indexed in parallel with mountPoints, so it needs at least as many
                // entries. Recursive with OnlyDirectories from "/" requests the whole directory
                // hierarchy without files.
                result.Add(itemHandler.GetChangesetTree(
                    repInfo.Id, csets[i], "/",
                    TreeOptions.Recursive | TreeOptions.OnlyDirectories).Data);
            }

            return result;
        }
    }
}
