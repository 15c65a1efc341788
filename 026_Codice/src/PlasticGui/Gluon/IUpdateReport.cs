/*
 * Contract for showing a workspace update report built from a list of error messages and returning
 * an UpdateReportResult, plus a method that appends text to a report.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;

namespace PlasticGui.Gluon
{
    public interface IUpdateReport
    {
        UpdateReportResult ShowUpdateReport(
            WorkspaceInfo wkInfo, List<ErrorMessage> errors);

        void AppendReport(string updateReport);
    }
}
