/*
 * Bugzilla extension settings as public fields with defaults: branch prefix, working mode,
 * attribute prefix, an empty base URL and two relative paths, ShowBugCGI holding a {0} format
 * placeholder.
 */
using System.Xml.Serialization;

using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    public class BugzillaExtensionConfiguration
    {
        public string BranchPrefix = "scm";
        public ExtensionWorkingMode WorkingMode = ExtensionWorkingMode.TaskOnBranch;
        public string AttributePrefix = string.Empty;

        public string BugzillaBaseUrl = string.Empty;
        public string PlasticCGI = "/plastic.cgi";
        public string ShowBugCGI = @"/show_bug.cgi?id={0}";
    }
}
