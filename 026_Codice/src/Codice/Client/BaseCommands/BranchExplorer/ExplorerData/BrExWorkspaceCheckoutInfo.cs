using System;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// Whether the workspace has checkouts and, when it has, the Guid of the branch they are on.
    /// </summary>
    public class BrExWorkspaceCheckoutInfo
    {
        public bool HasCheckotus { get; set; }
        public Guid CheckoutBranch { get; set; }
    }
}
