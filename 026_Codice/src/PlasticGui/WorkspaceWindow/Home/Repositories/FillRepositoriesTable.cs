/*
 * Loads a server's repositories in the background and fills a table with them, while blocking
 * overlapping loads. FillTable shows progress and has the injected IRepositoriesProvider fetch the
 * list into a local list on a waiter thread. On completion it hides progress and fills the table
 * with the current filter text. It then either shows the error, or records the server as last used
 * and shows the repositories help. The IsUpdating flag is set before the work starts and cleared
 * in a finally block, after which any refresh listener is notified. SaveLastUsedServer is the
 * ISaveLastUsedServer that may or may not persist the chosen server.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Servers;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui.Configuration.CloudEdition;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.SwitcherWindow.Repositories;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public class FillRepositoriesTable
    {
        #region LocalServerSettings

        public class SaveLastUsedServer : ISaveLastUsedServer
        {
            public SaveLastUsedServer(bool bSaveLastUsedServer)
            {
                mbSaveLastUsedServer = bSaveLastUsedServer;
            }

            #region ISaveLastUsedServer

            void ISaveLastUsedServer.Save(string server)
            {
                // When built with false, Save does nothing, so the recent-servers list and the
                // configuration stay untouched.
                if (!mbSaveLastUsedServer)
                    return;

                KnownServers.AddRecent(server);
                // The configuration is written on every call, even when the value has not changed,
                // unlike the check in RepositoryCreationValidation.
                PlasticGuiConfig.Get().Configuration.LastUsedRepServer = server;
                PlasticGuiConfig.Get().Save();
            }

            #endregion

            bool mbSaveLastUsedServer;
        }

        #endregion

        public interface ISaveLastUsedServer
        {
            void Save(string server);
        }

        public interface IGetFilterText
        {
            string Get();
        }

        public FillRepositoriesTable(IRepositoriesProvider repositoriesProvider)
        {
            mRepositoriesProvider = repositoriesProvider;
        }

        public bool IsUpdating { get { return mbIsUpdating; } }

        public void FillTable(
            IPlasticTable<RepositoryInfo> table,
            List<RepositoryInfo> repositoriesToSelect,
            IProgressControls progressControls,
            IRepositoriesViewRefreshListener refreshListener,
            ISaveLastUsedServer saveLastUsedServer,
            IGuiMessage guiMessage,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            IGetFilterText getFilterText,
            string server,
            bool isCloud,
            bool includeDeleted,
            bool isModalMode)
        {
            // A call made while an earlier load is still in flight returns without doing anything;
            // it is not queued.
            if (IsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingRepositories));

            List<RepositoryInfo> repos = new List<RepositoryInfo>();

            IThreadWaiter waiter = isModalMode ?
                ThreadWaiter.GetModalWaiter() : ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                    {
                        // The provider takes a filter-deleted flag, so includeDeleted is inverted:
                        // includeDeleted true passes false, and deleted repositories are kept.
                        IList repositories = mRepositoriesProvider.GetRepositories(
                            server, !includeDeleted);

                        foreach (RepositoryInfo repInfo in repositories)
                        {
                            repos.Add(repInfo);
                        }
                    },
                /*afterOperationDelegate*/ delegate
                    {
                        try
                        {
                            progressControls.HideProgress();

                            // On failure the table is still filled with whatever reached repos
                            // before the exception, possibly nothing. The server is not saved and
                            // no help is shown.
                            if (waiter.Exception != null)
                            {
                                table.Fill(
                                    repos, repositoriesToSelect, getFilterText.Get());

                                ExceptionsHandler.DisplayException(
                                    guiMessage, waiter.Exception);
                                return;
                            }

                            saveLastUsedServer.Save(server);

                            table.Fill(repos,
                                repositoriesToSelect, getFilterText.Get());

                            // repos.Count is the count before the table applies the filter text;
                            // false marks the call as not coming from the help button.
                            RepositoriesViewHelp.Show(
                                guiHelp, helpPanel, getFilterText.Get(),
                                repos.Count, server,
                                isCloud, false);
                        }
                        finally
                        {
                            // Runs on success, failure and early return alike, so a failed load
                            // never leaves IsUpdating stuck at true and the listener is still
                            // told.
                            mbIsUpdating = false;
                            NotifyRefreshListener(refreshListener);
                        }
                    });
        }

        /// <summary>
        /// A null listener is allowed and simply skipped.
        /// </summary>
        void NotifyRefreshListener(IRepositoriesViewRefreshListener refreshListener)
        {
            if (refreshListener == null)
                return;

            refreshListener.OnViewRefreshed();
        }

        IRepositoriesProvider mRepositoriesProvider;
        /// <summary>
        /// volatile because callers read it while the waiter delegates write it, possibly from
        /// another thread.
        /// </summary>
        volatile bool mbIsUpdating = false;
    }
}
