/*
 * Runs repository operations from the switcher window: create, rename, delete, undelete, creating
 * sync views, and creating workspaces for a repository. Each operation shows progress and runs its
 * server calls through a thread waiter. It then hides progress and either displays the exception
 * or updates the views held in the fields. Workspace creation goes through the static
 * CreateWorkspace helpers, and CreateRepositoryAndWorkspace chains repository creation into
 * workspace creation. The views and handler are fixed at construction; the workspaces view is
 * optional and is checked for null before use.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui.CreateSyncViewDialog;
using PlasticGui.SwitcherWindow.Workspaces;

namespace PlasticGui.SwitcherWindow.Repositories
{
    public class RepositoryOperations
    {
        /// <summary>
        /// The host window implements this to open a workspace window for a path; workspace
        /// creation from the repositories view passes true to close other workspace windows.
        /// </summary>
        public interface IWindowHandler
        {
            void LaunchWorkspaceWindow(string wkPath, bool shouldCloseOtherWorkspaceWindows);
        }

        public RepositoryOperations(
            IRepositoriesRefreshableView repositoriesView,
            IWorkspacesRefreshableView workspacesView,
            IProgressControls progressControls,
            IWindowHandler windowHandler)
        {
            mRepositoriesView = repositoriesView;
            mWorkspacesView = workspacesView;
            mProgressControls = progressControls;
            mWindowHandler = windowHandler;
        }

        /// <summary>
        /// This constructor leaves mWorkspacesView null, so DownloadRepository and
        /// CreateRepositoryAndWorkspace skip refreshing the workspace list.
        /// </summary>
        public RepositoryOperations(
            IRepositoriesRefreshableView repositoriesView,
            IProgressControls progressControls,
            IWindowHandler windowHandler)
        {
            mRepositoriesView = repositoriesView;
            mProgressControls = progressControls;
            mWindowHandler = windowHandler;
        }

        public void CreateSyncView(
            SyncViewCreationData syncViewCreationData,
            IViewSwitcher switcher)
        {
            // Result false means the sync view dialog was not accepted, so nothing is created.
            if (!syncViewCreationData.Result)
                return;

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreatingSyncView));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                SyncViewActions.CreateaSyncView(
                    syncViewCreationData.SyncViewName,
                    syncViewCreationData.SourceRepSpec,
                    syncViewCreationData.DestinationRepSpec);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // This line is reached only after success, so the switcher never shows a sync
                    // view whose creation threw.
                    switcher.ShowSyncView(syncViewCreationData.SyncViewName);
                });
        }

        public void CreateWorkspace(WorkspaceCreationData wkCreationData)
        {
            // The name is fully qualified because this class's own CreateWorkspace method would
            // otherwise hide the static CreateWorkspace class.
            PlasticGui.SwitcherWindow.CreateWorkspace.ForRepositoriesView(wkCreationData, mProgressControls, mWindowHandler);
        }

        public void DownloadRepository(
            WorkspaceCreationData wkCreationData,
            System.Action<WorkspaceInfo> openAndUpdateWorkspaceDelegate)
        {
            // Creates the workspace, then runs the caller's delegate and, when a workspaces view
            // exists, refreshes it and selects the new workspace.
            PlasticGui.SwitcherWindow.CreateWorkspace.ForHomeView(wkCreationData,
                mProgressControls,
                delegate(WorkspaceInfo workspaceInfo)
                {
                    openAndUpdateWorkspaceDelegate(workspaceInfo);

                    if (mWorkspacesView != null)
                        mWorkspacesView.RefreshAndSelect(workspaceInfo);
                });
        }

        public void CreateRepository(RepositoryCreationData repCreationData)
        {
            if (!repCreationData.Result)
                return;

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreatingRepository, repCreationData.RepName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            RepositoryInfo repInfoResult = null;

            waiter.Execute(
                delegate
                {
                repInfoResult = Plastic.API.CreateRepository(
                    repCreationData.ServerName,
                    repCreationData.RepName);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Refreshes the repository list and selects the repository that was just
                    // created.
                    mRepositoriesView.RefreshAndSelect(repInfoResult);
                });
        }

        public void RenameRepository(RepositoryRenameData repRenameData)
        {
            if (!repRenameData.Result)
                return;

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.RenamingRepository, repRenameData.NewName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            RepositoryInfo repInfoResult = null;

            waiter.Execute(
                delegate
                {
                    // RenameRepository returns the updated RepositoryInfo, which the completion
                    // delegate selects in the refreshed list.
                    repInfoResult = Plastic.API.RenameRepository(
                        repRenameData.RepInfo, repRenameData.NewName);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mRepositoriesView.RefreshAndSelect(repInfoResult);
                });
        }


        /// <summary>
        /// Deletes every given repository with no Result check and no confirmation. The progress
        /// text uses the singular message for one repository and the plural message otherwise, with
        /// the names joined by commas.
        /// </summary>
        public void DeleteRepository(IList<RepositoryInfo> repInfos)
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                repInfos.Count == 1 ?
                    PlasticLocalization.Name.DeletingRepository :
                    PlasticLocalization.Name.DeletingRepositories,
                GetRepositoryNames(repInfos)));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // Removals run one after another. If one throws, the loop stops, earlier
                    // removals stay done, and the completion delegate shows the exception without
                    // refreshing.
                    foreach (RepositoryInfo repInfo in repInfos)
                        Plastic.API.RemoveRepository(repInfo);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    ((IRefreshableView)mRepositoriesView).Refresh();
                });
        }

        public void UndeleteRepository(IList<RepositoryInfo> repInfos)
        {
            // Clean names are used for both the progress text and the confirmation question.
            string repoNames = GetDeletedRepositoryNames(repInfos);

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                repInfos.Count == 1 ?
                    PlasticLocalization.Name.UndeletingRepository :
                    PlasticLocalization.Name.UndeletingRepositories,
                    repoNames));

            // Progress is already showing while the question is open; declining hides it and
            // returns without calling the server.
            if (!GuiMessage.ShowYesNoQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteRepositoryTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteRepositoryQuestion,
                    repoNames)))
            {
                mProgressControls.HideProgress();
                return;
            }

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // Undeletes run one after another; a throw stops the loop and skips the
                    // refresh.
                    foreach (RepositoryInfo repInfo in repInfos)
                        Plastic.API.UndeleteRepository(repInfo);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    ((IRefreshableView)mRepositoriesView).Refresh();
                });
        }

        /// <summary>
        /// Creates a repository and then a workspace, starting the workspace only after the
        /// repository exists. If repository creation throws, the exception is shown and no
        /// workspace is attempted. DoCreate still returns early when wkCreationData.Result is
        /// false.
        /// </summary>
        public void CreateRepositoryAndWorkspace(
            RepositoryCreationData repCreationData,
            WorkspaceCreationData wkCreationData,
            System.Action<WorkspaceInfo> openAndUpdateWorkspaceDelegate)
        {
            if (!repCreationData.Result)
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreatingRepository, repCreationData.RepName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            RepositoryInfo repInfoResult = null;

            waiter.Execute(
                delegate
                {
                repInfoResult = Plastic.API.CreateRepository(
                    repCreationData.ServerName,
                    repCreationData.RepName);
                },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // This runs inside the repository completion delegate, so the workspace
                    // progress replaces the repository progress that was just hidden.
                    PlasticGui.SwitcherWindow.CreateWorkspace.ForHomeView(wkCreationData, mProgressControls,
                        delegate(WorkspaceInfo workspaceInfo)
                        {
                            openAndUpdateWorkspaceDelegate(workspaceInfo);

                            if (mWorkspacesView != null)
                                mWorkspacesView.RefreshAndSelect(workspaceInfo);
                        });
                });
        }

        /// <summary>
        /// Joins the names with ", ", so repositories named a and b give "a, b" for the progress
        /// message.
        /// </summary>
        static string GetRepositoryNames(IList<RepositoryInfo> repInfos)
        {
            List<string> repositoryNames = new List<string>(repInfos.Count);

            foreach (RepositoryInfo repInfo in repInfos)
                repositoryNames.Add(repInfo.Name);

            return string.Join(", ", repositoryNames.ToArray());
        }

        /// <summary>
        /// Like GetRepositoryNames, but uses each repository's clean deleted name.
        /// </summary>
        static string GetDeletedRepositoryNames(IList<RepositoryInfo> repInfos)
        {
            List<string> repositoryNames = new List<string>(repInfos.Count);

            foreach (RepositoryInfo repInfo in repInfos)
                repositoryNames.Add(RepositoryInfo.GetDeletedRepoCleanName(repInfo));

            return string.Join(", ", repositoryNames.ToArray());
        }

        readonly IRepositoriesRefreshableView mRepositoriesView;
        /// <summary>
        /// Null when the object is built with the three-argument constructor.
        /// </summary>
        readonly IWorkspacesRefreshableView mWorkspacesView;
        readonly IProgressControls mProgressControls;
        readonly IWindowHandler mWindowHandler;
    }
}
