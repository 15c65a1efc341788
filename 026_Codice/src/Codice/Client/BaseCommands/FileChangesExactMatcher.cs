/*
 * Pairs a removed item with a new item whose content is identical, so both can be combined into a
 * move with full similarity. A candidate passes only if it is valid, has the same symlink status,
 * has the same size when it is not a symlink, passes the path-level check, and has a local hash
 * equal to the removed item's stored workspace hash. ProcessMatch folds the first passing
 * candidate, in list order, into a move. IsMatch just reports the result with a fixed score of 1.
 */
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal class FileChangesExactMatcher : FileChangesMatcher
    {
        internal override bool IsMatch(
            ChangeInfo removedFile,
            ChangeInfo candidate,
            out double similarityPerUnit)
        {
            similarityPerUnit = 1;
            int matchedPathLvls;
            return IsExactMatch(removedFile, candidate, 0, out matchedPathLvls);
        }

        bool IsExactMatch(
            ChangeInfo removedFile,
            ChangeInfo candidate,
            int lvlsToMatch,
            out int matchedPathLvls)
        {
            matchedPathLvls = -1;

            if (!IsValidCandidate(removedFile, candidate))
                return false;

            bool isRemovedSymLink = removedFile.DataType == CM.Common.EnumRevisionType.enSymLink;
            bool isCandidateSymLink = candidate.DataType == CM.Common.EnumRevisionType.enSymLink;

            if (isRemovedSymLink != isCandidateSymLink)
                return false;

            // Sizes are compared before hashing, so a candidate of a different size is rejected
            // without calling GetLocalHash; symlinks skip this and go straight to the path and
            // hash checks.
            if (!isRemovedSymLink)
            {
                if (candidate.LocalInfo.Size != removedFile.WkLocalInfo.Size)
                    return false;
            }

            if (!IsValidPathLvlsMatch(
                removedFile.Path, candidate.Path, lvlsToMatch, out matchedPathLvls))
            {
                return false;
            }

            return IsHashMatch(candidate, removedFile);
        }

        /// <summary>
        /// Compares the candidate's current local hash with the hash saved in the removed item's
        /// workspace info. Any exception, including one raised while reading the hash, is logged
        /// with both full paths and counts as no match.
        /// </summary>
        bool IsHashMatch(ChangeInfo candidate, ChangeInfo removedFile)
        {
            try
            {
                return candidate.GetLocalHash().Equals(
                    removedFile.WkLocalInfo.Hash);
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat(
                    "An error occurred when trying to match the removed item: {0} " +
                    "with the candidate item: {1}. Error: {2}{3}{4}",
                    removedFile.GetFullPath(),
                    candidate.GetFullPath(),
                    ex.Message,
                    System.Environment.NewLine,
                    ex.StackTrace);

                return false;
            }
        }

        protected override bool ProcessMatch(
            ChangeInfo removedFile,
            System.Collections.Generic.IList<ChangeInfo> changes,
            int lvlsToMatch)
        {
            int bestMatchLvls = -1;

            for (int i = 0; i < changes.Count; i++)
            {
                ChangeInfo candidate = changes[i];

                // A rejected candidate still reports its path-level count, which is recorded
                // before the loop moves on.
                if (!IsExactMatch(removedFile, candidate, lvlsToMatch, out bestMatchLvls))
                {
                    SetBestPathLvlMatch(removedFile, bestMatchLvls);
                    continue;
                }

                CombineRemovedAndPrivatedIntoMove(removedFile, candidate, 1.0, i, changes);
                return true;
            }

            return false;
        }

        static readonly Codice.LogWrapper.ILog mLog =
            Codice.LogWrapper.LogManager.GetLogger("WorkspaceStatus: FileChangesExactMatcher");
    }
}
