using System.Collections.Generic;

using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// The differences a fast update applied to one mount, and the results of the mounts under
    /// it (xlinks).
    /// </summary>
    public class FastUpdateApplierResult
    {
        public List<Difference> Differences = new List<Difference>();
        public List<FastUpdateApplierResult> Children = new List<FastUpdateApplierResult>();

        public bool HasDifferences
        {
            get { return Differences != null && Differences.Count > 0; }
        }

        public bool HasChildren
        {
            get { return Children != null && Children.Count > 0; }
        }
    }
}
