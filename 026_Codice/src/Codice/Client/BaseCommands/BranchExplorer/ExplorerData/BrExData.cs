using Codice.CM.Common;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// What the server returned for the branch explorer of a repository.
    /// </summary>
    public class BrExData
    {
        public BrExData(RepositoryInfo repInfo, BranchExplorerData data)
        {
            RepInfo = repInfo;
            Data = data;
        }

        public RepositoryInfo RepInfo { get; private set; }
        public BranchExplorerData Data { get; private set; }
    }
}
