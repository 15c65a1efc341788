/*
 * The outcome of the update report dialog: whether the user confirmed, the paths to force-update,
 * and the errors to carry into the next report.
 */
using System.Collections.Generic;
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class UpdateReportResult
    {
        public bool Result;
        public List<string> UpdateForcedPaths;
        public List<ErrorMessage> UnaffectedErrors;

        /// <summary>
        /// True only when confirmed and at least one path or error is present. The short-circuit on
        /// Result means the lists are read only when Result is true, and they must be non-null
        /// then.
        /// </summary>
        public bool IsUpdateForcedRequested()
        {
            return Result && (UpdateForcedPaths.Count + UnaffectedErrors.Count > 0);
        }
    }
}
