/*
 * Exposes the internal state of one workspace's cached tree through public calls. Nearly every
 * method fetches the shared WorkspaceTree from WorkspaceTreeCache, keyed by the inherited mWkInfo,
 * and forwards a single call to it, so all callers for the same workspace see and change one
 * instance. The exceptions are the user rules, which come from WorkspaceDataStore, and
 * BuildUncoTreeOperations, which builds a separate undo helper. CleanWorkspaceCachedContent is the
 * only method that drops the cached instance.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Commands.WkTree;

namespace Codice.CM.WorkspaceServer.Tree
{
    public class TestingWorkspaceTreeOperations : WorkspaceTreeOperations
    {
        public TestingWorkspaceTreeOperations(WorkspaceInfo wkInfo) : base(wkInfo)
        {
        }

        public TreeChangedNode GetInternalChangesTree()
        {
            // Forwards to the inherited GetCurrentChangesTree, so it returns whatever change tree
            // the base class computes.
            return GetCurrentChangesTree();
        }

        public WorkspaceTreeNode GetWorkspaceTree()
        {
            return WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                GetWorkspaceTree(mWkInfo.ClientPath, true);
        }

        public WorkspaceTreeNode GetInternalWorkspaceTree()
        {
            // Returns the tree's internal root node itself, so changes made through it act on the
            // shared cached tree.
            return WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                UnsafeGetInternalRootNode();
        }

        public IList<ExtendedTransformerRule> GetTransformerRules()
        {
            // These are the rules as held by the workspace tree, not the user-authored list that
            // GetUserTransfomerRules reads from WorkspaceDataStore.
            return WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                UnsafeGetTransformerRules();
        }

        public bool AreTransformerRulesBeenChanged()
        {
            return WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                AreTransformerRuleBeenChanged();
        }

        public bool IsGameUIWorkspace()
        {
            return WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                IsGameUIWorkspace();
        }

        public void SetAsGameUIWorkspace()
        {
            WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                SetAsGameUIWorkspace();
        }

        public void SaveWorkspaceContent()
        {
            WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).Save();
        }

        public void CleanWorkspaceCachedContent()
        {
            // Clean runs on the cached instance before it is removed from the cache, while that
            // instance can still be reached through it.
            WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).Clean();
            WorkspaceTreeCache.RemoveWorkspaceTree(mWkInfo);
        }

        public IList<Codice.Client.Commands.TransformerRule.TransformerRule> GetUserTransfomerRules()
        {
            return WorkspaceDataStore.Get().GetTransformerRules(mWkInfo);
        }

        public List<XlinkWorkspaceTreeNode> GetXlinksParentsOf(string path)
        {
            return WorkspaceTreeCache.GetWorkspaceTree(mWkInfo).
                UnsafeGetXlinksParentsOf(path);
        }

        public void CleanStructureChangesFromCmPath(string cmPath)
        {
            // No tree lock is taken here. FromCmPath looks up the change node at cmPath and prunes
            // it and its ancestors, if one is found.
            UnsafeCleanChangedStructure.FromCmPath(
                cmPath,
                WorkspaceTreeCache.GetWorkspaceTree(mWkInfo),
                TreeRevisionInfoCacheFactory.Get());
        }

        public UncoTreeOperations BuildUncoTreeOperations()
        {
            // Each call builds a new UncoTreeOperations bound to the cached tree of this
            // workspace.
            return UncoTreeOperations.Build(mWkInfo);
        }
    }
}
