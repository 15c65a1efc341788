using System;

namespace Codice.Client.Commands
{
    /// <summary>
    /// The flags of a change, as the status search combines them. The search marks a copied node
    /// as WkCopied or WkBranched; Copied stands for either, so callers test it with ContainsAny.
    /// </summary>
    [Flags]
    public enum ChangeTypes
    {
        None = 0,
        Added = 0x1,
        Deleted = 0x2,
        Moved = 0x4,
        Changed = 0x8,
        CheckedOut = 0x10,
        WkCopied = 0x20,
        WkBranched = 0x40,
        Copied = WkCopied | WkBranched,
        Replaced = 0x80,
        Private = 0x100,
        Ignored = 0x200,
        LocallyDeleted = 0x400,
        LocallyMoved = 0x800,
        HiddenChanged = 0x1000,
        Cloaked = 0x2000,
        DirWithChanges = 0x4000,
        UpToDate = 0x8000,
        MovedSrc = 0x10000
    }
}
