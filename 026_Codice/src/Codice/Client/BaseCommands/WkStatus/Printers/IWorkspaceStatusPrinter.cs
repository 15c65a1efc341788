/*
 * Prints a workspace status output; each implementation chooses its own format.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.Client.BaseCommands.Changelist;
using Codice.Client.Commands;

namespace Codice.Client.BaseCommands.WkStatus.Printers
{
    public interface IWorkspaceStatusPrinter
    {
        void PrintOutput(WorkspaceStatusOutput output);
    }
}
