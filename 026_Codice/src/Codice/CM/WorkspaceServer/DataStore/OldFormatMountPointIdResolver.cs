/*
 * Resolves a bare GUID to the full MountPointId from the workspace tree, but only when exactly one
 * of the tree's mount points uses that GUID. Build sorts the cached tree's mount points into two
 * maps: GUIDs seen once, and GUIDs seen more than once. GetMountPointId returns null both for
 * unknown GUIDs and for ambiguous ones, and logs at debug level for the ambiguous case.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer.DataStore
{
    public class OldFormatMountPointIdResolver
    {
        public static OldFormatMountPointIdResolver Build(WorkspaceInfo wkInfo)
        {
            IList<MountPointWithPath> mountPoints =
                WorkspaceTreeCache.GetWorkspaceTree(wkInfo).GetMountPoints();

            OldFormatMountPointIdResolver result =
                 new OldFormatMountPointIdResolver();

            // Example with ids A, B, A, A: after A and B both are unique; the second A moves A
            // into the multiple set; the third A is skipped. Only B resolves.
            foreach (MountPointWithPath point in mountPoints)
            {
                if (result.mIdsWithsMultipleMounts.ContainsKey(
                    point.Id.Id))
                {
                    // It already contains it
                    continue;
                }

                if (!result.mMountByUniqueId.ContainsKey(
                    point.Id.Id))
                {
                    result.mMountByUniqueId.Add(
                        point.Id.Id, point.Id);

                    continue;
                }

                // An id, once marked as having multiple mounts, stays marked for this resolver's
                // lifetime.
                result.mIdsWithsMultipleMounts.Add(
                    point.Id.Id, null);

                result.mMountByUniqueId.Remove(
                    point.Id.Id);
            }

            return result;
        }

        public MountPointId GetMountPointId(Guid id)
        {
            if (mMountByUniqueId.TryGetValue(
                id, out MountPointId result))
                return result;

            if (mIdsWithsMultipleMounts.ContainsKey(id))
            {
                mLog.DebugFormat(
                    "The old mount id {0} cannot be resolved because "+
                    "there are multiple choices for it.",
                    id);
            }

            return null;
        }

        OldFormatMountPointIdResolver()
        {
        }

        Dictionary<Guid, MountPointId> mMountByUniqueId =
            new Dictionary<Guid, MountPointId>();

        /// <summary>
        /// Only the keys are used, as a set; every stored value is null.
        /// </summary>
        Dictionary<Guid, object> mIdsWithsMultipleMounts =
            new Dictionary<Guid, object>();

        static readonly ILog mLog = LogManager.GetLogger("WorkspaceDataStore");
    }
}
