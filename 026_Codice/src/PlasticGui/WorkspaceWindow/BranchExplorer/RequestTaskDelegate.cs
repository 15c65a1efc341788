/*
 * Callback that takes a list of branch strings and returns PlasticTask objects keyed by string.
 */
using System.Collections.Generic;

using Codice.Client.IssueTracker;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public delegate Dictionary<string, PlasticTask> RequestTaskDelegate(List<string> branches);
}
