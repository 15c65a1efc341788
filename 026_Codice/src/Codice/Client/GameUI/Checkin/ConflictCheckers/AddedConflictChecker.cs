/*
 * Checks whether an added item can be checked in against the head tree and, if not, builds a
 * solvable CheckinConflict with localized text that uses the item's full cm path. The parent is
 * checked first, because the name check needs the head parent node.
 */
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin.ConflictCheckers
{
    public class AddedConflictChecker
    {
        public enum ConflictType
        {
            None,
            MissingParent,
            PathInUse,
        }

        /// <summary>
        /// Returns null when there is no conflict; both conflict kinds are reported as solvable.
        /// </summary>
        public static CheckinConflict GetConflict(
            Codice.Client.Commands.MountPointWithPath mount,
            Difference added,
            IHeadNodeFinder headFinder)
        {
            switch (GetConflictType(added, headFinder))
            {
                case ConflictType.MissingParent:
                    return BuildMissingParentConflict(mount, added);

                case ConflictType.PathInUse:
                    return BuildPathInUseConflict(mount, added);

                default:
                    return null;
            }
        }

        public static ConflictType GetConflictType(
            Difference added, IHeadNodeFinder headFinder)
        {
            TreeNode parentHead;
            // MissingParent wins over PathInUse, because without a head parent there is nothing to
            // compare the name against.
            if (!PathChecker.TryGetParent(
                    added.ParentItemId, added.Path, headFinder, out parentHead))
                return ConflictType.MissingParent;

            // PathInUse means the head parent already has an entry with the added item's name.
            if (PathChecker.IsNameInUse(parentHead, added.Path))
                return ConflictType.PathInUse;

            return ConflictType.None;
        }

        static CheckinConflict BuildMissingParentConflict(
            Codice.Client.Commands.MountPointWithPath mount, Difference added)
        {
            return new CheckinConflict(mount.Mount, added.ItemId)
            {
                Severity = ConflictSeverity.SolvableConflict,
                Description = string.Format(
                     BaseCommandsLocalization.GetString(
                         BaseCommandsLocalization.Name.GameuiCheckinAddedMissingParentConflictDescription),
                     mount.GetFullCmPath(added.Path)),
                ActionMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.GameuiCheckinAddedMissingParentConflictAction)
            };
        }

        static CheckinConflict BuildPathInUseConflict(
            Codice.Client.Commands.MountPointWithPath mount, Difference added)
        {
            return new CheckinConflict(mount.Mount, added.ItemId)
            {
                Severity = ConflictSeverity.SolvableConflict,
                Description = string.Format(
                     BaseCommandsLocalization.GetString(
                         BaseCommandsLocalization.Name.GameuiCheckinAddedPathInUseConflictDescription),
                     mount.GetFullCmPath(added.Path)),
                ActionMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.GameuiCheckinAddedPathInUseConflictAction)
            };
        }
    }
}
