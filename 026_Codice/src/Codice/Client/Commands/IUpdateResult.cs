/*
 * Result of an update: whether it had errors, and its report lines as a list.
 */
using System.Collections.Generic;

namespace Codice.Client.Commands
{
    public interface IUpdateResult
    {
        bool HasErrors();

        List<BaseCommands.ReportLine> GetMessages();
    }
}
