/*
 * Builds the placeholder-to-text dictionaries that help texts of several views take as parameters,
 * with one factory per view. Each factory adds only the keys that view needs. Values are localized
 * strings from PlasticLocalization or formatted data such as the workspace path, status timings, a
 * date or a merge description. Keys come from the lowercase constants at the end of the class.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

using PlasticGui;

namespace PlasticGui.Help
{
    public static class HelpTextParameters
    {
        /// <summary>
        /// Resolves the workspace's repository through Plastic.API only to learn whether its server
        /// is a cloud server, then delegates to the overload below.
        /// </summary>
        public static Dictionary<string, string> ForWorkspaceExplorer(WorkspaceInfo wkInfo, bool bGluon)
        {
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);

            return ForWorkspaceExplorer(
                wkInfo.ClientPath,
                bGluon,
                Plastic.API.IsCloud(repSpec.Server));
        }

        public static Dictionary<string, string> ForWorkspaceExplorer(
            string workspacePath,
            bool bGluon,
            bool isCloudServer)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            // Gluon uses a different localized name for the same view.
            string viewName = !bGluon ?
                PlasticLocalization.GetString(PlasticLocalization.Name.MainSidebarItemsItem) :
                PlasticLocalization.GetString(PlasticLocalization.Name.ExploreWorkspace);

            result.Add(ViewName, viewName);
            result.Add(WorkspacePath, workspacePath);
            // Cloud servers get the Unity Dashboard text and other servers the WebAdmin text;
            // ForLocksView makes the same choice.
            result.Add(
                ConfigureLockRulesIn,
                isCloudServer ? 
                PlasticLocalization.GetString(PlasticLocalization.Name.UnityDashboard) :
                PlasticLocalization.GetString(PlasticLocalization.Name.WebAdmin));
            return result;
        }

        public static Dictionary<string, string> ForPendingChanges(
            ViewType view, WorkspaceStatusResult status, PendingMergeLink inProgressMergeLink)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string viewName = view == ViewType.PendingChangesView ?
                PlasticLocalization.GetString(PlasticLocalization.Name.PendingChangesViewTitle) :
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinChanges);

            result.Add(ViewName, viewName);
            // Without a status result, both timings show the UNKNOWN text and the description
            // stays empty. Every key is still added, so each placeholder has a value.
            result.Add(TotalTime, status == null ? UNKNOWN :
                status.ExecutionTimes.Total + " ms");
            result.Add(MovesTime, status == null ? UNKNOWN :
                status.ExecutionTimes.ProcessingMoved + " ms");
            result.Add(Description, status == null ? string.Empty :
                GetStatusDescriptionTime(status.ExecutionTimes.Total));
            // Empty when no merge is in progress.
            result.Add(InProgressMergeFrom, inProgressMergeLink == null ?
                string.Empty : GetInProgressMerge(inProgressMergeLink));

            return result;
        }

        public static Dictionary<string, string> ForBranchExplorer(DateTime fromFilter)
        {
            return new Dictionary<string, string>()
            {
                { FromFilter, fromFilter.ToString(
                    Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern)},
            };
        }

        public static Dictionary<string, string> ForSyncView()
        {
            return new Dictionary<string, string>()
            {
                { ViewName, PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewTitle)},
            };
        }

        public static Dictionary<string, string> ForLocksView(bool isCloudServer)
        {
            return new Dictionary<string, string>()
            {
                { ConfigureLockRulesIn,
                    isCloudServer ? 
                    PlasticLocalization.GetString(PlasticLocalization.Name.UnityDashboard) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.WebAdmin)},
            };
        }

        /// <summary>
        /// Rates the total status time in milliseconds: below 500 is FastEnough, 500 to 1999 is
        /// NotBad, and 2000 or more is TooMuch. Example: 1200 ms gives NotBad.
        /// </summary>
        static string GetStatusDescriptionTime(int total)
        {
            if (total < 500)
                return PlasticLocalization.GetString(PlasticLocalization.Name.FastEnough);
            else if (total < 2000)
                return PlasticLocalization.GetString(PlasticLocalization.Name.NotBad);
            else
                return PlasticLocalization.GetString(PlasticLocalization.Name.TooMuch);
        }

        static string GetInProgressMerge(PendingMergeLink link)
        {
            // A base changeset id of -1 selects the short form without the To part. Example:
            // source 12 and base 10 give "type From cs:12 To cs:10", where type, From and To are
            // localized texts.
            if (link.BaseChangesetId != -1)
            {
                return string.Format(
    "{0} {1} cs:{2} {3} cs:{4}",
    MergeTypeResolver.GetMergeTypeString(link.MergeType),
            PlasticLocalization.GetString(PlasticLocalization.Name.From),
    link.SourceChangesetId,
                PlasticLocalization.GetString(PlasticLocalization.Name.To),
    link.BaseChangesetId);
            }

            return string.Format(
                "{0} {1} cs:{2}",
                MergeTypeResolver.GetMergeTypeString(link.MergeType),
        PlasticLocalization.GetString(PlasticLocalization.Name.From),
                link.SourceChangesetId);
        }

        /// <summary>
        /// Keys of the dictionaries returned by the factories above.
        /// </summary>
        const string ViewName = "viewname";
        const string WorkspacePath = "workspacepath";
        const string TotalTime = "totaltime";
        const string MovesTime = "movestime";
        const string Description = "description";
        const string FromFilter = "fromtimestamp";
        const string InProgressMergeFrom = "inprogressmergefrom";
        const string ConfigureLockRulesIn = "configuresource";
        /// <summary>
        /// Shown in place of the timings when no status result is available.
        /// </summary>
        const string UNKNOWN = "(unable to calculate)";
    }
}
