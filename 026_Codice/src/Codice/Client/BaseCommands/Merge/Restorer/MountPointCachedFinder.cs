/*
 * Caches the workspace mount points looked up by transformer rule or by mount id, so each id goes
 * through the tree handler only once. Both lookups share one dictionary keyed by mount id, and
 * whatever is returned is stored, including a null.
 */
using System.Collections.Generic;

using Codice.Client.Common.WkTree;
using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge.Restorer
{
    internal class MountPointCachedFinder : IMountPointFinder
    {
        internal MountPointCachedFinder(WorkspaceInfo wkInfo, IWorkspaceTreeHandler treeHandler)
        {
            mWkInfo = wkInfo;
            mTreeHandler = treeHandler;
        }

        public MountPointWithPath GetMountPoint(ExtendedTransformerRule rule)
        {
            MountPointWithPath mount;
            // The cache is keyed by the rule's mount id, not by its path, so two rules with the
            // same mount id share one entry.
            if (!mWkMounts.TryGetValue(rule.MountId, out mount))
            {
                mount = FindRuleMountPoint(rule);
                mWkMounts[rule.MountId] = mount;
            }

            return mount;
        }

        public MountPointWithPath GetMountPoint(MountPointId mountId)
        {
            MountPointWithPath mount;
            if (!mWkMounts.TryGetValue(mountId, out mount))
            {
                mount = mTreeHandler.GetMountPointFromId(
                    mWkInfo, mountId, true);

                mWkMounts[mountId] = mount;
            }

            return mount;
        }

        /// <summary>
        /// The mount found at the rule's path is used if its id matches the rule's mount id;
        /// otherwise the mount is looked up directly by id.
        /// </summary>
        MountPointWithPath FindRuleMountPoint(ExtendedTransformerRule rule)
        {
            MountPointWithPath mount = mTreeHandler.GetMountPointFromCmPath(
                mWkInfo, rule.Rule.Path);

            if (mount.Id.Equals(rule.MountId))
                return mount;

            return mTreeHandler.GetMountPointFromId(
                mWkInfo, rule.MountId, true);
        }

        readonly Dictionary<MountPointId, MountPointWithPath> mWkMounts =
            new Dictionary<MountPointId, MountPointWithPath>();

        readonly IWorkspaceTreeHandler mTreeHandler;
        readonly WorkspaceInfo mWkInfo;
    }
}
