/*
 * Turns directory merge conflicts into localized text for display: a title, an explanation, a
 * description of what each side did, and the resolution choices offered for each conflict kind.
 * GetConflictType classifies a conflict by its runtime type and, for paired kinds, by a direction
 * flag on the conflict. GetConflictName and GetDirectoryConflictUserInfo both switch on that
 * private classification, and every per-kind builder calls GetConflictName for its title. Paths
 * are expanded through the mount point and then passed through AdjustVirtualPath, which rewrites
 * merge virtual paths into real paths tagged with a changeset. The action builders return arrays
 * whose order is the order the choices are listed, and the cherry-pick flag changes text only for
 * change/delete conflicts.
 */
using Codice.CM.Common.Merge;

using Codice.Client.Commands.Merge;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Commands.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    /// <summary>
    /// Has only static methods and a private enum and no fields, so each call depends only on its
    /// arguments and on the localization lookups it makes.
    /// </summary>
    public class DirectoryConflictMessages
    {
        /// <summary>
        /// Returns the localized title for the conflict's kind, or null when GetConflictType yields
        /// None. Only ChangeDelete reads bIsCherrypickMerge and picks a separate cherry-pick title
        /// from it; DeleteChange and every other kind ignore the flag. Both xlink kinds get titles
        /// here, even though GetDirectoryConflictUserInfo does not route them.
        /// </summary>
        public static string GetConflictName(DirectoryConflict conflict, bool bIsCherrypickMerge)
        {
            switch(GetConflictType(conflict))
            {
                case ConflictType.CycleMove:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CycleMove);
                case ConflictType.DivergentMove:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DivergentMove);
                case ConflictType.EvilTwin:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.EvilTwin);
                case ConflictType.MovedEvilTwin:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MovedEvilTwin);
                case ConflictType.AddedMoved:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.AddAndMove);
                case ConflictType.MovedAdded:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MoveAndAdd);
                case ConflictType.ChangeDelete:
                    // Only the change/delete direction has a cherry-pick specific title; the
                    // reverse DeleteChange case below keeps one title in both modes.
                    if (bIsCherrypickMerge)
                        return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CherrypickChangeDeleteConflictName);
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeDelete);
                case ConflictType.DeleteChange:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DeleteAndChange);
                case ConflictType.MoveDelete:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.MoveAndDelete);
                case ConflictType.DeleteMove:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.DeleteAndMove);
                case ConflictType.LoadedTwice:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.LoadedTwice);
                case ConflictType.ReadonlyXlink:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.XlinkConflict);
                case ConflictType.WritableXlink:
                        return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.XlinkWritableConflict);
            }

            // Reached for ConflictType.None, which is any conflict whose runtime type matches none
            // of the tests in GetConflictType.
            return null;
        }

        /// <summary>
        /// Builds the full user-facing description by dispatching on the same classification that
        /// GetConflictName uses. ReadonlyXlink and WritableXlink have no case here, so such
        /// conflicts return null from this method. Their builders, GetReadonlyXlinkConflictUserInfo
        /// and GetWritableXlinkConflictUserInfo, take no mount and are called directly instead.
        /// </summary>
        public static DirectoryConflictUserInfo GetDirectoryConflictUserInfo(
            DirectoryConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            switch(GetConflictType(conflict))
            {
                case ConflictType.CycleMove:
                    // Each as cast matches the is test that GetConflictType just passed, so every
                    // builder receives a non-null conflict of the class it expects.
                    return GetCycleMoveConflictUserInfo(conflict as CycleMoveConflict, mount, bIsCherrypickMerge);
                case ConflictType.DivergentMove:
                    return GetDivergentMoveConflictUserInfo(conflict as DivergentMoveConflict, mount, bIsCherrypickMerge);
                case ConflictType.EvilTwin:
                    return GetEvilTwinConflictUserInfo(conflict as EvilTwinConflict, mount, bIsCherrypickMerge);
                case ConflictType.MovedEvilTwin:
                    // MovedEvilTwin and EvilTwin share the EvilTwinConflict class. The
                    // IsMovedEvilTwin flag, read in GetConflictType, picks the builder that also
                    // shows where each side moved from.
                    return GetMovedEvilTwinConflictUserInfo(conflict as EvilTwinConflict, mount, bIsCherrypickMerge);
                case ConflictType.AddedMoved:
                    // AddMoveConflict serves both directions. IsAddMove decides whether the add is
                    // on the source side (this case) or the move is (the next case), and the two
                    // builders read Src and Dst as different diff classes.
                    return GetAddMoveConflictUserInfo(conflict as AddMoveConflict, mount, bIsCherrypickMerge);
                case ConflictType.MovedAdded:
                    return GetMoveAddConflictUserInfo(conflict as AddMoveConflict, mount, bIsCherrypickMerge);
                case ConflictType.ChangeDelete:
                    // ChangeDeleteConflict also covers both directions through IsChangeDelete.
                    // Only this direction passes the cherry-pick flag on to a builder that changes
                    // its text.
                    return GetChangeDeleteConflictUserInfo(conflict as ChangeDeleteConflict, mount, bIsCherrypickMerge);
                case ConflictType.DeleteChange:
                    return GetDeleteChangeConflictUserInfo(conflict as ChangeDeleteConflict, mount, bIsCherrypickMerge);
                case ConflictType.MoveDelete:
                    // MoveDeleteConflict is split by IsMoveDelete in the same way. The move is on
                    // the source side here and on the destination side in the next case.
                    return GetMoveDeleteConflictUserInfo(conflict as MoveDeleteConflict, mount, bIsCherrypickMerge);
                case ConflictType.DeleteMove:
                    return GetDeleteMoveConflictUserInfo(conflict as MoveDeleteConflict, mount, bIsCherrypickMerge);
                case ConflictType.LoadedTwice:
                    return GetLoadedTwiceConflictUserInfo(conflict as LoadedTwiceConflict, mount, bIsCherrypickMerge);
            }

            // Reached for None and for both xlink kinds.
            return null;
        }

        /// <summary>
        /// The source side is an added or changed item and the destination side is a move. The
        /// source text gets one path, and the destination text gets the move's origin followed by
        /// its new location, so the localized formats take one and two placeholders respectively.
        /// </summary>
        public static DirectoryConflictUserInfo GetAddMoveConflictUserInfo(
            AddMoveConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            // Src must be a DiffChanged and Dst a DiffMoved, because their members are read right
            // after these as casts with no null check.
            DiffChanged changedDiff = conflict.Src as DiffChanged;
            DiffMoved movedDiff = conflict.Dst as DiffMoved;

            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(conflict, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.AddedMovedConflictExplanation),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.AddedMovedConflictSourceOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(changedDiff.Path), changedDiff)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.AddedMovedConflictDestinationOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(movedDiff.SrcPath), movedDiff),
                    AdjustVirtualPath(mount.GetFullCmPath(movedDiff.Path), movedDiff))
            };
        }

        /// <summary>
        /// Returns three choices in a fixed order: rename first, then keep source, then keep
        /// destination. Each choice pairs a localized text with the resolve action kind the caller
        /// will apply.
        /// </summary>
        public static DirectoryConflictAction[] GetAddMoveConflictActions(AddMoveConflict conflict)
        {
            DirectoryConflictAction renameAction = new DirectoryConflictAction();
            renameAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.AddMoveConflictAction1);
            // The ActionKind, not the text, is what identifies the chosen resolution; the text is
            // only what gets shown.
            renameAction.ActionKind = DirectoryConflictResolveActions.Rename;

            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.AddMoveConflictAction2);
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.AddMoveConflictAction3);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            // The argument order here is the order in which the choices appear in the returned
            // array.
            return ToArray(renameAction, srcAction, dstAction);            
        }

        
      /// <summary>
      /// Mirror of GetAddMoveConflictUserInfo. Here the source side is the move, giving its origin
      /// and new path (two placeholders), and the destination side is the added or changed item
      /// (one placeholder). Src must be a DiffMoved and Dst a DiffChanged.
      /// </summary>
      public static DirectoryConflictUserInfo GetMoveAddConflictUserInfo(
          AddMoveConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            DiffMoved movedDiff = conflict.Src as DiffMoved;
            DiffChanged changedDiff = conflict.Dst as DiffChanged;

            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(conflict, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MovedAddedConflictExplanation),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MovedAddedConflictSourceOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(movedDiff.SrcPath), movedDiff),
                    AdjustVirtualPath(mount.GetFullCmPath(movedDiff.Path), movedDiff)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MovedAddedConflictDestinationOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(changedDiff.Path), changedDiff))
            };
        }

        /// <summary>
        /// Uses the same rename, keep source, keep destination order as the add/move case, with its
        /// own three localized texts.
        /// </summary>
        public static DirectoryConflictAction[] GetMoveAddConflictActions(AddMoveConflict conflict)
        {
            DirectoryConflictAction renameAction = new DirectoryConflictAction();
            renameAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.MoveAddConflictAction1);
            renameAction.ActionKind = DirectoryConflictResolveActions.Rename;

            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.MoveAddConflictAction2);
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.MoveAddConflictAction3);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(renameAction, srcAction, dstAction);
        }

        /// <summary>
        /// The source text gets two arguments: the localized word Added or Modified, chosen from
        /// the source diff's status, and then the source path. Any status other than Added reads as
        /// Modified. The destination text gets only the deleted item's path. The explanation
        /// depends on the cherry-pick flag and comes from GetChangeDeleteConflictExplanation.
        /// </summary>
        public static DirectoryConflictUserInfo GetChangeDeleteConflictUserInfo(
            ChangeDeleteConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {  
            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(conflict, bIsCherrypickMerge),
                ConflictExplanation = GetChangeDeleteConflictExplanation(conflict, bIsCherrypickMerge),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ChangeDeleteConflictSourceOperation),
                    BaseCommandsLocalization.GetString((conflict.Src.Status == Difference.DiffNodeStatus.Added)
                        ? BaseCommandsLocalization.Name.Added : BaseCommandsLocalization.Name.Modified),
                    AdjustVirtualPath(mount.GetFullCmPath(conflict.Src.Path), conflict.Src)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ChangeDeleteConflictDestinationOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(conflict.Dst.Path), conflict.Dst))
            };
        }

        /// <summary>
        /// Returns two choices, keep source then keep destination. Their texts depend on whether
        /// the source item was added and on the cherry-pick flag, as decided by the two helpers
        /// called below.
        /// </summary>
        public static DirectoryConflictAction[] GetChangeDeleteConflictActions(
            ChangeDeleteConflict conflict, bool bIsCherrypickMerge)
        {
            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = GetChangeDeleteConflictSourceActionText(conflict, bIsCherrypickMerge);
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = GetChangeDeleteConflictDestinationActionText(conflict, bIsCherrypickMerge);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(srcAction, dstAction);
        }

        /// <summary>
        /// Here the change is on the destination side, so the Added or Modified word comes from
        /// Dst.Status. The word is used twice: lowercased inside the explanation sentence, and in
        /// its original case as the first argument of the destination text, ahead of the
        /// destination path. The cherry-pick flag reaches only the title, which does not vary with
        /// it for DeleteChange.
        /// </summary>
        public static DirectoryConflictUserInfo GetDeleteChangeConflictUserInfo(
            ChangeDeleteConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            DirectoryConflictUserInfo userInfo = new DirectoryConflictUserInfo();

            userInfo.ConflictTitle = GetConflictName(conflict, bIsCherrypickMerge);
            // Any destination status other than Added selects Modified, so this covers every
            // non-add change.
            string changeMessage = (conflict.Dst.Status == Difference.DiffNodeStatus.Added) ?
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Added) :
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Modified);

            // String.ToLower without arguments uses the current culture; lowercasing lets the word
            // sit mid-sentence.
            userInfo.ConflictExplanation = string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteChangeConflictExplanation),
                    changeMessage.ToLower());

            // The source side is the delete, so only its single path is shown.
            userInfo.SourceOperation = string.Format(BaseCommandsLocalization.GetString(
                         BaseCommandsLocalization.Name.DeleteChangeConflictSourceOperation),
                        AdjustVirtualPath(mount.GetFullCmPath(conflict.Src.Path), conflict.Src));

            // Two placeholders: the unlowered Added or Modified word first, then the destination
            // path.
            userInfo.DestinationOperation = string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteChangeConflictDestinationOperation),
                    changeMessage, AdjustVirtualPath(mount.GetFullCmPath(conflict.Dst.Path), conflict.Dst));

            return userInfo;
        }

        /// <summary>
        /// Chooses between two pairs of texts based on the source diff's status: the 11 and 12
        /// texts when Src.Status is Added, and the 21 and 22 texts for any other status. Keep
        /// source always comes before keep destination in the result.
        /// </summary>
        public static DirectoryConflictAction[] GetDeleteChangeConflictActions(ChangeDeleteConflict conflict)
        {
            string srcActionText, dstActionText;

            if (conflict.Src.Status == Difference.DiffNodeStatus.Added)
            { 
                srcActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteChangeConflictActions11);

                dstActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteChangeConflictActions12);
            } else {
                srcActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteChangeConflictActions21);

                dstActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteChangeConflictActions22);
            }

            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = srcActionText;
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = dstActionText;
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(srcAction, dstAction);
        }

        /// <summary>
        /// The source side is the move and the destination side is the delete, so Src must be a
        /// DiffMoved and Dst a DiffChanged. The source text takes the move's origin and new path,
        /// and the destination text takes the path of the deleted item.
        /// </summary>
        public static DirectoryConflictUserInfo GetMoveDeleteConflictUserInfo(
            MoveDeleteConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            DiffMoved movedDiff = conflict.Src as DiffMoved;
            DiffChanged changedDiff = conflict.Dst as DiffChanged;

            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(conflict, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MoveDeleteConflictExplanation),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MoveSourceDeleteConflictSourceOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(movedDiff.SrcPath), movedDiff),
                    AdjustVirtualPath(mount.GetFullCmPath(movedDiff.Path), movedDiff)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MoveSourceDeleteConflictDestinationOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(changedDiff.Path), changedDiff))
            };
        }

        /// <summary>
        /// Keep source then keep destination, with fixed texts. Unlike add/move and evil-twin
        /// conflicts, no rename choice is offered.
        /// </summary>
        public static DirectoryConflictAction[] GetMoveDeleteConflictActions(MoveDeleteConflict conflict)
        {
            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MoveDeleteConflictActions1);
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MoveDeleteConflictActions2);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(srcAction, dstAction);
        }

        /// <summary>
        /// Reverse of GetMoveDeleteConflictUserInfo: the delete is on the source side (one path)
        /// and the move is on the destination side (origin and new path). Src must be a DiffChanged
        /// and Dst a DiffMoved.
        /// </summary>
        public static DirectoryConflictUserInfo GetDeleteMoveConflictUserInfo(
            MoveDeleteConflict conflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            DiffChanged changedDiff = conflict.Src as DiffChanged;
            DiffMoved movedDiff = conflict.Dst as DiffMoved;

            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(conflict, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DeleteMoveConflictExplanation),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteMoveConflictSourceOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(changedDiff.Path), changedDiff)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteMoveConflictDestinationOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(movedDiff.SrcPath), movedDiff),
                    AdjustVirtualPath(mount.GetFullCmPath(movedDiff.Path), movedDiff))
            };
        }

        /// <summary>
        /// Same two-choice layout as the move/delete case, with texts for the reversed direction.
        /// </summary>
        public static DirectoryConflictAction[] GetDeleteMoveConflictActions(MoveDeleteConflict conflict)
        {
            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteMoveConflictActions1);
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DeleteMoveConflictActions2);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(srcAction, dstAction);
        }

        /// <summary>
        /// Each side's text gets only that side's own Path, run through AdjustVirtualPath. No casts
        /// are needed because only the base Difference members are read.
        /// </summary>
        public static DirectoryConflictUserInfo GetEvilTwinConflictUserInfo(
            EvilTwinConflict evilTwin, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(evilTwin, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.EvilTwinConflictExplanation),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.EvilTwinConflictSourceOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(evilTwin.Src.Path), evilTwin.Src)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.EvilTwinConflictDestinationOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(evilTwin.Dst.Path), evilTwin.Dst))
            };
        }

        /// <summary>
        /// Offers three choices with rename first, matching the add/move layout.
        /// </summary>
        public static DirectoryConflictAction[] GetEvilTwinConflictActions(EvilTwinConflict conflict)
        {
            DirectoryConflictAction renameAction = new DirectoryConflictAction();
            renameAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.EvilTwinConflictActions1);
            renameAction.ActionKind = DirectoryConflictResolveActions.Rename;

            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.EvilTwinConflictActions2);
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.EvilTwinConflictActions3);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(renameAction, srcAction, dstAction);
        }

        /// <summary>
        /// Used when IsMovedEvilTwin is set. Both sides are read as DiffMoved, and each side's text
        /// gets that side's move origin followed by its new path, so both localized formats take
        /// two placeholders.
        /// </summary>
        public static DirectoryConflictUserInfo GetMovedEvilTwinConflictUserInfo(
            EvilTwinConflict movedEvilTwin, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            // Both casts must succeed, because SrcPath is read from each result with no null
            // check.
            DiffMoved srcDiff = movedEvilTwin.Src as DiffMoved;
            DiffMoved dstDiff = movedEvilTwin.Dst as DiffMoved;

            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(movedEvilTwin, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MovedEvilTwinConflictExplanation),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MovedEvilTwinConflictSourceOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(srcDiff.SrcPath), srcDiff),
                    AdjustVirtualPath(mount.GetFullCmPath(srcDiff.Path), srcDiff)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MovedEvilTwinConflictDestinationOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(dstDiff.SrcPath), dstDiff),
                    AdjustVirtualPath(mount.GetFullCmPath(dstDiff.Path), dstDiff))
            };
        }

        public static DirectoryConflictAction[] GetMovedEvilTwinConflictActions(EvilTwinConflict conflict)
        {
            DirectoryConflictAction renameAction = new DirectoryConflictAction();
            renameAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.MovedEvilTwinConflictActions1);
            renameAction.ActionKind = DirectoryConflictResolveActions.Rename;

            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.MovedEvilTwinConflictActions2);
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.MovedEvilTwinConflictActions3);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(renameAction, srcAction, dstAction);
        }

        /// <summary>
        /// Src and Dst are already typed with a SrcPath, so no casts are made. Each side
        /// contributes its move origin and its destination, which makes four AdjustVirtualPath
        /// calls in all.
        /// </summary>
        public static DirectoryConflictUserInfo GetCycleMoveConflictUserInfo(
            CycleMoveConflict cycleConflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(cycleConflict, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CycleMoveConflictExplanation),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CycleMoveConflictSourceOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(cycleConflict.Src.SrcPath), cycleConflict.Src),
                    AdjustVirtualPath(mount.GetFullCmPath(cycleConflict.Src.Path), cycleConflict.Src)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CycleMoveConflictDestinationOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(cycleConflict.Dst.SrcPath), cycleConflict.Dst),
                    AdjustVirtualPath(mount.GetFullCmPath(cycleConflict.Dst.Path), cycleConflict.Dst))
            };
        }

        /// <summary>
        /// Two choices only, keep source then keep destination, with fixed texts.
        /// </summary>
        public static DirectoryConflictAction[] GetCycleMoveConflictActions(CycleMoveConflict conflict)
        {
            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CycleMoveConflictActions1);
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CycleMoveConflictActions2);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(srcAction, dstAction);
        }

        /// <summary>
        /// Same shape as the cycle-move builder: typed sides, each showing its origin and new path.
        /// Only the localization keys differ.
        /// </summary>
        public static DirectoryConflictUserInfo GetDivergentMoveConflictUserInfo(
            DivergentMoveConflict moveConflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(moveConflict, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DivergentMoveConflictExplanation),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DivergentMoveConflictSourceOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(moveConflict.Src.SrcPath), moveConflict.Src),
                    AdjustVirtualPath(mount.GetFullCmPath(moveConflict.Src.Path), moveConflict.Src)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DivergentMoveConflictDestinationOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(moveConflict.Dst.SrcPath), moveConflict.Dst),
                    AdjustVirtualPath(mount.GetFullCmPath(moveConflict.Dst.Path), moveConflict.Dst))
            };
        }

        /// <summary>
        /// Keep source then keep destination, with fixed texts.
        /// </summary>
        public static DirectoryConflictAction[] GetDivergentMoveConflictActions(DivergentMoveConflict conflict)
        {
            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DivergentMoveConflictActions1);
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.DivergentMoveConflictActions2);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(srcAction, dstAction);
        }

        /// <summary>
        /// Each side shows one path, its own Path, with no move origin.
        /// </summary>
        public static DirectoryConflictUserInfo GetLoadedTwiceConflictUserInfo(
            LoadedTwiceConflict twiceConflict, MountPointWithPath mount, bool bIsCherrypickMerge)
        {
            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(twiceConflict, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.LoadedTwiceConflictExplanation),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.LoadedTwiceConflictSourceOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(twiceConflict.Src.Path), twiceConflict.Src)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.LoadedTwiceConflictDestinationOperation),
                    AdjustVirtualPath(mount.GetFullCmPath(twiceConflict.Dst.Path), twiceConflict.Dst))
            };
        }

        /// <summary>
        /// Keep source then keep destination, with fixed texts.
        /// </summary>
        public static DirectoryConflictAction[] GetLoadedTwiceConflictActions(
            LoadedTwiceConflict conflict)
        {
            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.LoadedTwiceConflictActions1);
            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.LoadedTwiceConflictActions2);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(srcAction, dstAction);
        }

        /// <summary>
        /// Xlink conflicts describe each side by its xlink specification instead of a path, so no
        /// mount is needed and AdjustVirtualPath is not applied.
        /// </summary>
        public static DirectoryConflictUserInfo GetReadonlyXlinkConflictUserInfo(
            ReadonlyXlinkConflict xLinkConflict, bool bIsCherrypickMerge)
        {
            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(xLinkConflict, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.XlinkConflictExplanation),
                SourceOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.XlinkConflictSourceOperation),
                    GetClientXlinkSpec(xLinkConflict.Src.Xlink)),
                DestinationOperation = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.XlinkConflictDestinationOperation),
                    GetClientXlinkSpec(xLinkConflict.Dst.Xlink))
            };
        }

        /// <summary>
        /// Produces the text shown for one side's xlink. It depends only on the runtime type of the
        /// xlink.
        /// </summary>
        static string GetClientXlinkSpec(Codice.CM.Common.Tree.Xlink xlink)
        {
            // A ClientXlink supplies its own client spec.
            if (xlink is ClientXlink)
                return ((ClientXlink)xlink).GetClientSpec();

            // Any other xlink gets its spec from XlinkSpecGenerator.
            return XlinkSpecGenerator.GetSpec(xlink);
        }

        /// <summary>
        /// Each choice's text has the changeset GUID of that side's xlink formatted into it, so the
        /// two options name different targets.
        /// </summary>
        public static DirectoryConflictAction[] GetReadonlyXlinkConflictActions(
            ReadonlyXlinkConflict conflict)
        {
            DirectoryConflictAction srcAction = new DirectoryConflictAction();
            srcAction.ActionText = string.Format(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.XlinkConflictActions1),
                    conflict.Src.Xlink.ChangesetGuid);

            srcAction.ActionKind = DirectoryConflictResolveActions.KeepSource;

            DirectoryConflictAction dstAction = new DirectoryConflictAction();
            dstAction.ActionText = string.Format(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.XlinkConflictActions2),
                    conflict.Dst.Xlink.ChangesetGuid);
            dstAction.ActionKind = DirectoryConflictResolveActions.KeepDestination;

            return ToArray(srcAction, dstAction);
        }

        /// <summary>
        /// Provides only a title and an explanation. Both operation texts are set to null, so any
        /// caller that displays them has to handle null.
        /// </summary>
        public static DirectoryConflictUserInfo GetWritableXlinkConflictUserInfo(
            ClientWritableXlinkConflict conflict, bool bIsCherrypickMerge)
        {
            return new DirectoryConflictUserInfo()
            {
                ConflictTitle = GetConflictName(conflict, bIsCherrypickMerge),
                ConflictExplanation = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.XlinkWritableConflictExplanation),
                SourceOperation = null,
                DestinationOperation = null
            };
        }

        /// <summary>
        /// Returns an empty array rather than null, so a caller can iterate it and simply offer no
        /// choices.
        /// </summary>
        public static DirectoryConflictAction[] GetWritableXlinkConflictActions(
            ClientWritableXlinkConflict conflict)
        {
            return new DirectoryConflictAction[0];
        }

        /// <summary>
        /// Collects the actions into an ArrayList and lets ListToArray convert it to a typed array.
        /// The initial capacity only presizes the list and does not limit what it holds.
        /// </summary>
        static DirectoryConflictAction[] ToArray(
            DirectoryConflictAction action1, DirectoryConflictAction action2, DirectoryConflictAction action3)
        {
            return ListToArray(new System.Collections.ArrayList(3) { action1, action2, action3});
        }

        /// <summary>
        /// Two-action overload that goes through the same conversion; the result has exactly the
        /// two actions passed in.
        /// </summary>
        static DirectoryConflictAction[] ToArray(
            DirectoryConflictAction action1, DirectoryConflictAction action2)
        {
            return ListToArray(new System.Collections.ArrayList(3) { action1, action2 });
        }

        /// <summary>
        /// ArrayList.ToArray(Type) builds an array of the given element type, so the cast to
        /// DirectoryConflictAction[] holds when every element is a DirectoryConflictAction. The two
        /// ToArray overloads ensure that through their parameter types.
        /// </summary>
        static DirectoryConflictAction[] ListToArray(System.Collections.ArrayList list)
        {
            return (DirectoryConflictAction[])list.ToArray(typeof(DirectoryConflictAction));
        }

        /// <summary>
        /// Returns the path unchanged when there is no diff, or when MergeVirtualPath does not
        /// recognise it as a virtual path for the diff's item id. Otherwise it substitutes the real
        /// path and appends, after a single space, the localized decorator formatted with the
        /// diff's changeset. For example, a virtual path whose real path is /src/a.cs, with a
        /// RevInfo changeset of 42, becomes /src/a.cs, a space, and the decorator text with 42 in
        /// it.
        /// </summary>
        static string AdjustVirtualPath(string cmPath, Difference diff)
        {
            // Without a diff there is no item id to test against, so the path passes through as
            // given.
            if (diff == null)
                return cmPath;

            // The check is made per item id, so a path counts as virtual only relative to the item
            // it belongs to.
            if (!MergeVirtualPath.IsVirtualPath(cmPath, diff.ItemId))
                return cmPath;

            // Only reached for virtual paths, so GetRealPath is always given a path it has just
            // recognised for the same item id.
            string realPath = MergeVirtualPath.GetRealPath(cmPath, diff.ItemId);

            // The changeset string may be empty, as GetChangesetFromDiff allows, and the decorator
            // is still appended in that case.
            string revInfoMessage = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.VirtualPathDecorator),
                GetChangesetFromDiff(diff));

            // The real path always comes first, joined by exactly one space.
            return string.Format("{0} {1}", realPath, revInfoMessage);
        }

        /// <summary>
        /// Picks the changeset text in priority order. The revision info's changeset is used when
        /// RevInfo is set. Otherwise, for an xlink change, the ClientXlink's ChangesetId is used,
        /// or the GUID for any other xlink. Anything else yields an empty string.
        /// </summary>
        static string GetChangesetFromDiff(Difference diff)
        {
            if (diff.RevInfo != null)
                return diff.RevInfo.Changeset.ToString();

            // An as cast returns null for non-xlink diffs, which the next check turns into an
            // empty string.
            DiffXlinkChanged xlinkChanged = diff as DiffXlinkChanged;

            if (xlinkChanged == null)
                return string.Empty;

            ClientXlink clientXlink = xlinkChanged.Xlink as ClientXlink;

            // A non-client xlink is identified by its changeset GUID, not by a numeric id.
            if (clientXlink == null)
                return xlinkChanged.Xlink.ChangesetGuid.ToString();

            return clientXlink.ChangesetId.ToString();
        }

        /// <summary>
        /// Classifies by runtime type with a fixed sequence of is tests. The first match wins, so a
        /// class deriving from one that is tested earlier would be classified as that earlier kind.
        /// Four classes carry a direction flag that splits each into two kinds. Anything unmatched
        /// is None, which both public switches turn into null.
        /// </summary>
        static ConflictType GetConflictType(DirectoryConflict conflict)
        {
            if (conflict is CycleMoveConflict)
                return ConflictType.CycleMove;

            if (conflict is DivergentMoveConflict)
                return ConflictType.DivergentMove;

            if (conflict is EvilTwinConflict)
            {
                // The flag, not a separate class, separates the moved variant.
                if ((conflict as EvilTwinConflict).IsMovedEvilTwin)
                    return ConflictType.MovedEvilTwin;

                return ConflictType.EvilTwin;
            }

            if (conflict is AddMoveConflict)
            {
                // True places the add on the source side, and false places the move there, which
                // changes which diff class each builder casts Src and Dst to.
                if ((conflict as AddMoveConflict).IsAddMove)
                    return ConflictType.AddedMoved;

                return ConflictType.MovedAdded;
            }

            if (conflict is ChangeDeleteConflict)
            {
                // True means the change is on the source side and the delete on the destination
                // side.
                if ((conflict as ChangeDeleteConflict).IsChangeDelete)
                    return ConflictType.ChangeDelete;

                return ConflictType.DeleteChange;
            }

            if (conflict is MoveDeleteConflict)
            {
                // True puts the move on the source side and the delete on the destination side.
                if ((conflict as MoveDeleteConflict).IsMoveDelete)
                    return ConflictType.MoveDelete;

                return ConflictType.DeleteMove;
            }

            if (conflict is LoadedTwiceConflict)
            {
                return ConflictType.LoadedTwice;
            }

            if (conflict is ReadonlyXlinkConflict)
                return ConflictType.ReadonlyXlink;

            // Placed last among the typed checks, right before the None fallback.
            if (conflict is WritableXlinkConflict)
                return ConflictType.WritableXlink;

            return ConflictType.None;
        }

        /// <summary>
        /// Outside a cherry-pick, this formats the generic explanation with the lowercased Added or
        /// Modified word for the source diff. In a cherry-pick, an added source gets its own fixed
        /// text. Otherwise the text depends on whether source and destination carry the same item
        /// id: equal ids select the changed-missing-file text, and different ids the
        /// changed-file-on-missing-directory text.
        /// </summary>
        static string GetChangeDeleteConflictExplanation(
            ChangeDeleteConflict conflict, bool bIsCherrypickMerge)
        {
            // The non-cherry-pick path never compares item ids; only the source status matters.
            if (!bIsCherrypickMerge)
            {
                return string.Format(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.ChangeDeleteConflictExplanation),
                    BaseCommandsLocalization.GetString((conflict.Src.Status == Difference.DiffNodeStatus.Added)
                            ? BaseCommandsLocalization.Name.Added : BaseCommandsLocalization.Name.Modified).ToLower());
            }

            // In a cherry-pick, an added source short-circuits before the item-id comparison.
            if (conflict.Src.Status == Difference.DiffNodeStatus.Added)
            {
                return 
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CherrypickChangeDeleteConflictExplanationForAdded);
            }

            // Equals on the item ids is what decides between the two cherry-pick texts for a
            // changed item.
            return conflict.Src.ItemId.Equals(conflict.Dst.ItemId) ? 
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CherrypickChangeDeleteConflictExplanationForChangedMissingFile) :
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CherrypickChangeDeleteConflictExplanationForChangedFileOnMissingDir);
        }

        /// <summary>
        /// For a cherry-pick this follows the same three-way split as the explanation. Outside one,
        /// it returns the 11 text for an added source and the 21 text for any other status.
        /// </summary>
        static string GetChangeDeleteConflictSourceActionText(
            ChangeDeleteConflict conflict, bool bIsCherrypickMerge)
        {
            if (!bIsCherrypickMerge)
            {
                // Any status other than Added falls to the 21 text.
                return (conflict.Src.Status == Difference.DiffNodeStatus.Added) ?
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeDeleteConflictActions11) :
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeDeleteConflictActions21);
            }

            if (conflict.Src.Status == Difference.DiffNodeStatus.Added)
            {
                return 
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CherrypickChangeDeleteConflictSrcActionForAddedItemOnMissingDir);
            }

            // Same item-id comparison as in the explanation, so the action text and the
            // explanation always describe the same case.
            return conflict.Src.ItemId.Equals(conflict.Dst.ItemId) ? 
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CherrypickChangeDeleteConflictSrcActionForChangedMissingFile) :
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CherrypickChangeDeleteConflictSrcActionForChangedFileOnMissingDir);
        }

        /// <summary>
        /// Branches on the source status first and the cherry-pick flag second. Unlike the source
        /// text, it never compares item ids, so a cherry-pick of a changed item gets one
        /// destination text whatever the ids are.
        /// </summary>
        static string GetChangeDeleteConflictDestinationActionText(
            ChangeDeleteConflict conflict, bool bIsCherrypickMerge)
        {
            if (conflict.Src.Status == Difference.DiffNodeStatus.Added)
            {
                return bIsCherrypickMerge ? 
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.CherrypickChangeDeleteConflictDstActionForAdd) :
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeDeleteConflictActions12);
            }

            // Reached for any source status other than Added.
            return bIsCherrypickMerge ? 
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CherrypickChangeDeleteConflictDstActionForChange) :
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ChangeDeleteConflictActions22);
        }

        /// <summary>
        /// Private classification shared by the two public switches. None = 0 is also the enum's
        /// default value and is what GetConflictType returns for an unrecognised conflict.
        /// </summary>
        enum ConflictType
        {
            None = 0,
            CycleMove = 1,
            DivergentMove = 2,
            EvilTwin = 3,
            MovedEvilTwin = 4,
            AddedMoved = 5,
            MovedAdded = 6,
            ChangeDelete = 7,
            DeleteChange = 8,
            MoveDelete = 9,
            DeleteMove = 10,
            LoadedTwice = 11,
            ReadonlyXlink = 12,
            WritableXlink = 13
        }
    }
}
