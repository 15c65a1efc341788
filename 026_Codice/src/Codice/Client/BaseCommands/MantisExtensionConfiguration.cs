/*
 * Mantis extension settings as public fields with defaults: prefixes, working mode, an empty base
 * URL, relative PHP paths (ShowBugPHP holding a {0} format placeholder) and an empty encoding
 * name.
 */
using System.Xml.Serialization;

using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    public class MantisExtensionConfiguration
    {
        public string BranchPrefix = "scm";
        public ExtensionWorkingMode WorkingMode = ExtensionWorkingMode.TaskOnBranch;
        public string AttributePrefix = string.Empty;

        public string MantisBaseUrl = string.Empty;
        public string PlasticPHP = "/plastic.php";
        public string ShowBugPHP = @"/view.php?id={0}";
        public string Encoding = string.Empty;
    }
}
