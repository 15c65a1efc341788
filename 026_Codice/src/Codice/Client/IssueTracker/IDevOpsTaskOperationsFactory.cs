using System.Collections.Generic;

namespace Codice.Client.IssueTracker
{
    public interface IDevOpsTaskOperationsFactory
    {
        /// <summary>
        /// Builds the operations from the raw parameter list of a tracker configuration.
        /// </summary>
        IDevOpsTaskOperations GetDevOpsTaskOperations(
            List<IssueTrackerConfigurationParameter> parameters);
    }
}
