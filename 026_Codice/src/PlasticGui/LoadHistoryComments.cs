/*
 * Fills in the Comment of moved and removed realization infos with the comment of the changeset
 * each one belongs to. The infos are grouped by changeset id: the destination directory revision's
 * changeset for moves, and the directory revision's changeset for removals. All those changesets
 * are fetched in one server call, and each changeset's comment is copied onto every info in its
 * group. A server that rejects the batch call as not supported is queried one changeset at a time
 * instead.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui
{
    internal static class LoadHistoryComments
    {
        internal static void ForMovedAndRemovedRealizationInfo(
            RepositoryInfo repInfo,
            IList movedRealizationInfo,
            IList removedRealizationInfo)
        {
            // Keyed by changeset id with a list per key, because several infos can come from one
            // changeset; moved and removed infos with the same id share one list.
            Dictionary<long, 
                List<RepObjectInfo>> indexedRepObjectInfos =
                    new Dictionary<long, 
                        List<RepObjectInfo>>();

            IndexMovedRealizationInfos(indexedRepObjectInfos, movedRealizationInfo);
            IndexRemovedMovedRealizationInfos(
                indexedRepObjectInfos,
                removedRealizationInfo);

            // With both input lists empty, no server call is made.
            if (indexedRepObjectInfos.Count == 0)
                return;

            IList<ChangesetInfo> changesetInfos = GetChangesetInfos(
                repInfo,
                indexedRepObjectInfos.Keys);

            List<RepObjectInfo> repObjectInfosForChangeset;
            foreach (ChangesetInfo changesetInfo in changesetInfos)
            {
                // A returned changeset that has no entry in the index is skipped rather than
                // failing.
                if (!indexedRepObjectInfos.TryGetValue(
                    changesetInfo.ChangesetId, 
                    out repObjectInfosForChangeset))
                    continue;

                foreach (RepObjectInfo repObjInfo in repObjectInfosForChangeset)
                {
                    repObjInfo.Comment = changesetInfo.Comment;
                }
            }
        }

        static IList<ChangesetInfo> GetChangesetInfos(
            RepositoryInfo repInfo,
            IEnumerable<long> changesetIds)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
                repInfo.Server);

            try
            {
                return itemHandler.GetChangesetsInfo(
                    repInfo.Id,
                    new List<long>(changesetIds));
            }
            catch (System.Exception ex)
            {
                // Only the not-supported error triggers the per-changeset fallback; any other
                // exception is rethrown with its original stack by the bare throw.
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    return GetChangesetInfosForOldServers(
                        repInfo, 
                        changesetIds, 
                        itemHandler);
                }

                throw;
            }
        }

        static IList<ChangesetInfo> GetChangesetInfosForOldServers(
            RepositoryInfo repInfo,
            IEnumerable<long> changesetIds,
            IItemHandler itemHandler)
        {
            List<ChangesetInfo> result = new List<ChangesetInfo>();

            // Makes one server call per id, in the dictionary's key order, so cost grows with the
            // number of distinct changesets.
            foreach (long changesetId in changesetIds)
                result.Add(
                    itemHandler.GetChangesetInfo(
                        repInfo.Id,
                        changesetId));

            return result;
        }

        static void IndexMovedRealizationInfos(
            Dictionary<long, 
                List<RepObjectInfo>> indexedRepObjectInfos,
            IList movedRealizationInfos)
        {
            // The typed foreach casts each element of the non-generic IList, so an element of
            // another type throws InvalidCastException.
            foreach (MoveRealizationInfo movedInfo in movedRealizationInfos)
            {
                List<RepObjectInfo> repObjectInfos;

                long changesetId = movedInfo.DstDirRev.Changeset;
                if (!indexedRepObjectInfos.TryGetValue(
                    changesetId, 
                    out repObjectInfos))
                {
                    repObjectInfos = new List<RepObjectInfo>();
                    indexedRepObjectInfos[changesetId] = repObjectInfos;
                }

                repObjectInfos.Add(movedInfo);
            }
        }

        static void IndexRemovedMovedRealizationInfos(
            Dictionary<long,
                List<RepObjectInfo>> indexedRepObjectInfos,
            IList removedRealizationInfos)
        {
            // Grouped into the same dictionary as the moved infos, keyed by the directory
            // revision's changeset.
            foreach (RemovedRealizationInfo rrinfo in removedRealizationInfos)
            {
                List<RepObjectInfo> repObjectInfos;

                long changesetId = rrinfo.DirRev.Changeset;
                if (!indexedRepObjectInfos.TryGetValue(
                    changesetId,
                    out repObjectInfos))
                {
                    repObjectInfos = new List<RepObjectInfo>();
                    indexedRepObjectInfos[changesetId] = repObjectInfos;
                }

                repObjectInfos.Add(rrinfo);
            }
        }
    }
}
