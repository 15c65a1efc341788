/*
 * Finds a repository name that is not in a given list by appending an increasing numeric suffix to
 * the proposal. For example, "repo" checked against existing "repo" and "repo_2" tries "repo_2"
 * and then returns "repo_3". A name absent from the list comes back unchanged.
 */
using System.Collections.Generic;

namespace PlasticGui
{
    public static class RepositoryNameChecker
    {
        public static string GetNonExistingRepositoryName(
            string proposedRepoName,
            List<string> existingRepoNames)
        {
            string proposedRepoNameIteration = proposedRepoName;
            int numberIterations = 2;

            while (RepositoryViewExist(proposedRepoNameIteration, existingRepoNames))
            {
                proposedRepoNameIteration = proposedRepoName + "_" + numberIterations.ToString();
                numberIterations++;
            }

            return proposedRepoNameIteration;
        }

        static bool RepositoryViewExist(string proposedRepoName, List<string> existingRepositoryNames)
        {
            foreach (string repoName in existingRepositoryNames)
            {
                // Matching is case-sensitive, so "Repo" does not collide with "repo".
                if (repoName.Equals(proposedRepoName, System.StringComparison.InvariantCulture))
                    return true;
            }
            return false;
        }
    }
}
