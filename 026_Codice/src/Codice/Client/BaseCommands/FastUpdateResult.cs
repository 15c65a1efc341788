using System.Collections.Generic;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// What a fast update did: the result of applying the changes (null when nothing was
    /// applied), its timings, and the lines to report.
    /// </summary>
    public class FastUpdateResult : IUpdateResult
    {
        public FastUpdateApplierResult ApplierResult;
        public FastUpdateStats Stats;
        public readonly List<ReportLine> Messages = new List<ReportLine>();

        public bool HasErrors()
        {
            foreach (ReportLine line in Messages)
            {
                if (line.Severity >= ReportSeverity.Error)
                    return true;
            }

            return false;
        }

        public List<ReportLine> GetMessages()
        {
            return Messages;
        }
    }
}
