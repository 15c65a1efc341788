using System.Collections.Generic;

using Codice.Client.Commands.Tree;

namespace Codice.Client.IssueTracker
{
    /// <summary>
    /// What a check-in left for the issue tracker: the changed tree and the changeset it
    /// created, with one child result per nested repository.
    /// </summary>
    public class OperationExtensionResult
    {
        public readonly TreeChangedNode ChangedTree;
        public readonly string ChangesetId;
        public readonly List<OperationExtensionResult> Children =
            new List<OperationExtensionResult>();

        public OperationExtensionResult(TreeChangedNode changedTree, string changesetId)
        {
            ChangedTree = changedTree;
            ChangesetId = changesetId;
        }
    }
}
