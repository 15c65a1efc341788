/*
 * Checks whether a merge-to result still requires merges and whether the client can carry out the
 * one that is needed.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.Merge
{
    public class ClientMergeToResultChecker
    {
        public static bool HasNeededMerges(ClientMergeToResult clientMergeToResult)
        {
            return clientMergeToResult != null &&
                clientMergeToResult.NeededMerges.Count > 0;
        }

        /// <summary>
        /// Holds only for exactly one needed merge on the root mount. The list must not be null.
        /// </summary>
        public static bool CanProcessNeededMerge(
            List<ClientMergeToResult.MergeInfo> neededMerges)
        {
            return neededMerges.Count == 1 &&
                neededMerges[0].Mount.IsRoot;
        }
    }
}
