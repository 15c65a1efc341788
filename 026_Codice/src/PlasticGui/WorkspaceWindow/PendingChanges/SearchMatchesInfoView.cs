/*
 * Produces the cell text for one row of the search-matches list, choosing the field by comparing
 * the column identifier with localized column headers; an unknown identifier gives an empty
 * string.
 */
using System;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class SearchMatchesInfoView
    {
        public static string GetColumnText(
            WorkspaceInfo wkInfo, ChangeInfo changeInfo, string identifier)
        {
            if (identifier == PlasticLocalization.GetString(
                    PlasticLocalization.Name.SrcPathColumn))
            {
                // Source column shows the old path and destination the current path, both
                // converted by WorkspacePath against the workspace client path.
                return WorkspacePath.CmPathFromWorkspacePath(
                    changeInfo.OldPath, wkInfo.ClientPath);
            }

            if (identifier == PlasticLocalization.GetString(
                    PlasticLocalization.Name.DstPathColumn))
            {
                return WorkspacePath.CmPathFromWorkspacePath(
                    changeInfo.Path, wkInfo.ClientPath);
            }

            if (identifier == PlasticLocalization.GetString(
                    PlasticLocalization.Name.SimilarityColumn))
            {
                // Per-unit value shown as a percentage with two decimals, e.g. 0.8734 becomes
                // 87.34.
                return string.Format("{0:0.00}", changeInfo.SimilarityPerUnit * 100);
            }

            if (identifier == PlasticLocalization.GetString(
                    PlasticLocalization.Name.DateModifiedColumn))
            {
                string dateFormat = ClientConfig.Get().GetClientConfigData().FindOutputDateFormat;

                DateTime dateModifiedLocal = SearchMatchesOperation.
                    GetMatchDateModified(changeInfo).ToLocalTime();

                // Doubled braces build a composite format, e.g. yyyy-MM-dd yields {0:yyyy-MM-dd},
                // which then formats the local time.
                return string.Format(
                    string.Format("{{0:{0}}}", dateFormat),
                    dateModifiedLocal);
            }

            return string.Empty;
        }
    }
}
