/*
 * Twenty flags from 1 to 524288, each a distinct power of two, so any set of item operations fits
 * in one int and is tested with bitwise AND; None is zero and means no operation.
 */
using System;

namespace PlasticGui.WorkspaceWindow.Items
{
    [Flags]
    public enum ItemMenuOperations
    {
        None = 0,
        UndoCheckout = 1,
        EditXlink = 2,
        DiffWithPrevious = 4,
        Rename = 8,
        ViewPathPermissions = 16,
        ShowAnnotate = 32,
        ShowHistory = 64,
        NewFile = 128,
        NewDirectory = 256,
        CreateXlink = 512,
        Paste = 1024,
        SetTxtRevisionType = 2048,
        SetBinRevisionType = 4096,
        Add = 8192,
        AddRecursive = 16384,
        Delete = 32768,
        Cut = 65536,
        Checkin = 131072,
        Checkout = 262144,
        LockAndCheckout = 524288
    }
}
