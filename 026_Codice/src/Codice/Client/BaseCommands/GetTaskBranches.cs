/*
 * Finds the branches that belong to an issue-tracker task. The task id is split into a prefix and
 * a number using the branch prefixes configured for the workspace's issue tracker. A find query
 * then fetches every branch whose name ends in that number. Only candidates whose short name is
 * the prefix followed by the number, ignoring leading zeros, are kept. Matches are collected
 * without duplicates per repository, and no match at all is reported as null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Utils;

using Codice.CM.Common;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Client.Common.Threading;
using Codice.Client.Common.EventTracking;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class GetTaskBranchesCmdImpl : CmdImpl
    {
        public GetTaskBranchesCmdImpl(ICmdNotifier notifier) : base (notifier)
        {
        }

        internal List<TaskBranchResult> GetTaskBranches(
            WorkspaceInfo wkInfo, string taskId)
        {
            List<string> prefixes =
                IssueTrackerExtensionCache.GetIssueTracker(GlobalConfig.Instance,
                    wkInfo.ClientPath).GetBranchPrefixes();

            string prefix;
            string number =
                IssueTrackerExtensionTaskIdParser.ExtractTaskNumberUsingPrefixes(
                    taskId, prefixes, out prefix);

            QueryResult[] qr = GetCandidates(wkInfo, number);

            return FilterCandidates(qr, prefix, number);
        }

        QueryResult[] GetCandidates(WorkspaceInfo wkInfo, string taskNumber)
        {
            // The like pattern only anchors the end of the name, so number 42 also pulls in
            // task142. AddTaskConfResults removes such candidates later.
            string findQueryStr =
                string.Format(
                    "find branch where name like '%{0}'", EscapeQueryValue(taskNumber));

            FindQueryCmdImpl pathResolver = new FindQueryCmdImpl(
                wkInfo, mCmdNotifier, null);

            return pathResolver.FindQuery(new string[] { findQueryStr });
        }

        static string EscapeQueryValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // Single quotes are doubled so a quote in the value cannot end the query's string
            // literal; for example, 12'3 becomes 12''3.
            return value.Replace("'", "''");
        }

        List<TaskBranchResult> FilterCandidates(
            QueryResult[] candidates, string taskPrefix, string taskNumber)
        {
            List<TaskBranchResult> results = new List<TaskBranchResult>();

            for (int i = 0; i < candidates.Length; i++)
            {
                QueryResult queryResult = candidates[i];

                AddTaskConfResults(results, taskPrefix, taskNumber, queryResult);
            }

            // Callers get null rather than an empty list when nothing matched.
            if (results.Count == 0)
                return null;

            return results;
        }

        void AddTaskConfResults(
            List<TaskBranchResult> results,
            string taskPrefix,
            string taskNumber,
            QueryResult qResult)
        {
            // Result and RepInfos are read as parallel arrays: the i-th branch list belongs to the
            // i-th repository.
            for (int i = 0; i < qResult.Result.Length; i++)
            {
                RepositoryInfo rep = qResult.RepInfos[i];

                IList branchList = qResult.Result[i];

                foreach (BranchInfo br in branchList)
                {
                    string brName =
                        ExtensionServices.GetBranchNameFromFullBranchName(br.Name).ToLower();

                    // The name is lowercased, so the prefix is compared ignoring case.
                    if (!brName.StartsWith(taskPrefix, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    // Example: prefix task and number 42. The branch task0042 leaves 0042, trimmed
                    // to 42, which matches. The branch task142 leaves 142 and is skipped.
                    if (brName.Substring(taskPrefix.Length).TrimStart(new char[] { '0' }).Equals(
                            taskNumber, StringComparison.InvariantCultureIgnoreCase))
                        AddBranch(results, br, rep);
                }
            }
        }

        void AddBranch(List<TaskBranchResult> results, BranchInfo br, RepositoryInfo rep)
        {
            if (Exists(results, br, rep))
                return;

            TaskBranchResult result = new TaskBranchResult();
            result.Branch = br;
            result.Repository = rep;
            results.Add(result);
        }

        /// <summary>
        /// A branch counts as already present only when both the repository (by Equals) and the
        /// branch id match. The check is a linear scan over the results gathered so far.
        /// </summary>
        bool Exists(List<TaskBranchResult> results, BranchInfo br, RepositoryInfo rep)
        {
            foreach (TaskBranchResult res in results)
            {
                if (!res.Repository.Equals(rep))
                    continue;

                if (res.Branch.Id == br.Id)
                    return true;
            }
            return false;
        }
    }

    class TaskBranchResult
    {
        internal BranchInfo Branch;
        internal RepositoryInfo Repository;
    }
}
