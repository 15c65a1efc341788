/*
 * Strips or adds an issue tracker extension's branch prefixes on task identifiers, and picks the
 * user name to report. ExtractTaskNumberUsingPrefixes does the prefix matching that both public
 * formatting methods rely on.
 */
using System.Collections.Generic;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public static class IssueTrackerExtensionTaskIdParser
    {
        public static string GetTaskIdToMarkAsOpen(
            IIssueTrackerExtension issueTrackerExtension,
            string taskId)
        {
            List<string> branchPrefixes = issueTrackerExtension.GetBranchPrefixes();
            string usedBranchPrefix;
            return ExtractTaskNumberUsingPrefixes(taskId, branchPrefixes, out usedBranchPrefix);
        }

        public static string GetIssueTrackerUser(
            IIssueTrackerExtension issueTrackerExtension)
        {
            string configuredUser = issueTrackerExtension.GetConfiguredUser();

            // A null or empty configured user falls back to the current user name from UserInfo.
            if (string.IsNullOrEmpty(configuredUser))
                return UserInfo.Get().GetCurrentUserName();

            return configuredUser;
        }

        public static string GetPrintableBranchName(
            IIssueTrackerExtension issueTrackerExtension,
            string taskId)
        {
            List<string> branchPrefixes = issueTrackerExtension.GetBranchPrefixes();
            string usedBranchPrefix;
            taskId = ExtractTaskNumberUsingPrefixes(taskId, branchPrefixes, out usedBranchPrefix);
            // With no match and several prefixes, the first is used: prefixes ["scm","task"] and
            // id "42" give "scm42"; a lone prefix is already set by the extractor.
            if (usedBranchPrefix == string.Empty && branchPrefixes.Count > 0)
                usedBranchPrefix = branchPrefixes[0];
            return usedBranchPrefix + taskId;
        }


        internal static string ExtractTaskNumberUsingPrefixes(
            string taskId,
            List<string> taskPrefixes,
            out string usedPrefix)
        {
            usedPrefix = string.Empty;
            if (taskPrefixes.Count == 0)
                return taskId;

            // Prefixes are tried in list order and the first match wins: with ["s","scm"], "scm7"
            // yields "cm7".
            foreach (string prefix in taskPrefixes)
            {
                if (!taskId.StartsWith(prefix))
                    continue;

                usedPrefix = prefix;
                return taskId.Substring(prefix.Length);
            }

            // A single prefix is reported as used even when it did not match, and the id is
            // returned unchanged.
            if (taskPrefixes.Count == 1)
                usedPrefix = taskPrefixes[0];
            return taskId;
        }
    }
}
