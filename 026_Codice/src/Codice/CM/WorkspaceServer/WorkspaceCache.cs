/*
 * Keeps an in-memory list of registered workspaces, loaded from WorkspaceDataStore. Every public
 * lookup or change first calls UpdateWorkspaces, which reloads the list only when the store's file
 * stamp has changed. Changes to the list are written back through SaveWorkspaces. Lookups check
 * that a found workspace still exists: dynamic workspaces always count as existing, and others
 * need their workspace file. An entry that fails this check is removed from the list and its tree
 * is dropped. Path lookups can fall back to searching the disk when the list has no valid match.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Utils;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.CM.WorkspaceServer
{
    internal class WorkspaceCache
    {
        /// <summary>
        /// Loads the list right away, so mCache is filled from the store before any lookup runs.
        /// </summary>
        internal WorkspaceCache()
        {
            UpdateWorkspaces(false);
        }

        internal static WorkspaceCache Get()
        {
            if (mInstance == null)
            {
                mInstance = new WorkspaceCache();
            }

            return mInstance;
        }

        internal void UpdateWorkspaceName(WorkspaceInfo wkInfo, string newName)
        {
            CmAssert.CheckForNullParams(new object[] { wkInfo });

            UpdateWorkspace(wkInfo, newName, wkInfo.ClientPath);
        }

        internal void UpdateWorkspacePath(WorkspaceInfo wkInfo, string newPath)
        {
            CmAssert.CheckForNullParams(new object[] { wkInfo });

            UpdateWorkspace(wkInfo, wkInfo.Name, newPath);
        }

        void UpdateWorkspace(WorkspaceInfo wkInfo, string newName, string newPath)
        {
            UpdateWorkspaces(false);

            // For a workspace that is not dynamic, the new path must resolve, from the list or
            // from disk, to a workspace. Otherwise the method returns with nothing renamed or
            // saved.
            if (!wkInfo.IsDynamic)
            {
                WorkspaceInfo wkOnDisk = FindWorkspaceForPath(newPath, true);
                if (wkOnDisk == null)
                    return;
                wkOnDisk.Name = newName;
                wkOnDisk.ClientPath = newPath;
            }

            wkInfo.Name = newName;
            wkInfo.ClientPath = newPath;

            // The whole list is saved for every workspace. The per-workspace info is saved only
            // when the workspace is not dynamic.
            WorkspaceDataStore.Get().SaveWorkspaces(mCache);
            if (!wkInfo.IsDynamic)
                WorkspaceDataStore.Get().SaveWorkspaceInfo(wkInfo);
        }

        internal WorkspaceInfo CreateWorkspace(WorkspaceInfo wkInfo)
        {
            UpdateWorkspaces(false);

            // Callers may leave Id empty; a fresh Guid is assigned so every stored workspace has
            // an id.
            if (wkInfo.Id == Guid.Empty)
                wkInfo.Id = Guid.NewGuid();

            // A temporary workspace gets its info saved but is never added to the cached list, so
            // list-based lookups do not find it.
            if (!wkInfo.IsTemporary)
            {
                mCache.Add(wkInfo);
                WorkspaceDataStore.Get().SaveWorkspaces(mCache);
            }

            WorkspaceDataStore.Get().SaveWorkspaceInfo(wkInfo);
            return wkInfo;
        }

        internal WorkspaceInfo CreateDynamicWorkspace(
            WorkspaceInfo wkInfo,
            string initialTreeSpec)
        {
            UpdateWorkspaces(false);

            if (wkInfo.Id == Guid.Empty)
                wkInfo.Id = Guid.NewGuid();

            // Dynamic workspaces are always added to the list and get no per-workspace info file;
            // their initial tree spec is stored in the plastic.workspaces config file instead.
            mCache.Add(wkInfo);
            WorkspaceDataStore.Get().SaveWorkspaces(mCache);

            AvailableWorkspacesDataStore.SetInitialTreeSpec(
                ConfigFileLocation.GetConfigFilePath("plastic.workspaces"),
                wkInfo.Id, initialTreeSpec);

            return wkInfo;
        }

        internal WorkspaceInfo FindWorkspaceForPathOnCache(string path)
        {
            UpdateWorkspaces(false);
            return FindWorkspaceForPath(path, false);
        }

        internal WorkspaceInfo FindWorkspaceForPath(string path)
        {
            UpdateWorkspaces(false);
            return FindWorkspaceForPath(path, true);
        }

        internal WorkspaceInfo FindWorkspaceByName(string name)
        {
            UpdateWorkspaces(false);

            WorkspaceInfo foundWorkspace = null;

            foreach (WorkspaceInfo wkInfo in mCache)
            {
                if (wkInfo.Name.Equals(name))
                {
                    foundWorkspace = wkInfo;
                    break;
                }
            }

            if (foundWorkspace == null)
                return null;

            // A name match whose workspace no longer exists is removed from the list, and the
            // lookup returns null as if it had not been found.
            if (WorkspaceExists(foundWorkspace))
                return foundWorkspace;

            RemoveInvalidWorkspace(foundWorkspace);

            return null;
        }

        internal WorkspaceInfo FindWorkspaceInsidePath(string path)
        {
            UpdateWorkspaces(false);

            foreach (WorkspaceInfo wkInfo in mCache)
            {
                // Arguments are reversed compared with FindWorkspaceForPath: this finds a
                // registered workspace whose client path lies inside the given path.
                if (PathHelper.IsContainedOn(wkInfo.ClientPath, path))
                {
                    return wkInfo;
                }
            }

            return null;
        }

        internal bool RemoveWorkspaceForPath(string path)
        {
            UpdateWorkspaces(false);

            bool bDeleted = false;
            // Stops at the first match, so only one entry is removed even if several share the
            // path. The list is saved only when something was removed.
            for (int i = mCache.Count - 1; i >= 0; i--)
            {
                if (!PathHelper.IsSamePath(mCache[i].ClientPath, path))
                    continue;

                mCache.RemoveAt(i);
                bDeleted = true;
                break;
            }

            if (bDeleted)
                WorkspaceDataStore.Get().SaveWorkspaces(mCache);

            return bDeleted;
        }

        internal bool RemoveWorkspaceForId(Guid wkId)
        {
            UpdateWorkspaces(false);

            bool bDeleted = false;
            for (int i = mCache.Count - 1; i >= 0; i--)
            {
                if (mCache[i].Id != wkId)
                    continue;

                mCache.RemoveAt(i);
                bDeleted = true;
                break;
            }

            if (bDeleted)
                WorkspaceDataStore.Get().SaveWorkspaces(mCache);

            return bDeleted;
        }

        internal WorkspaceInfo FindWorkspaceById(Guid wkId)
        {
            UpdateWorkspaces(false);

            WorkspaceInfo foundWorkspace = null;

            foreach (WorkspaceInfo wkInfo in mCache)
            {
                if (wkInfo.Id.Equals(wkId))
                {
                    foundWorkspace = wkInfo;
                    break;
                }
            }

            if (foundWorkspace == null)
                return null;

            if (WorkspaceExists(foundWorkspace))
                return foundWorkspace;

            RemoveInvalidWorkspace(foundWorkspace);

            return null;
        }

        /// <summary>
        /// A null input counts as missing. Dynamic workspaces have no workspace file to check, so
        /// they are treated as present.
        /// </summary>
        bool WorkspaceExists(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return false;

            if (wkInfo.IsDynamic)
                return true;

            return WorkspaceDataStore.Get().ExistWorkspaceFile(wkInfo);
        }

        void RemoveInvalidWorkspace(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return;

            // Removes the entry by its client path, so any cached entry with the same path is
            // removed in its place.
            RemoveWorkspaceForPath(wkInfo.ClientPath);
            WorkspaceTreeCache.RemoveWorkspaceTree(wkInfo);
        }

        /// <summary>
        /// Returns the first cached workspace whose client path contains the given path, if it
        /// still exists. When there is no match, WorkspaceExists(null) is false and
        /// RemoveInvalidWorkspace(null) does nothing, so the flow falls through to the optional
        /// disk search.
        /// </summary>
        WorkspaceInfo FindWorkspaceForPath(string path, bool bFindOnDisk)
        {
            WorkspaceInfo foundWorkspace = null;

            foreach (WorkspaceInfo wkInfo in mCache)
            {
                if (PathHelper.IsContainedOn(path, wkInfo.ClientPath))
                {
                    foundWorkspace = wkInfo;
                    break;
                }
            }

            if (WorkspaceExists(foundWorkspace))
                return foundWorkspace;

            RemoveInvalidWorkspace(foundWorkspace);

            if (bFindOnDisk)
            {
                return WorkspaceDataStore.Get().FindWorkspace(path);
            }

            return null;
        }

        void UpdateWorkspaces(bool bForced)
        {
            // The first call, or a forced one, always reads the list. After that the list is read
            // again only when the stamp differs from the one recorded at the last load.
            if (mCache == null || bForced)
            {
                mCache = WorkspaceDataStore.Get().GetWorkspaces();
                mLastStamp = WorkspaceDataStore.Get().GetWorkspacesStamp();
            }
            else
            {
                FileStamp currentStamp = WorkspaceDataStore.Get().GetWorkspacesStamp();

                if (mLastStamp.Equals(currentStamp))
                    return;

                mCache = WorkspaceDataStore.Get().GetWorkspaces();
                mLastStamp = currentStamp;
            }
        }

        List<WorkspaceInfo> mCache = null;
        /// <summary>
        /// Starts as a blank stamp and is replaced whenever the list is loaded, so it always
        /// matches the cached list.
        /// </summary>
        FileStamp mLastStamp = new FileStamp();

        static WorkspaceCache mInstance = null;
    }
}
