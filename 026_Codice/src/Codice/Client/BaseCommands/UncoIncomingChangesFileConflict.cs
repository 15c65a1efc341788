/*
 * Two helpers connect undo-checkout to the workspace's stored incoming-change file conflicts. The
 * first finds, for a given mount and item, the source revision recorded in a conflict; it loads
 * the stored conflicts on its first lookup and reuses that list afterwards. The second removes one
 * stored conflict by mount and item id, with each instance serializing its calls through its own
 * lock.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.Merge;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.WorkspaceServer.DataStore.IncomingChanges;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Download;
using Codice.Client.Commands.Mount;

namespace Codice.Client.BaseCommands
{
    internal class UncoIncomingChangesFileConflict : UndoCheckoutCmdImpl.IIncomingChangesFileConflict
    {
        internal UncoIncomingChangesFileConflict(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        bool UndoCheckoutCmdImpl.IIncomingChangesFileConflict.
            TryGetHeadRevisionForItem(MountPointId mountId, long itemId, out RevisionInfo revInfo)
        {
            // The conflicts are loaded once per instance, so conflicts stored after that load are
            // not seen by later lookups on this instance.
            if (mConflictsPerMount == null)
            {
                mConflictsPerMount = StoreIncomingChanges.FileConflicts.Load(
                    mWkInfo,
                    new StoreIncomingChanges.FileConflicts.RetrieveRevisionInfos(),
                    CmConnection.Get().GetWorkspaceTreeHandler());
            }

            revInfo = FindRevisionForItem(mountId, itemId, mConflictsPerMount);

            return revInfo != null;
        }

        /// <summary>
        /// Returns the first conflict in the matching mount whose source diff has a revision for
        /// the item. Conflicts without a source diff or a revision are skipped, and null means none
        /// matched.
        /// </summary>
        static RevisionInfo FindRevisionForItem(
            MountPointId mountId,
            long itemId,
            List<FileConflictsPerMount> conflictsPerMount)
        {
            if (conflictsPerMount.Count == 0)
                return null;

            foreach (FileConflictsPerMount fileConflictsPerMount in conflictsPerMount)
            {
                if (!fileConflictsPerMount.MountId.Equals(mountId))
                    continue;

                foreach (FileConflict fileConflict in fileConflictsPerMount.FileConflicts)
                {
                    if (fileConflict.SrcDiff == null)
                        continue;

                    if (fileConflict.SrcDiff.RevInfo == null)
                        continue;

                    if (fileConflict.SrcDiff.RevInfo.ItemId != itemId)
                        continue;

                    return fileConflict.SrcDiff.RevInfo;
                }
            }

            return null;
        }

        List<FileConflictsPerMount> mConflictsPerMount;

        WorkspaceInfo mWkInfo;
    }

    internal class AfterUncoUncoIncomingChangesFileConflict : IAfterUndoIncomingChangesFileConflict
    {
        void IAfterUndoIncomingChangesFileConflict.RemoveFileConflict(
            WorkspaceInfo wkInfo,
            MountPointId mountId,
            long itemId)
        {
            // The lock belongs to the instance, so it orders only removals made through the same
            // object.
            lock (mLock)
            {
                StoreIncomingChanges.FileConflicts.RemoveFileConflict(wkInfo, mountId, itemId);
            }
        }

        private readonly object mLock = new object();
    }
}
