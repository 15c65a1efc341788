/*
 * Decides, from change-type flags and paths alone, whether one pending change depends on another,
 * with no state kept between calls. AllowsDependencies screens a candidate's flags first.
 * IsDependency then picks a rule by the kind of change: deletes accept only candidates moved out
 * from under them, and moved candidates go to IsMoveDependency. Every other case is a plain test
 * that the change's path lies inside the candidate's path.
 */
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Base checker to calculate the dependencies of a change.
    /// </summary>
    public class ApplyLocalChangesDependenciesChecker : IChangesDependenciesChecker
    {
        /// <summary>
        /// Deleting a parent directory allows indirect dependencies for it's
        /// children moved or deleted
        /// </summary>
        /// <param name="dependency"> depdendcy change info</param>
        /// <returns>if the dependecy allows indirect dependencies</returns>
        public bool AllowsIndirectDependencies(ChangeInfo dependency)
        {
            // Any one of these flags is enough. A change flagged only as Changed returns false.
            return ChangeTypesOperator.ContainsAny(dependency.ChangeTypes,
                ChangeTypes.Deleted | ChangeTypes.LocallyDeleted
                | ChangeTypes.LocallyMoved | ChangeTypes.Moved);
        }

        public bool AllowsDependencies(ChangeInfo change)
        {
            // The candidate needs at least one of these flags, or it can never be a dependency.
            if (!ChangeTypesOperator.ContainsAny(change.ChangeTypes,
                    ChangeTypes.Private | ChangeTypes.LocallyDeleted
                    | ChangeTypes.Changed | ChangeTypes.LocallyMoved | ChangeTypes.Ignored))
                return false;

            // Any change with the Ignored flag is turned away here, even though Ignored is in the
            // mask above.
            return !ChangeTypesOperator.AreAllSet(
                change.ChangeTypes, ChangeTypes.Ignored);
        }

        public bool IsDependency(ChangeInfo change, ChangeInfo candidate)
        {
            if (!AllowsDependencies(candidate))
                return false;

            // A candidate flagged only as Changed and/or CheckedOut is rejected, because simple
            // edits never hold up another change.
            if (!ChangeTypesOperator.ContainsOther(candidate.ChangeTypes,
                    ChangeTypes.Changed | ChangeTypes.CheckedOut))
            {
                return false;
            }

            if (ChangeTypesOperator.ContainsAny(change.ChangeTypes,
                ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
            {
                // Only moves out of the deleted path are dependencies
                if (!ChangeTypesOperator.ContainsAny(candidate.ChangeTypes,
                        ChangeTypes.LocallyMoved | ChangeTypes.Moved))
                    return false;

                // Example: deleting /src and a candidate moved from /src/a.cs gives true. The same
                // candidate moved from /lib/a.cs gives false.
                return PathHelper.IsContainedOn(candidate.OldPath, change.Path);
            }

            if (ChangeTypesOperator.ContainsAny(candidate.ChangeTypes,
                    ChangeTypes.LocallyMoved | ChangeTypes.Moved))
            {
                return IsMoveDependency(change, candidate);
            }

            // Example: a change at /src/a.cs depends on a private candidate directory /src, since
            // the file sits inside it.
            return PathHelper.IsContainedOn(change.Path, candidate.Path);
        }

        /// <summary>
        /// Three tests for a moved candidate, tried in order; the first that matches gives true.
        /// </summary>
        bool IsMoveDependency(ChangeInfo change, ChangeInfo candidate)
        {
            // The candidate moved away from the exact path the change now uses, so the change
            // depends on that path being freed. OldPath is checked for null before it is compared.
            if (candidate.OldPath != null
                && PathHelper.IsSameCleanPath(candidate.OldPath, change.Path))
            {
                return true;
            }

            // The change's own old location lies inside the candidate's new path.
            if (change.OldPath != null
                && PathHelper.IsContainedOn(change.OldPath, candidate.Path))
            {
                return true;
            }

            // Falls back to the same containment test used for changes that are not moves.
            return PathHelper.IsContainedOn(change.Path, candidate.Path);
        }

        private const ChangeTypes ALLOWS_INDIRECT_DEPENDENCIES =
            ChangeTypes.Deleted | ChangeTypes.LocallyDeleted
            | ChangeTypes.LocallyMoved | ChangeTypes.Moved;
    }
}
