using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Differences
{
    /// <summary>
    /// Turns a pending change of the workspace into a viewer entry, as the client diff adapter
    /// does for server differences. The right side of an added, changed or moved item is the
    /// file on disk (local data at the change's path); the left side is the revision the
    /// workspace loaded. An added item has only the right side, a deleted one only the left. A
    /// moved item that also changed comes with that change (changedForMoved): the entry then
    /// diffs the loaded revision against the file at its new path. A local file whose hash is
    /// the loaded revision's is shown as equal to it, any other one as different.
    /// </summary>
    public class DiffViewEntryChangeInfoAdapter
    {
        public DiffViewEntryChangeInfoAdapter(BranchResolver brResolver)
        {
            mBuilder = new DiffViewEntryBuilder(brResolver);
        }

        public DiffViewEntry Adapt(ChangeInfo changeInfo, ChangeInfo changedForMoved)
        {
            MountPoint mount = changeInfo.Mount == null ? null : changeInfo.Mount.Mount;

            if (ChangeInfoType.IsAdded(changeInfo))
            {
                return mBuilder.CreateAddedReviewEntry(
                    mount, changeInfo.RevInfo, changeInfo.Path, changeInfo.DataType, true);
            }

            if (ChangeInfoType.IsDeleted(changeInfo))
            {
                return mBuilder.CreateDeletedReviewEntry(
                    mount, changeInfo.RevInfo, changeInfo.Path, changeInfo.DataType);
            }

            if (ChangeInfoType.IsMoved(changeInfo))
            {
                if (changedForMoved == null)
                {
                    return mBuilder.CreateMovedReviewEntry(
                        mount, changeInfo.RevInfo, changeInfo.Path, changeInfo.OldPath,
                        changeInfo.DataType);
                }

                MovedCodeReviewEntry moved = mBuilder.CreateMovedWithBaseRevReviewEntry(
                    mount, changedForMoved.RevInfo, changeInfo.RevInfo,
                    changeInfo.Path, changeInfo.OldPath, changeInfo.DataType);

                moved.Right.bLocalData = true;
                SetTypeFromLocalContent(moved, changedForMoved);
                return moved;
            }

            // A checked-out revision has no id of its own yet: its base is the revision it came from.
            RevisionInfo baseRevInfo = RevisionInfoCloner.CloneRevision(changeInfo.RevInfo);
            if (baseRevInfo != null && baseRevInfo.Id <= 0)
                baseRevInfo.Id = baseRevInfo.ParentId;

            DiffViewEntry changed = mBuilder.CreateChangedReviewEntry(
                mount, changeInfo.RevInfo, baseRevInfo, changeInfo.Path,
                changeInfo.DataType, true);

            SetTypeFromLocalContent(changed, changeInfo);
            return changed;
        }

        static void SetTypeFromLocalContent(DiffViewEntry entry, ChangeInfo localChange)
        {
            if (entry.Type == EnumCodeReviewEntryType.Different)
                return;

            if (localChange.RevInfo != null && File.Exists(localChange.Path) &&
                localChange.GetLocalHash() == localChange.RevInfo.Hash)
                return;

            entry.Type = EnumCodeReviewEntryType.Different;
        }

        readonly DiffViewEntryBuilder mBuilder;
    }
}
