/*
 * Fills a known-servers list with server names combined from the given extra servers, a REST API
 * and the profile manager. Each public entry picks a KnownServers query and hands it to Execute.
 * Execute calls the query directly when no cloud server query is needed, and otherwise runs it on
 * a waiter thread behind a progress message. Either way the result is delivered through
 * IKnownServersList.FillValues.
 */
#region

using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.Servers;
using Codice.Client.Common.Threading;
using PlasticGui.WebApi;

#endregion

namespace PlasticGui.WorkspaceWindow.Servers
{
    public static class KnownServersListOperations
    {
        /// <summary>
        /// Receives the combined server names; on the background path FillValues is called only on
        /// success.
        /// </summary>
        public interface IKnownServersList
        {
            void FillValues(List<string> values);
        }

        public static void GetCombinedServers(
            bool bIsModal,
            List<string> extraServers,
            IProgressControls progressControls,
            IKnownServersList serversList,
            IPlasticWebRestApi restApi,
            ProfileManager profileManager)
        {
            Execute(
                bIsModal, 
                KnownServers.NeedsToQueryCloudServer(),
                () => KnownServers.GetCombined(extraServers, restApi, profileManager),
                progressControls,
                serversList);
        }

        /// <summary>
        /// Uses the general combined list when the last used server is to be saved, and the
        /// repository-list variant otherwise.
        /// </summary>
        public static void GetCombinedServersForRepositoriesView(
            bool bIsModal,
            bool bSaveLastUsedServer,
            List<string> extraServers,
            IProgressControls progressControls,
            IKnownServersList serversList,
            IPlasticWebRestApi restApi,
            ProfileManager profileManager)
        
        {
            if (bSaveLastUsedServer)
            {
                GetCombinedServers(
                    bIsModal,
                    extraServers, 
                    progressControls,
                    serversList,
                    restApi,
                    profileManager);
                return;
            }

            GetCombinedServersForRepositoryList(
                bIsModal,
                extraServers, 
                progressControls,
                serversList,
                restApi,
                profileManager);
        }

        public static void GetCombinedServersForRepositoryList(
            bool bIsModal,
            List<string> extraServers,
            IProgressControls progressControls,
            IKnownServersList serversList,
            IPlasticWebRestApi restApi,
            ProfileManager profileManager)
        { 
            Execute(
                bIsModal, 
                KnownServers.NeedsToQueryCloudServer(),
                () => KnownServers.GetCombinedServersForRepositoryList(extraServers, restApi, profileManager),
                progressControls,
                serversList);
        }

        static void Execute(
            bool bIsModal,
            bool mustRunInBackground,
            System.Func<List<string>> getServers,
            IProgressControls progressControls,
            IKnownServersList serversList)
        { 
            // The flag is evaluated once by the caller. When it is false the query runs on the
            // calling thread, and its exceptions reach the caller.
            if (!mustRunInBackground)
            { 
                serversList.FillValues(getServers());
                return;
            }

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.KnownServersListRetrievingCloudOrgsProgress));

            // bIsModal matters only here, on the background path.
            IThreadWaiter waiter = bIsModal ?
                ThreadWaiter.GetModalWaiter(50) :
                ThreadWaiter.GetWaiter(50);

            // Set by the worker delegate and read by the after-operation delegate once the worker
            // finishes.
            List<string> servers = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    servers = getServers();
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    // Progress is hidden first; a failure is then displayed and the list is left
                    // unfilled.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    serversList.FillValues(servers);
                });
        }
    }
}
