using System;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    /// <summary>
    /// The date range the branch explorer loads: from StartDate, and up to EndDate only when
    /// EndDateEnabled is set.
    /// </summary>
    public class DisplayOptions
    {
        public DateTime StartDate { get; set; }
        public bool EndDateEnabled { get; set; }
        public DateTime EndDate { get; set; }
    }
}
