/*
 * Fetches changeset trees recursively from the repository server and caches them by changeset, up
 * to MAX_QUEUED_TREES. Before a tree is cached, each of its directories is matched by revision id
 * against the directories of trees cached before. On a match the directory takes over the earlier
 * node's child list object, so unchanged subtrees in different changesets share one list and an
 * edit to that list shows up in every tree holding it.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands.Import
{
    public class TreeLoader : ITreeLoader
    {
        internal TreeLoader(RepositoryInfo repInfo)
        {
            mRepInfo = repInfo;
            mItemHandler = CmConnection.Get().GetItemHandler(mRepInfo.Server);

            mSubtreeCache = new Dictionary<long, TreeNode>();
            mTreeCache = new Dictionary<long, TreeNode>();
        }

        /// <summary>
        /// Errors are logged and turned into a null result; a failed tree is not cached, so a later
        /// call asks the server again.
        /// </summary>
        public TreeNode LoadTree(long csId)
        {
            TreeNode result;

            if (mTreeCache.TryGetValue(csId, out result))
                return result;

            try
            {
                result = LoadTreeFromServer(csId);
                SaveTree(result);
                return result;
            }
            catch (Exception)
            {
                // Just report the error and continue the conversion process
                mLog.ErrorFormat("Error retrieving tree for cs:{0}", csId);
                return null;
            }
        }

        /// <summary>
        /// Unlike LoadTree, a freshly fetched tree is neither cached nor deduplicated, and server
        /// errors reach the caller.
        /// </summary>
        internal TreeNode GetWorkingTree(long csId)
        {
            TreeNode result;
            if (mTreeCache.TryGetValue(csId, out result))
                return result;

            return LoadTreeFromServer(csId);
        }

        /// <summary>
        /// Once 2000 trees are cached, both caches are emptied together before the new tree goes
        /// in, with no eviction of single entries. The key is the root's changeset, not the id the
        /// tree was requested with.
        /// </summary>
        internal void SaveTree(TreeNode tree)
        {
            if (mTreeCache.Count >= MAX_QUEUED_TREES)
            {
                mTreeCache.Clear();
                mSubtreeCache.Clear();
            }

            SetLoadedNodeReferences(tree);

            mTreeCache[tree.RevInfo.Changeset] = tree;
        }

        TreeNode LoadTreeFromServer(long csId)
        {
            int startTime = Environment.TickCount;
            try
            {
                return mItemHandler.GetChangesetTree(mRepInfo.Id, csId, "/", TreeOptions.Recursive).Data;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Error retrieving tree for cs:{0}. {1}", csId, ex.Message);
                throw;
            }
            finally
            {
                int totalTime = Environment.TickCount - startTime;
                mLog.DebugFormat("Retrieved cset:{0} in {1}ms", csId, totalTime);
            }
        }

        /// <summary>
        /// On a cache hit the directory takes the cached list and the walk stops there, since that
        /// list already refers to shared nodes; on a miss the directory is cached and its
        /// subdirectories are visited. Directories without children are neither cached nor
        /// replaced.
        /// </summary>
        void SetLoadedNodeReferences(TreeNode tree)
        {
            if (!tree.HasChildren)
                return;

            TreeNode cachedDirNode = null;

            if (mSubtreeCache.TryGetValue(tree.RevInfo.Id, out cachedDirNode))
            {
                TreeFastImportNode.SetChildren(tree, cachedDirNode, false);
            }
            else
            {
                mSubtreeCache[tree.RevInfo.Id] = tree;

                foreach (TreeNode node in tree.Children)
                {
                    if (node.IsDirectory())
                        SetLoadedNodeReferences(node);

                    continue;
                }
            }
        }

        RepositoryInfo mRepInfo;
        Dictionary<long, TreeNode> mTreeCache;
        Dictionary<long, TreeNode> mSubtreeCache;
        IItemHandler mItemHandler;

        const int MAX_QUEUED_TREES = 2000;

        static readonly ILog mLog = LogManager.GetLogger("import");
    }
}
