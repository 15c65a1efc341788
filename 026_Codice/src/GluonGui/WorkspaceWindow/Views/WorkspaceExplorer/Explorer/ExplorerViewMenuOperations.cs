/*
 * Flag set of the explorer view's menu operations, one bit each from bit 0 to bit 17, so several
 * can be enabled in one value.
 */
using System;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    [Flags]
    public enum ExplorerViewMenuOperations
    {
        /// <summary>
        /// None is zero, so it means no operation is available and is not a flag to test.
        /// </summary>
        None = 0,
        DiffWithPrevious = 1 << 0,
        Delete = 1 << 1,
        Add = 1 << 2,
        AddRecursive = 1 << 3,
        Checkin = 1 << 4,
        Checkout = 1 << 5,
        LockAndCheckout = 1 << 6,
        CheckoutRecursive = 1 << 7,
        UndoCheckout = 1 << 8,
        UndoChanges = 1 << 9,
        Update = 1 << 10,
        Cut = 1 << 11,
        Paste = 1 << 12,
        Rename = 1 << 13,
        NewFile = 1 << 14,
        NewDirectory = 1 << 15,
        HidePrivate = 1 << 16,
        ExcludePrivateSizes = 1 << 17,
    }
}
