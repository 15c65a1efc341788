using System;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// A label of the branch explorer, on a changeset of a branch.
    /// </summary>
    public class BrExLabel
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public BrExBranch Branch { get; set; }
        public BrExChangeset Changeset { get; set; }
    }
}
