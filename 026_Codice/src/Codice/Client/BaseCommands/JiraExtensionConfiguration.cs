using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Legacy Jira extension settings. Only the settings every legacy extension file shares
    /// are known, so only these are read.
    /// </summary>
    public class JiraExtensionConfiguration
    {
        public string BranchPrefix = "scm";
        public ExtensionWorkingMode WorkingMode = ExtensionWorkingMode.TaskOnBranch;
        public string AttributePrefix = string.Empty;
    }
}
