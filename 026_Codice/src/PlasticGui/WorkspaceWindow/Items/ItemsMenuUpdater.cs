/*
 * Works out which item context-menu operations to enable from a summary of the current selection.
 * The caller fills a SelectedPathsGroupInfo. GetAvailableMenuOperations then ORs together the
 * flags from several helpers, each of which handles one concern: single selection, single
 * directory, revision type, add, non-root and controlled items. An empty selection yields None
 * before any helper runs.
 */
using Codice.CM.SEIDInfo;
using Codice.Client.Commands.WkTree;

namespace PlasticGui.WorkspaceWindow.Items
{
    /// <summary>
    /// Summarises a selection. The First* fields describe the first selected item, the IsAny*
    /// fields are true if at least one item matches, and the *Every* fields require all items to
    /// match.
    /// </summary>
    public class SelectedPathsGroupInfo
    {
        public int SelectedCount;
        public bool FirstIsControlled;
        public bool FirstIsDirectory;
        public bool FirstIsXlink;
        public bool IsAnyPrivateSelected;
        public bool IsAnyAddedSelected;
        public bool IsAnyDirectorySelected;
        public bool IsAnyCheckedinSelected;
        public bool IsAnyCheckedoutSelected;
        public bool IsCheckedoutEverySelected;
        public bool IsRootSelected;
        public bool IsAnyBinSelected;
        public bool IsAnyTextSelected;
        public bool IsAnyItemOutsideWorkspace;
        public bool HasCutItems;
        public bool IsDirectoryEverySelected;
        public bool IsCheckedinEverySelected;
        public bool IsChangedEverySelected;
        public bool IsEmptyWorkspace;
        public FilesFilterPatternsInfo FilterInfo;

        public SelectedPathsGroupInfo()
        {
            // FilterInfo starts as a new object, so a default instance never holds null there.
            FilterInfo = new FilesFilterPatternsInfo();
        }
    }

    public static class ItemsMenuUpdater
    {
        public static ItemMenuOperations GetAvailableMenuOperations(SelectedPathsGroupInfo info)
        {
            ItemMenuOperations result = ItemMenuOperations.None;

            // With zero items selected, the result is None whatever the other flags say.
            if (info.SelectedCount == 0)
                return result;

            result |= GetSingleSelectionOperations(info);
            result |= GetSingleDirectorySelectionOperations(info);
            result |= GetRevisionTypeOperations(info);
            result |= GetAddOperations(info);
            result |= GetNonRootOperations(info);
            result |= GetControlledItemOperations(info);

            // UndoCheckout is allowed for multi-selections too. For example, an added file
            // together with a checked-out file qualifies, but adding one checked-in or private
            // item removes the option.
            if (!info.IsAnyCheckedinSelected && !info.IsAnyPrivateSelected)
                result |= ItemMenuOperations.UndoCheckout;

            // EditXlink depends only on the first item, even when several are selected.
            if (info.FirstIsXlink)
                result |= ItemMenuOperations.EditXlink;

            return result;
        }

        static ItemMenuOperations GetSingleSelectionOperations(
            SelectedPathsGroupInfo info)
        {
            // Every operation from this helper needs exactly one selected item.
            if (info.SelectedCount != 1)
                return ItemMenuOperations.None;

            ItemMenuOperations result = ItemMenuOperations.None;

            // DiffWithPrevious needs a controlled file and is never offered for a directory.
            if (info.FirstIsControlled && !info.FirstIsDirectory)
                result |= ItemMenuOperations.DiffWithPrevious;

            if (!info.IsRootSelected)
                result |= ItemMenuOperations.Rename;

            if (!info.IsAnyPrivateSelected)
                result |= ItemMenuOperations.ViewPathPermissions;

            if (!info.IsAnyPrivateSelected && !info.IsEmptyWorkspace)
                result |= ItemMenuOperations.ShowAnnotate;

            // ShowHistory has one more condition than ShowAnnotate: no added item may be selected.
            if (!info.IsAnyPrivateSelected &&
                !info.IsAnyAddedSelected &&
                !info.IsEmptyWorkspace)
                result |= ItemMenuOperations.ShowHistory;

            return result;
        }

        static ItemMenuOperations GetSingleDirectorySelectionOperations(
            SelectedPathsGroupInfo info)
        {
            // NewFile and NewDirectory are offered for any single directory, even a private one.
            // CreateXlink and Paste additionally need the directory to be controlled.
            if (info.SelectedCount != 1 || !info.FirstIsDirectory)
                return ItemMenuOperations.None;

            ItemMenuOperations result =
                ItemMenuOperations.NewFile |
                ItemMenuOperations.NewDirectory;

            if (!info.FirstIsControlled)
                return result;

            result |= ItemMenuOperations.CreateXlink;

            if (info.HasCutItems)
                result |= ItemMenuOperations.Paste;

            return result;
        }

        static ItemMenuOperations GetRevisionTypeOperations(
            SelectedPathsGroupInfo info)
        {
            ItemMenuOperations result = ItemMenuOperations.None;

            // The offered type is the opposite of the current one. A mixed selection of binary and
            // text items gets both options.
            if (info.IsAnyBinSelected)
                result |= ItemMenuOperations.SetTxtRevisionType;

            if (info.IsAnyTextSelected)
                result |= ItemMenuOperations.SetBinRevisionType;

            return result;
        }

        static ItemMenuOperations GetAddOperations(
            SelectedPathsGroupInfo info)
        {
            ItemMenuOperations result = ItemMenuOperations.None;

            // Any item outside the workspace disables both Add and AddRecursive, even if other
            // conditions hold.
            if (info.IsAnyItemOutsideWorkspace)
                return result;

            if (info.IsAnyPrivateSelected)
                result |= ItemMenuOperations.Add;

            if (info.IsAnyDirectorySelected && !info.IsEmptyWorkspace)
                result |= ItemMenuOperations.AddRecursive;

            return result;
        }

        static ItemMenuOperations GetNonRootOperations(
            SelectedPathsGroupInfo info)
        {
            ItemMenuOperations result = ItemMenuOperations.None;

            // The root can never be deleted or cut. Cut also requires that no private item is
            // selected.
            if (info.IsRootSelected)
                return result;

            result |= ItemMenuOperations.Delete;

            if (!info.IsAnyPrivateSelected)
                result |= ItemMenuOperations.Cut;

            return result;
        }

        static ItemMenuOperations GetControlledItemOperations(
            SelectedPathsGroupInfo info)
        {
            ItemMenuOperations result = ItemMenuOperations.None;

            // Any private item in the selection disables Checkin, Checkout and LockAndCheckout.
            if (info.IsAnyPrivateSelected)
                return result;

            if (!info.IsEmptyWorkspace)
            {
                // For example, two checked-in files give no Checkin, but a checked-in file plus a
                // directory does get Checkin.
                if (info.IsAnyDirectorySelected || !info.IsAnyCheckedinSelected)
                    result |= ItemMenuOperations.Checkin;
            }

            if (!info.IsAnyDirectorySelected && !info.IsAnyCheckedoutSelected)
                result |= ItemMenuOperations.Checkout;

            // LockAndCheckout has the same conditions as Checkout, plus a selection of exactly one
            // item.
            if (!info.IsAnyDirectorySelected &&
                !info.IsAnyCheckedoutSelected &&
                info.SelectedCount == 1)
            {
                result |= ItemMenuOperations.LockAndCheckout;
            }

            return result;
        }
    }
}
