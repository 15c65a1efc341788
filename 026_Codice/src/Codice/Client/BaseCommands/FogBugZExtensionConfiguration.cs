/*
 * FogBugZ extension settings as public fields with defaults for the branch prefix, working mode,
 * server URL, API and task paths, and credentials; TaskUrl carries a {0} format placeholder.
 */
using System.Xml.Serialization;

using Codice.Client.IssueTracker;

namespace Codice.Client.BaseCommands
{
    public class FogBugZExtensionConfiguration
    {
        public string BranchPrefix = "scm";
        public ExtensionWorkingMode WorkingMode = ExtensionWorkingMode.TaskOnBranch;
        public string AttributePrefix = string.Empty;

        public string HttpUrl = @"https://server.fogbugz.com/";
        public string ApiUrl = @"/api.asp";
        public string TaskUrl = @"/default.asp?{0}";
        public string User = @"user@vendor.example";
        public string Password = @"password";

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool EnableCheckinLog = true;
    }
}
