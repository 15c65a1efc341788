/*
 * Classifies a changed item against the head tree and builds the matching CheckinConflict. A
 * changed item missing from head gives a solvable conflict. A plain revision that changed in head
 * as well gives an unsolvable file conflict, plus a GluonFileConflict for the caller. An xlink
 * change is compared by target across base, local and head, and conflicts only when all three
 * differ.
 */
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.Client.GameUI.Checkin.ConflictCheckers
{
    public static class ChangedConflictChecker
    {
        enum ConflictType
        {
            None,
            MissingItem,
            FileConflict,
            XlinkConflict
        }

        /// <summary>
        /// True for any conflict kind other than None, using the same classification as
        /// GetConflict.
        /// </summary>
        public static bool HasConflicts(
            Difference changed,
            IHeadNodeFinder headFinder)
        {
            ConflictType conflictType = GetConflictType(headFinder.GetItemNode(
                changed.ItemId, changed.Path), changed);

            return !(conflictType == ConflictType.None);
        }

        public static CheckinConflict GetConflict(
            Codice.Client.Commands.MountPointWithPath mount,
            Difference changed,
            IHeadNodeFinder headFinder,
            out GluonFileConflict fileConflict)
        {
            TreeNode headNode = headFinder.GetItemNode(changed.ItemId, changed.Path);

            ConflictType conflictType = GetConflictType(headNode, changed);

            // fileConflict stays null for every outcome except FileConflict.
            fileConflict = null;

            switch (conflictType)
            {
                case ConflictType.MissingItem:
                    return BuildMissingConflict(mount, changed);

                case ConflictType.XlinkConflict:
                    return BuildXlinkConflict(mount, (DiffXlinkChanged)changed);

                case ConflictType.FileConflict:
                    // Built from the head revision and the local revision so the caller can
                    // resolve the file conflict; the returned CheckinConflict itself is
                    // unsolvable.
                    fileConflict = new GluonFileConflict(mount, headNode.RevInfo, changed.RevInfo,
                        mount.GetFullCmPath(changed.Path));
                    return BuildIsChangedConflict(mount, changed);
             }

            return null;
        }

        static ConflictType GetConflictType(TreeNode head, Difference changed)
        {
            if (head == null)
                return ConflictType.MissingItem;

            // A non-xlink difference conflicts only when the head revision differs from the
            // difference's revision, as judged by RevisionChecker.
            if (!(changed is DiffXlinkChanged))
            {
                if (!RevisionChecker.IsChanged(head.RevInfo, changed.RevInfo))
                    return ConflictType.None;

                return ConflictType.FileConflict;
            }

            Xlink headXlink = XlinkTreeNode.GetXlink(head);
            DiffXlinkChanged xlinkDiffChanged = (DiffXlinkChanged)changed;

            // Example: base targets changeset 10. If head still targets 10, the xlink did not move
            // upstream, so there is no conflict.
            if (!XlinkChangedChecker.IsTargetChanged(xlinkDiffChanged.BaseXlink, headXlink))
                return ConflictType.None;

            // If the local xlink keeps the base target, only head moved and there is no conflict.
            if (!XlinkChangedChecker.IsTargetChanged(xlinkDiffChanged.BaseXlink, xlinkDiffChanged.Xlink))
                return ConflictType.None;

            // If local and head moved to the same target, for example both to 12, they agree and
            // there is no conflict. Only three different targets give XlinkConflict.
            if (!XlinkChangedChecker.IsTargetChanged(xlinkDiffChanged.Xlink, headXlink))
                return ConflictType.None;

            return ConflictType.XlinkConflict;
        }

        static CheckinConflict BuildMissingConflict(
            Codice.Client.Commands.MountPointWithPath mount, Difference changed)
        {
            return new CheckinConflict(mount.Mount, changed.ItemId)
            {
                Severity = ConflictSeverity.SolvableConflict,
                Description = string.Format(
                     BaseCommandsLocalization.GetString(
                         BaseCommandsLocalization.Name.GameuiCheckinChangedMissingConflictDescription),
                     mount.GetFullCmPath(changed.Path)),
                ActionMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.GameuiCheckinChangedMissingConflictAction)
            };
        }

        static CheckinConflict BuildIsChangedConflict(
            Codice.Client.Commands.MountPointWithPath mount, Difference changed)
        {
            return new CheckinConflict(mount.Mount, changed.ItemId)
            {
                Severity = ConflictSeverity.UnsolvableConflict,
                Description = string.Format(
                     BaseCommandsLocalization.GetString(
                         BaseCommandsLocalization.Name.GameuiCheckinChangedFileConflictDescription),
                     mount.GetFullCmPath(changed.Path)),
                ActionMessage = string.Empty
            };
        }

        static CheckinConflict BuildXlinkConflict(
             Codice.Client.Commands.MountPointWithPath mount, DiffXlinkChanged changed)
        {
            return new CheckinConflict(mount.Mount, changed.ItemId)
            {
                Severity = ConflictSeverity.UnsolvableConflict,
                Description = string.Format(
                     BaseCommandsLocalization.GetString(
                         BaseCommandsLocalization.Name.GameuiCheckinChangedXlinkConflictDescription),
                     mount.GetFullCmPath(changed.Path)),
                ActionMessage = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.GameuiCheckinChangedXlinkConflictAction)
            };
        }
    }
}
