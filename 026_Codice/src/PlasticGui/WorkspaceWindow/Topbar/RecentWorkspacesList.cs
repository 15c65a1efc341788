/*
 * Keeps an in-memory, most-recent-first list of workspaces, seeded from RecentWorkspacesStorage
 * or, when nothing is stored, from all available workspaces. Add moves a workspace to the front
 * and marks it as current; AsList hides that current one, while Save persists the first
 * mMaxEntries including it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public class RecentWorkspacesList
    {
        public RecentWorkspacesList(int maxEntries, List<WorkspaceInfo> availableWorkspaces)
        {
            mMaxEntries = maxEntries;
            mRecentWorkspaces = GetRecentWorkspaces(availableWorkspaces);
        }

        public void RenameWorkspace(Guid id, string newName)
        {
            foreach (WorkspaceInfo wkInfo in mRecentWorkspaces)
            {
                if (wkInfo.Id == id)
                    wkInfo.Name = newName;
            }
        }

        public void Save()
        {
            RecentWorkspacesStorage.WriteWorkspacesToFile(
                mRecentWorkspaces.Take(mMaxEntries).ToList());
        }

        public List<WorkspaceInfo> AsList()
        {
            return (mRecentWorkspaces.Where(
                wk => mLastWk == null || wk.Id != mLastWk.Id)).Take(mMaxEntries).ToList();
        }

        /// <summary>
        /// Removing before inserting at the front keeps each workspace listed once, provided
        /// WorkspaceInfo equality matches the stored instance.
        /// </summary>
        public void Add(WorkspaceInfo workspace)
        {
            mLastWk = workspace;
            mRecentWorkspaces.Remove(workspace);
            mRecentWorkspaces.Insert(0, workspace);
        }

        public void DeleteWorkspace(WorkspaceInfo workspace)
        {
            mRecentWorkspaces.Remove(workspace);
        }

        static List<WorkspaceInfo> GetRecentWorkspaces(List<WorkspaceInfo> availableWorkspaces)
        {
            List<WorkspaceInfo> result = RecentWorkspacesStorage.ReadWorkspacesFromFile(availableWorkspaces);

            // Falls back to the caller's list itself, so later Add and DeleteWorkspace calls
            // modify that same list.
            if (result.Count == 0)
                result = availableWorkspaces;

            return result;
        }

        WorkspaceInfo mLastWk;
        List<WorkspaceInfo> mRecentWorkspaces;
        readonly int mMaxEntries;
    }
}
