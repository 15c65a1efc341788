/*
 * Checks whether a copied item can be checked in against the head tree. An item already in head
 * gives an unsolvable AlreadyLoaded conflict; this check comes first. A missing head parent or a
 * name already used under it gives a solvable conflict. Each conflict carries localized text with
 * the item's full cm path.
 */
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Merge;

namespace Codice.Client.GameUI.Checkin.ConflictCheckers
{
    public static class CopiedConflictChecker
    {
        enum ConflictType
        {
            None,
            AlreadyLoaded,
            MissingParent,
            PathInUse
        }

        /// <summary>
        /// True for any outcome other than None, using the same checks as GetConflict.
        /// </summary>
        public static bool HasConflicts(
            Difference copied,
            IHeadNodeFinder headFinder)
        {
            ConflictType conflictType = 
                GetConflictType(copied, headFinder);

            return !(conflictType == ConflictType.None);
        }

        public static CheckinConflict GetConflict(
            Codice.Client.Commands.MountPointWithPath mount,
            Difference copied,
            IHeadNodeFinder headFinder)
        {
            switch (GetConflictType(copied, headFinder))
            {
                case ConflictType.MissingParent:
                    return BuildMissingParentConflict(mount, copied);

                case ConflictType.PathInUse:
                    return BuildPathInUseConflict(mount, copied);

                case ConflictType.AlreadyLoaded:
                    return BuildAlreadyLoadedConflict(mount, copied);
            }

            return null;
        }

        static ConflictType GetConflictType(
            Difference copied, IHeadNodeFinder headFinder)
        {
            // The copied item already exists in head at this item id and path, so it cannot be
            // added again; this is reported before the parent is examined.
            if (headFinder.ContainsItem(copied.ItemId, copied.Path))
                return ConflictType.AlreadyLoaded;

            TreeNode parentHead;
            // Without a head parent the name check below has nothing to test, so MissingParent is
            // returned first.
            if (!PathChecker.TryGetParent(
                    copied.ParentItemId, copied.Path, headFinder, out parentHead))
                return ConflictType.MissingParent;

            if (PathChecker.IsNameInUse(parentHead, copied.Path))
                return ConflictType.PathInUse;

            return ConflictType.None;
        }

        static CheckinConflict BuildAlreadyLoadedConflict(
            Codice.Client.Commands.MountPointWithPath mount, Difference copied)
        {
            return new CheckinConflict(mount.Mount, copied.ItemId)
            {
                Description = string.Format(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.GameuiCheckinCopiedLoadedConflictDescription),
                    mount.GetFullCmPath(copied.Path)),
                ActionMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.GameuiCheckinCopiedLoadedConflictAction),
                Severity = ConflictSeverity.UnsolvableConflict
            };
        }

        static CheckinConflict BuildMissingParentConflict(
            Codice.Client.Commands.MountPointWithPath mount, Difference copied)
        {
            return new CheckinConflict(mount.Mount, copied.ItemId)
            {
                Severity = ConflictSeverity.SolvableConflict,
                Description = string.Format(
                     BaseCommandsLocalization.GetString(
                         BaseCommandsLocalization.Name.GameuiCheckinCopiedMissingParentConflictDescription),
                     mount.GetFullCmPath(copied.Path)),
                ActionMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.GameuiCheckinCopiedMissingParentConflictAction)
            };
        }

        static CheckinConflict BuildPathInUseConflict(
            Codice.Client.Commands.MountPointWithPath mount, Difference copied)
        {
            return new CheckinConflict(mount.Mount, copied.ItemId)
            {
                Severity = ConflictSeverity.SolvableConflict,
                Description = string.Format(
                     BaseCommandsLocalization.GetString(
                         BaseCommandsLocalization.Name.GameuiCheckinCopiedPathInUseConflictDescription),
                     mount.GetFullCmPath(copied.Path)),
                ActionMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.GameuiCheckinCopiedPathInUseConflictAction)
            };
        }
    }
}
