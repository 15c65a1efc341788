/*
 * Implements workspace operations on top of WorkspaceCache, WorkspaceDataStore and related caches.
 * Creation runs CheckNewWorkspaceCorrectness first: it rejects a name or path already in use and
 * any workspace nested under the new path. When a workspace already exists on disk at that path,
 * it takes over that workspace's name and id. Delete, rename and move update the cached list and
 * then clear the tree cache and the checkout branch entry for the workspace. The two wait methods
 * poll every 100 ms until dynamic workspaces report their workspace file or a time limit passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    public class WorkspaceHandler : IWorkspaceHandler
    {
        public static WorkspaceHandler Get()
        {
            if (mInstance == null)
                mInstance = new WorkspaceHandler();
            return mInstance;
        }

        public WorkspaceInfo CreateDynamicWorkspace(
            WorkspaceInfo wkInfo, string initialTreeSpec)
        {
            bool bIsNewWk;
            bool bCanSetSelector;
            CheckNewWorkspaceCorrectness(wkInfo, out bIsNewWk, out bCanSetSelector);

            // Despite the name, the flag is true when a workspace was already found on disk at the
            // path; in that case nothing is created and null is returned.
            if (bIsNewWk)
                return null;

            return WorkspaceCache.Get().CreateDynamicWorkspace(wkInfo, initialTreeSpec);
        }

        public WorkspaceInfo CreateWorkspace(
            WorkspaceInfo wkInfo, bool shouldSetDefaultSelector,
            out bool wasExistingWorkspace)
        {
            bool canSetSelector;
            CheckNewWorkspaceCorrectness(wkInfo, out wasExistingWorkspace, out canSetSelector);
            // The default selector is set only when the caller asks for it and the workspace on
            // disk has no selector yet.
            shouldSetDefaultSelector &= canSetSelector;

            wkInfo = WorkspaceCache.Get().CreateWorkspace(wkInfo);

            if (!shouldSetDefaultSelector)
                return wkInfo;

            // Setting the selector is the last step. If it throws, the workspace just created is
            // deleted together with its metadata before the error is passed on.
            try
            {
                string defaultOrFirstSelector = GetDefaultOrFirstSelector();
                if (!string.IsNullOrEmpty(defaultOrFirstSelector))
                    SelectorHandler.Get().SetSelector(wkInfo, defaultOrFirstSelector);
                return wkInfo;
            }
            catch
            {
                TryDeleteWorkspace(wkInfo);
                throw;
            }
        }

        public bool IsDynamicWorkspaceMounted(WorkspaceInfo wkInfo)
        {
            return WorkspaceDataStore.Get().ExistWorkspaceFile(wkInfo);
        }

        public void WaitUntilDynamicWorkspaceIsMounted(WorkspaceInfo wkInfo, TimeSpan maxWaitTime)
        {
            DateTime timeStart = System.DateTime.Now;

            while (!IsDynamicWorkspaceMounted(wkInfo))
            {
                // The limit is checked only after a failed mount check. For example, with a 1 s
                // limit the method polls about ten times, 100 ms apart, before throwing.
                if (DateTime.Now - timeStart <= maxWaitTime)
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }

                throw new CmClientException("WK_DYNAMIC_SINGLE_NOT_MOUNTED_YET",
                    wkInfo.Name, (int)maxWaitTime.TotalSeconds);
            }
        }

        public void WaitUntilAllDynamicWorkspacesAreMounted(
            List<WorkspaceInfo> wks, TimeSpan maxWaitTime)
        {
            // The copy keeps the caller's list unchanged. Workspaces are removed from the copy as
            // they mount, walking backwards so the removals do not skip entries.
            List<WorkspaceInfo> wsMountedNotMounted = new List<WorkspaceInfo>(wks);

            DateTime timeStart = System.DateTime.Now;

            // The do-while runs at least one check, so a zero wait time still succeeds if
            // everything is already mounted, and an empty list returns at once.
            do
            {
                for (int i = wsMountedNotMounted.Count - 1; i >= 0; i--)
                {
                    if (IsDynamicWorkspaceMounted(wsMountedNotMounted[i]))
                        wsMountedNotMounted.RemoveAt(i);
                }

                if (wsMountedNotMounted.Count == 0)
                    return;

                System.Threading.Thread.Sleep(100);
            }
            while (DateTime.Now - timeStart <= maxWaitTime);

            // The error message names only the workspaces that were still not mounted when time
            // ran out.
            throw new CmClientException("WK_DYNAMIC_MULTIPLE_NOT_MOUNTED_YET",
                (int)maxWaitTime.TotalSeconds,
                string.Join(", ",
                    wsMountedNotMounted.Select(
                        (wk) => wk.Name).ToArray()));
        }

        public void DeleteWorkspace(WorkspaceInfo wkInfo, bool bKeepMetadata)
        {
            WorkspaceFsNodeReaderCachesCleaner.CleanWorkspaceFsNodeReader(
                wkInfo);

            // Removal by path is tried first; removal by id is the fallback when the recorded path
            // no longer matches any entry.
            bool bForDeletion = WorkspaceCache.Get().RemoveWorkspaceForPath(wkInfo.ClientPath);
            if (!bForDeletion)
                WorkspaceCache.Get().RemoveWorkspaceForId(wkInfo.Id);

            // With bKeepMetadata the workspace leaves the list, but the data store is not asked to
            // remove its metadata.
            if (!bKeepMetadata)
                WorkspaceDataStore.Get().RemoveWorkspace(wkInfo);

            WorkspaceTreeCache.RemoveWorkspaceTree(wkInfo);
            CheckoutBranchSolver.Remove(wkInfo);
        }

        public WorkspaceInfo RenameWorkspace(WorkspaceInfo wkInfo, string newName)
        {
            if (wkInfo == null)
                throw new CmException("REQUEST_WK_NOT_FOUND", "");

            // The new name must be unused; any valid workspace that already has it causes
            // WK_ALREADY_EXISTS.
            WorkspaceInfo newpathWkInfo = WorkspaceCache.Get().FindWorkspaceByName(newName);
            CheckWkDoesntExist(newpathWkInfo, "WK_ALREADY_EXISTS");

            WorkspaceFsNodeReaderCachesCleaner.CleanWorkspaceFsNodeReader(
                wkInfo);

            WorkspaceCache.Get().UpdateWorkspaceName(wkInfo, newName);
            CheckoutBranchSolver.Remove(wkInfo);

            return wkInfo;
        }

        public WorkspaceInfo[] GetWorkspaceList()
        {
            List<WorkspaceInfo> wkList = WorkspaceDataStore.Get().GetWorkspaces();

            // An empty list is reported as null, not as an empty array.
            if (wkList == null || wkList.Count == 0)
                return null;

            return wkList.ToArray();
        }

        public void UpdateWorkspacesList(
            WorkspaceInfo[] workspaces)
        {
            WorkspaceDataStore.Get().SaveWorkspaces(workspaces);
        }

        public WorkspaceInfo GetWorkspaceInfo(string workspacename)
        {
            return WorkspaceCache.Get().FindWorkspaceByName(workspacename);
        }

        public WorkspaceInfo GetWorkspaceInfo(Guid wkId)
        {
            return WorkspaceCache.Get().FindWorkspaceById(wkId);
        }

        public WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            CmAssert.CheckForEmptyStringParam(path);
            return WorkspaceCache.Get().FindWorkspaceForPath(path);
        }

        public WorkspaceInfo GetWorkspaceFromPath(string path, bool bFetchOnDisk)
        {
            CmAssert.CheckForEmptyStringParam(path);

            if (bFetchOnDisk)
                return WorkspaceCache.Get().FindWorkspaceForPath(path);
            else
                return WorkspaceCache.Get().FindWorkspaceForPathOnCache(path);
        }

        public WorkspaceInfo ChangeWorkspaceLocation(WorkspaceInfo wkInfo, string newPath)
        {
            string currentPath = wkInfo.ClientPath;

            // Fails if the new path is already inside a workspace, including this one, or if the
            // new path contains another workspace.
            WorkspaceInfo newpathWkInfo = WorkspaceCache.Get().FindWorkspaceForPath(newPath);
            CheckWkDoesntExist(newpathWkInfo, "WK_ALREADY_EXISTS");

            newpathWkInfo = WorkspaceCache.Get().FindWorkspaceInsidePath(newPath);
            CheckWkDoesntExistContained(newpathWkInfo, "WK_CONTAINS_OTHER_WK");

            WorkspaceTreeCache.RemoveWorkspaceTree(wkInfo);

            // Only workspaces that are not dynamic are moved on disk; the cached list is updated
            // for both kinds.
            if (!wkInfo.IsDynamic)
                WorkspaceDataStore.Get().MoveWorkspace(wkInfo, newPath);

            WorkspaceCache.Get().UpdateWorkspacePath(wkInfo, newPath);
            CheckoutBranchSolver.Remove(wkInfo);

            return wkInfo;
        }

        static void CheckNewWorkspaceCorrectness(
            WorkspaceInfo wkInfo,
            out bool wasExistingWorkspace,
            out bool canSetSelector)
        {
            wasExistingWorkspace = false;
            canSetSelector = true;

            CmAssert.CheckForNullParams(new object[] { wkInfo });
            CmAssert.CheckForEmptyStringParam(wkInfo.Name);
            CmAssert.CheckForEmptyStringParam(wkInfo.ClientMachine);
            CmAssert.CheckForEmptyStringParam(wkInfo.ClientPath);

            string cleanWorkspacePath = WorkspacePath.GetCleanWorkspacePath(wkInfo.ClientPath);

            // The first check uses only the cached list, so a registered workspace that already
            // covers the path fails here before the disk is searched.
            WorkspaceInfo existingWk = WorkspaceCache.Get().FindWorkspaceForPathOnCache(cleanWorkspacePath);
            CheckWkDoesntExist(existingWk, "WK_ALREADY_EXISTS");

            existingWk = WorkspaceCache.Get().FindWorkspaceByName(wkInfo.Name);
            CheckWkDoesntExist(existingWk, "WK_ALREADY_EXISTS");

            // This lookup can also search the disk. A hit here is a workspace with files at the
            // path that is not in the list under its name or id; the two checks below enforce
            // that.
            existingWk = WorkspaceCache.Get().FindWorkspaceForPath(cleanWorkspacePath);
            if (existingWk != null)
            {
                wasExistingWorkspace = true;

                CheckWkDoesntExist(
                    WorkspaceCache.Get().FindWorkspaceByName(existingWk.Name),
                    "WK_ALREADY_EXISTS");
                CheckWkDoesntExist(
                    WorkspaceCache.Get().FindWorkspaceById(existingWk.Id),
                    "WK_ALREADY_EXISTS");

                // The new workspace takes over the name and id found on disk, so the one
                // registered matches the existing files.
                wkInfo.Name = existingWk.Name;
                wkInfo.Id = existingWk.Id;

                // An existing selector is kept, which turns off setting the default selector in
                // CreateWorkspace.
                if (WorkspaceDataStore.Get().GetSelector(wkInfo) != null)
                    canSetSelector = false;
            }

            // The new path must not contain a registered workspace, which rules out nesting one
            // under the other.
            existingWk = WorkspaceCache.Get().FindWorkspaceInsidePath(cleanWorkspacePath);
            CheckWkDoesntExistContained(existingWk, "WK_CONTAINS_OTHER_WK");
        }

        static void CheckWkDoesntExist(WorkspaceInfo wkInfo, string key)
        {
            if (wkInfo == null)
                return;

            // A null lookup result passes. Any workspace found raises the given key with its name
            // and path.
            throw new CmException(key, wkInfo.Name, wkInfo.ClientPath);
        }

        static void CheckWkDoesntExistContained(WorkspaceInfo wkInfo, string key)
        {
            if (wkInfo == null)
                return;

            // Same as CheckWkDoesntExist, but the error also includes the client machine of the
            // workspace that was found.
            throw new CmException(key, wkInfo.Name, wkInfo.ClientMachine, wkInfo.ClientPath);
        }

        /// <summary>
        /// Builds a selector for the main branch of a repository on the default server. It returns
        /// null when there is no default server, no repository or no main branch.
        /// </summary>
        string GetDefaultOrFirstSelector()
        {
            string server = ClientConfig.Get().GetDefaultServer();

            if (string.IsNullOrEmpty(server))
                return null;

            IList repositories = CmConnection.Get().GetRepositoryHandler(server).GetRepositoryList();

            if (repositories.Count == 0)
                return null;

            RepositoryInfo repInfo = null;
            foreach (RepositoryInfo repo in repositories)
            {
                // A repository named "default" is preferred; otherwise the first one in the list
                // is used.
                if (repo.Name == "default") { repInfo = repo; break; }
            }

            if (repInfo == null)
                repInfo = repositories[0] as RepositoryInfo;

            BranchInfo brInfo = CmConnection.Get().
                GetBranchHandler(repInfo.Server).GetMainBranch(repInfo.Id);

            if (brInfo == null)
                return null;
            // For repository r on server s with main branch b, this yields lines for repository
            // "r@s", path "/", br "b" and co "b", joined with CRLF.
            String selector = String.Format(
                "repository \"{0}@{1}\"\r\n  path \"/\"\r\n    br \"{2}\"\r\n    co \"{2}\"\r\n",
                repInfo.Name, repInfo.Server, brInfo.Name);
            return selector;
        }

        /// <summary>
        /// Used only for cleanup after a failed creation, so a failed delete is logged as a warning
        /// and not rethrown, leaving the original error to propagate.
        /// </summary>
        void TryDeleteWorkspace(WorkspaceInfo wkInfo)
        {
            try
            {
                DeleteWorkspace(wkInfo, false);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("The workspace {0} cannot be deleted. Error:{1}",
                    wkInfo, ex.Message);
            }
        }

        static WorkspaceHandler mInstance = null;
        static readonly ILog mLog = LogManager.GetLogger("WorkspaceHandler");
    }
}
