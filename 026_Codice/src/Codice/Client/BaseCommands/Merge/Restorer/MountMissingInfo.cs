/*
 * Holds per-mount restore state: the items missing from the workspace, keyed by item id, and the
 * ids already loaded. The finder fills the missing map through AddMissingItemInfo, and the loader
 * reads it with TryGetMissingItem and IsItemLoaded and records its progress with AddLoadedItem.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands.Merge.Restorer
{
    public class MountMissingInfo
    {
        public MountPointWithPath Mount { get { return mMount; } }
        public RepositorySpec RepSpec { get { return mMount.RepSpec; } }
        public RevisionInfo RootRevision { get { return mRootRev; } }
        public bool IsEmpty { get { return mMissingItems.Count == 0; } }

        internal MountMissingInfo(
            MountPointWithPath mount, RevisionInfo rootRev)
        {
            mMount = mount;
            mRootRev = rootRev;
        }

        public bool IsItemLoaded(object itemId)
        {
            return mLoadedItems.ContainsKey(itemId);
        }

        public bool IsItemMissing(object itemId)
        {
            return mMissingItems.ContainsKey(itemId);
        }

        public bool TryGetMissingItem(
            object itemId, out MissingItemInfo missingItem)
        {
            return mMissingItems.TryGetValue(itemId, out missingItem);
        }

        public void AddMissingItemInfo(MissingItemInfo missingItem)
        {
            // Adding a duplicate item id is ignored, so the first info added for that id is the
            // one kept.
            if (mMissingItems.ContainsKey(missingItem.Node.ItemId))
                return;

            mMissingItems.Add(missingItem.Node.ItemId, missingItem);
        }

        internal void AddLoadedItem(object itemId)
        {
            // Dictionary.Add throws on a duplicate, so callers check IsItemLoaded before adding.
            mLoadedItems.Add(itemId, null);
        }

        internal IItemHandler GetItemHandler()
        {
            // Created on first use from the mount's repository server and reused afterwards.
            if (mItemHandler == null)
                mItemHandler = CmConnection.Get().GetItemHandler(mMount.RepSpec.Server);

            return mItemHandler;
        }

        RevisionInfo mRootRev;
        readonly MountPointWithPath mMount;
        IItemHandler mItemHandler;

        Dictionary<object, MissingItemInfo> mMissingItems =
            new Dictionary<object, MissingItemInfo>();
        /// <summary>
        /// Used as a set: only the keys matter and every value is null.
        /// </summary>
        Dictionary<object, object> mLoadedItems =
            new Dictionary<object, object>();
    }
}
