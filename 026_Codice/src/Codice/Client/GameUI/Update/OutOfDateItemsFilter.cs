/*
 * Prunes the moves and deletes of an update for one mount, using the local workspace tree cache.
 * FilterMoves keeps, as its result, the moves whose destination parent already exists locally or
 * arrives with this update's adds. It puts the rest into the filteredMoves out list.
 * FilterDeletesForFilteredMoves takes those set-aside moves and removes from the deletes every
 * item that is an ancestor, in the local tree, of a set-aside move's source parent. FilterMoves
 * must run first, because its out list is the second method's input.
 */
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.CM.Common.Merge;
using Codice.Client.Common.GameUI;

namespace Codice.Client.GameUI.Update
{
    internal static class OutOfDateItemsFilter
    {
        internal static List<DiffMoved> FilterMoves(
            MountPointId mountId,
            LazyConfigurationTreeNodeCache localTreeCache,
            List<DiffMoved> moves,
            List<DiffChanged> adds,
            out List<DiffMoved> filteredMoves)
        {
            filteredMoves = new List<DiffMoved>();

            // With no moves, the same list instance is returned and the out list stays empty.
            if (moves.Count == 0)
                return moves;

            List<DiffMoved> repeatedMoves = new List<DiffMoved>();
            HashSet<object> addsCache = null;

            foreach (DiffMoved move in moves)
            {
                // The parent is looked up by the destination parent's item id in the local tree of
                // this mount.
                ConfigurationTreeNode localParent = localTreeCache.Cache.
                    GetConfigurationNode(mountId, move.DstParentItemId);

                if (localParent != null)
                {
                    repeatedMoves.Add(move);
                    continue;
                }

                // Without adds the parent cannot arrive with the update, so the id set is not
                // built.
                if (adds.Count == 0)
                {
                    filteredMoves.Add(move);
                    continue;
                }

                // The id set is built lazily, at most once, and only when some move reaches this
                // point.
                if  (addsCache == null)
                    addsCache = BuildDiffsCache(adds);

                // Example: destination parent id 7 is not local. If the adds contain id 7, the
                // move is returned; otherwise it goes to filteredMoves.
                if (!addsCache.Contains(move.DstParentItemId))
                {
                    filteredMoves.Add(move);
                    continue;
                }

                repeatedMoves.Add(move);
            }

            return repeatedMoves;
        }

        /// <summary>
        /// Returns the same deletes list when there is nothing to remove, and otherwise a filtered
        /// copy. The input list is never modified.
        /// </summary>
        internal static List<DiffChanged> FilterDeletesForFilteredMoves(
            MountPointId mountId,
            LazyConfigurationTreeNodeCache localTreeCache,
            List<DiffMoved> filteredMoves,
            List<DiffChanged> deletes)
        {
            if (deletes.Count == 0 || filteredMoves.Count == 0)
                return deletes;

            HashSet<object> deletesCache = BuildDiffsCache(deletes);
            HashSet<object> repeatedIds = new HashSet<object>();

            foreach (DiffMoved move in filteredMoves)
            {
                // Stops early once every delete id has already been matched.
                if (repeatedIds.Count == deletes.Count)
                    break;

                // Walks upward from the source parent while the node exists, has revision info and
                // belongs to the same mount. The walk ends at a missing node or at a mount
                // boundary.
                for (ConfigurationTreeNode parent = localTreeCache.Cache.GetConfigurationNode(mountId, move.SrcParentItemId);
                     IsValidParent(parent, mountId);
                     parent = localTreeCache.Cache.GetParent(parent))
                {
                    // The lookup and the stored id both use RevInfo.ItemId, which the removal
                    // below matches against.
                    if (deletesCache.Contains(parent.RevInfo.ItemId))
                        repeatedIds.Add(parent.RevInfo.ItemId);
                }
            }

            if (repeatedIds.Count == 0)
                return deletes;

            List<DiffChanged> filteredDeletes =
                new List<DiffChanged>(deletes);

            // Goes backwards so that RemoveAt keeps the remaining indices valid.
            for (int i = filteredDeletes.Count - 1; i >= 0; i--)
            {
                if (!repeatedIds.Contains(filteredDeletes[i].ItemId))
                    continue;

                filteredDeletes.RemoveAt(i);
            }

            return filteredDeletes;
        }

        static bool IsValidParent(ConfigurationTreeNode localParent, MountPointId mountId)
        {
            return localParent != null &&
                localParent.RevInfo != null &&
                localParent.Mount.Id == mountId;
        }

        /// <summary>
        /// Equal item ids collapse into one entry in the set.
        /// </summary>
        static HashSet<object> BuildDiffsCache(List<DiffChanged> diffs)
        {
            HashSet<object> result = new HashSet<object>();

            foreach (DiffChanged diff in diffs)
                result.Add(diff.ItemId);

            return result;
        }
    }
}
