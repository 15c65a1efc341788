using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace Codice.Client.Commands
{
    /// <summary>
    /// Pairs the locally deleted items of a list of changes with its private items into local
    /// moves, trying its matchers in order; each subclass handles files or directories.
    /// </summary>
    public abstract class DiskMovedSearcher
    {
        internal abstract ChangesMatcher[] GetMatchers();

        protected abstract bool IsSearchedKind(ChangeInfo removed);

        /// <summary>
        /// Turns each removed item that matches into the move, leaving the matched private item
        /// out of the list.
        /// </summary>
        public void ProcessMoved(IList<ChangeInfo> changes)
        {
            ChangesMatcher[] matchers = GetMatchers();

            foreach (ChangeInfo removed in new List<ChangeInfo>(changes))
            {
                if (!IsRemoved(removed))
                    continue;

                foreach (ChangesMatcher matcher in matchers)
                {
                    if (matcher.TryMatch(removed, changes, 0))
                        break;
                }
            }
        }

        /// <summary>
        /// Every move a removed item could be, without changing the list.
        /// </summary>
        public List<ChangeInfo> GetMatches(IList<ChangeInfo> changes)
        {
            List<ChangeInfo> result = new List<ChangeInfo>();
            ChangesMatcher[] matchers = GetMatchers();

            foreach (ChangeInfo removed in changes)
            {
                if (!IsRemoved(removed))
                    continue;

                foreach (ChangesMatcher matcher in matchers)
                    result.AddRange(matcher.GetMatchCandidates(removed, changes));
            }

            return result;
        }

        bool IsRemoved(ChangeInfo change)
        {
            return ChangeTypesOperator.AreAllSet(change.ChangeTypes, ChangeTypes.LocallyDeleted)
                && IsSearchedKind(change);
        }
    }
}
