/*
 * Passes checkin results to an issue tracker extension so it can log them together with the
 * comment and the linked tasks. A CheckinResult is first converted recursively into an
 * OperationExtensionResult tree, one node per result, each tagged with its last created changeset.
 * When the tracker has no extension, nothing is logged and errorMessage stays null.
 */
using System.Collections.Generic;

using Codice.Client.Commands.CheckIn;
using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    public class OperationExtensionManager
    {
        public static void Checkin(IssueTrackerExtension issueTracker,
            CheckinResult checkinResult, string comment, List<PlasticTask> linkedTasks, out string errorMessage)
        {
            Checkin(
                issueTracker,
                GenerateExtensionResult(checkinResult),
                comment,
                linkedTasks,
                out errorMessage);
        }

        public static void Checkin(IssueTrackerExtension issueTracker,
            OperationExtensionResult operationExtensionResult, string comment, List<PlasticTask> linkedTasks,
            out string errorMessage)
        {
            errorMessage = null;

            if (issueTracker.Extension == null)
                return;

            ExtensionCheckinLogger logger = new ExtensionCheckinLogger(issueTracker,
                operationExtensionResult, comment, linkedTasks);

            logger.WriteCheckinLog(out errorMessage);
        }

        static OperationExtensionResult GenerateExtensionResult(CheckinResult checkinResult)
        {
            // Takes the last created changeset, so each result passed in must hold at least one
            // created changeset.
            int index = checkinResult.CreatedChangesets.Count - 1;
            string changesetId = checkinResult.CreatedChangesets[index];

            OperationExtensionResult result =
                new OperationExtensionResult(checkinResult.ChangedTree, changesetId);

            if (checkinResult.Children == null)
                return result;

            // Children are converted depth-first, so the tree mirrors the nested checkin results.
            foreach (CheckinResult childCheckinResult in checkinResult.Children)
                result.Children.Add(GenerateExtensionResult(childCheckinResult));

            return result;
        }
    }
}
