using System;
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// A branch of the branch explorer with its changesets in date order.
    /// </summary>
    public class BrExBranch
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public List<BrExChangeset> Changesets { get { return mChangesets; } }

        readonly List<BrExChangeset> mChangesets = new List<BrExChangeset>();
    }
}
