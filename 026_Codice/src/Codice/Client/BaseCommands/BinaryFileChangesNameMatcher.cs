/*
 * Pairs a removed non-text item with a newly appeared item that has the same file name, so the two
 * can be folded into a move. Both entry points run the same private IsMatch filter: the candidate
 * must be valid, the removed item must not be a symlink, the data types must be equal, the clean
 * file names must be the same, and the path-level check must pass. ProcessMatch walks the change
 * list in order and folds the first passing candidate into a move, scored from the binary change
 * ratio. IsMatch only reports the match and its score, without touching any list.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal class BinaryFileChangesNameMatcher : FileChangesMatcher
    {
        internal override bool IsMatch(
            ChangeInfo removedFile,
            ChangeInfo candidate,
            out double similarityPerUnit)
        {
            // Set first so the out value is zero whenever the name filter rejects the candidate.
            similarityPerUnit = 0.0;

            int matchedPathLvls;

            // Uses 0 for lvlsToMatch, whereas ProcessMatch receives the level count from its
            // caller.
            if (!IsMatch(removedFile, Path.GetFileName(removedFile.Path), 
                    candidate, 0, out matchedPathLvls))
                return false;

            similarityPerUnit = GetSimilarityPerUnit(GetBinChangesPerUnit(removedFile, candidate, 1.0));

            // Negative scores are clamped to zero here; ProcessMatch passes its score on without
            // this clamp.
            if (similarityPerUnit < 0.0)
                similarityPerUnit = 0.0;

            return true;
        }

        bool IsMatch(
            ChangeInfo removedFile,
            string removedFileName,
            ChangeInfo candidate,
            int lvlsToMatch,
            out int matchedPathLvls)
        {
            matchedPathLvls = -1;

            if (!IsValidCandidate(removedFile, candidate))
                return false;

            // Symlinks are never paired by name, whatever the candidate is.
            if (removedFile.DataType == EnumRevisionType.enSymLink)
                return false;

            if (removedFile.DataType != candidate.DataType)
                return false;

            // Names are compared with IsSameCleanPath rather than plain string equality, so the
            // path helper's normalization decides the match.
            if (!Codice.Client.Common.PathHelper.IsSameCleanPath(removedFileName, Path.GetFileName(candidate.Path)))
                return false;

            return IsValidPathLvlsMatch(
                removedFile.Path, candidate.Path, lvlsToMatch, out matchedPathLvls);
        }

        protected override bool ProcessMatch(
            ChangeInfo removedFile,
            System.Collections.Generic.IList<ChangeInfo> changes,
            int lvlsToMatch)
        {
            string removedFileName = Path.GetFileName(removedFile.Path);
            int bestMatchLvls;
            for (int i = 0; i < changes.Count; i++)
            {
                ChangeInfo candidate = changes[i];
                // On rejection, the level count reported for this candidate is recorded through
                // SetBestPathLvlMatch before the next one is tried; the first accepted candidate
                // ends the search.
                if (!IsMatch(removedFile, removedFileName, candidate, lvlsToMatch, out bestMatchLvls))
                {
                    SetBestPathLvlMatch(removedFile, bestMatchLvls);
                    continue;
                }

                double similarityPerUnit = GetSimilarityPerUnit(GetBinChangesPerUnit(removedFile, candidate, 1.0));
                CombineRemovedAndPrivatedIntoMove(removedFile, candidate, similarityPerUnit, i, changes);
                return true;
            }

            return false;
        }

        protected override bool CanMatched(ChangeInfo removedFile, int lvlsToMatch)
        {
            // Text files are excluded; every other type falls through to the base rule.
            if (removedFile.DataType == EnumRevisionType.enTextFile)
                return false;

            return base.CanMatched(removedFile, lvlsToMatch);
        }
    }
}
