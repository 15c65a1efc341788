using Codice.Client.Common.Xlinks;
using Codice.CM.Common.Tree;

namespace Codice.CM.WorkspaceServer.BranchExpansion
{
    /// <summary>
    /// Used for GameUI workspaces. Expansion rule updates are dropped.
    /// </summary>
    internal class EmptyExpansionRulesUpdater : XlinkBranchExpander.IExpansionRulesUpdater
    {
        //For a GameUI we have nothing to update with the result but basically 
        //our wktree is already updated because we're going to lock the repo so
        //there is no newer solution
        public void UpdateExpansionRule(
            string xlinkCmPath,
            ExpansionRule newRule)
        {
        }
    }
}
