/*
 * Declares the byte-backed status a tree node can carry, with Normal as 0, and an interface that
 * decides whether two names count as the same.
 */
using System;

namespace Codice.CM.Common.Tree
{
    //
    // Enum Definitions
    //

    public enum TreeNodeStatus : byte
    {
        Normal = 0,
        Added = 1,
        Deleted = 2,
        MovedSrc = 3,
        MovedDst = 4,
        Copied = 5,
    }

    //
    // Interface Definitions
    //

    public interface INameComparer
    {
        bool IsSameName(string nameA, string nameB);
    }
}
