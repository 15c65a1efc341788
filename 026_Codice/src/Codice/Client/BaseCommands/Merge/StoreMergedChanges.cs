/*
 * Buffers the items touched while a merge is applied and writes them as a batch against the
 * current mount and merge link. Callers first set the link with SetCurrentMergeLink, record
 * changes through the *Item methods, then call CommitMergeChanges. The buffer is cleared on every
 * commit, so changes recorded while no mount or link is set are dropped rather than stored.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

using GluonCommon = Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    public class StoreMergedChanges
    {
        public StoreMergedChanges(
            WorkspaceInfo wkInfo,
            IWriteMergeChanges dataStore)
        {
            mWkInfo = wkInfo;
            mDataStore = dataStore;
        }

        internal MountPointWithPath CurrentMount { get { return mCurrentMount; } }
        internal PendingMergeLink CurrentMerge { get { return mCurrentMerge; } }

        /// <summary>
        /// Sets the target for the next commit; it stays in effect across commits until set again.
        /// </summary>
        public void SetCurrentMergeLink(
            MountPointWithPath mount, PendingMergeLink mergeLink)
        {
            mCurrentMount = mount;
            mCurrentMerge = mergeLink;
        }

        /// <summary>
        /// Writes only when both mount and merge link are set, but clears the buffer in either
        /// case, so each commit starts a fresh batch.
        /// </summary>
        public void CommitMergeChanges()
        {
            if (mCurrentMount != null &&
                mCurrentMerge != null)
            {
                mDataStore.AddChanges(
                    mWkInfo,
                    mCurrentMount.Id,
                    mCurrentMerge,
                    mMergeChanges);
            }

            mMergeChanges.Clear();
        }

        public void ReplacedItem(object item, long revisionId)
        {
            mMergeChanges.Add(new MergeChange(
                item, revisionId, MergeChangeType.Replaced));
        }

        public void MergedItem(object item, long revisionId)
        {
            mMergeChanges.Add(new MergeChange(
                item, revisionId, MergeChangeType.Merged));
        }

        public void MovedItem(object item, long revisionId)
        {
            mMergeChanges.Add(new MergeChange(
                item, revisionId, MergeChangeType.Moved));
        }

        public void DeletedItem(object item, long revisionId)
        {
            mMergeChanges.Add(new MergeChange(
                item, revisionId, MergeChangeType.Deleted));
        }

        /// <summary>
        /// Added items are recorded by GUID alone, with no revision id.
        /// </summary>
        public void AddedItem(Guid guid)
        {
            mMergeChanges.Add(new MergeChange(
                guid, MergeChangeType.Added));
        }

        /// <summary>
        /// Each xlink is recorded as a replacement of its GUID with a revision id of -1; a null
        /// list records nothing.
        /// </summary>
        internal void ModifiedXlinks(IList<ClientXlink> clientXlinks)
        {
            if (clientXlinks == null)
                return;

            foreach (ClientXlink item in clientXlinks)
            {
                ReplacedItem(item.GUID, -1);
            }
        }

        /// <summary>
        /// Records every node with its item id and revision id under the same change type; a null
        /// list records nothing.
        /// </summary>
        internal void ModifiedItems(
            IList<WorkspaceTreeNode> wkNodes,
            MergeChangeType type)
        {
            if (wkNodes == null)
                return;

            foreach (WorkspaceTreeNode wkNode in wkNodes)
            {
                mMergeChanges.Add(
                    new MergeChange(
                        wkNode.RevInfo.ItemId,
                        wkNode.RevInfo.Id,
                        type));
            }
        }

        WorkspaceInfo mWkInfo;
        IWriteMergeChanges mDataStore;
        MountPointWithPath mCurrentMount;
        PendingMergeLink mCurrentMerge;

        List<Codice.CM.Common.MergeChange> mMergeChanges =
            new List<Codice.CM.Common.MergeChange>();
    }
}
