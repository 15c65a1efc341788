/*
 * Judges which pending changes a checked-in change cannot go without, for
 * ChangesDependenciesFinder. IsDependency tests a candidate against a change by their change types
 * and paths. AllowsDependencies screens both sides, and AllowsIndirectDependencies lets the finder
 * follow the dependencies of new, moved, copied, private or deleted items.
 */
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Dependencies of a checkin (or shelve): a new or moved item needs the new or moved
    /// directories that hold it, a deleted directory needs the items moved out of it, and a move
    /// needs the changes at its source.
    /// </summary>
    public class CheckinChangesDependenciesChecker : IChangesDependenciesChecker
    {
        public bool AllowsIndirectDependencies(ChangeInfo dependency)
        {
            return ChangeTypesOperator.ContainsAny(
                dependency.ChangeTypes, ALLOWS_INDIRECT_DEPENDENCIES);
        }

        public bool AllowsDependencies(ChangeInfo change)
        {
            // True only when the types hold something besides ignored, cloaked or hidden-changed;
            // a change that is only ignored gives false.
            return ChangeTypesOperator.ContainsOther(change.ChangeTypes, NOT_CHECKED_IN_TYPES);
        }

        public bool IsDependency(ChangeInfo change, ChangeInfo candidate)
        {
            if (!AllowsDependencies(candidate))
                return false;

            // For a deleted directory, only candidates moved out of it count: their old path must
            // lie under its path.
            if (ChangeTypesOperator.ContainsAny(change.ChangeTypes,
                    ChangeTypes.Deleted | ChangeTypes.LocallyDeleted))
            {
                if (!ChangeTypesOperator.ContainsAny(candidate.ChangeTypes, MOVED_TYPES))
                    return false;

                return PathHelper.IsContainedOn(candidate.OldPath, change.Path);
            }

            // A candidate moved away from exactly this change's path counts, whatever this
            // change's own type.
            if (ChangeTypesOperator.ContainsAny(candidate.ChangeTypes, MOVED_TYPES) &&
                candidate.OldPath != null &&
                PathHelper.IsSameCleanPath(candidate.OldPath, change.Path))
                return true;

            if (!ChangeTypesOperator.ContainsAny(candidate.ChangeTypes, NEW_PARENT_TYPES))
                return false;

            // Otherwise the candidate must be new, copied or moved and contain this change's path,
            // as its parent.
            return PathHelper.IsContainedOn(change.Path, candidate.Path);
        }

        const ChangeTypes MOVED_TYPES = ChangeTypes.LocallyMoved | ChangeTypes.Moved;

        const ChangeTypes NEW_PARENT_TYPES =
            ChangeTypes.Added | ChangeTypes.Private | ChangeTypes.Copied | MOVED_TYPES;

        const ChangeTypes ALLOWS_INDIRECT_DEPENDENCIES =
            NEW_PARENT_TYPES | ChangeTypes.Deleted | ChangeTypes.LocallyDeleted;

        const ChangeTypes NOT_CHECKED_IN_TYPES =
            ChangeTypes.Ignored | ChangeTypes.Cloaked | ChangeTypes.HiddenChanged;
    }
}
