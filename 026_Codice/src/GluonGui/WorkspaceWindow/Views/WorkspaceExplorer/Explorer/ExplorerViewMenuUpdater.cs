/*
 * Turns a summary of the selected paths into the set of explorer menu operations to enable, OR-ing
 * flags into one ExplorerViewMenuOperations value. The checks run in a fixed order with two early
 * exits: no selection, and any selected item outside the workspace.
 */
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Items;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class ExplorerViewMenuUpdater
    {
        public static ExplorerViewMenuOperations GetAvailableMenuOperations(SelectedPathsGroupInfo info)
        {
            // HidePrivate and ExcludePrivateSizes are offered even with nothing selected.
            ExplorerViewMenuOperations result = ExplorerViewMenuOperations.None;
            result |= ExplorerViewMenuOperations.HidePrivate;
            result |= ExplorerViewMenuOperations.ExcludePrivateSizes;

            if (info.SelectedCount == 0)
                return result;

            // Delete and the single-selection items below are offered even for items outside the
            // workspace.
            result |= ExplorerViewMenuOperations.Delete;

            // False as soon as any selected item is private; most operations below require it to
            // be true.
            bool bIsPrivateAvailableForModifying = !info.IsAnyPrivateSelected;

            bool bIsSimpleSelection = info.SelectedCount == 1;

            bool bIsWholeSelectionDirectory = info.IsDirectoryEverySelected;
            bool bIsWholeSelectionCheckedin = info.IsCheckedinEverySelected;
            bool bIsWholeSelectionChanged = info.IsChangedEverySelected;
            bool bIsWholeSelectionCheckedout = info.IsCheckedoutEverySelected;
            bool bIsNoneSelectionDirectory = info.IsAnyDirectorySelected;

            bool bExistsAnyItemOutsideWorkspace = info.IsAnyItemOutsideWorkspace;

            if (bIsSimpleSelection && bIsWholeSelectionDirectory)
            {
                result |= ExplorerViewMenuOperations.NewFile;
                result |= ExplorerViewMenuOperations.NewDirectory;
            }

            if (bIsSimpleSelection)
                result |= ExplorerViewMenuOperations.Rename;

            // out of workspace
            if (bExistsAnyItemOutsideWorkspace)
                return result;

            // Add is offered only when at least one private item is selected.
            if (!bIsPrivateAvailableForModifying)
                result |= ExplorerViewMenuOperations.Add;

            if (bIsNoneSelectionDirectory)
                result |= ExplorerViewMenuOperations.AddRecursive;

            // Checkin is offered when nothing private is selected, unless the whole selection is
            // checked in and no directory is among it. Example: one checked-in file gives no
            // Checkin, but a checked-in directory does.
            if (bIsPrivateAvailableForModifying && !(!bIsNoneSelectionDirectory && bIsWholeSelectionCheckedin))
                result |= ExplorerViewMenuOperations.Checkin;

            // Checkout is withheld when every selected item is already checked out or every item
            // is a directory; LockAndCheckout adds the need for a single item.
            if (bIsPrivateAvailableForModifying && !bIsWholeSelectionCheckedout && !bIsWholeSelectionDirectory)
                result |= ExplorerViewMenuOperations.Checkout;

            if (bIsPrivateAvailableForModifying && !bIsWholeSelectionCheckedout && !bIsWholeSelectionDirectory && bIsSimpleSelection)
                result |= ExplorerViewMenuOperations.LockAndCheckout;

            if (bIsPrivateAvailableForModifying && bIsNoneSelectionDirectory)
                result |= ExplorerViewMenuOperations.CheckoutRecursive;

            if (bIsWholeSelectionCheckedout)
                result |= ExplorerViewMenuOperations.UndoCheckout;

            if (bIsWholeSelectionChanged)
                result |= ExplorerViewMenuOperations.UndoChanges;

            if (bIsPrivateAvailableForModifying)
                result |= ExplorerViewMenuOperations.Update;

            // DiffWithPrevious needs exactly one non-private item that is not a directory.
            if (bIsSimpleSelection && (bIsPrivateAvailableForModifying != false) && !bIsWholeSelectionDirectory)
                result |= ExplorerViewMenuOperations.DiffWithPrevious;

            if (bIsPrivateAvailableForModifying)
                result |= ExplorerViewMenuOperations.Cut;

            // Paste needs a single non-private directory as its target and something previously
            // cut.
            if (bIsSimpleSelection && bIsWholeSelectionDirectory && (bIsPrivateAvailableForModifying != false) && info.HasCutItems)
                result |= ExplorerViewMenuOperations.Paste;

            return result;
        }
    }
}
