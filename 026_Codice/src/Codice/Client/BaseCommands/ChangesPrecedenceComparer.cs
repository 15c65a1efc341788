/*
 * Sorts pending changes into a precedence order: ignored changes come after all others, changes
 * that pass IsModified come just before them, and moves, deletes and adds are then ranked by how
 * their paths relate. Compare classifies both changes with the static flag tests and walks the
 * categories in a fixed sequence, returning at the first rule that separates the pair. The order
 * of the if blocks therefore defines the precedence. Ties fall back to the path sorter that
 * PathHelper supplies.
 */
namespace Codice.Client.BaseCommands
{
    using System;
    using System.Collections.Generic;

    using Codice.Client.Common;
    using Codice.Client.Commands;

    public class ChangesPrecedenceComparer : IComparer<ChangeInfo>
    {
        public int Compare(ChangeInfo x, ChangeInfo y)
        {
            // The same instance is equal to itself, which also makes a null paired with null
            // compare as 0 without reading any flags.
            if (object.ReferenceEquals(x, y))
                return 0;

            if (IsIgnored(x))
            {
                if (!IsIgnored(y))
                    return 1;

                // Two ignored changes are ordered only by path.
                return pathComparer.Compare(x.Path, y.Path);
            }

            if (IsIgnored(y))
                return -1;

            // This is reached only when neither change is ignored, so ignored outranks modified.
            if (IsModified(x))
            {
                if (!IsModified(y))
                    return 1;

                return pathComparer.Compare(x.Path, y.Path);
            }

            if (IsModified(y))
                return -1;

            // Both changes must be moves; a single move falls through to the delete and add rules.
            // For example, with x moving a to b and y moving b to c, x.Path b equals y.OldPath b,
            // so the result is 1 and y, which frees b, sorts first.
            if (IsMoved(x) && IsMoved(y))
            {
                if (PathHelper.IsSamePath(x.Path, y.OldPath))
                {
                    return 1;
                }

                if (PathHelper.IsSamePath(x.OldPath, y.Path))
                {
                    return -1;
                }

                if (PathHelper.IsContainedOn(y.OldPath, x.Path))
                {
                    return -1;
                }

                if (PathHelper.IsContainedOn(x.OldPath, y.Path))
                {
                    return 1;
                }

                return pathComparer.Compare(x.Path, y.Path);
            }

            if (IsDeleted(x))
            {
                // Two deletions are sorted in reverse path order.
                if (IsDeleted(y))
                    return -pathComparer.Compare(x.Path, y.Path);

                if (IsMoved(y))
                {
                    if (PathHelper.IsContainedOn(y.OldPath, x.Path))
                    {
                        return 1;
                    }

                    if (PathHelper.IsContainedOn(y.Path, x.Path))
                    {
                        return -1;
                    }

                    return pathComparer.Compare(x.Path, y.Path);
                }

                if (IsAdded(y) && PathHelper.IsContainedOn(y.Path, x.Path))
                {
                    return -1;
                }

                return pathComparer.Compare(x.Path, y.Path);
            }

            if (IsDeleted(y))
            {
                // Only a move or a contained add returns here; any other x falls through to the
                // add rules below.
                if (IsMoved(x))
                {
                    if (PathHelper.IsContainedOn(x.OldPath, y.Path))
                    {
                        return -1;
                    }

                    if (PathHelper.IsContainedOn(x.Path, y.Path))
                    {
                        return 1;
                    }

                    return pathComparer.Compare(x.Path, y.Path);
                }

                if (IsAdded(x) && PathHelper.IsContainedOn(x.Path, y.Path))
                {
                    return 1;
                }
            }

            // Adds sort before changes of other kinds, except when y is a move whose path relates
            // to x's path through IsContainedOn.
            if (IsAdded(x))
            {
                if (!IsAdded(y))
                {
                    if (IsMoved(y) && PathHelper.IsContainedOn(x.Path, y.Path))
                        return 1;

                    return -1;
                }

                return pathComparer.Compare(x.Path, y.Path);
            }

            if (IsAdded(y))
            {
                if (IsMoved(x) && PathHelper.IsContainedOn(y.Path, x.Path))
                    return -1;

                return 1;
            }

            // Remaining pairs, such as two changes that are neither ignored, modified, moved,
            // deleted nor added, are ordered by path.
            return pathComparer.Compare(x.Path, y.Path);
        }

        static bool IsIgnored(ChangeInfo change)
        {
            return change.ChangeTypes.AreAllSet(ChangeTypes.Ignored);
        }

        static bool IsModified(ChangeInfo change)
        {
            // The result is the negation of ContainsOther over the Changed and CheckedOut flags.
            return !change.ChangeTypes.ContainsOther(
                ChangeTypes.Changed | ChangeTypes.CheckedOut);
        }

        /// <summary>
        /// A move that also carries a delete flag is not treated as a move, so the deleted rules
        /// apply to it; IsAdded applies the same exclusion.
        /// </summary>
        static bool IsMoved(ChangeInfo change)
        {
            if (!change.ChangeTypes.ContainsAny(
                ChangeTypes.LocallyMoved | ChangeTypes.Moved))
            { 
                return false; 
            }

            return !change.ChangeTypes.ContainsAny(
                ChangeTypes.Deleted | ChangeTypes.LocallyDeleted);
        }

        static bool IsAdded(ChangeInfo change)
        {
            if (!change.ChangeTypes.ContainsAny(
                ChangeTypes.Private | ChangeTypes.Added))
            {
                return false;
            }

            return !change.ChangeTypes.ContainsAny(
                ChangeTypes.Deleted | ChangeTypes.LocallyDeleted);
        }

        static bool IsDeleted(ChangeInfo change)
        {
            return change.ChangeTypes.ContainsAny(
                ChangeTypes.Deleted | ChangeTypes.LocallyDeleted);
        }

        /// <summary>
        /// Each comparer instance holds its own sorter, and every path tie-break goes through it.
        /// </summary>
        System.StringComparer pathComparer = PathHelper.GetPathSorter();
    }
}
