/*
 * Loads the repository list for one server through an injected provider and puts it into a table,
 * showing progress while it loads. FillTable starts the load through a thread waiter, modal or
 * not. Its operation delegate collects repositories; its after-operation delegate hides progress,
 * fills the table, then either reports the error or saves the server and shows the help panel. A
 * volatile flag shared by both steps drops overlapping calls, and it is cleared before any refresh
 * listener is told the view changed.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Servers;
using Codice.Client.Common.Threading;
using PlasticGui.Help;
using PlasticGui.Help.NewVersions;

namespace PlasticGui.SwitcherWindow.Repositories
{
    public class FillRepositoriesTable
    {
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
            ShowHelp.IHelpPanel helpPanel,
            NewVersionNotificationControl newVersionNotificationControl,
            IGetFilterText getFilterText,
            string server,
            bool isCloud,
            bool includeDeleted,
            bool isModalMode)
        {
            // A call made while a load is still running returns at once and is not queued, so its
            // server and selection are lost.
            if (mbIsUpdating)
                return;

            mbIsUpdating = true;

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.LoadingRepositories));

            List<RepositoryInfo> repos = new List<RepositoryInfo>();

            IThreadWaiter waiter = isModalMode ? ThreadWaiter.GetModalWaiter() : ThreadWaiter.GetWaiter();
            waiter.Execute(
            /*threadOperationDelegate*/ delegate
            {
                // The provider is asked to filter out deleted repositories exactly when
                // includeDeleted is false.
                foreach (RepositoryInfo repoInfo in mRepositoriesProvider.GetRepositories(server, !includeDeleted))
                    repos.Add(repoInfo);
            },
            /*afterOperationDelegate*/ delegate
            {
                try
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        // On failure the table still gets whatever repos were collected before the
                        // exception, possibly none, but the server is not saved and no help is
                        // shown.
                        table.Fill(repos, repositoriesToSelect, getFilterText.Get());

                        ExceptionsHandler.DisplayException(
                            guiMessage, waiter.Exception);
                        return;
                    }

                    saveLastUsedServer.Save(server);

                    table.Fill(repos, repositoriesToSelect, getFilterText.Get());

                    // The help gets repos.Count, the unfiltered total, alongside the current
                    // filter text; false marks the call as not coming from a help button.
                    RepositoriesViewHelp.Show(
                        newVersionNotificationControl,
                        guiHelp,
                        helpPanel,
                        getFilterText.Get(),
                        repos.Count,
                        server, isCloud, false);
                }
                finally
                {
                    // Doing this in finally lets later FillTable calls proceed even if filling the
                    // table or showing help throws.
                    mbIsUpdating = false;
                    NotifyRefreshListener(refreshListener);
                }
            });
        }

        void NotifyRefreshListener(IRepositoriesViewRefreshListener refreshListener)
        {
            if (refreshListener == null)
                return;

            refreshListener.OnViewRefreshed();
        }

        public interface ISaveLastUsedServer
        {
            void Save(string server);
        }

        /// <summary>
        /// When constructed with false, Save does nothing; otherwise the server is added to the
        /// recent servers and stored and saved as the last used one.
        /// </summary>
        public class SaveLastUsedServer : ISaveLastUsedServer
        {
            public SaveLastUsedServer(bool bSaveLastUsedServer)
            {
                mbSaveLastUsedServer = bSaveLastUsedServer;
            }

            void ISaveLastUsedServer.Save(string server)
            {
                if (!mbSaveLastUsedServer)
                    return;

                KnownServers.AddRecent(server);

                PlasticGuiConfig.Get().Configuration.LastUsedRepServer = server;
                PlasticGuiConfig.Get().Save();
            }

            bool mbSaveLastUsedServer;
        }

        public interface IGetFilterText
        {
            string Get();
        }

        volatile bool mbIsUpdating = false;

        IRepositoriesProvider mRepositoriesProvider;
    }
}
