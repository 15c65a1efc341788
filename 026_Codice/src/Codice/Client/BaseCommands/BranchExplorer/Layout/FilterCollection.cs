using System.Collections.Generic;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    /// <summary>
    /// The filters a branch explorer layout shows branches by.
    /// </summary>
    public class FilterCollection
    {
        public List<BrExLayoutFilter> IncludedFilters { get { return mIncludedFilters; } }

        readonly List<BrExLayoutFilter> mIncludedFilters = new List<BrExLayoutFilter>();
    }
}
