/*
 * Turns a ChangeInfo's change-type flags into what a pending-changes list shows for one item: a
 * status label, a path description, highlight regions for a move and a set of icon bits. It also
 * decides whether two changes share a display category. GetStatusString builds on the private
 * cascade GetStatusStrFromChangedType, which tests flag groups in a fixed priority and returns the
 * first match. The unresolved-xlink label is added after that cascade. GetPathDescription and
 * GetColorsForMoved run the same xlink, deleted and not-moved checks in the same order, so
 * highlight regions exist only for the moved case that produces the from/to text. The class is
 * static and keeps no state.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Client.Differences.Graphic;
using Codice.ThemeImages;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class ChangeInfoView
    {
        /// <summary>
        /// Example: a change whose cascade gives the moved label and which is also an unresolved
        /// xlink yields "&lt;moved&gt;/&lt;unresolved&gt;". If the cascade matched nothing and
        /// returned an empty string, the unresolved label stands alone.
        /// </summary>
        public static string GetStatusString(ChangeInfo changeInfo)
        {
            string status = GetStatusStrFromChangedType(changeInfo);

            if (ChangeInfoType.IsUnresolvedXLink(changeInfo))
            {
                string unresolved = PlasticLocalization.GetString(
                    PlasticLocalization.Name.UnresolvedXlink);

                // The emptiness test keeps an empty cascade result from leaving a leading "/" in
                // front of the unresolved label.
                status =  string.IsNullOrEmpty(status) ? unresolved : status + "/" + unresolved;
            }
            return status;
        }

        /// <summary>
        /// Both paths are made relative to wkPath before formatting. An xlink wins over every other
        /// case and shows its readable spec in parentheses. Deleted or unmoved changes show only
        /// the current path, and moved ones use the localized FromTo format with the old path
        /// first.
        /// </summary>
        public static string GetPathDescription(
            string wkPath,
            ChangeInfo change)
        {
            string workspaceRelativeFullPath = WorkspacePath.GetWorkspaceRelativePath(
                wkPath, change.Path);

            if (ChangeInfoType.IsXLink(change))
                return string.Format("{0} ({1})", workspaceRelativeFullPath, change.ClientXLink.GetReadableSpec());

            // Deleted is tested before moved, so a deleted change returns its plain path here even
            // if IsMoved would also accept it.
            if (ChangeInfoType.IsDeleted(change))
                return workspaceRelativeFullPath;

            if (!ChangeInfoType.IsMoved(change))
                return workspaceRelativeFullPath;

            string workspaceRelativeOldFullPath = WorkspacePath.GetWorkspaceRelativePath(
                wkPath, change.OldPath);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.FromTo,
                workspaceRelativeOldFullPath,
                workspaceRelativeFullPath);
        }

        /// <summary>
        /// Returns null in every case where GetPathDescription does not build the from/to text, so
        /// callers must handle null. Keep these three checks in the same order as
        /// GetPathDescription, or regions would be computed for text that is never shown.
        /// </summary>
        public static List<ColorInsideLineTextRegion> GetColorsForMoved(
            string wkPath,
            ChangeInfo change)
        {
            if (ChangeInfoType.IsXLink(change))
                return null;

            if (ChangeInfoType.IsDeleted(change))
                return null;

            if (!ChangeInfoType.IsMoved(change))
                return null;

            string workspaceRelativeOldFullPath = WorkspacePath.GetWorkspaceRelativePath(
                wkPath, change.OldPath);
            string workspaceRelativeFullPath = WorkspacePath.GetWorkspaceRelativePath(
                wkPath, change.Path);

            // Formatting FromTo with two empty arguments leaves only the template's own literal
            // text, which the calculator receives alongside the two relative paths.
            string fromTo = PlasticLocalization.GetString(
                PlasticLocalization.Name.FromTo, string.Empty, string.Empty);

            return DiffsForMovedCalculator.CalculateContiguousDiffsForMoved(
                workspaceRelativeOldFullPath, workspaceRelativeFullPath, fromTo);
        }

        /// <summary>
        /// Builds the result by OR-ing icon bits, one test per flag group, so several bits can
        /// combine. For example, Added together with Changed gives CheckedOut | Changed. The
        /// ContainsAny tests take a two-flag mask, while each AreAllSet test checks a single flag.
        /// </summary>
        public static ItemIconImageType GetIconImageType(ChangeInfo changeInfo)
        {
            ItemIconImageType result = ItemIconImageType.Private;

            // Added, Replaced and Copied all map to the same CheckedOut icon bit.
            if (changeInfo.ChangeTypes.ContainsAny(ChangeTypes.Added | ChangeTypes.CheckedOut))
            {
                result |= ItemIconImageType.CheckedOut;
            }

            if (changeInfo.ChangeTypes.AreAllSet(ChangeTypes.Changed))
            {
                result |= ItemIconImageType.Changed;
            }

            if (changeInfo.ChangeTypes.AreAllSet(ChangeTypes.Replaced))
            {
                result |= ItemIconImageType.CheckedOut;
            }
            if (changeInfo.ChangeTypes.AreAllSet(ChangeTypes.Copied))
            {
                result |= ItemIconImageType.CheckedOut;
            }

            if (changeInfo.ChangeTypes.AreAllSet(ChangeTypes.Ignored))
            {
                result |= ItemIconImageType.Ignored;
            }

            if (changeInfo.ChangeTypes.AreAllSet(ChangeTypes.Private))
            {
                result |= ItemIconImageType.Private;
            }

            if (changeInfo.ChangeTypes.ContainsAny(ChangeTypes.LocallyMoved | ChangeTypes.Moved))
            {
                result |= ItemIconImageType.Controlled;
            }

            if (changeInfo.ChangeTypes.ContainsAny(ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
            {
                result |= ItemIconImageType.Deleted;
            }

            // An xlink gets exactly one of the two xlink bits: UnresolvedXLink when it is
            // unresolved, otherwise XLink.
            if (ChangeInfoType.IsXLink(changeInfo))
            {
                if (ChangeInfoType.IsUnresolvedXLink(changeInfo))
                {
                    result |= ItemIconImageType.UnresolvedXLink;
                }
                else
                {
                    result |= ItemIconImageType.XLink;
                }
            }

            if (ChangeInfoType.IsHiddenChanged(changeInfo))
            {
                result |= ItemIconImageType.HiddenChanged;
            }

            return result;
        }

        /// <summary>
        /// The x == y test returns true first, so a change matches itself even when it fits none of
        /// the four categories. Beyond that, two changes match when both fall into at least one
        /// common category among added, moved, modified and deleted; sharing any one of them is
        /// enough.
        /// </summary>
        public static bool AreChangesInSameCategory(
            ChangeInfo x, ChangeInfo y)
        {
            if (x == y)
                return true;

            if (ChangeTypesClassifier.IsInAddedCategory(x.ChangeTypes) &&
                ChangeTypesClassifier.IsInAddedCategory(y.ChangeTypes))
                return true;

            if (ChangeTypesClassifier.IsInMovedCategory(x.ChangeTypes) &&
                ChangeTypesClassifier.IsInMovedCategory(y.ChangeTypes))
                return true;

            if (ChangeTypesClassifier.IsInModifiedCategory(x.ChangeTypes) &&
                ChangeTypesClassifier.IsInModifiedCategory(y.ChangeTypes))
                return true;

            if (ChangeTypesClassifier.IsInDeletedCategory(x.ChangeTypes) &&
                ChangeTypesClassifier.IsInDeletedCategory(y.ChangeTypes))
                return true;

            return false;
        }

        /// <summary>
        /// Priority order: deleted, moved, added, ignored, private, copied or replaced, checked
        /// out, changed, and finally an empty string. The first group that matches returns. For
        /// example, Moved | Changed yields only the moved label, because the moved test comes
        /// before the changed test. Within the deleted and moved groups, the "locally" label is
        /// chosen when the local flag is set.
        /// </summary>
        static string GetStatusStrFromChangedType(ChangeInfo change)
        {
            if (change.ChangeTypes.ContainsAny(ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
            {
                return change.ChangeTypes.AreAllSet(ChangeTypes.LocallyDeleted) ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.RemovedLocallyStatus) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.RemovedStatus);
            }

            if (change.ChangeTypes.ContainsAny(ChangeTypes.LocallyMoved | ChangeTypes.Moved))
            {
                return change.ChangeTypes.AreAllSet(ChangeTypes.LocallyMoved) ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.MovedLocallyStatus) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.MovedStatus);
            }

            if (change.ChangeTypes.AreAllSet(ChangeTypes.Added))
            {
                return PlasticLocalization.GetString(PlasticLocalization.Name.AddedStatus);
            }

            if (change.ChangeTypes.AreAllSet(ChangeTypes.Ignored))
            {
                return PlasticLocalization.GetString(PlasticLocalization.Name.IgnoredStatus);
            }

            if (change.ChangeTypes.AreAllSet(ChangeTypes.Private))
            {
                return PlasticLocalization.GetString(PlasticLocalization.Name.PrivateStatus);
            }

            string result;
            // Replaced wins over Copied. A " / " suffix is added only when Changed or CheckedOut
            // is also set, and CheckedOut wins between those two. Note that this separator has
            // spaces, unlike the "/" that GetStatusString uses.
            if (change.ChangeTypes.ContainsAny(ChangeTypes.Copied | ChangeTypes.Replaced))
            {
                result = change.ChangeTypes.AreAllSet(ChangeTypes.Replaced) ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.ReplacedStatus) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.CopiedStatus);

                if (!change.ChangeTypes.ContainsAny(ChangeTypes.Changed | ChangeTypes.CheckedOut))
                    return result;

                return string.Format("{0} / {1}", result,
                    change.ChangeTypes.AreAllSet(ChangeTypes.CheckedOut) ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.CheckedOutStatus) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangedStatus));
            }

            if (change.ChangeTypes.AreAllSet(ChangeTypes.CheckedOut))
            {
                // Directories and xlinks get the plain checked-out label, without the changed or
                // unchanged distinction used for files.
                if (change.IsDirectory || change.IsXlink)
                {
                    return PlasticLocalization.GetString(PlasticLocalization.Name.CheckedOutStatus);
                }

                if (change.ChangeTypes.AreAllSet(ChangeTypes.Changed))
                {
                    return PlasticLocalization.GetString(PlasticLocalization.Name.StatusCheckedOutChanged);
                }

                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.StatusCheckedOutUnchanged);
            }

            if (change.ChangeTypes.AreAllSet(ChangeTypes.Changed))
            {
                result = PlasticLocalization.GetString(PlasticLocalization.Name.ChangedStatus);

                // The hidden-changed suffix is added only on top of Changed. HiddenChanged alone
                // falls through to the empty string.
                if (!change.ChangeTypes.AreAllSet(ChangeTypes.HiddenChanged))
                    return result;

                return string.Format("{0} / {1}", result,
                    PlasticLocalization.GetString(PlasticLocalization.Name.HiddenChangedStatus));
            }

            // Reached when no group matched. GetStatusString treats this empty result as "no
            // status".
            return string.Empty;
        }
    }
}
