/*
 * Turns a locally deleted change into a local move by pairing it with a private change. TryMatch
 * lets the subclass veto the attempt through CanMatched, then hands the work to ProcessMatch,
 * which uses GetMatches, IsValidCandidate and IsValidPathLvlsMatch to pick a candidate. The
 * matcher then rewrites the removed change in place with CombineRemovedAndPrivatedIntoMove, or
 * builds a separate move with CreateMovedChange. Each instance remembers, per removed change, the
 * highest number of matching parent levels it has recorded, so later calls on the same matcher can
 * compare against it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Pairs a locally deleted item with a private one into a local move. A candidate must be
    /// private and of the kind the matcher takes; the parent directory names of both paths must
    /// agree, counting up from the item, for at least lvlsToMatch levels.
    /// </summary>
    internal abstract class ChangesMatcher
    {
        protected abstract bool IsFsValidCandidate(ChangeInfo removed, ChangeInfo candidate);

        protected abstract bool ProcessMatch(
            ChangeInfo removed, IList<ChangeInfo> changes, int lvlsToMatch);

        protected abstract IList<ChangeInfo> GetMatches(
            ChangeInfo removed, IList<ChangeInfo> changes);

        protected virtual bool CanMatched(ChangeInfo removed, int lvlsToMatch)
        {
            return true;
        }

        /// <summary>
        /// CanMatched runs first and defaults to true, so ProcessMatch only runs for removed
        /// changes that the subclass allows.
        /// </summary>
        internal bool TryMatch(ChangeInfo removed, IList<ChangeInfo> changes, int lvlsToMatch)
        {
            if (!CanMatched(removed, lvlsToMatch))
                return false;

            return ProcessMatch(removed, changes, lvlsToMatch);
        }

        internal IList<ChangeInfo> GetMatchCandidates(ChangeInfo removed, IList<ChangeInfo> changes)
        {
            return GetMatches(removed, changes);
        }

        /// <summary>
        /// Returns -1 when nothing is recorded, so a first match of even zero levels beats it in
        /// SetBestPathLvlMatch.
        /// </summary>
        internal int GetBestPathLvlMatch(ChangeInfo removed)
        {
            int result;
            return mBestPathLvlMatches.TryGetValue(removed, out result) ? result : -1;
        }

        protected bool IsValidCandidate(ChangeInfo removed, ChangeInfo candidate)
        {
            // The candidate must carry the Private flag before the subclass's file-system check
            // runs.
            if (!ChangeTypesOperator.AreAllSet(candidate.ChangeTypes, ChangeTypes.Private))
                return false;

            return IsFsValidCandidate(removed, candidate);
        }

        protected static bool IsValidPathLvlsMatch(
            string removedPath, string candidatePath, int lvlsToMatch, out int matchedPathLvls)
        {
            string[] removedParents = GetParentNames(removedPath);
            string[] candidateParents = GetParentNames(candidatePath);

            matchedPathLvls = 0;

            // Walks both parent lists from the innermost directory outward, ignoring case, and
            // stops at the first difference. Example: "/a/src/x.cs" gives [a, src] and
            // "/b/src/y.cs" gives [b, src], so src matches, a differs from b, and matchedPathLvls
            // is 1. That passes for lvlsToMatch 1 but fails for 2, and lvlsToMatch 0 always
            // passes.
            int i = removedParents.Length - 1;
            int j = candidateParents.Length - 1;

            while (i >= 0 && j >= 0 && string.Equals(
                removedParents[i], candidateParents[j], StringComparison.OrdinalIgnoreCase))
            {
                matchedPathLvls++;
                i--;
                j--;
            }

            return matchedPathLvls >= lvlsToMatch;
        }

        protected void SetBestPathLvlMatch(ChangeInfo removed, int matchedPathLvls)
        {
            // Only a strictly higher count replaces the stored one, so ties keep the first value.
            if (matchedPathLvls > GetBestPathLvlMatch(removed))
                mBestPathLvlMatches[removed] = matchedPathLvls;
        }

        /// <summary>
        /// The removed change becomes the local move to the candidate's path, and the candidate
        /// leaves the list of changes.
        /// </summary>
        protected static void CombineRemovedAndPrivatedIntoMove(
            ChangeInfo removed,
            ChangeInfo candidate,
            double similarityPerUnit,
            int candidateIndex,
            IList<ChangeInfo> changes)
        {
            // Swaps LocallyDeleted for LocallyMoved and keeps every other flag.
            removed.ChangeTypes = ChangeTypesOperator.RemoveTypes(
                removed.ChangeTypes, ChangeTypes.LocallyDeleted) | ChangeTypes.LocallyMoved;
            // OldPath has to be set before Path is overwritten, or the deleted location would be
            // lost.
            removed.OldPath = removed.Path;
            removed.Path = candidate.Path;
            removed.LocalInfo = candidate.LocalInfo;
            removed.SimilarityPerUnit = similarityPerUnit;

            // candidateIndex must be the candidate's position in changes, and the items after it
            // shift down by one.
            changes.RemoveAt(candidateIndex);
        }

        /// <summary>
        /// Unlike the combine step, this leaves both inputs and the list untouched. The item
        /// identity comes from the removed change and the new location from the candidate.
        /// </summary>
        protected static ChangeInfo CreateMovedChange(
            ChangeInfo removed, ChangeInfo candidate, double similarityPerUnit)
        {
            ChangeInfo result = new ChangeInfo();
            result.ChangeTypes = ChangeTypesOperator.RemoveTypes(
                removed.ChangeTypes, ChangeTypes.LocallyDeleted) | ChangeTypes.LocallyMoved;
            result.OldPath = removed.Path;
            result.Path = candidate.Path;
            result.LocalInfo = candidate.LocalInfo;
            result.RevInfo = removed.RevInfo;
            result.Mount = removed.Mount;
            result.DataType = removed.DataType;
            result.WkLocalInfo = removed.WkLocalInfo;
            result.SimilarityPerUnit = similarityPerUnit;
            return result;
        }

        static string[] GetParentNames(string path)
        {
            // A null directory, as for a root path, becomes empty, which gives no parent names and
            // so zero matched levels.
            string parent = Path.GetDirectoryName(path) ?? string.Empty;
            return parent.Split(
                new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        readonly Dictionary<ChangeInfo, int> mBestPathLvlMatches =
            new Dictionary<ChangeInfo, int>();
    }
}
