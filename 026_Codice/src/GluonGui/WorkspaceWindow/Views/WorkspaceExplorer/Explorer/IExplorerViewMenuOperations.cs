/*
 * Actions the explorer view menu can run on the current selection. They range from source-control
 * commands to file edits and switches for showing private items.
 */
using PlasticGui.WorkspaceWindow.Items;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public interface IExplorerViewMenuOperations
    {
        SelectedPathsGroupInfo GetSelectedPathsGroupInfo();
        void Add();
        void AddRecursive();
        void Checkin();
        void Checkout();
        void LockAndCheckout();
        void CheckoutRecursive();
        void UndoCheckout();
        void UndoChanges();
        void Update();
        void DiffWithPrevious();
        void Rename();
        void Cut();
        void Paste();
        void Delete();
        void NewFile();
        void NewDirectory();
        /// <summary>
        /// Hiding and showing private items, and including or excluding their sizes, are separate
        /// calls here. The flag enum has just one bit for HidePrivate and one for
        /// ExcludePrivateSizes.
        /// </summary>
        void HidePrivateItems();
        void ShowPrivateItems();
        void IncludePrivateItemsSize();
        void ExcludePrivateItemsSize();
        void SwitchViewMode();
    }
}
