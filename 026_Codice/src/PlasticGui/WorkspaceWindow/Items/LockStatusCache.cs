/*
 * Caches the lock status of items in the workspace's repository and in each repository reached
 * through the workspace's xlinks. Entries are keyed first by RepositorySpec and then by item id.
 * FillCache queries all locks before taking mSyncLock, then clears and rebuilds the cache inside
 * the lock, so GetLockStatus never reads a cache that is only partly rebuilt. Both public methods
 * log any exception instead of throwing it. GetLockStatus returns null for checked-out items,
 * unknown repositories, unknown items and errors.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Locks;
using Codice.Client.Common.Threading;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.WkTree;
using Codice.Client.BaseCommands;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class LockStatusCache
    {
        public void FillCache(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo)
        {
            try
            {
                // Querying before entering the lock keeps the lock held only for the in-memory
                // rebuild. If the query throws, the exception is raised before Clear, so the
                // previous cache stays.
                Dictionary<RepositorySpec, Dictionary<long, LockInfo>> locksInfoByItemByRep =
                    GetLocksInfoByItemByRepCache(repSpec, wkInfo);

                lock (mSyncLock)
                {
                    mLocksStatusByItemByRepCache.Clear();
                    FillLocksStatusCacheFromLockInfos(locksInfoByItemByRep,
                        mLocksStatusByItemByRepCache);
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException("LockStatusCache.FillCache", ex);
            }
        }

        public LockStatus GetLockStatus(WorkspaceTreeNode node)
        {
            try
            {
                // Checked-out items return null without consulting the cache.
                if (node.RevInfo.CheckedOut)
                    return null;

                // An xlink node is looked up under the spec of the repository it links to, not the
                // spec of the node itself.
                RepositorySpec repSpec = XlinkWorkspaceTreeNode.IsXlinkWkNode(node) ?
                    ((XlinkWorkspaceTreeNode)node).Xlink.RepSpec : node.RepSpec;

                lock (mSyncLock)
                {
                    Dictionary<long, LockStatus> locksStatus = null;

                    if (!mLocksStatusByItemByRepCache.TryGetValue(repSpec, out locksStatus))
                        return null;

                    LockStatus result;

                    if (!locksStatus.TryGetValue(node.RevInfo.ItemId, out result))
                        return null;

                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException("LockStatusCache.GetLockStatus", ex);
                return null;
            }
        }

        static void FillLocksStatusCacheFromLockInfos(
           Dictionary<RepositorySpec, Dictionary<long, LockInfo>> locksInfoByItemByRep,
           Dictionary<RepositorySpec, Dictionary<long, LockStatus>> locksStatusByItemByRep)
        {
            // One owner-name resolver is shared by every entry in this rebuild.
            LockOwnerNameResolver locksOwnerNameResolver = new LockOwnerNameResolver();

            foreach (KeyValuePair<RepositorySpec, Dictionary<long, LockInfo>> infoByItemByRep
                     in locksInfoByItemByRep)
            {
                var locksStatusByItem = new Dictionary<long, LockStatus>();
                // Add throws on a duplicate key. The target is cleared by the caller and the
                // source is a dictionary with unique keys, so each repository is added once.
                locksStatusByItemByRep.Add(infoByItemByRep.Key, locksStatusByItem);

                foreach (KeyValuePair<long, LockInfo> infoByItem in infoByItemByRep.Value)
                {
                    LockStatus lockStatus;

                    if (!locksStatusByItem.TryGetValue(infoByItem.Key, out lockStatus))
                    {
                        lockStatus = new LockStatus(LockStatus.Statuses.None);
                        locksStatusByItem.Add(infoByItem.Key, lockStatus);
                    }

                    // The owner name is overwritten on each call, so the last LockInfo added for
                    // an item decides LockOwnerName.
                    lockStatus.AddLockInfo(infoByItem.Value.Status,
                        locksOwnerNameResolver.GetSeidName(infoByItem.Value.SEIDData));
                }
            }
        }

        static Dictionary<RepositorySpec, Dictionary<long, LockInfo>>
            GetLocksInfoByItemByRepCache(
                RepositorySpec repSpec, WorkspaceInfo wkInfo)
        {
            var result = new Dictionary<RepositorySpec, Dictionary<long, LockInfo>>();
            // The workspace's own repository is queried first, and each call adds its results to
            // the same result dictionary.
            Plastic.API.GetLocksForRepoByItemId(repSpec, result);

            // Repositories already queried are skipped, as judged by RepositorySpec equality, so
            // an xlink to the main repository or several xlinks to one repository cause only one
            // query each.
            HashSet<RepositorySpec> reposHandled = new HashSet<RepositorySpec>();
            reposHandled.Add(repSpec);

            List<WorkspaceXlink> workspaceXlinks = Plastic.API.GetWorkspaceXLinks(wkInfo);
            foreach (WorkspaceXlink xlink in workspaceXlinks)
            {
                if (reposHandled.Contains(xlink.RepSpec))
                    continue;

                Plastic.API.GetLocksForRepoByItemId(xlink.RepSpec, result);
                reposHandled.Add(xlink.RepSpec);
            }

            return result;
        }

        /// <summary>
        /// Guards every read and write of mLocksStatusByItemByRepCache.
        /// </summary>
        readonly object mSyncLock = new object();
        readonly Dictionary<RepositorySpec,
            Dictionary<long, LockStatus>> mLocksStatusByItemByRepCache =
                new Dictionary<RepositorySpec, Dictionary<long, LockStatus>>();
    }

    /// <summary>
    /// Collects the lock states reported for one item as combinable flags, so IsLocked and
    /// IsRetained can both be true.
    /// </summary>
    public class LockStatus
    {
        public bool IsLocked { get { return IsStatusSet(Statuses.Locked); } }
        public bool IsRetained { get { return IsStatusSet(Statuses.Retained); } }

        public string LockOwnerName { get { return mLockOwnerName; } }

        internal LockStatus(Statuses status)
        {
            mStatus = status;
        }

        internal void AddLockInfo(LockInfo.LockStatus lockStatus, string lockOwnerName)
        {
            // A Locked status sets the Locked bit, and any other status sets Retained. For
            // example, None (0) plus Locked gives 1, and then plus Retained gives 3, so both
            // properties report true.
            mStatus |=  lockStatus == global::Codice.CM.Common.LockInfo.LockStatus.Locked ?
                Statuses.Locked : Statuses.Retained;

            mLockOwnerName = lockOwnerName;
        }

        bool IsStatusSet(Statuses status)
        {
            // True only when every bit of the given flag is set. With the single-bit values used
            // here, that means the bit is on.
            return (mStatus & status) == status;
        }

        /// <summary>
        /// The values are distinct powers of two, so they can be ORed together without overlap.
        /// </summary>
        [Flags]
        internal enum Statuses
        {
            None = 0,
            Locked = 1,
            Retained = 2
        }

        Statuses mStatus;
        string mLockOwnerName;
    }
}
