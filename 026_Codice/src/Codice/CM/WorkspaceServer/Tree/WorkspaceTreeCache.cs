/*
 * Keeps one shared WorkspaceTree for each workspace client path. The tree is built on first
 * request and stored under a single static lock. Lookups, removals and taking a snapshot of the
 * values all happen inside the lock. Calls to Clean on the trees run after the lock is released.
 * RemoveWorkspaceTree only drops the entry, while CleanCache drops the entry and also cleans that
 * tree.
 */
using System.Collections.Generic;

using Codice;
using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer.Tree
{
    public class WorkspaceTreeCache
    {
        internal static WorkspaceTree GetWorkspaceTree(WorkspaceInfo wkInfo)
        {
            // A null path returns before locking.
            if (wkInfo.ClientPath == null)
                return null;

            lock (mSyncLock)
            {
                WorkspaceTree result;
                if (mWorkspaceTrees.TryGetValue(wkInfo.ClientPath, out result))
                    return result;

                // An empty path is checked only after the lookup, so no tree is ever built or
                // stored for it.
                if (wkInfo.ClientPath == string.Empty)
                    return null;

                result = WorkspaceTree.Build(wkInfo);
                mWorkspaceTrees.Add(wkInfo.ClientPath, result);
                return result;
            }
        }

        public static void RemoveWorkspaceTree(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null || wkInfo.ClientPath == null)
                return;

            lock (mSyncLock)
            {
                mWorkspaceTrees.Remove(wkInfo.ClientPath);
            }
        }

        public static void CleanTrees()
        {
            List<WorkspaceTree> trees;
            lock (mSyncLock)
            {
                // Copying the values lets every tree be cleaned without holding the dictionary
                // lock.
                trees = new List<WorkspaceTree>(mWorkspaceTrees.Values);
            }

            foreach (WorkspaceTree tree in trees)
                tree.Clean();
        }

        public static void CleanCache(WorkspaceInfo wkInfo)
        {
            WorkspaceTree tree;
            lock(mSyncLock)
            {
                if (wkInfo.ClientPath == null || !mWorkspaceTrees.TryGetValue(wkInfo.ClientPath, out tree))
                    return;

                mWorkspaceTrees.Remove(wkInfo.ClientPath);
            }

            // The tree is cleaned after it has left the dictionary, so a concurrent
            // GetWorkspaceTree builds a fresh one rather than returning this one.
            tree.Clean();
        }

        static readonly Dictionary<string, WorkspaceTree> mWorkspaceTrees =
            new Dictionary<string, WorkspaceTree>();
        static readonly object mSyncLock = new object();
    }
}
