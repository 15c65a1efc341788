/*
 * Classifies a filesystem-protection change against the head item and reports a solvable conflict
 * only when the item is missing from head. Matching base or local protection gives None or
 * AlreadyChanged. Any other head value gives FsProtectionConflict. GetConflict returns null for
 * all three.
 */
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin.ConflictCheckers
{
    public class ChangedFsProtectionConflictChecker
    {
        public enum ConflictType
        {
            None,
            MissingItem,
            FsProtectionConflict,
            AlreadyChanged
        }

        public static CheckinConflict GetConflict(
            Codice.Client.Commands.MountPointWithPath mount,
            Difference changed,
            IHeadNodeFinder headFinder)
        {
            ConflictType conflictType = GetConflictType(changed, headFinder);
            if (conflictType == ConflictType.MissingItem)
                return BuildMissingConflict(mount, changed);

            return null;
        }

        public static ConflictType GetConflictType(
            Difference changed,
            IHeadNodeFinder headFinder)
        {
            TreeNode headNode = headFinder.GetItemNode(changed.ItemId, changed.Path);

            if (headNode == null)
                return ConflictType.MissingItem;

            // Head still has the base protection, so the local change applies on top of it.
            if (headNode.ItemFSProtection == changed.BaseItemFSProtection)
                return ConflictType.None;

            // Head already has the new protection, so the change is already there.
            if (headNode.ItemFSProtection == changed.ItemFSProtection)
                return ConflictType.AlreadyChanged;

            return ConflictType.FsProtectionConflict;
        }

        static CheckinConflict BuildMissingConflict(
            Codice.Client.Commands.MountPointWithPath mount, Difference changed)
        {
            return new CheckinConflict(mount.Mount, changed.ItemId)
            {
                Severity = ConflictSeverity.SolvableConflict,
                Description = string.Format(
                     BaseCommandsLocalization.GetString(
                         BaseCommandsLocalization.Name.GameuiCheckinFsProtectionMissingConflictDescription),
                     mount.GetFullCmPath(changed.Path)),
                ActionMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.GameuiCheckinFsProtectionMissingConflictAction)
            };
        }
    }
}
