/*
 * Counts how many parent folder names two paths share, walking upward from the folder that holds
 * the file, up to a limit given by the caller; the first differing folder stops the count.
 */
using System.IO;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal static class MatchedPathLvlsCalculator
    {
        internal static int GetMatchedPathLvls(
            string originalPath, string candidatePath, int maxLvlsToMatch)
        {
            return GetMatchedPathLvls(originalPath, candidatePath, maxLvlsToMatch, Path.DirectorySeparatorChar);
        }

        internal static int GetMatchedPathLvls(
            string originalPath, string candidatePath, int maxLvlsToMatch,
            char directorySeparator)
        {
            int lvlsMatched = 0;

            if (maxLvlsToMatch == 0)
                return lvlsMatched;

            string[] originalItems = originalPath.Split(directorySeparator);
            string[] candidateItems = candidatePath.Split(directorySeparator);

            // The file name is the last element and is skipped by starting at i = 2, so the limit
            // is raised by one; it is then clamped to both lengths to keep indexes in range.
            // Example: a/b/c/f.txt and x/b/c/f.txt with limit 2 give a bound of 3, so c is
            // compared with c and b with b, and 2 is returned.
            maxLvlsToMatch++;

            if (originalItems.Length < maxLvlsToMatch)
                maxLvlsToMatch = originalItems.Length;

            if (candidateItems.Length < maxLvlsToMatch)
                maxLvlsToMatch = candidateItems.Length;

            for (int i = 2; i <= maxLvlsToMatch; i++)
            {
                string originalItem = originalItems[originalItems.Length-i];
                string candidateItem = candidateItems[candidateItems.Length-i];

                if (!Codice.Client.Common.PathHelper.IsSameCleanPath(originalItem, candidateItem))
                    return lvlsMatched;

                lvlsMatched++;
            }

            return lvlsMatched;
        }
    }
}
