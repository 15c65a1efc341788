/*
 * Bit flags with one bit each, so annotation fields combine with OR; None is zero and sets no
 * field.
 */
using System;

namespace Codice.CM.Client.Gui
{
    [Flags]
    public enum AnnotateFields
    {
        None = 0,
        Author = 1 << 0,
        Changeset = 1 << 1,
        Branch = 1 << 2,
        Date = 1 << 3,
        LineAge = 1 << 4,
        ShowRevInMerge = 1 << 5
    }
}
