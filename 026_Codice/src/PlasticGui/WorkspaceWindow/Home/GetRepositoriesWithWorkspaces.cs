/*
 * Lists a server's repositories, each paired with the local workspaces that point at it, for
 * display and filtering. ForServer fetches all repositories and groups all known workspaces by
 * repository spec string in one pass. It then joins the two by looking up each repository's spec
 * text in those groups. While it runs, it turns off saving empty credentials and, unless asked to
 * prompt, removes the credentials UI; the finally block restores both. Repositories with
 * workspaces come first, then by name, and the workspaces in each group are sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common.Connection;
using static Codice.Client.Common.Connection.AskCredentialsToUser;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticGui.WorkspaceWindow.Home
{
    public class RepositoryWithWorkspaces
    {
        public RepositoryInfo RepInfo { get; set; }
        public List<WorkspaceGuiEntry> Workspaces { get; set; }

        /// <summary>
        /// Matches when the repository name contains the filter, ignoring case, or when any of its
        /// workspaces matches by its own rule.
        /// </summary>
        public bool MatchesFilter(string filter)
        {
            if (RepInfo.Name.ContainsInvariantCultureIgnoreCase(filter))
                return true;

            foreach (WorkspaceGuiEntry workspace in Workspaces)
            {
                if (workspace.MatchesFilter(filter))
                    return true;
            }

            return false;
        }
    }

    public static class GetRepositoriesWithWorkspaces
    {
        public static List<RepositoryWithWorkspaces> ForServer(
            string server,
            bool askForCredentials,
            bool filterDeleted)
        {
            // IMPORTANT: for repository operations Ask is never good as it will show
            // the auth modal for all repos the user don't have access. Also, the call
            // to .GetRepositories will attempt to refresh the token anyways so in theory
            // we can safely let the operation fail.
            IGui previousGui = null;
            // Set back to true in the finally block whatever the outcome.
            PlasticMethodExceptionHandling.SaveEmptyCredentias = false;
            if (!askForCredentials)
            {
                // The current handler is kept so the finally block can put it back; passing null
                // removes the prompt UI for the duration of the call.
                previousGui = PlasticMethodExceptionHandling.GetCredentialsHandler();
                PlasticMethodExceptionHandling.InitializeAskCredentialsUi(null);
            }

            try
            {
                List<RepositoryWithWorkspaces> result = new List<RepositoryWithWorkspaces>();

                // The as-cast yields null when the API returns some other collection type, and
                // that case is handled like an empty server.
                List<RepositoryInfo> repositories = Plastic.API.GetAllRepositories(
                        server,
                        filterDeleted)
                    as List<RepositoryInfo>;

                if (repositories == null)
                    return result;

                Dictionary<string, List<WorkspaceGuiEntry>> cachedWorkspaces = GetWorkspacesCache();

                foreach (RepositoryInfo repInfo in repositories)
                {
                    // This string must equal a workspace's RepSpec text for the lookup to find it;
                    // a repository with no matching key gets an empty list.
                    string repSpecKey = repInfo.GetRepSpec().ToString();

                    result.Add(new RepositoryWithWorkspaces
                    {
                        RepInfo = repInfo,
                        Workspaces = cachedWorkspaces.ContainsKey(repSpecKey) ?
                            OrderWorkspaces(cachedWorkspaces[repSpecKey]) : new List<WorkspaceGuiEntry>()
                    });
                }

                return OrderRepositoriesWithWorkspaces(result);
            }
            finally
            {
                if (!askForCredentials)
                    PlasticMethodExceptionHandling.InitializeAskCredentialsUi(previousGui);

                PlasticMethodExceptionHandling.SaveEmptyCredentias = true;
            }
        }

        /// <summary>
        /// Fetches all workspaces once per call and buckets them by RepSpec string, so each
        /// repository needs only a dictionary lookup.
        /// </summary>
        static Dictionary<string, List<WorkspaceGuiEntry>> GetWorkspacesCache()
        {
            Dictionary<string, List<WorkspaceGuiEntry>> result = new Dictionary<string, List<WorkspaceGuiEntry>>();
            List<WorkspaceGuiEntry> workspaces = Plastic.API.GetAllWorkspaces();
            foreach (WorkspaceGuiEntry workspace in workspaces)
            {
                if (!result.ContainsKey(workspace.RepSpec))
                    result[workspace.RepSpec] = new List<WorkspaceGuiEntry>();

                result[workspace.RepSpec].Add(workspace);
            }

            return result;
        }

        /// <summary>
        /// True sorts before false in descending order. For example, repositories b (with a
        /// workspace), a (none) and c (with a workspace) come out as b, c, a.
        /// </summary>
        static List<RepositoryWithWorkspaces> OrderRepositoriesWithWorkspaces(
            List<RepositoryWithWorkspaces> repositories)
        {
            // Order by putting repositories with workspaces first, alphabetically
            return repositories.OrderByDescending(x => x.Workspaces.Count > 0)
                .ThenBy(x => x.RepInfo, new RepositoryNameComparer()).ToList();
        }

        /// <summary>
        /// Returns a new list ordered by workspace name.
        /// </summary>
        static List<WorkspaceGuiEntry> OrderWorkspaces(List<WorkspaceGuiEntry> workspaces)
        {
            return workspaces.OrderBy(x => x.Info.Name).ToList();
        }
    }
}
