using Codice.CM.Common;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// The repository whose changesets the explorer shows as its own (not replicated from
    /// another).
    /// </summary>
    public class ReplicationSourceSelection
    {
        public ReplicationSourceSelection(RepositoryInfo repInfo)
        {
            mRepInfo = repInfo;
        }

        readonly RepositoryInfo mRepInfo;
    }
}
