/*
 * Indexes pending add and move differences so that dependency code can find them by parent item id
 * and file name, or find adds by item id. Each move is filed twice, under its source parent and
 * under its destination parent. A lookup fetches the list for a parent, treating a missing or
 * empty list as none, then returns the first entry whose last path segment matches under the
 * file-system name comparer.
 */
using System.Collections.Generic;

using Codice.CM.Common.Tree;

namespace Codice.CM.Common.Merge.Dependencies
{
    internal class OperationsCache
    {
        internal OperationsCache(
            List<DiffChanged> addsToApply,
            List<DiffMoved> movesToApply)
        {
            mMovesBySrcParentId =
                new Dictionary<long, List<DiffMoved>>();
            mMovesByDstParentId =
                new Dictionary<long, List<DiffMoved>>();
            mAddsByParentId =
                new Dictionary<long, List<DiffChanged>>();
            mAddsByItemId =
                new Dictionary<object, DiffChanged>();

            foreach (DiffMoved move in movesToApply)
            {
                AddMove(move);
            }

            foreach (DiffChanged diff in addsToApply)
            {
                AddDifference(diff.ParentItemId, diff, mAddsByParentId);
                // Dictionary.Add throws if two adds share an item id, so every add passed in must
                // have a distinct ItemId.
                mAddsByItemId.Add(diff.ItemId, diff);
            }
        }

        internal void AddMove(DiffMoved moved)
        {
            AddDifference(moved.SrcParentItemId, moved, mMovesBySrcParentId);
            AddDifference(moved.DstParentItemId, moved, mMovesByDstParentId);
        }

        /// <summary>
        /// Replaces mv under its source parent with both temporaries, and under its destination
        /// parent with tmpDstMv only. The temporaries are filed under mv's parent ids, whatever
        /// their own ids are. mv must already be cached: for an unknown parent GetDifferenceList
        /// returns null, and Remove would then throw.
        /// </summary>
        internal void UpdateMoveWithTmps(
            DiffMoved mv, DiffMoved tmpSrcMv, DiffMoved tmpDstMv)
        {
            List<DiffMoved> srcDiffs = GetDifferenceList<DiffMoved>(
                mv.SrcParentItemId, mMovesBySrcParentId);

            srcDiffs.Remove(mv);
            srcDiffs.Add(tmpSrcMv);
            srcDiffs.Add(tmpDstMv);

            List<DiffMoved> dstDiffs = GetDifferenceList<DiffMoved>(
                mv.DstParentItemId, mMovesByDstParentId);

            dstDiffs.Remove(mv);
            dstDiffs.Add(tmpDstMv);
        }

        /// <summary>
        /// Compares against each move's SrcPath rather than Path, which the shared name search
        /// uses.
        /// </summary>
        internal DiffMoved GetMoveBySource(long srcParentItemId, string srcPath)
        {
            List<DiffMoved> diffs = GetDifferenceList<DiffMoved>(
                srcParentItemId, mMovesBySrcParentId);

            if (diffs == null)
                return null;

            string name = MergePathOperations.GetName(srcPath);

            FSComparer comparer = FSComparer.Get();
            foreach (DiffMoved diff in diffs)
            {
                if (comparer.IsSameName(
                    MergePathOperations.GetName(diff.SrcPath), name))
                    return diff;
            }

            return null;
        }

        internal DiffMoved GetMoveByDestination(
            long dstParentItemId, string dstPath)
        {
            List<DiffMoved> diffs = GetDifferenceList<DiffMoved>(
                dstParentItemId, mMovesByDstParentId);

            return GetDifferenceByName<DiffMoved>(dstPath, diffs);
        }

        internal Difference GetAdded(long parentItemId, string path)
        {
            List<DiffChanged> diffs = GetDifferenceList<DiffChanged>(
                parentItemId, mAddsByParentId);

            return GetDifferenceByName<DiffChanged>(path, diffs);
        }

        internal Difference GetAdded(object itemId)
        {
            DiffChanged diff;
            if (mAddsByItemId.TryGetValue(itemId, out diff))
                return diff;

            return null;
        }

        /// <summary>
        /// Returns null both for a parent never seen and for one with an empty list, so callers
        /// only need a null check.
        /// </summary>
        List<T> GetDifferenceList<T>(
            long parentItemId, Dictionary<long, List<T>> diffsByParent)
            where T : Difference
        {
            List<T> diffs;
            if (!diffsByParent.TryGetValue(parentItemId, out diffs))
                return null;

            if (diffs.Count == 0)
                return null;

            return diffs;
        }

        /// <summary>
        /// Only the last path segment is compared, so two entries under one parent whose names the
        /// comparer deems equal resolve to the one inserted first.
        /// </summary>
        T GetDifferenceByName<T>(string path, List<T> diffs)
            where T : Difference
        {
            if (diffs == null)
                return default(T);

            string name = MergePathOperations.GetName(path);

            FSComparer comparer = FSComparer.Get();
            foreach (T diff in diffs)
                if (comparer.IsSameName(name, MergePathOperations.GetName(diff.Path)))
                    return diff;

            return default(T);
        }

        /// <summary>
        /// Creates the parent's list on first use; adding the same diff twice stores it twice.
        /// </summary>
        void AddDifference<T>(
            long parentItemId, T diff,
            Dictionary<long, List<T>> diffsByParent)
        {
            List<T> diffs;
            if (!diffsByParent.TryGetValue(parentItemId, out diffs))
            {
                diffs = new List<T>();
                diffsByParent.Add(parentItemId, diffs);
            }

            diffs.Add(diff);
        }

        Dictionary<long, List<DiffMoved>> mMovesBySrcParentId;
        Dictionary<long, List<DiffMoved>> mMovesByDstParentId;
        Dictionary<long, List<DiffChanged>> mAddsByParentId;

        Dictionary<object, DiffChanged> mAddsByItemId;
    }
}
