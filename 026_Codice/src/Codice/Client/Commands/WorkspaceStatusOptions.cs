/*
 * Bit flags that choose what a workspace status query finds and shows. The single options use bits
 * 0 to 20, and two composites bundle common sets.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum WorkspaceStatusOptions
    {
        None                  = 0,
        FindChanged           = 1,
        FindCheckouts         = 1<<1,
        FindAdded             = 1<<2,
        FindPrivates          = 1<<3,
        ShowIgnored           = 1<<4,
        FindDeleted           = 1<<5,
        FindLocallyDeleted    = 1<<6,
        FindMoved             = 1<<7,
        CalculateLocalMoves   = 1<<8,
        FindCopied            = 1<<9,
        FindReplaced          = 1<<10,
        CutIgnored            = 1<<11,
        FindDirWithChanges    = 1<<12,
        SplitModifiedMoved    = 1<<13,
        ShowHiddenChanges     = 1<<14,
        ShowUpToDate          = 1<<15,
        ProcessSymlinks       = 1<<16,
        SkipNotOnDisk         = 1<<17,
        FindMovedSrcAlone     = 1<<18,
        ShowCloaked           = 1<<19,
        SkipCheckIsCheckedoutChanged = 1<<20,

        /// <summary>
        /// Equals 2|4|32|128|512|1024 = 1702. It shares no bit with FindAllLocalChanges.
        /// </summary>
        FindAllControlledChanges = FindCheckouts
                             | FindAdded
                             | FindDeleted
                             | FindMoved
                             | FindCopied
                             | FindReplaced,

        /// <summary>
        /// Equals 1|64|256 = 321. Adding it to FindAllControlledChanges gives 2023.
        /// </summary>
        FindAllLocalChanges = FindChanged
                             | FindLocallyDeleted
                             | CalculateLocalMoves
    }
}
