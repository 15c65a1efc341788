/*
 * Holds a summary of a file selection, and writes or removes filter patterns for a workspace once
 * the confirmation data says to go ahead. FilterRulesConfirmationData starts with Result false, so
 * Run returns without any change until a caller sets it to true. Its ApplyRulesToAllWorkspaces
 * flag picks the scope: all workspaces or only the given one.
 */
using PlasticGui;
using Codice.CM.Common;
using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.Items
{
    public class FilesFilterPatternsInfo
    {
        public bool IsAnyIgnoredSelected;
        public bool IsAnyCloakedSelected;
        public bool IsAnyHiddenChangedSelected;

        public string CommonName;
        public string CommonExtension;
        public string CommonFullPath;
    }

    public static class AddFilesFilterPatternsOperation
    {
        public static void Run(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow wkWindow,
            FilterTypes type,
            FilterOperationType operation,
            FilterRulesConfirmationData filterRulesConfirmationData)
        {
            if (!filterRulesConfirmationData.Result)
                return;

            FilterMode filterMode = filterRulesConfirmationData.ApplyRulesToAllWorkspaces ? FilterMode.AllWorkspaces : FilterMode.Workspace;

            // Any operation value other than Add removes the rules.
            if (operation == FilterOperationType.Add)
                FilterWriter.AddPatterns(filterRulesConfirmationData.Rules, type, filterMode, wkInfo);
            else
                FilterWriter.RemovePatterns(filterRulesConfirmationData.Rules, type, filterMode, wkInfo);

            // Both views are refreshed after the write so they show the effect of the changed
            // rules.
            wkWindow.RefreshView(ViewType.ItemsView);
            wkWindow.RefreshView(ViewType.PendingChangesView);
        }
    }

    public struct FilterRulesConfirmationData
    {
        public bool Result;

        internal bool ApplyRulesToAllWorkspaces;

        internal string[] Rules;

        public FilterRulesConfirmationData(bool applyRulesToAllWorkspaces, string[] rules)
        {
            Result = false;

            ApplyRulesToAllWorkspaces = applyRulesToAllWorkspaces;
            Rules = rules;
        }
    }
}
