/*
 * Settings for the codeBeamer extension kept as public fields with defaults; RestUrl and
 * BrowserUrl default to relative paths, while HttpUrl, User and Password start empty.
 */
using System.Xml.Serialization;

using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    public class CodeBeamerExtensionConfiguration
    {
        public string BranchPrefix = "scm";
        public ExtensionWorkingMode WorkingMode = ExtensionWorkingMode.TaskOnBranch;
        public string AttributePrefix = string.Empty;

        public string RestUrl = "/cb/rest/";
        public string BrowserUrl = "/cb/issue/";
        public string HttpUrl = string.Empty;
        public string User = string.Empty;
        public string Password = string.Empty;
    }
}
