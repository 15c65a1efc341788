/*
 * Bit flags for ls printing: each of the five options is a single bit, so any set combines with |,
 * and None (0) means no option.
 */
using System;

namespace Codice.Client.BaseCommands.Ls
{
    [Flags]
    public enum LsPrinterOptions
    {
        None = 0,
        ShowSymLinks = 0x1,
        PrintRecursive = 0x2,
        PrintGuids = 0x4,
        PrintPrivates = 0x8,
        PrintCmPathOnly = 0x10
    }
}
