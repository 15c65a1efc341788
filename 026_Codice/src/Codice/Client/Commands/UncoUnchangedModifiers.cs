/*
 * Bit flags with two options, Recurse (1) and Silent (2), that combine freely.
 */
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum UncoUnchangedModifiers
    {
        None    = 0,
        Recurse = 1,
        Silent  = 2
    }
}
