/*
 * Formats localized messages saying that a merge-to first needs other merges: a single question,
 * or a list for several repositories. Both pass the same four values in the same order:
 * destination branch name, repository name, server and mount path.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeToNeededMergesMessages
    {
        public static string BuildMergeNeededQuestion(
            ClientMergeToResult.MergeInfo mergeInfo)
        {
           return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeToNeededQuestion,
                mergeInfo.DestinationBranchInfo.Name,
                mergeInfo.Mount.RepSpec.Name,
                mergeInfo.Mount.RepSpec.Server,
                mergeInfo.Mount.MountPath);
        }

        /// <summary>
        /// The output is the explanation, a blank line, then one line per needed merge. An empty
        /// list yields only the explanation and the blank line.
        /// </summary>
        public static string BuildMultiRepoMergeNeededMessage(
            List<ClientMergeToResult.MergeInfo> neededMerges)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeToMergeNeededExplanation));
            sb.AppendLine();

            foreach (ClientMergeToResult.MergeInfo info in neededMerges)
            {
                sb.AppendLine(
                    string.Format(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.MergeToMergeNeededBranch),
                        info.DestinationBranchInfo.Name,
                        info.Mount.RepSpec.Name,
                        info.Mount.RepSpec.Server,
                        info.Mount.MountPath));
            }

            return sb.ToString();
        }
    }
}
