/*
 * Runs issue tracker commands (reading and changing a task's status, finding tasks by status,
 * testing the connection) through an extension chosen by name. Each public method turns the
 * caller's key/value dictionary into configuration parameters, resolves the extension through
 * GetDevOpsTaskOperations and hands the call to the resulting IDevOpsTaskOperations. No state is
 * kept between calls, so every command rereads the extension list and asks for a factory again.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.IssueTracker;
using Codice.Client.Commands;
using Codice.Client.IssueTracker;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    class IssueTrackerCmdImpl : CmdImpl
    {
        internal IssueTrackerCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        internal string GetStatus(
            string issueTrackerName, 
            string taskId, 
            Dictionary<string, string> parameters)
        {
            List<IssueTrackerConfigurationParameter> issueTrackerParams = 
                BuildIssueTrackerParameters(parameters);

            IDevOpsTaskOperations devOpsTask = 
                GetDevOpsTaskOperations(issueTrackerName, issueTrackerParams);

            return devOpsTask.GetStatus(taskId);
        }

        internal bool UpdateStatus(
            string issueTrackerName, 
            string taskId, 
            string newStatus, 
            Dictionary<string, string> parameters) 
        {
            List<IssueTrackerConfigurationParameter> issueTrackerParams = 
                BuildIssueTrackerParameters(parameters);

            IDevOpsTaskOperations devOpsTask = 
                GetDevOpsTaskOperations(issueTrackerName, issueTrackerParams);

            return devOpsTask.UpdateStatus(taskId, newStatus);
        }

        internal List<string> FindIssuesByStatus(
            string issueTrackerName, 
            string status, 
            Dictionary<string, string> parameters) 
        {
            List<IssueTrackerConfigurationParameter> issueTrackerParams =
                BuildIssueTrackerParameters(parameters);

            // Same build, resolve and delegate steps as the methods above, written as one chained
            // call.
            return GetDevOpsTaskOperations( issueTrackerName, issueTrackerParams ).
                        FindTaskIdsByStatus(status);
        }

        internal bool CheckConnection(
            string issueTrackerName,
            Dictionary<string, string> parameters)
        {
            List<IssueTrackerConfigurationParameter> issueTrackerParams =
                BuildIssueTrackerParameters(parameters);

            return GetDevOpsTaskOperations(issueTrackerName, issueTrackerParams).
                        CheckConnection();
        }

        /// <summary>
        /// Matching ignores case but uses the full display name, so "atlassian jira" finds the JIRA
        /// extension while "jira" does not. The loop does not stop at a match, so with duplicate
        /// names the one last in sorted order is used.
        /// </summary>
        IDevOpsTaskOperations GetDevOpsTaskOperations(
            string issueTrackerName, 
            List<IssueTrackerConfigurationParameter> parameters) 
        {
            ExtensionConfigurationLoader[] extensions =
                ExtensionConfigurationReader.ReadExistingExtensions();

            ExtensionConfigurationLoader extension = null;

            foreach (ExtensionConfigurationLoader ext in extensions)
            {
                if (string.Compare(ext.GetName(), issueTrackerName, true) != 0)
                    continue;

                extension = ext;
            }

            // An unknown name, a missing factory and a factory that returns no operations all end
            // in the same NotSupportedException, so callers cannot tell them apart by type.
            if (extension == null)
                throw BuildNotSupportedExtensionException(issueTrackerName);

            IDevOpsTaskOperationsFactory factory =
                IssueTrackerExtension.GetDevOpsTaskOperationsFactory(
                        extension.GetExtensionDllFullPath());

            if (factory == null)
                throw BuildNotSupportedExtensionException(issueTrackerName);

            IDevOpsTaskOperations taskOperations = 
                factory.GetDevOpsTaskOperations(parameters);

            if (taskOperations == null)
                throw BuildNotSupportedExtensionException(issueTrackerName);

            return taskOperations;
        }

        /// <summary>
        /// The localized text is formatted with the requested tracker name as its only argument.
        /// </summary>
        static Exception BuildNotSupportedExtensionException(string issueTrackerName)
        {
            return new NotSupportedException(
                string.Format(BaseCommandsLocalization.GetString(
                                  BaseCommandsLocalization.Name.IssueTrackerNotSupported),
                issueTrackerName));
        }

        /// <summary>
        /// Every entry becomes a Text parameter with the flag set to true, in the dictionary's
        /// enumeration order; a null dictionary fails at parameters.Count.
        /// </summary>
        static List<IssueTrackerConfigurationParameter> BuildIssueTrackerParameters(
            Dictionary<string, string> parameters)
        {
            List<IssueTrackerConfigurationParameter> result = 
                new List<IssueTrackerConfigurationParameter>(parameters.Count);

            foreach (KeyValuePair<string, string> entry in parameters)
                result.Add(new IssueTrackerConfigurationParameter(entry.Key, entry.Value,
                    IssueTrackerConfigurationParameterType.Text, true));

            return result;
        }
    }
}
