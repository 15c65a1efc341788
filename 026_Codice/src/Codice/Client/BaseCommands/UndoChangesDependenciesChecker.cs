/*
 * Decides whether a candidate change depends on another change by comparing their paths, old paths
 * and change-type flags. Private or ignored candidates never depend, and a shared path always
 * makes a dependency. Otherwise the candidate must pass a ContainsOther test on Changed and
 * CheckedOut, and the change's own type chooses the rule. Added or copied changes claim candidates
 * under their path or moved out of it. Deleted changes claim only moved candidates that came from
 * under their path. Moved changes claim candidates at their old path, or deleted candidates
 * containing it. Changes of any other type claim nothing beyond a shared path.
 */
using Codice.Client.Commands;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class UndoChangesDependenciesChecker : IChangesDependenciesChecker
    {
        public bool IsDependency(ChangeInfo change, ChangeInfo candidate)
        {
            if (!AllowsDependencies(candidate))
                return false;

            // Same path wins before any type is checked.
            if (PathHelper.IsSameCleanPath(change.Path, candidate.Path))
                return true;

            if (!candidate.ChangeTypes.ContainsOther(ChangeTypes.Changed |
                                                     ChangeTypes.CheckedOut))
                return false;

            // For added or copied changes, a candidate inside the change's path, or moved from
            // inside it, depends on it.
            if (change.ChangeTypes.ContainsAny(ChangeTypes.Added |
                                               ChangeTypes.Copied))
            {
                if (PathHelper.IsContainedOn(candidate.Path, change.Path))
                    return true;

                if (!candidate.ChangeTypes.ContainsAny(ChangeTypes.LocallyMoved |
                                                       ChangeTypes.Moved))
                    return false;

                return PathHelper.IsContainedOn(candidate.OldPath, change.Path);
            }

            // For deleted changes, only candidates moved from under the deleted path depend on it.
            if (change.ChangeTypes.ContainsAny(ChangeTypes.Deleted |
                                               ChangeTypes.LocallyDeleted))
            {
                if (!candidate.ChangeTypes.ContainsAny(ChangeTypes.LocallyMoved |
                                                       ChangeTypes.Moved))
                    return false;

                return PathHelper.IsContainedOn(candidate.OldPath, change.Path);
            }

            // From here only moved changes can yield a dependency.
            if (!change.ChangeTypes.ContainsAny(ChangeTypes.LocallyMoved |
                                                ChangeTypes.Moved))
                return false;

            // A deleted candidate depends if it contains the old path; any other candidate must
            // sit exactly at that old path.
            if (candidate.ChangeTypes.ContainsAny(ChangeTypes.Deleted |
                                                  ChangeTypes.LocallyDeleted))
                return PathHelper.IsContainedOn(change.OldPath, candidate.Path);

            return PathHelper.IsSameCleanPath(change.OldPath, candidate.Path);
        }

        public bool AllowsIndirectDependencies(ChangeInfo dependency)
        {
            return dependency.ChangeTypes.ContainsAny(ALLOWS_INDIRECT_DEPENDENCIES);
        }

        public bool AllowsDependencies(ChangeInfo change)
        {
            return !change.ChangeTypes.ContainsAny(NOT_ALLOWS_DEPENDENCIES);
        }

        /// <summary>
        /// Change kinds through which dependencies may propagate onward.
        /// </summary>
        const ChangeTypes ALLOWS_INDIRECT_DEPENDENCIES =
            ChangeTypes.Added |
            ChangeTypes.Deleted |
            ChangeTypes.LocallyDeleted |
            ChangeTypes.LocallyMoved |
            ChangeTypes.Moved;

        /// <summary>
        /// Candidates carrying either flag are excluded by AllowsDependencies.
        /// </summary>
        const ChangeTypes NOT_ALLOWS_DEPENDENCIES =
            ChangeTypes.Private |
            ChangeTypes.Ignored;
    }
}
