/*
 * Keeps the process-wide list of known workspaces and the default workspace, and tells listeners
 * when they change. Get lazily creates the single instance, whose constructor loads the list from
 * Plastic.API. A ReaderWriterLock guards the list: reads run under a reader lock, and changes run
 * under a writer lock or an upgraded reader lock. Each change releases the lock before raising its
 * event, so handlers run without holding it. Selector and default-workspace operations go through
 * a fresh base-commands object and the client configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;

using Codice.CM.Interfaces;

namespace PlasticGui
{
    public class WorkspaceServerManager
    {
        public event WorkspaceRenamedDelegate WorkspaceRenamed;
        public event WorkspaceChangedDelegate DefaultWorkspaceChanged;
        public event WorkspaceDelegate WorkspaceUpdated;
        public event WorkspaceDelegate WorkspaceAdded;
        public event WorkspaceDelegate WorkspaceDeleted;
        public event WorkspacesRefresh Refresh;

        /// <summary>
        /// Holds WorkspaceInfo objects; inside this class it is read and written under rwLock.
        /// </summary>
        ArrayList mWorkspaces = new ArrayList();
        ReaderWriterLock rwLock = new ReaderWriterLock();

        WorkspaceServerManager()
        {
            LoadWorkspaces();
        }

        public void LoadWorkspaces()
        {
            // A timeout of -1 waits without limit; every lock acquire in this class uses it.
            rwLock.AcquireWriterLock(-1);
            try
            {
                InitWorkspaceList();
            }
            finally
            {
                rwLock.ReleaseWriterLock();
            }

            // Refresh is raised after the writer lock is released, even when the reload found no
            // workspaces.
            OnWorkspaceRefresh();
        }

        /// <summary>
        /// True only when at least one workspace is loaded and the configured workspace server is
        /// neither null nor empty.
        /// </summary>
        public bool IsInitialized()
        {
            rwLock.AcquireReaderLock(-1);
            try
            {
                if (mWorkspaces.Count == 0)
                    return false;

                string server = Codice.Client.Common.ClientConfig.Get().GetWorkspaceServer();

                if (server == null || server == String.Empty)
                    return false;

                return true;
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        public string GetDefaultServer()
        {
            return Codice.Client.Common.ClientConfig.Get().GetWorkspaceServer();
        }

        public WorkspaceInfo GetDefaultWorkspace()
        {
            return GetStoredDefaultWorkspace(true);
        }

        /// <summary>
        /// Looks for the workspace whose client path matches the configured current workspace path,
        /// compared with PathHelper.IsSamePath. When none matches, bAllowDefaultValue decides
        /// between the first loaded workspace and null; an empty list always gives null.
        /// </summary>
        WorkspaceInfo GetStoredDefaultWorkspace(bool bAllowDefaultValue)
        {
            rwLock.AcquireReaderLock(-1);
            try
            {
                if (mWorkspaces.Count == 0)
                    return null;

                string defaultWorkspacePath = Codice.Client.Common.ClientConfig.Get().GetCurrentWorkspace();
                foreach (WorkspaceInfo wkInfo in mWorkspaces)
                {
                    if (PathHelper.IsSamePath(defaultWorkspacePath, wkInfo.ClientPath)) {
                        return wkInfo;
                    }
                }

                if (bAllowDefaultValue)
                {
                    return mWorkspaces[0] as WorkspaceInfo;
                }

                return null;
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Resolves the path to a workspace and makes it the default. A path that is not a
        /// workspace, or any other failure, is shown through ExceptionsHandler and not rethrown.
        /// </summary>
        public void SetDefaultWorkspace(string wkPath)
        {
            try
            {
                Codice.CM.Common.WorkspaceInfo wkInfo = GetBaseCommands().GetWorkspaceFromPath(wkPath);

                if (wkInfo == null)
                {
                    throw new CmException("ISNOT_WK", new string[] { wkPath });
                }

                SetDefaultWorkspace(wkInfo);
            }
            catch (Exception ex)
            {
                Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(ex);
            }
        }

        public void SetDefaultWorkspace(WorkspaceInfo wkInfo)
        {
            // Passing false means a configured path with no loaded match yields null rather than
            // the first workspace, so the new workspace is then saved and announced.
            WorkspaceInfo oldWkInfo = GetStoredDefaultWorkspace(false);
            // When the default is already this workspace (by ==), nothing is saved and no event is
            // raised.
            if (oldWkInfo == wkInfo)
                return;

            ChangeDefaultWorkspace(oldWkInfo, wkInfo);
        }

        void ChangeDefaultWorkspace(
            WorkspaceInfo oldWkInfo, WorkspaceInfo newWkInfo)
        {
            try
            {
                // The path is saved before the event, so a failed save skips
                // DefaultWorkspaceChanged and is only displayed.
                Codice.Client.Common.ClientConfigData.SaveDefaultWorkspace(newWkInfo.ClientPath);
                OnDefaultWorkspaceChanged(oldWkInfo, newWkInfo);
            }
            catch (Exception ex)
            {
                Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(ex);
            }
        }

        /// <summary>
        /// Lazy creation; the first call loads the workspace list through the constructor.
        /// </summary>
        public static WorkspaceServerManager Get()
        {
            if (mInstance == null)
            {
                mInstance = new WorkspaceServerManager();
            }

            return mInstance;
        }

        /// <summary>
        /// Runs under the writer lock taken by LoadWorkspaces; a null array leaves the list empty,
        /// and null entries are skipped.
        /// </summary>
        void InitWorkspaceList()
        {
            WorkspaceInfo[] wkInfos = Plastic.API.GetAllWorkspacesArray();
            mWorkspaces.Clear();

            if (wkInfos != null)
            {
                foreach (WorkspaceInfo wkInfo in wkInfos)
                {
                    if (wkInfo == null)
                        continue;

                    mWorkspaces.Add(wkInfo);
                }
            }
        }

        public ArrayList GetWorkspacesForCurrentSession()
        {
            rwLock.AcquireReaderLock(-1);
            try
            {
                // The list instance itself is returned, so later loads, additions and deletions
                // show through it after the lock is released.
                return mWorkspaces;
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }

        public bool IsWorkspaceForCurrentSession(string workspacePath)
        {
            rwLock.AcquireReaderLock(-1);
            try
            {
                foreach (WorkspaceInfo wk in mWorkspaces)
                {
                    // Matches by whole path with invariant-culture, case-insensitive equality,
                    // unlike the PathHelper.IsSamePath check used for the default workspace.
                    if (workspacePath.Equals(wk.ClientPath, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }

                return false;
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }
        }
        
        public void AddWorkspace(WorkspaceInfo info)
        {
            rwLock.AcquireWriterLock(-1);
            try
            {
                mWorkspaces.Add(info);
            }
            finally
            {
                rwLock.ReleaseWriterLock();
            }

            OnWorkspaceAdded(info);
        }

        /// <summary>
        /// Removes the loaded workspace whose Id equals info.Id and raises WorkspaceDeleted with
        /// the stored entry, not the argument; when no Id matches, it returns without an event.
        /// </summary>
        public void DeleteWorkspace(WorkspaceInfo info)
        {
            WorkspaceInfo wkToRemove = null;

            rwLock.AcquireReaderLock(-1);
            try
            {
                foreach (WorkspaceInfo wkInfo in mWorkspaces)
                {
                    if (info.Id != wkInfo.Id)
                        continue;

                    wkToRemove = wkInfo;
                    break;
                }

                if (wkToRemove == null)
                    return;

                // The search runs under the reader lock, which is upgraded only for the removal.
                // The cookie lets DowngradeFromWriterLock restore the reader lock, so the outer
                // finally's ReleaseReaderLock stays balanced.
                System.Threading.LockCookie lc = rwLock.UpgradeToWriterLock(-1);
                try
                {
                    mWorkspaces.Remove(wkToRemove);
                }
                finally
                {
                    rwLock.DowngradeFromWriterLock(ref lc);
                }
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }

            if (wkToRemove == null)
                return;

            OnWorkspaceDeleted(wkToRemove);
        }


        /// <summary>
        /// Sets Name on the first loaded workspace with the same Id under an upgraded lock, then
        /// raises WorkspaceRenamed with oldName and the passed info; when no Id matches, nothing
        /// changes and no event is raised.
        /// </summary>
        public void RenameWorkspace(WorkspaceInfo info, string oldName, string newName)
        {
            bool bRenamed = false;

            rwLock.AcquireReaderLock(-1);
            try
            {
                foreach (WorkspaceInfo wkInfo in mWorkspaces)
                {
                    if (wkInfo.Id != info.Id)
                        continue;

                    System.Threading.LockCookie lc = rwLock.UpgradeToWriterLock(-1);
                    try
                    {
                        wkInfo.Name = newName;
                    }
                    finally
                    {
                        rwLock.DowngradeFromWriterLock(ref lc);
                    }

                    bRenamed = true;
                    break;
                }
            }
            finally
            {
                rwLock.ReleaseReaderLock();
            }

            if (!bRenamed)
                return;

            OnWorkspaceRenamed(oldName, info);
        }

        public void SetSelectorForWorkspace(
            string selector, WorkspaceInfo wkInfo, SetSelectorFlags flags)
        {
            IBaseCommands commands = GetBaseCommands();

            // Normalizes line endings to CRLF: carriage returns are dropped, then each line feed
            // becomes CRLF. Example: "a\r\nb\nc" becomes "a\nb\nc" and then "a\r\nb\r\nc".
            selector = selector.Replace("\r", string.Empty);
            selector = selector.Replace("\n", "\r\n");

            commands.SetSelector(wkInfo, selector, flags);

            // WorkspaceUpdated is raised only after SetSelector returns; if SetSelector throws, no
            // event is raised.
            OnWorkspaceUpdated(wkInfo);
        }

        public void SetSelectorForWorkspace(
            SwitchToSelectorEntry[] entries,
            WorkspaceInfo wkInfo, SetSelectorFlags flags)
        {
            IBaseCommands commands = GetBaseCommands();
            
            // Builds the selector text from the switch entries, then reuses the string overload so
            // it gets the same normalization and event.
            string wkSelector = commands.SwitchWorkspaceSelector(wkInfo, entries);

            SetSelectorForWorkspace(wkSelector, wkInfo, flags);
        }

        /// <summary>
        /// Creates a new BaseCommandsImpl on each call; nothing is cached.
        /// </summary>
        public IBaseCommands GetBaseCommands()
        {
           return  new Codice.Client.BaseCommands.BaseCommandsImpl();
        }

        public WorkspaceSelector GetWorkspaceSelector(WorkspaceInfo wkInfo)
        {
            WorkspaceSelector wkSelector = GetBaseCommands().GetWorkspaceSelector(wkInfo);

            // A workspace without a selector throws CmException carrying its client path rather
            // than returning null.
            if (wkSelector == null)
            {
                throw new CmException("MSG_NO_SELECTOR", new string[] { wkInfo.ClientPath });
            }

            return wkSelector;
        }

        public int GetNumRepositoriesFromCurrentSelector(WorkspaceInfo wkInfo)
        {
            // Counts the entries in the selector's Selectors array, and throws as
            // GetWorkspaceSelector does when there is no selector.
            return GetWorkspaceSelector(wkInfo).Selectors.Length;
        }

        public IList GetRepositoriesFromCurrentSelector(WorkspaceInfo wkInfo)
        {
            return GetBaseCommands().GetRepositoriesFromWorkspace(wkInfo);
        }

        public void CheckSelector(string selectorText)
        {
            GetBaseCommands().CheckSelector(selectorText);
        }

        /// <summary>
        /// Each raiser checks for subscribers first, since invoking a null event delegate would
        /// throw.
        /// </summary>
        void OnWorkspaceRenamed(string oldName, WorkspaceInfo workspaceInfo)
        {
            if (WorkspaceRenamed != null)
            {
                WorkspaceRenamed(oldName, workspaceInfo);
            }
        }

        public void OnWorkspaceUpdated(WorkspaceInfo wkInfo)
        {
            if (WorkspaceUpdated != null)
            {
                WorkspaceUpdated(wkInfo);
            }
        }

        void OnDefaultWorkspaceChanged(WorkspaceInfo oldWk, WorkspaceInfo newWk)
        {
            if (DefaultWorkspaceChanged != null)
            {
                DefaultWorkspaceChanged(oldWk, newWk);
            }
        }

        void OnWorkspaceAdded(WorkspaceInfo info)
        {
            if (WorkspaceAdded != null)
            {
                WorkspaceAdded(info);
            }
        }

        void OnWorkspaceDeleted(WorkspaceInfo info)
        {
            if (WorkspaceDeleted != null)
            {
                WorkspaceDeleted(info);
            }
        }

        void OnWorkspaceRefresh()
        {
            if (Refresh != null)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Set once by Get and never reset in this class.
        /// </summary>
        static WorkspaceServerManager mInstance;
    }
}
