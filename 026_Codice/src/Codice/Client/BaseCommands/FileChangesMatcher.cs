/*
 * Base class for matchers that pair a removed file with private files. Every candidate that
 * IsMatch accepts is kept as a moved change together with its similarity. Subclasses provide
 * IsMatch and can derive the similarity from a binary change ratio using the helpers below.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// A matcher of removed files: candidates are private files, and IsMatch tells how similar a
    /// candidate is (1.0 for the same data).
    /// </summary>
    internal abstract class FileChangesMatcher : ChangesMatcher
    {
        internal abstract bool IsMatch(
            ChangeInfo removedFile, ChangeInfo candidate, out double similarityPerUnit);

        /// <summary>
        /// Directories are never candidates for a removed file.
        /// </summary>
        protected override bool IsFsValidCandidate(ChangeInfo removed, ChangeInfo candidate)
        {
            return !candidate.IsDirectory;
        }

        protected override IList<ChangeInfo> GetMatches(
            ChangeInfo removedFile, IList<ChangeInfo> changes)
        {
            List<ChangeInfo> result = new List<ChangeInfo>();

            foreach (ChangeInfo candidate in changes)
            {
                double similarityPerUnit;
                // All accepted candidates are returned, not only the most similar one.
                if (IsMatch(removedFile, candidate, out similarityPerUnit))
                    result.Add(CreateMovedChange(removedFile, candidate, similarityPerUnit));
            }

            return result;
        }

        protected static double GetBinChangesPerUnit(
            ChangeInfo removedFile, ChangeInfo candidate, double maxAllowedChangesPerUnit)
        {
            // A removed file without revision info is treated as size 0.
            long removedSize = removedFile.RevInfo == null ? 0 : removedFile.RevInfo.Size;

            return FileSimilarityCalculator.GetBinChangesPerUnit(
                removedSize, candidate.LocalInfo.Size, maxAllowedChangesPerUnit);
        }

        protected static double GetSimilarityPerUnit(double changesPerUnit)
        {
            // For example, 0.25 changes per unit gives a similarity of 0.75.
            return 1.0 - changesPerUnit;
        }
    }
}
