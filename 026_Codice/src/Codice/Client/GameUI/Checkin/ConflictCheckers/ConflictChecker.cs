/*
 * Checks deleted, moved and replaced items being checked in against the head tree, and builds
 * localized CheckinConflict reports for them. Each public checker has HasConflicts, which answers
 * yes or no, and GetConflict, which returns a report or null; both classify the item in the same
 * way through IHeadNodeFinder lookups. PathChecker finds a path's parent node in the head tree and
 * then the child with the path's last name, while RevisionChecker compares revision ids. Severity
 * sets already-applied, warning, solvable and unsolvable cases apart, and for deleted and moved
 * items warnings can be skipped.
 */
namespace Codice.Client.GameUI.Checkin.ConflictCheckers
{
    using Codice.Client.BaseCommands;
    using Codice.Client.Commands;
    using Codice.CM.Common;
    using Codice.CM.Common.Merge;

    public static class DeletedConflictChecker
    {
        /// <summary>
        /// With bSkipWarnings, only AlreadyDeleted counts, so changed or moved warnings on their
        /// own return false.
        /// </summary>
        public static bool HasConflicts(Difference deleted, bool bSkipWarnings, IHeadNodeFinder headFinder)
        {
            Conflicts conflict = GetConflicts(deleted, headFinder);
            if (bSkipWarnings)
                return IsAlreadyDeletedConflict(conflict);
            return !(conflict == Conflicts.None);
        }

        /// <summary>
        /// AlreadyDeleted is checked before the warnings, but GetConflicts returns it alone, so it
        /// never combines with them.
        /// </summary>
        public static CheckinConflict GetConflict(MountPointWithPath mount, Difference deleted, IHeadNodeFinder headFinder)
        {
            Conflicts conflicts = GetConflicts(deleted, headFinder);
            if (conflicts == Conflicts.None)
                return null;
            if (IsAlreadyDeletedConflict(conflicts))
                return BuildAlreadyDeletedConflict(mount, deleted);
            return BuildWarnings(mount, deleted, conflicts);
        }

        /// <summary>
        /// If no head node is found at the item's id and path, the item counts as already deleted.
        /// Otherwise the two warnings can combine, so a deleted item that was both changed and
        /// moved gives 2|4 = 6.
        /// </summary>
        static Conflicts GetConflicts(Difference deleted, IHeadNodeFinder headFinder)
        {
            CM.Common.Tree.TreeNode parentNode = headFinder.GetItemNode(deleted.ItemId, deleted.Path);
            if (parentNode == null)
                return Conflicts.AlreadyDeleted;

            Conflicts result = Conflicts.None;
            // RevisionChecker returns false for a null or directory revision, so directories never
            // get ChangedDeletedWarning.
            if (RevisionChecker.IsChanged(parentNode.RevInfo, deleted.RevInfo))
                result |= Conflicts.ChangedDeletedWarning;

            if (!PathChecker.IsSameLocation(deleted.ItemId, deleted.ParentItemId, deleted.Path, headFinder))
            {
                result |= Conflicts.MovedDeletedWarning;
            }
            return result;
        }

        static CheckinConflict BuildAlreadyDeletedConflict(MountPointWithPath mount, Difference deleted)
        {
            return new CheckinConflict(mount.Mount, deleted.ItemId)
            {
                Severity = ConflictSeverity.AlreadyApplied,
                Description = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinDeletedAlreadyDeletedConflictDescription),
                    mount.GetFullCmPath(deleted.Path)),
                ActionMessage = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinDeletedAlreadyDeletedConflictAction)
            };
        }

        /// <summary>
        /// The moved text is set first and the changed text is appended with +=. If only the
        /// changed flag is set, appending to a null Description gives the changed text alone; with
        /// flags 6, the moved text is followed by the changed text.
        /// </summary>
        static CheckinConflict BuildWarnings(MountPointWithPath mount, Difference deleted, Conflicts warnings)
        {
            CheckinConflict result = new CheckinConflict(mount.Mount, deleted.ItemId);
            result.Severity = ConflictSeverity.Warning;
            string cmPath = mount.GetFullCmPath(deleted.Path);
            if (IsMovedWarning(warnings))
            {
                result.Description = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinDeletedMovedWarningDescription),
                    cmPath);
            }
            if (IsChangedWarning(warnings))
            {
                result.Description += string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinDeletedChangedWarningDescription),
                    cmPath);
            }
            result.ActionMessage = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinDeletedWarningAction),
                cmPath);
            return result;
        }

        static bool IsChangedWarning(Conflicts warnings)
        {
            return IsConflict(warnings, Conflicts.ChangedDeletedWarning);
        }

        static bool IsMovedWarning(Conflicts warnings)
        {
            return IsConflict(warnings, Conflicts.MovedDeletedWarning);
        }

        static bool IsAlreadyDeletedConflict(Conflicts conflicts)
        {
            return IsConflict(conflicts, Conflicts.AlreadyDeleted);
        }

        /// <summary>
        /// True only when every bit of conflict is present in conflicts: 6 &amp; 2 == 2, so flags 6
        /// include ChangedDeletedWarning.
        /// </summary>
        static bool IsConflict(Conflicts conflicts, Conflicts conflict)
        {
            return (conflicts & conflict) == conflict;
        }

        /// <summary>
        /// The values are distinct powers of two, so they can be ORed together and tested one by
        /// one with IsConflict.
        /// </summary>
        [System.Flags]
        enum Conflicts
        {
            None = 0,
            AlreadyDeleted = 1,
            ChangedDeletedWarning = 2,
            MovedDeletedWarning = 4,
        }
    }

    public static class MovedConflictChecker
    {
        /// <summary>
        /// Only DivergentMoveWarning is a warning and can be skipped; every other type that is not
        /// None always counts as a conflict.
        /// </summary>
        public static bool HasConflicts(DiffMoved moved, bool bSkipWarnings, IHeadNodeFinder headFinder)
        {
            ConflictType conflict = GetConflictType(moved, headFinder);
            if (conflict == ConflictType.None)
                return false;
            if (conflict == ConflictType.DivergentMoveWarning)
                return !bSkipWarnings;
            return true;
        }

        public static CheckinConflict GetConflict(MountPointWithPath mount, DiffMoved moved, IHeadNodeFinder headFinder)
        {
            switch (GetConflictType(moved, headFinder))
            {
                case ConflictType.AlreadyMoved: return BuildAlreadMovedConflict(mount, moved);
                case ConflictType.DivergentMoveWarning: return BuildDivergentMoveWarning(mount, moved);
                case ConflictType.MissingDestinationParent: return BuildMissingDestinationConflict(mount, moved);
                case ConflictType.MissingItem: return BuildMissingItemConflict(mount, moved);
                case ConflictType.MovedInsideItself: return BuildMovedInsideItselfConflict(mount, moved);
                case ConflictType.PathInUse: return BuildPathInUseConflict(mount, moved);
                default: return null;
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins. A missing source gives MissingItem,
        /// and a missing destination parent gives MissingDestinationParent. A different item at the
        /// destination name gives PathInUse; the same item there gives AlreadyMoved when the source
        /// and destination names are equal, and None otherwise. A directory moved under itself
        /// gives MovedInsideItself, and an item no longer at its source in head gives
        /// DivergentMoveWarning.
        /// </summary>
        static ConflictType GetConflictType(DiffMoved moved, IHeadNodeFinder headFinder)
        {
            if (!headFinder.ContainsItem(moved.ItemId, moved.SrcPath))
                return ConflictType.MissingItem;

            CM.Common.Tree.TreeNode headDestinationParent;
            if (!PathChecker.TryGetParent(moved.DstParentItemId, moved.DstPath, headFinder, out headDestinationParent))
            {
                return ConflictType.MissingDestinationParent;
            }
            CM.Common.Tree.TreeNode objAtPath = PathChecker.GetChildByName(headDestinationParent, moved.DstPath);
            if (objAtPath != null)
            {
                if (!objAtPath.ItemId.Equals(moved.ItemId))
                    return ConflictType.PathInUse;
                if (PathChecker.IsCaseSensitiveSameName(moved.SrcPath, moved.DstPath))
                    return ConflictType.AlreadyMoved;
                return ConflictType.None;
            }
            // Only directory moves reach the headFinder check here; file moves go straight on to
            // the source-location test.
            if (moved.IsDirectory && headFinder.IsItemUnderFolder(moved.DstParentItemId, moved.ItemId))
            {
                return ConflictType.MovedInsideItself;
            }
            if (!PathChecker.IsSameLocation(moved.ItemId, moved.SrcParentItemId, moved.SrcPath, headFinder))
            {
                return ConflictType.DivergentMoveWarning;
            }
            return ConflictType.None;
        }

        static CheckinConflict BuildAlreadMovedConflict(MountPointWithPath mount, DiffMoved moved)
        {
            return new CheckinConflict(mount.Mount, moved.ItemId)
            {
                Severity = ConflictSeverity.AlreadyApplied,
                Description = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedAlreadyMovedConflictDescription),
                    mount.GetFullCmPath(moved.SrcPath),
                    mount.GetFullCmPath(moved.DstPath)
                ),
                ActionMessage = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedAlreadyMovedConflictAction)
            };
        }

        static CheckinConflict BuildDivergentMoveWarning(MountPointWithPath mount, DiffMoved moved)
        {
            return new CheckinConflict(mount.Mount, moved.ItemId)
            {
                Severity = ConflictSeverity.Warning,
                Description = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedDivergentConflictDescription),
                    mount.GetFullCmPath(moved.SrcPath)
                ),
                ActionMessage = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedDivergentConflictAction),
                    mount.GetFullCmPath(moved.SrcPath),
                    mount.GetFullCmPath(moved.DstPath)
                )
            };
        }

        static CheckinConflict BuildMissingDestinationConflict(MountPointWithPath mount, DiffMoved moved)
        {
            return new CheckinConflict(mount.Mount, moved.ItemId)
            {
                Severity = ConflictSeverity.SolvableConflict,
                Description = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedMissingDstConflictDescription),
                    mount.GetFullCmPath(moved.SrcPath),
                    mount.GetFullCmPath(moved.DstPath)
                ),
                ActionMessage = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedMissingDstConflictAction)
            };
        }

        static CheckinConflict BuildMissingItemConflict(MountPointWithPath mount, DiffMoved moved)
        {
            return new CheckinConflict(mount.Mount, moved.ItemId)
            {
                Severity = ConflictSeverity.SolvableConflict,
                Description = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedMissingItemConflictDescription),
                    mount.GetFullCmPath(moved.SrcPath)),
                ActionMessage = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedMissingItemConflictAction)
            };
        }

        static CheckinConflict BuildMovedInsideItselfConflict(MountPointWithPath mount, DiffMoved moved)
        {
            // The description shows the parent of the destination path, not the full destination
            // path.
            return new CheckinConflict(mount.Mount, moved.ItemId)
            {
                Severity = ConflictSeverity.SolvableConflict,
                Description = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedInsideItselfConflictDescription),
                    mount.GetFullCmPath(moved.SrcPath),
                    mount.GetFullCmPath(MergePathOperations.GetParent(moved.DstPath))),
                ActionMessage = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedInsideItselfConflictAction)
            };
        }

        static CheckinConflict BuildPathInUseConflict(MountPointWithPath mount, DiffMoved moved)
        {
            return new CheckinConflict(mount.Mount, moved.ItemId)
            {
                Severity = ConflictSeverity.SolvableConflict,
                Description = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedDstInUseConflictDescription),
                    mount.GetFullCmPath(moved.SrcPath),
                    mount.GetFullCmPath(moved.DstPath)
                ),
                ActionMessage = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinMovedDstInUseConflictAction)
            };
        }

        /// <summary>
        /// These values are not flags: GetConflictType returns exactly one of them.
        /// </summary>
        enum ConflictType
        {
            None,
            MissingItem,
            MissingDestinationParent,
            AlreadyMoved,
            DivergentMoveWarning,
            PathInUse,
            MovedInsideItself,
        }
    }

    /// <summary>
    /// Every lookup goes through the parent first: the parent node is found by parent item id and
    /// parent path, and then the child is found by the path's last name.
    /// </summary>
    static class PathChecker
    {
        internal static bool IsNameInUse(CM.Common.Tree.TreeNode headParent, string path)
        {
            CM.Common.Tree.TreeNode objAtPath = GetChildByName(headParent, path);
            return !(objAtPath == null);
        }

        internal static bool TryGetParent(object parentItemId, string path, IHeadNodeFinder headFinder, out CM.Common.Tree.TreeNode parent)
        {
            parent = GetParent(parentItemId, path, headFinder);
            return parent != null;
        }

        /// <summary>
        /// Returns false when the parent or the child is missing in head, and true only when the
        /// node at that name is the same item.
        /// </summary>
        internal static bool IsSameLocation(object itemId, long parentItemId, string path, IHeadNodeFinder headFinder)
        {
            CM.Common.Tree.TreeNode itemParentNode = GetParent(parentItemId, path, headFinder);
            if (itemParentNode == null)
                return false;

            CM.Common.Tree.TreeNode itemNode = GetChildByName(itemParentNode, path);
            if (itemNode == null)
                return false;

            return itemNode.ItemId.Equals(itemId);
        }

        /// <summary>
        /// Only the last segment of path is used, so /a/b/c.txt looks up c.txt under parent.
        /// </summary>
        internal static CM.Common.Tree.TreeNode GetChildByName(CM.Common.Tree.TreeNode parent, string path)
        {
            return parent.GetChildByName(MergePathOperations.GetName(path));
        }

        /// <summary>
        /// String == compares ordinally, so "Foo" and "foo" are different names here.
        /// </summary>
        internal static bool IsCaseSensitiveSameName(string srcPath, string dstPath)
        {
            return MergePathOperations.GetName(srcPath) == MergePathOperations.GetName(dstPath);
        }

        static CM.Common.Tree.TreeNode GetParent(object parentItemId, string path, IHeadNodeFinder headFinder)
        {
            return headFinder.GetItemNode(parentItemId, MergePathOperations.GetParent(path));
        }
    }

    public static class ReplacedConflictChecker
    {
        /// <summary>
        /// Replaced items have no warnings, so any type other than None counts as a conflict.
        /// </summary>
        public static bool HasConflicts(Difference changed, IHeadNodeFinder headFinder)
        {
            CM.Common.Tree.TreeNode head = headFinder.GetItemNode(changed.ItemId, changed.Path);
            ConflictType conflict = GetConflictType(head, changed);
            return !(conflict == ConflictType.None);
        }

        /// <summary>
        /// fileConflict is always assigned. It is null unless a file, not a directory, has a
        /// FileConflict; in that case it carries the head revision and the base the change was made
        /// on.
        /// </summary>
        public static CheckinConflict GetConflict(MountPointWithPath mount, Difference changed, IHeadNodeFinder headFinder, out GluonFileConflict fileConflict)
        {
            CM.Common.Tree.TreeNode head = headFinder.GetItemNode(changed.ItemId, changed.Path);
            ConflictType conflict = GetConflictType(head, changed);
            fileConflict = null;
            switch (conflict)
            {
                case ConflictType.MissingItem: return BuildMissingConflict(mount, changed);
                case ConflictType.FileConflict:
                    if (!changed.IsDirectory)
                    {
                        fileConflict = new GluonFileConflict(mount, head.RevInfo, changed.Base, mount.GetFullCmPath(changed.Path));
                    }
                    return BuildIsChangedConflict(mount, changed);
                default: return null;
            }
        }

        /// <summary>
        /// Compares head with changed.Base, the revision the change started from, not with
        /// changed.RevInfo. A null or directory Base gives None.
        /// </summary>
        static ConflictType GetConflictType(CM.Common.Tree.TreeNode head, Difference changed)
        {
            if (head == null)
                return ConflictType.MissingItem;
            if (!RevisionChecker.IsChanged(head.RevInfo, changed.Base))
                return ConflictType.None;
            return ConflictType.FileConflict;
        }

        static CheckinConflict BuildMissingConflict(MountPointWithPath mount, Difference changed)
        {
            return new CheckinConflict(mount.Mount, changed.ItemId)
            {
                Severity = ConflictSeverity.UnsolvableConflict,
                Description = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinReplacedMissingConflictDescription), mount.GetFullCmPath(changed.Path)),
                ActionMessage = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinReplacedMissingConflictAction)
            };
        }

        /// <summary>
        /// Directories and files get different descriptions, and a file conflict gets an empty
        /// action message.
        /// </summary>
        static CheckinConflict BuildIsChangedConflict(MountPointWithPath mount, Difference changed)
        {
            CheckinConflict result = new CheckinConflict(mount.Mount, changed.ItemId);
            result.Severity = ConflictSeverity.UnsolvableConflict;
            if (changed.IsDirectory)
            {
                result.Description = string.Format(
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinDirReplacedChangedConflictDescription), mount.GetFullCmPath(changed.Path));
                result.ActionMessage =
                    BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinReplacedChangedConflictAction);
                return result;
            }

            result.Description = string.Format(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GameuiCheckinFileReplacedChangedConflictDescription), mount.GetFullCmPath(changed.Path));
            result.ActionMessage = string.Empty;
            return result;
        }

        enum ConflictType
        {
            None,
            MissingItem,
            FileConflict
        }
    }

    static class RevisionChecker
    {
        /// <summary>
        /// The caller passes headRev from a head node it has already checked for null. A null or
        /// directory rev is never counted as changed; otherwise differing ids, such as 10 and 12,
        /// mean changed.
        /// </summary>
        internal static bool IsChanged(RevisionInfo headRev, RevisionInfo rev)
        {
            if (rev == null || rev.Type == EnumRevisionType.enDirectory)
                return false;

            return !(headRev.Id == rev.Id);
        }
    }
}
