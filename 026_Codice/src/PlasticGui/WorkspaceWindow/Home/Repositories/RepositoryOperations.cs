/*
 * Runs the repository actions offered in the home view: creating, renaming, deleting and
 * undeleting repositories, creating sync views, and creating workspaces for a repository. Each
 * server-side action follows the same pattern. It returns early when the dialog data's Result flag
 * is false, shows a progress message and runs the API call inside a ThreadWaiter work delegate.
 * Then, in the after-operation delegate, it hides the progress, reports waiter.Exception if one
 * was recorded, and otherwise refreshes a view. Deletion first splits the selection by whether an
 * active workspace uses each repository, warns about those, and asks for confirmation only for the
 * rest. Workspace creation is handed to CreateWorkspace.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using static PlasticGui.WorkspaceWindow.Home.Workspaces.WorkspaceOperations;
using PlasticGui.CreateSyncViewDialog;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public class RepositoryOperations
    {
        /// <summary>
        /// Only stores the collaborators for later calls. mRepositoriesView receives the results of
        /// create and rename, mRefreshableView is refreshed after delete and undelete,
        /// mGetActiveWorkspaces is read only by deletion, and mWindowHandler is passed only to
        /// CreateWorkspace.ForRepositoriesView.
        /// </summary>
        public RepositoryOperations(
            IRefreshableView refreshableView,
            IRepositoriesRefreshableView repositoriesView,
            IProgressControls progressControls,
            IWindowHandler windowHandler,
            IGetActiveWorkspaces getActiveWorkspaces)
        {
            mRefreshableView = refreshableView;
            mRepositoriesView = repositoriesView;
            mProgressControls = progressControls;
                mWindowHandler = windowHandler;
            mGetActiveWorkspaces = getActiveWorkspaces;
        }

        /// <summary>
        /// Does nothing unless Result is true. The sync view is created in the work delegate, and
        /// successOperationDelegate, which may be null, runs only when no exception was recorded.
        /// </summary>
        public void CreateSyncView(
            SyncViewCreationData syncViewCreationData,
            Action successOperationDelegate)
        {
            if (!syncViewCreationData.Result)
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreatingSyncView));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    SyncViewActions.CreateaSyncView(
                        syncViewCreationData.SyncViewName,
                        syncViewCreationData.SourceRepSpec,
                        syncViewCreationData.DestinationRepSpec);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Progress is hidden before the exception check, so it is cleared on both
                    // outcomes.
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (successOperationDelegate != null)
                        successOperationDelegate();
                });
        }

        /// <summary>
        /// Hands off directly to CreateWorkspace.ForRepositoriesView with the window handler; no
        /// Result check is made here, unlike the other creation methods.
        /// </summary>
        public void CreateWorkspace(
            WorkspaceCreationData wkCreationData)
        {
            PlasticGui.WorkspaceWindow.Home.CreateWorkspace.ForRepositoriesView(
                wkCreationData, mProgressControls, mWindowHandler);
        }

        /// <summary>
        /// Uses the home-view variant, which receives openAndUpdateWorkspaceDelegate instead of the
        /// window handler.
        /// </summary>
        public void DownloadRepository(
            WorkspaceCreationData wkCreationData,
            Action<WorkspaceInfo> openAndUpdateWorkspaceDelegate)
        {
            PlasticGui.WorkspaceWindow.Home.CreateWorkspace.ForHomeView(
                wkCreationData, mProgressControls, openAndUpdateWorkspaceDelegate);
        }

        /// <summary>
        /// repInfoResult is written by the work delegate and read by the after-operation delegate
        /// through the shared closure. It stays null if the API call throws, which is why the
        /// exception check returns before RefreshAndSelect uses it.
        /// </summary>
        public void CreateRepository(RepositoryCreationData repCreationData)
        {
            if (!repCreationData.Result)
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreatingRepository, repCreationData.RepName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            RepositoryInfo repInfoResult = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    repInfoResult = Plastic.API.CreateRepository(
                        repCreationData.ServerName, repCreationData.RepName);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Refreshes the repositories list and selects the repository just created.
                    mRepositoriesView.RefreshAndSelect(repInfoResult);
                });
        }

        /// <summary>
        /// Same flow as CreateRepository, but the view selects the RepositoryInfo returned by the
        /// rename call.
        /// </summary>
        public void RenameRepository(RepositoryRenameData repRenameData)
        {
            if (!repRenameData.Result)
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RenamingRepository, repRenameData.NewName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            RepositoryInfo repInfoResult = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    repInfoResult = Plastic.API.RenameRepository(
                        repRenameData.RepInfo, repRenameData.NewName);
                },
                /*afterOperationDelegate*/ delegate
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
        /// Repositories used by an active workspace are never deleted: they are reported in one
        /// warning, and only the remainder reach the confirmation. Example: selecting A and B while
        /// a workspace on A is active warns about A and asks to delete only B. If every selected
        /// repository is in use, the method returns right after the warning without asking
        /// anything.
        /// </summary>
        public void DeleteRepository(
            IList<RepositoryInfo> repInfos,
            IConfirmDeleteRepository confirmDeleteRepository)
        {

            List<RepositoryInfo> reposWithWorkspaceInUse;
            List<RepositoryInfo> reposToDelete;

            ClassifyReposByWorkspaceInUse(
                repInfos,
                mGetActiveWorkspaces,
                out reposWithWorkspaceInUse,
                out reposToDelete);

            if (reposWithWorkspaceInUse.Count > 0)
            {
                GuiMessage.ShowWarning(
                    GetReposWithWorkspaceInUseWarningMessage(reposWithWorkspaceInUse));
            }

            if (reposToDelete.Count == 0)
                return;

            // Confirm sees only the deletable list; false cancels before any progress is shown.
            if (!confirmDeleteRepository.Confirm(reposToDelete))
                return;

            // The singular or plural message is chosen by the count, with the names joined by
            // GetRepositoryNames.
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    reposToDelete.Count == 1 ?
                        PlasticLocalization.Name.DeleteRepositoryProgress :
                        PlasticLocalization.Name.DeleteRepositoriesProgress,
                    GetRepositoryNames(reposToDelete)));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Repositories are removed one at a time. If one throws, the loop stops there,
                    // the ones already removed stay removed, and the exception is reported instead
                    // of refreshing.
                    foreach (RepositoryInfo repInfo in reposToDelete)
                        Plastic.API.RemoveRepository(repInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mRefreshableView.Refresh();
                });
        }

        /// <summary>
        /// The names from GetDeletedRepositoryNames feed both the progress text and the
        /// confirmation question. The progress message is already showing while the question is
        /// asked, so the decline path hides it before returning.
        /// </summary>
        public void UndeleteRepository(IList<RepositoryInfo> repInfos)
        {
            string deletedRepNames = GetDeletedRepositoryNames(repInfos);

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(repInfos.Count == 1 ?
                    PlasticLocalization.Name.UndeleteRepositoryProgress :
                    PlasticLocalization.Name.UndeleteRepositoriesProgress, deletedRepNames));

            bool bAccepted = GuiMessage.ShowYesNoQuestion(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UndeleteRepositoryTitle),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.UndeleteRepositoryConfirmation,
                    deletedRepNames));

            if (!bAccepted)
            {
                mProgressControls.HideProgress();
                return;
            }

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // As with deletion, a failure stops the loop at that repository.
                    foreach (RepositoryInfo repInfo in repInfos)
                        Plastic.API.UndeleteRepository(repInfo);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mRefreshableView.Refresh();
                });
        }

        /// <summary>
        /// Chains repository creation and workspace creation. The workspace step starts from the
        /// after-operation delegate only when creating the repository raised no exception, and it
        /// reuses the same progress controls, which were just hidden. Only repCreationData.Result
        /// is checked here; wkCreationData is passed on as is.
        /// </summary>
        public void CreateRepositoryAndWorkspace(
            RepositoryCreationData repCreationData,
            WorkspaceCreationData wkCreationData,
            Action<WorkspaceInfo> openAndUpdateWorkspaceDelegate)
        {
            if (!repCreationData.Result)
                return;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreatingRepository, repCreationData.RepName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            RepositoryInfo repInfoResult = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    repInfoResult = Plastic.API.CreateRepository(
                        repCreationData.ServerName, repCreationData.RepName);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    PlasticGui.WorkspaceWindow.Home.CreateWorkspace.ForHomeView(
                        wkCreationData, mProgressControls, openAndUpdateWorkspaceDelegate);
                });
        }

        /// <summary>
        /// Lets CreateWorkspace open a window for a workspace path; the flag tells whether other
        /// workspace windows should be closed.
        /// </summary>
        public interface IWindowHandler
        {
            void LaunchWorkspaceWindow(string wkPath, bool shouldCloseOtherWorkspaceWindows);
        }

        /// <summary>
        /// Collects the repository specs used by the active workspaces, calling
        /// Plastic.API.GetRepositorySpec once per workspace. Each selected repository then goes to
        /// one of the two out lists, depending on whether its spec is in that collection. The check
        /// uses List.Contains, so it relies on RepositorySpec equality. Input order is kept, and a
        /// repository listed twice lands in its list twice.
        /// </summary>
        static void ClassifyReposByWorkspaceInUse(
            IList<RepositoryInfo> repInfos,
            IGetActiveWorkspaces getActiveWorkspaces,
            out List<RepositoryInfo> reposWithWorkspaceInUse,
            out List<RepositoryInfo> reposToDelete)
        {
            reposWithWorkspaceInUse = new List<RepositoryInfo>();
            reposToDelete = new List<RepositoryInfo>();

            List<RepositorySpec> reposInUse = new List<RepositorySpec>();

            foreach (WorkspaceInfo wkInfo in getActiveWorkspaces.GetActiveWorkspaces())
                reposInUse.Add(Plastic.API.GetRepositorySpec(wkInfo));

            foreach (RepositoryInfo repInfo in repInfos)
            {
                if (reposInUse.Contains(repInfo.GetRepSpec()))
                {
                    reposWithWorkspaceInUse.Add(repInfo);
                    continue;
                }
                reposToDelete.Add(repInfo);
            }
        }

        /// <summary>
        /// Called only with a non-empty list. One repository gets a message naming it; two or more
        /// get a header line, an empty line, and the names joined by commas, e.g. "A, B".
        /// </summary>
        static string GetReposWithWorkspaceInUseWarningMessage(
            List<RepositoryInfo> selectedActiveRepositories)
        {
            if (selectedActiveRepositories.Count == 1)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.WontDeleteRepositoryWithActiveWorkspace,
                    selectedActiveRepositories[0].Name);

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.WontDeleteRepositoriesWithActiveWorkspaces));
            sb.AppendLine();
            sb.AppendLine(GetRepositoryNames(selectedActiveRepositories));

            return sb.ToString();
        }

        /// <summary>
        /// Joins names with ", ": repositories A and B give "A, B", and an empty list gives an
        /// empty string.
        /// </summary>
        static string GetRepositoryNames(IList<RepositoryInfo> repInfos)
        {
            List<string> repNames = new List<string>(repInfos.Count);

            foreach (RepositoryInfo repInfo in repInfos)
                repNames.Add(repInfo.Name);

            return string.Join(", ", repNames.ToArray());
        }

        /// <summary>
        /// Same join, but each name passes through RepositoryInfo.GetDeletedRepoCleanName instead
        /// of using Name directly.
        /// </summary>
        static string GetDeletedRepositoryNames(IList<RepositoryInfo> repInfos)
        {
            List<string> repNames = new List<string>(repInfos.Count);

            foreach (RepositoryInfo repInfo in repInfos)
                repNames.Add(RepositoryInfo.GetDeletedRepoCleanName(repInfo));

            return string.Join(", ", repNames.ToArray());
        }

        /// <summary>
        /// Receives only the repositories that passed the in-use filter; returning false stops
        /// DeleteRepository.
        /// </summary>
        public interface IConfirmDeleteRepository
        {
            bool Confirm(List<RepositoryInfo> repInfos);
        }

        readonly IRefreshableView mRefreshableView;
        readonly IRepositoriesRefreshableView mRepositoriesView;
        readonly IProgressControls mProgressControls;
        readonly IWindowHandler mWindowHandler;
        readonly IGetActiveWorkspaces mGetActiveWorkspaces;
    }

    /// <summary>
    /// Carries the rename dialog input. The constructor sets Result to false, so RenameRepository
    /// does nothing until a caller sets it to true. RepInfo and NewName are internal and are also
    /// read by RepositoryRenameValidation.
    /// </summary>
    public struct RepositoryRenameData
    {
        public RepositoryRenameData(RepositoryInfo repInfo, string newName)
        {
            Result = false;
            RepInfo = repInfo;
            NewName = newName;
        }

        public bool Result;

        internal RepositoryInfo RepInfo;
        internal string NewName;
    }
}
