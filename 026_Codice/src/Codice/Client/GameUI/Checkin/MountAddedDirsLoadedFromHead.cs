/*
 * Records the head tree node loaded for each locally added directory and uses that record in two
 * ways. It serves as the id translator for HeadNodeCachedFinder, and it seeds a result finder with
 * those directories' head revision and fs protection.
 */
using System.Collections.Generic;

using Codice.Client.Common.GameUI.Checkin;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin
{
    public class MountAddedDirsLoadedFromHead :
        HeadNodeCachedFinder.IReusedLocalAddedItemIdTranslator
    {
        internal bool IsEmpty { get { return mLoadedHeadDirByAddedItemId.Count == 0; } }

        internal void AddLoadedDirectoryFromHead(
            object addedItemId, TreeNode headNode)
        {
            // Dictionary.Add throws if the same added id is registered twice.
            mLoadedHeadDirByAddedItemId.Add(addedItemId, headNode);
        }

        /// <summary>
        /// Only fills gaps: a revision or fs protection already present for an item is kept. Keys
        /// are unboxed to long, so an added id stored as any other type throws InvalidCastException
        /// here.
        /// </summary>
        internal void UpdateResultFinderWithReusedItems(IResultFinder resultFinder)
        {
            foreach (KeyValuePair<object, TreeNode> pair in mLoadedHeadDirByAddedItemId)
            {
                long now = (long)pair.Key;

                if (!resultFinder.ContainsRevisionForItem(now))
                    resultFinder.UpdateResultRevision(now, pair.Value.RevInfo);

                if (resultFinder.ContainsFsProtectionForItem(now))
                    continue;

                resultFinder.UpdateResultFsProtection(
                    now, pair.Value.ItemFSProtection);
            }
        }

        /// <summary>
        /// Returns the head node's item id, so lookups by the added id resolve to the head item.
        /// </summary>
        bool HeadNodeCachedFinder.IReusedLocalAddedItemIdTranslator.TryGetReusedHeadItemId(
            object localAddedId, out object headItemId)
        {
            TreeNode headNode; 
            if (mLoadedHeadDirByAddedItemId.TryGetValue(localAddedId, out headNode)) 
            {
                headItemId = headNode.ItemId;
                return true;
            }

            headItemId = null;
            return false;
        }

        Dictionary<object, TreeNode> mLoadedHeadDirByAddedItemId =
            new Dictionary<object, TreeNode>();
    }
}
