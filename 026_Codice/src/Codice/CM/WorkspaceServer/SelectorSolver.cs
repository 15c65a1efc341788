/*
 * Resolves a workspace selector into the repository content tree for a given path. The content
 * comes either from a fixed changeset named in the matching selector rule or from the head of that
 * rule's branch. The code first fetches the base tree and descends through any xlinks on the path,
 * adding one mount point for each. It then expands xlinks among the children, cloaks xlinked
 * content, and applies transformer rules. A single SelectorSolverContent travels through every
 * stage: each stage may replace its Tree and appends to its MountPoints and UnresolvedXlinks.
 * Static overloads do the same for an explicit repository and changeset, and the nested TreeSolver
 * serves repository, changeset and tree lookups to the xlink resolver.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.TransformerRule;
using Codice.Client.Common;
using Codice.Client.Common.Cloaked;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands.Mount;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.LogWrapper;

namespace Codice.CM.WorkspaceServer
{
    /// <summary>
    /// Holds the selector rules, flags and transformer rules built once in the constructor, and
    /// answers tree, repository, changeset and branch queries for any workspace path against them.
    /// </summary>
    public class SelectorSolver
    {
        public SelectorSolver(
            WorkspaceSelector selector,
            IList<TransformerRule> transformerRules,
            SelectorFlags flags)
        {
            // TickCount is in milliseconds, so the difference logged below is the time spent
            // building the selector rules.
            int tiStart = Environment.TickCount;

            mFlags = flags;
            // Cached once here; GetTreeOptions derives the same answer from mFlags for the server
            // queries.
            mbRecursive = (mFlags & SelectorFlags.F_ObjectTreeRecursive) == SelectorFlags.F_ObjectTreeRecursive;
            mTransfomerRules = transformerRules;
            mSelectorRules = new SelectorRules(selector, mFlags);

            mUpdatePerf.DebugFormat("BlockSelectorSolver-Build selector rules {0} ms",
                Environment.TickCount - tiStart);
        }

        /// <summary>
        /// Returns null when no tree can be loaded, and throws CANT_LOAD_ROOT_ITEM when no rule
        /// matches cmpath. The order matters: xlink expansion adds the mount points that
        /// CloakXlinks reads, and transformations run last on the finished content.
        /// </summary>
        public TreeContent GetSelectorContent(string cmpath,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            ExpandedSelectorRule selRule = GetMainSelectorRule(cmpath);

            MountPointWithPath baseMount =
                MountPointWithPath.BuildWorkspaceRootMountPoint(selRule.repInfo);

            SelectorSolverContent data = GetServerSelectorContent(
                baseMount, selRule, cmpath, cloakedRulesLoader);

            if (data == null || data.Tree == null)
                return null;

            CmAssert.AssertTrue(data.MountPoints.Count > 0,
                "At least one MountPoint should be added in GetServerSelectorContent");

            // The last mount point is the deepest one reached while resolving cmpath. With only
            // the base mount it is the base; if the path crossed one xlink it is that xlink's
            // mount, so children are expanded under the innermost repository.
            MountPointId baseMountId = data.MountPoints[data.MountPoints.Count - 1].Mount.Id;

            ExpandXlinks(baseMountId, cmpath, data, mbRecursive, cloakedRulesLoader);

            // Cloaking is keyed on the base mount, while expansion above used the innermost mount
            // id.
            CloakXlinks(baseMount,
                cmpath, data, cloakedRulesLoader);

            ApplyTransformations(data);

            return new TreeContentBuilder(data.Tree, data.ChangesetId,
                data.MountPoints, data.UnresolvedXlinks, data.TransformerRules);
        }

        /// <summary>
        /// Has three paths: a changeset named in the rule, the branch head, or, when the
        /// branch-head query returns nothing, a component-by-component walk over the branch's last
        /// changeset.
        /// </summary>
        SelectorSolverContent GetServerSelectorContent(MountPointWithPath baseMount,
            ExpandedSelectorRule selRule, string cmpath,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(selRule.repInfo.Server);

            long selectorChangeset = GetChangesetFromSelectorRule(selRule);

            TreeOptions options = GetTreeOptions();

            // -1 covers both a missing changeset and a string that does not parse as a long, so an
            // unparseable value falls through to the branch.
            if (selectorChangeset != -1)
            {
                return GetSelectorSolverContentForChangeset(
                    baseMount, selRule.repInfo,
                    options, selectorChangeset,
                    cmpath, cloakedRulesLoader,
                    itemHandler);
            }

            // A rule with neither a usable changeset nor a branch cannot produce a tree.
            if (selRule.branch == null)
                throw new CmException("CANT_LOAD_ROOT_ITEM");

            SelectorSolverContent data = new SelectorSolverContent();

            // The base mount goes in first, so index 0 is always the workspace root mount.
            data.MountPoints.Add(baseMount);

            SelectorContent selectorContent =
                GetBranchHeadTree(baseMount.MountPath,
                    selRule.repInfo, selRule.branch.Id,
                    cmpath, options,
                    cloakedRulesLoader, itemHandler);

            if (selectorContent != null)
            {
                data.Tree = selectorContent.Tree;
                data.ChangesetId = selectorContent.ChangesetId;

                // When the requested path is itself an xlink, the tree returned is the xlinked
                // repository's content at the xlink's changeset, mounted at cmpath.
                if (data.Tree != null && data.Tree is XlinkTreeNode)
                {
                    data.Tree = GetTreeForXlink(
                        baseMount,
                        selRule.repInfo, options,
                        data.ChangesetId, cmpath, data,
                        cloakedRulesLoader);
                }

                return data;
            }

            CmAssert.AssertIsNull(data.Tree, "data.Tree should be null");

            // At the root nothing deeper can be tried, so no content means no result.
            if (cmpath == "/")
            {
                return null;
            }

            // A non-root path is retried by walking it against the branch's last changeset, a walk
            // that can cross xlinks; a changeset id of -1 is treated as an empty branch.
            ChangesetInfo csetInfo = itemHandler.GetLastChangesetOnBranch(
                selRule.repInfo.Id, selRule.branch.Id);
            if (csetInfo == null || csetInfo.ChangesetId == -1)
                return null;

            data.Tree = GetTreeForPath(
                baseMount.Id,
                baseMount.MountPath, selRule.repInfo,
                csetInfo.ChangesetId, cmpath, data,
                options, cloakedRulesLoader);

            if (data.Tree == null)
                return null;

            return data;
        }

        /// <summary>
        /// Does nothing when there are no transformer rules; otherwise the transformer edits the
        /// content in place.
        /// </summary>
        void ApplyTransformations(SelectorSolverContent content)
        {
            if (mTransfomerRules == null ||
                mTransfomerRules.Count == 0)
                return;

            TreeContentTransformer transformer = new TreeContentTransformer(
                mTransfomerRules);

            transformer.Transform(content);
        }

        /// <summary>
        /// Only the recursive flag maps onto tree options; other selector flags do not affect the
        /// server query.
        /// </summary>
        TreeOptions GetTreeOptions()
        {
            TreeOptions options = TreeOptions.None;

            if ((mFlags & SelectorFlags.F_ObjectTreeRecursive) ==
                SelectorFlags.F_ObjectTreeRecursive)
            {
                options |= TreeOptions.Recursive;
            }

            return options;
        }

        /// <summary>
        /// Uses a not-loaded root mount and no cloaking loader, so cloaking is skipped.
        /// </summary>
        public static TreeContent GetSelectorContent(
            RepositoryInfo repInfo, long csetId, string cmpath, bool bRecursive)
        {
            return GetSelectorContent(
                MountPointWithPath.BuildNotLoadedRootMountPoint(repInfo),
                repInfo, csetId, cmpath, bRecursive, null);
        }

        /// <summary>
        /// Same pipeline as the instance method, but it takes no selector rule and passes no
        /// transformer rules. GetSelectorSolverContentForChangeset never returns null, so checking
        /// Tree is enough here.
        /// </summary>
        public static TreeContent GetSelectorContent(
            MountPointWithPath baseMount,
            RepositoryInfo repInfo, long csetId,
            string cmpath, bool bRecursive, ICloakedRulesLoader cloakedRulesLoader)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);
            TreeOptions options = bRecursive ? TreeOptions.Recursive : TreeOptions.None;

            SelectorSolverContent data = GetSelectorSolverContentForChangeset(
                baseMount, repInfo,
                options, csetId,
                cmpath, cloakedRulesLoader,
                itemHandler);

            if (data.Tree == null)
            {
                return null;
            }

            CmAssert.AssertTrue(data.MountPoints.Count > 0,
                "At least one MountPoint should be added in GetSelectorSolverContentForChangeset");

            // As in the instance method, expansion hangs under the deepest mount added while
            // resolving cmpath.
            MountPointId parentMountId = data.MountPoints[data.MountPoints.Count - 1].Mount.Id;

            ExpandXlinks(parentMountId, cmpath, data, bRecursive, cloakedRulesLoader);

            CloakXlinks(baseMount,
                cmpath, data, cloakedRulesLoader);

            return new TreeContentBuilder(data.Tree, data.ChangesetId,
                data.MountPoints, data.UnresolvedXlinks, null);
        }

        /// <summary>
        /// Always returns a content object, possibly with a null Tree. ChangesetId is the requested
        /// changeset even when the tree comes from an xlinked repository.
        /// </summary>
        static SelectorSolverContent GetSelectorSolverContentForChangeset(
            MountPointWithPath baseMount,
            RepositoryInfo repInfo,
            TreeOptions options, long csetId,
            string cmpath, ICloakedRulesLoader cloakedRulesLoader,
            IItemHandler itemHandler)
        {
            SelectorSolverContent data = new SelectorSolverContent();

            data.ChangesetId = csetId;
            data.MountPoints.Add(baseMount);

            data.Tree = GetChangesetTree(
                baseMount.MountPath, repInfo,
                csetId, cmpath,
                options,
                cloakedRulesLoader, itemHandler);

            // A non-root path missing from the direct query is walked component by component. This
            // walk handles xlinks itself, so it returns without the xlink check below, and it runs
            // without a cloaking loader.
            if (data.Tree == null && cmpath != "/")
            {
                data.Tree = GetTreeForPath(
                    baseMount.Id,
                    baseMount.MountPath, repInfo,
                    csetId, cmpath, data, options, null);

                return data;
            }

            if (data.Tree is XlinkTreeNode)
            {
                data.Tree = GetTreeForXlink(
                    baseMount,
                    repInfo, options,
                    csetId, cmpath, data, cloakedRulesLoader);
            }

            return data;
        }

        /// <summary>
        /// Precondition: data.Tree is an xlink node. The xlink's repository spec is resolved
        /// relative to the parent repository, and its changeset GUID is mapped to an id. A mount
        /// chained to the base mount is added at cmpath, and the tree is loaded at the xlink's root
        /// in that changeset. data.ChangesetId is left unchanged.
        /// </summary>
        static TreeNode GetTreeForXlink(
            MountPointWithPath baseMount,
            RepositoryInfo repInfo, TreeOptions options,
            long csetId, string cmpath,
            SelectorSolverContent data, ICloakedRulesLoader cloakedRulesLoader)
        {
            CmAssert.AssertTrue(data.Tree is XlinkTreeNode);

            Xlink xlink = XlinkTreeNode.GetXlink(data.Tree);

            RepositorySpec xlinkedRepSpec =
                XlinkResolver.Get().GetValidRepositorySpec(
                    xlink, repInfo);

            RepositoryInfo xlinkedRepInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(xlinkedRepSpec);

            long xlinkedCset =
                ChangesetGuidResolverProvider.Get().GetChangesetId(
                    xlinkedRepInfo, xlink.ChangesetGuid);

            MountPointWithPath xlinkMount = new MountPointWithPath(
                MountPointId.BuildForXlink(xlink.GUID, baseMount.Id),
                xlinkedRepSpec, cmpath);

            data.MountPoints.Add(xlinkMount);

            return GetChangesetTree(
                cmpath, xlinkedRepInfo, xlinkedCset,
                xlink.Root, options,
                cloakedRulesLoader,
                CmConnection.Get().GetItemHandler(xlinkedRepInfo.Server));
        }

        static void CloakXlinks(
            MountPointWithPath baseMount, string cmPath,
            SelectorSolverContent data,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            // Without a loader there are no cloaking rules to apply.
            if (cloakedRulesLoader == null)
                return;

            // With a single mount point only the base is present, so no xlinked content exists to
            // cloak.
            if (data == null || data.Tree == null || data.MountPoints.Count == 1)
                return;

            List<string> xlinkPaths = GetXlinkPaths(baseMount, data);

            data.Tree = CloakedTreeRetriever.CloakXlinks(
                baseMount.MountPath, baseMount.RepSpec,
                cmPath, data.Tree, xlinkPaths, cloakedRulesLoader);
        }

        /// <summary>
        /// Collects the workspace paths of every xlink mount, skipping the base mount (compared
        /// with ==) and any mount reporting IsRoot.
        /// </summary>
        static List<string> GetXlinkPaths(MountPointWithPath baseMount, SelectorSolverContent data)
        {
            List<string> xlinkMountPaths = new List<string>();

            foreach (MountPointWithPath mountPoint in data.MountPoints)
            {
                if (mountPoint == baseMount)
                    continue;

                if (mountPoint.IsRoot)
                    continue;

                xlinkMountPaths.Add(mountPoint.MountPath);
            }
            return xlinkMountPaths;
        }

        static string[] GetCmPathComponents(string cmPath)
        {
            // A rooted path yields a leading empty component, as in "/src/lib" giving "", "src",
            // "lib". GetTreeForPath relies on it: its first step looks up name "", which returns
            // the root node itself.
            return cmPath.Split('/');
        }

        /// <summary>
        /// Walks cmPath one name at a time, looking each one up in its parent directory. Whenever a
        /// component is an xlink, the walk switches repository and changeset, continues from the
        /// xlink's root, and records a new mount point in data. Returns null as soon as a component
        /// is missing. Intermediate lookups use TreeOptions.None; only the final fetch uses the
        /// caller's options and cloaking loader.
        /// </summary>
        static TreeNode GetTreeForPath(MountPointId mountId,
            string mountPath, RepositoryInfo repInfo, long csetId, string cmPath,
            SelectorSolverContent data, TreeOptions options, ICloakedRulesLoader cloakedRulesLoader)
        {
            string[] components = GetCmPathComponents(cmPath);

            TreeSolver solver = new TreeSolver();

            // Repository and changeset currently being read; they change each time the walk enters
            // an xlink.
            RepositoryInfo xlinkedRepInfo = repInfo;
            long xlinkedCset = csetId;

            // parentPath is the path inside the current repository, while xlinkMountPath
            // accumulates the workspace-side path across every component.
            string parentPath = "/";
            string xlinkMountPath = "/";

            // Id and workspace path of the innermost mount so far; a new xlink mount is chained to
            // this id.
            MountPointId xlinkMountId = mountId;
            string xlinkMountCmPath = mountPath;

            TreeNode node = null;

            // add mount points to calculate node svr paths if it's an xlink

            foreach (string pathComponent in components)
            {
                // Loads the parent directory shallowly in the current repository and picks the
                // child with this name.
                node = GetNodeForPath(xlinkMountCmPath, xlinkedRepInfo,
                    xlinkedCset, pathComponent, parentPath,
                    TreeOptions.None, cloakedRulesLoader);

                if (node == null)
                    return null;

                xlinkMountPath = Codice.Client.Common.WorkspacePath.CombineCmPath(xlinkMountPath, pathComponent);

                // An ordinary directory or file just extends the path inside the current
                // repository.
                if (!(node is XlinkTreeNode))
                {
                    parentPath = Codice.Client.Common.WorkspacePath.CombineCmPath(parentPath, pathComponent);
                    continue;
                }

                XlinkTreeNode xlinkTreeNode = (XlinkTreeNode)node;

                Xlink nodeXlink = xlinkTreeNode.Xlink;

                RepositorySpec nodeXlinkRepSpec =
                    XlinkResolver.Get().GetValidRepositorySpec(
                        nodeXlink, xlinkedRepInfo);

                // From here on, lookups target the xlinked repository at the changeset mapped from
                // the xlink's changeset GUID.
                xlinkedRepInfo = solver.GetRepInfo(nodeXlinkRepSpec);

                xlinkedCset =
                    ChangesetGuidResolverProvider.Get().GetChangesetId(
                        xlinkedRepInfo, nodeXlink.ChangesetGuid);

                // The next component is looked up under the xlink's root in the target repository,
                // not under the parent path.
                parentPath = nodeXlink.Root;

                // The mount id combines the xlink GUID with the enclosing mount's id, so nested
                // xlinks give distinct, chained ids.
                MountPointWithPath xlinkMount = new MountPointWithPath(
                    MountPointId.BuildForXlink(nodeXlink.GUID, xlinkMountId),
                    nodeXlinkRepSpec, xlinkMountPath);

                xlinkMountId = xlinkMount.Id;
                xlinkMountCmPath = xlinkMountPath;

                data.MountPoints.Add(xlinkMount);
            }

            // Passing "" as the child name returns the node at parentPath itself, now fetched with
            // the requested options and cloaking.
            return GetNodeForPath(xlinkMountCmPath, xlinkedRepInfo, xlinkedCset,
                "", parentPath, options, cloakedRulesLoader);
        }

        /// <summary>
        /// Fetches the tree at the given parent path and returns its child named childName. An
        /// empty childName, a null parent, or a parent whose Children is null all return the parent
        /// as fetched. Otherwise the result is the first child with an exactly equal name, or null.
        /// </summary>
        static TreeNode GetNodeForPath(string repMountPath,
            RepositoryInfo repInfo, long csetId,
            string childName, string pathComponent, TreeOptions options,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            IItemHandler itemHandler =
                CmConnection.Get().GetItemHandler(repInfo.Server);

            TreeNode parent = GetChangesetTree(
                repMountPath, repInfo, csetId, pathComponent,
                options, cloakedRulesLoader, itemHandler);

            if (parent == null || parent.Children == null)
                return parent;

            if (childName == "")
                return parent;

            foreach (TreeNode childNode in parent.Children)
                if (childNode.Name == childName)
                    return childNode;

            return null;
        }

        /// <summary>
        /// In recursive mode the xlink resolver resolves the whole tree. Otherwise only the direct
        /// children of the loaded node are processed.
        /// </summary>
        static void ExpandXlinks(
            MountPointId mountId, string cmpath,
            SelectorSolverContent content, bool bRecursive,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            TreeSolver treeSolver = new TreeSolver();

            if (bRecursive)
            {
                XlinkTreeResolver xlinkRes =
                    new XlinkTreeResolver(treeSolver);

                xlinkRes.ResolveXlinks(
                    mountId, cmpath, content,
                    cloakedRulesLoader);

                return;
            }

            if (!content.Tree.HasChildren)
                return;

            // If the main tree node has children, those may well be xlinks
            // we need to expand them to know which is the actual version of the xlinked repository
            // to load
            System.Collections.IEnumerable children =
                TreeChangedNode.GetChildrenToContinueWalking(content.Tree);

            // Each child is trimmed to one level, and each xlink child also gets its target
            // resolved and a mount point.
            foreach (TreeNode child in children)
            {
                HandleChildForNoRecursiveResolution(
                    mountId, treeSolver,
                    cmpath, content, child);
            }
        }

        /// <summary>
        /// Clears the child's subtree so non-recursive results stay one level deep. For an xlink
        /// child, the xlink is resolved on a clone and the resolved root revision is stored in
        /// RevInfo, which may be null on failure. The node is re-added to the tree and a mount is
        /// registered at cmpath plus the xlink name. The clone is then written back.
        /// </summary>
        static void HandleChildForNoRecursiveResolution(
            MountPointId mountId, TreeSolver treeSolver,
            string cmpath, SelectorSolverContent content,
            TreeNode child)
        {
            child.ClearChildren();

            XlinkTreeNode xlinkTree = child as XlinkTreeNode;

            if (xlinkTree == null)
                return;

            // The clone absorbs the changes from relative-spec solving and the changeset id
            // assignment until UpdateXlink copies them back.
            ClientXlink xlinkInfo = ClientXlink.Clone(xlinkTree.Xlink);

            xlinkTree.RevInfo =
                treeSolver.GetXlinkedRootRevisionForSelectorResolution(
                    cmpath, xlinkInfo, content);

            content.Tree.RemoveChild(child);
            content.Tree.AddChild(xlinkTree);

            // Chained to the mount whose children are being expanded, so the id stays unique per
            // enclosing mount.
            MountPointWithPath xlinkMount = new MountPointWithPath(
                MountPointId.BuildForXlink(xlinkInfo.GUID, mountId),
                xlinkInfo.RepSpec, Codice.Client.Common.WorkspacePath.CombineCmPath(cmpath, xlinkInfo.Name));

            content.MountPoints.Add(xlinkMount);

            xlinkTree.UpdateXlink(xlinkInfo);
        }

        /// <summary>
        /// Throws CANT_LOAD_ROOT_ITEM when no rule matches, like every Target query.
        /// </summary>
        public RepositoryInfo GetTargetRepInfo(string cmpath)
        {
            ExpandedSelectorRule selRule = GetMainSelectorRule(cmpath);

            return selRule.repInfo;
        }

        /// <summary>
        /// A parsed rule changeset is returned only after the server confirms it exists; otherwise
        /// CHANGESET_DOESNTEXIST is thrown. Without one, the result is the branch info's Changeset,
        /// and with neither, CANT_LOAD_ROOT_ITEM.
        /// </summary>
        public long GetTargetChangeset(string cmpath)
        {
            ExpandedSelectorRule selRule = GetMainSelectorRule(cmpath);

            long selectorChangeset = GetChangesetFromSelectorRule(selRule);

            if (selectorChangeset == -1 && selRule.branch == null)
                throw new CmException("CANT_LOAD_ROOT_ITEM");

            if (selectorChangeset == -1)
            {
                return GetBranchInfoFromSelectorRule(selRule).Changeset;
            }

            ChangesetInfo csetInfo = GetChangesetInfoFromSelectorRule(
                selRule, selectorChangeset);

            if (csetInfo == null)
                throw new CmException("CHANGESET_DOESNTEXIST", selectorChangeset);

            return selectorChangeset;
        }

        /// <summary>
        /// Returns null for rules that name no branch instead of throwing.
        /// </summary>
        public BranchInfo GetTargetBranchInfo(string cmpath)
        {
            ExpandedSelectorRule selRule = GetMainSelectorRule(cmpath);

            if (selRule.branch == null)
                return null;

            return GetBranchInfoFromSelectorRule(selRule);
        }

        /// <summary>
        /// Maps the rule's changeset text to an id: "42" gives 42, while null, empty or "abc" give
        /// -1, which callers read as no changeset.
        /// </summary>
        long GetChangesetFromSelectorRule(ExpandedSelectorRule selRule)
        {
            if (selRule.changeset == null || selRule.changeset == string.Empty)
                return -1;
            else
                return TryParseToLong(selRule.changeset);
        }

        /// <summary>
        /// Guarantees a non-null rule to callers by throwing when none matches.
        /// </summary>
        ExpandedSelectorRule GetMainSelectorRule(string cmpath)
        {
            ExpandedSelectorRule selRule = mSelectorRules.GetMainSelectorRule(cmpath);

            if (selRule == null)
                throw new CmException("CANT_LOAD_ROOT_ITEM");

            return selRule;
        }

        private BranchInfo GetBranchInfoFromSelectorRule(ExpandedSelectorRule selRule)
        {
            IBranchHandler branchHandler = CmConnection.Get().GetBranchHandler(selRule.repInfo.Server);
            return branchHandler.GetBranchInfo(selRule.repInfo.Id, selRule.branch.Id);
        }

        private ChangesetInfo GetChangesetInfoFromSelectorRule(ExpandedSelectorRule selRule, long csetId)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(selRule.repInfo.Server);
            return itemHandler.GetChangesetInfo(selRule.repInfo.Id, csetId);
        }

        /// <summary>
        /// Returns -1 on any parse failure, matching the no-changeset value.
        /// </summary>
        long TryParseToLong(string strValue)
        {
            long lngValue;
            if (Int64.TryParse(strValue, out lngValue)) return lngValue;
            return -1;
        }

        /// <summary>
        /// Without a loader the server returns the tree directly; with one, the cloaked retriever
        /// applies cloaking rules relative to repMountPath.
        /// </summary>
        static TreeNode GetChangesetTree(string repMountPath,
            RepositoryInfo repInfo, long csetId, string cmpath,
            TreeOptions options, ICloakedRulesLoader cloakedRulesLoader,
            IItemHandler itemHandler)
        {
            if (cloakedRulesLoader == null)
            {
                return itemHandler.GetChangesetTree(
                    repInfo.Id, csetId, cmpath, options).Data;
            }

            return CloakedTreeRetriever.GetChangesetTree(
                repMountPath, repInfo, csetId, cmpath,
                options, itemHandler, cloakedRulesLoader);
        }

        /// <summary>
        /// Returns null when the server gives no serialized content for the branch head.
        /// </summary>
        static SelectorContent GetBranchHeadTree(string repMountPath,
            RepositoryInfo repInfo, long brId, string cmpath,
            TreeOptions options, ICloakedRulesLoader cloakedRulesLoader,
            IItemHandler itemHandler)
        {
            if (cloakedRulesLoader != null)
            {
                return CloakedTreeRetriever.GetBranchHeadTree(
                    repMountPath, repInfo, brId, cmpath,
                    options, itemHandler, cloakedRulesLoader);
            }

            SerializedSelectorContent serializedContent =
                itemHandler.GetLastChangesetTreeOnBranch(
                    repInfo.Id, brId, cmpath, options);

            if (serializedContent == null)
                return null;

            return serializedContent.Data;
        }

        /// <summary>
        /// Adapter that lets XlinkTreeResolver resolve repositories and changesets and load trees
        /// through the current server connection. GetTree always asks for recursive trees.
        /// </summary>
        internal class TreeSolver : XlinkTreeResolver.ITreeSolver
        {
            public RepositoryInfo GetRepInfo(RepositorySpec repSpec)
            {
                return RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
            }

            public long GetChangesetId(RepositoryInfo repInfo, Guid cset)
            {
                return ChangesetGuidResolverProvider.Get().GetChangesetId(repInfo, cset);
            }

            public TreeNode GetTree(string repMountPath, RepositoryInfo repInfo,
                string cmPath, long csetId, ICloakedRulesLoader cloakedRulesLoader)
            {
                IItemHandler handler =
                    CmConnection.Get().GetItemHandler(repInfo.Server);

                if (cloakedRulesLoader != null)
                {
                    return CloakedTreeRetriever.GetChangesetTree(
                        repMountPath, repInfo, csetId,
                        cmPath, TreeOptions.Recursive, handler, cloakedRulesLoader);
                }

                return handler.GetChangesetTree(
                  repInfo.Id, csetId, cmPath, TreeOptions.Recursive).Data;
            }

            /// <summary>
            /// Existence is judged by the server returning changeset info at all.
            /// </summary>
            public bool CheckChangesetExists(RepositoryInfo repInfo, long csetId)
            {
                IItemHandler handler = CmConnection.Get().GetItemHandler(repInfo.Server);
                return handler.GetChangesetInfo(repInfo.Id, csetId) != null;
            }

            /// <summary>
            /// Resolves the xlink's repository and changeset through XlinkResolver and throws
            /// XLINK_ROOT_NOT_FOUND when the root revision is absent.
            /// </summary>
            internal static RevisionInfo GetXlinkedRootRevision(
                Xlink xlink, RepositoryInfo parenRepInfo)
            {
                RepositoryInfo repInfo = XlinkResolver.Get().GetRepositoryInfo(
                    xlink, parenRepInfo);

                long changesetId = XlinkResolver.Get().GetChangesetId(repInfo, xlink);

                return GetXlinkedRootRevision(repInfo, changesetId, xlink.Root);
            }

            /// <summary>
            /// Returns null whenever the repository, changeset or root revision cannot be resolved.
            /// Failures from the changeset and root lookups are recorded in
            /// content.UnresolvedXlinks, keyed by the xlink's workspace path. On success it also
            /// stores the resolved changeset id on the xlink passed in.
            /// </summary>
            internal RevisionInfo GetXlinkedRootRevisionForSelectorResolution(
                string parentPath, ClientXlink xlink, SelectorSolverContent content)
            {
                // Relative repository specs must be resolved against the parent before the
                // repository lookup below.
                XlinkTreeResolver.SolveRelative(parentPath, xlink, content);

                RepositoryInfo repInfo = null;
                string xlinkCmPath = Codice.Client.Common.WorkspacePath.CombineCmPath(parentPath, xlink.Name);

                if (!XlinkTreeResolver.TryGetXlinkRepository(this, xlinkCmPath, xlink.RepSpec, content, out repInfo))
                {
                    return null;
                }

                long xlinkCsetId;
                if (!TryGetChangesetIdFromGuid(repInfo, xlink, xlinkCmPath, content, out xlinkCsetId))
                {
                    return null;
                }

                xlink.ChangesetId = xlinkCsetId;

                try
                {
                    return GetXlinkedRootRevision(repInfo, xlink.ChangesetId, xlink.Root);
                }
                catch (Exception ex)
                {
                    // Any exception, including XLINK_ROOT_NOT_FOUND, is recorded instead of
                    // aborting the rest of the expansion.
                    content.UnresolvedXlinks.Add(xlinkCmPath, ex);
                    return null;
                }
            }

            /// <summary>
            /// Only CmException is caught, logged and recorded; other exceptions propagate to the
            /// caller.
            /// </summary>
            static bool TryGetChangesetIdFromGuid(
                RepositoryInfo repInfo, ClientXlink xlink, string xlinkCmPath,
                SelectorSolverContent content, out long xlinkCsetId)
            {
                xlinkCsetId = -1;

                try
                {
                    xlinkCsetId = ChangesetGuidResolverProvider.Get().GetChangesetId(
                        repInfo, xlink.ChangesetGuid);

                    return true;
                }
                catch (CmException ex)
                {
                    mLog.WarnFormat("Unable to resolve changeset guid to changeset id for xlink {0} [rep:{1}@{2}] - Error:{3}",
                        xlink.Name, repInfo.Name, repInfo.Server, ex.Message);

                    content.UnresolvedXlinks.Add(xlinkCmPath, ex);
                    return false;
                }
            }

            /// <summary>
            /// Looks up the revision at rootCmPath in the given changeset through a RevSpec,
            /// throwing instead of returning null so callers can record the failure.
            /// </summary>
            static RevisionInfo GetXlinkedRootRevision(
                RepositoryInfo repInfo, long csetId, string rootCmPath)
            {
                RevSpec revSpec = new RevSpec();
                revSpec.changesetNumber = csetId;
                revSpec.cmPath = rootCmPath;
                revSpec.repSpec = repInfo.GetRepSpec();

                IItemHandler handler =
                    CmConnection.Get().GetItemHandler(repInfo.Server);

                RevisionInfo revInfo = handler.ResolveRevSpec(repInfo.Id, revSpec);

                if (revInfo != null)
                    return revInfo;

                throw new CmClientException("XLINK_ROOT_NOT_FOUND",
                    rootCmPath, csetId, repInfo.Name, repInfo.Server);
            }
        }

        /// <summary>
        /// Built once from the workspace selector; it is the source of every rule match.
        /// </summary>
        SelectorRules mSelectorRules;
        SelectorFlags mFlags;
        bool mbRecursive;
        IList<TransformerRule> mTransfomerRules;

        /// <summary>
        /// UpdatePerf receives the timing from the constructor; SelectorHandler receives xlink
        /// resolution warnings.
        /// </summary>
        static readonly ILog mUpdatePerf = LogManager.GetLogger("UpdatePerf");
        static readonly ILog mLog = LogManager.GetLogger("SelectorHandler");
    }
}
