/*
 * Decides whether the workspace already has a pending merge matching a given source changeset,
 * ancestor changeset and merge type. It fetches the pending merge links keyed by mount point and
 * picks the outermost mount. That is the workspace root, or a mount whose parent mount is not
 * among the keys. Only that mount's link is compared.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeInProgress
    {
        /// <summary>
        /// A merge counts as in progress when the pending link has the same type and shares both
        /// the source and the base changeset.
        /// </summary>
        public static bool IsInProgress(
            WorkspaceInfo wkInfo,
            IPlasticAPI api,
            long srcCsetId,
            long ancestorCsetId,
            MergeType mergeType)
        {
            PendingMergeLink pendingLink = GetLink(wkInfo, Plastic.API);
            if (pendingLink == null)
                return false;

            // A link of another merge type never counts, even when both changeset ids match.
            if (pendingLink.MergeType != mergeType)
                return false;

            return pendingLink.SourceChangesetId == srcCsetId &&
                pendingLink.BaseChangesetId == ancestorCsetId;
        }

        public static PendingMergeLink GetLink(
            WorkspaceInfo wkInfo,
            IPlasticAPI api)
        {
            IDictionary<MountPoint, PendingMergeLink> links =
                api.GetInProgressMergeLinks(wkInfo);

            MountPoint mostExternalLink = GetMostExternalMountPoint(links);

            return GetLink(links, mostExternalLink);
        }

        /// <summary>
        /// A null mount, which an empty dictionary produces, gives null. Otherwise the mount must
        /// be a key, because the indexer throws for a missing key. GetLink(wkInfo, api) meets this
        /// because it takes the mount from the same dictionary's keys.
        /// </summary>
        public static PendingMergeLink GetLink(
            IDictionary<MountPoint, PendingMergeLink> inProgressMergeLinks,
            MountPoint rootMount)
        {
            if (rootMount == null)
                return null;

            return inProgressMergeLinks[rootMount];
        }

        /// <summary>
        /// Returns the first key, in dictionary enumeration order, that is the workspace root or
        /// has no parent among the keys. If several mounts qualify, which one is returned depends
        /// on that order. An empty dictionary gives null.
        /// </summary>
        public static MountPoint GetMostExternalMountPoint(
            IDictionary<MountPoint, PendingMergeLink> inProgressLinks)
        {
            foreach (MountPoint mountPoint in inProgressLinks.Keys)
            {
                if (mountPoint.Id.IsWorkspaceRoot)
                    return mountPoint;

                if (FindMountPoint(
                    inProgressLinks.Keys,
                    mountPoint.Id.Parent) == null)
                    return mountPoint;
            }

            return null;
        }

        /// <summary>
        /// A linear scan comparing ids with Equals. Because it runs once per key,
        /// GetMostExternalMountPoint costs quadratic time in the number of links.
        /// </summary>
        static MountPoint FindMountPoint(
            ICollection<MountPoint> mountPoints,
            MountPointId target)
        {
            foreach (MountPoint point in mountPoints)
            {
                if (point.Id.Equals(target))
                    return point;
            }
            return null;
        }
    }
}
