using System.Collections.Generic;

namespace Codice.Client.Common
{
    /// <summary>
    /// The issue tracker configured for a workspace or repository, as task id parsing sees it.
    /// </summary>
    public interface IIssueTrackerExtension
    {
        /// <summary>
        /// The prefixes that branch names put before a task id, such as "scm" in "scm42".
        /// </summary>
        List<string> GetBranchPrefixes();

        /// <summary>
        /// The user set in the tracker configuration; empty when none is set.
        /// </summary>
        string GetConfiguredUser();
    }
}
