/*
 * Builds lookups of the xlinked nodes in a changed tree so that a rebase can find, update and
 * reuse their xlink data by cm path. BuildResolver walks the tree once and splits xlinked nodes
 * into loaded and deleted maps, each holding a clone of the node's client xlink and its revision.
 * RebaseXlink then retargets loaded entries in place, so later TryGetLoadedXlinkInfo calls see the
 * new changeset and rules. GetDeletedXlinkInfo reuses a cached deleted entry when its target is
 * unchanged, and otherwise builds a fresh entry whose root revision is resolved on the server.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

namespace Codice.CM.WorkspaceServer.Tree
{
    internal class RebaseXlinkResolver : RebaseWorkspaceChanges.IXlinkResolver
    {
        /// <summary>
        /// Keyed by cm path. Values hold cloned xlinks that RebaseXlink mutates in place, so
        /// callers that keep a returned XlinkInfo see later retargeting.
        /// </summary>
        readonly Dictionary<string,RebaseWorkspaceChanges.XlinkInfo> mLoadedXlinksByCmPath;
        /// <summary>
        /// Xlinks of deleted nodes, kept apart so GetDeletedXlinkInfo can reuse their cached root
        /// revision.
        /// </summary>
        readonly Dictionary<string,RebaseWorkspaceChanges.XlinkInfo> mDeletedXlinksByCmPath;

        RebaseXlinkResolver(
            Dictionary<string,RebaseWorkspaceChanges.XlinkInfo> loadedXlinksByCmPath,
            Dictionary<string,RebaseWorkspaceChanges.XlinkInfo> deletedXlinksByCmPath)
        {
            mLoadedXlinksByCmPath = loadedXlinksByCmPath;
            mDeletedXlinksByCmPath = deletedXlinksByCmPath;
        }

        internal static RebaseXlinkResolver BuildResolver(TreeChangedNode chgTree)
        {
            // Both maps share the comparer from PathHelper, so lookups follow its path equality
            // rules and not plain ordinal matching.
            IEqualityComparer<string> pathComparer = PathHelper.GetPathComparer();
            Dictionary<string,RebaseWorkspaceChanges.XlinkInfo> loadedXlinksByCmPath =
                new Dictionary<string, RebaseWorkspaceChanges.XlinkInfo>(pathComparer);
            Dictionary<string,RebaseWorkspaceChanges.XlinkInfo> deletedXlinksByCmPath =
                new Dictionary<string, RebaseWorkspaceChanges.XlinkInfo>(pathComparer);

            // A null tree, or one without children, leaves both maps empty, and every later lookup
            // then misses.
            FillXlinksInfo(chgTree, loadedXlinksByCmPath, deletedXlinksByCmPath);
            return new RebaseXlinkResolver(loadedXlinksByCmPath, deletedXlinksByCmPath);
        }

        /// <summary>
        /// A path that is not in the loaded map is ignored without error. Deleted entries are never
        /// retargeted here.
        /// </summary>
        internal void RebaseXlink(
            string cmPath,
            long newCsetId,
            Guid newChangesetGuid,
            IList<ExpansionRule> newRules)
        {
            RebaseWorkspaceChanges.XlinkInfo xlInfo;
            if (!mLoadedXlinksByCmPath.TryGetValue(cmPath, out xlInfo))
                return;

            xlInfo.Xlink.ChangesetId = newCsetId;
            xlInfo.Xlink.ChangesetGuid = newChangesetGuid;
            xlInfo.Xlink.ExpansionRules = newRules;
        }

        /// <summary>
        /// If there is no cached entry, or the target differs, a new entry is built from delXlink
        /// and the server is queried, which may throw. If nothing differs, the cached entry is
        /// returned as is. Otherwise the target matches but IsChanged reports a difference, and
        /// only the expansion rules are copied onto the cached entry.
        /// </summary>
        RebaseWorkspaceChanges.XlinkInfo RebaseWorkspaceChanges.IXlinkResolver.GetDeletedXlinkInfo(
            string cmPath,
            Xlink delXlink,
            RepositorySpec parentRepSpec)
        {
            RebaseWorkspaceChanges.XlinkInfo xL;
            if (!mDeletedXlinksByCmPath.TryGetValue(cmPath, out xL) ||
                XlinkChangedChecker.IsTargetChanged(xL.Xlink, delXlink))
            {
                ClientXlink newClientXlink = ConvertToClientXlink(delXlink, parentRepSpec);
                return new RebaseWorkspaceChanges.XlinkInfo(newClientXlink, GetXlinkRootRevision(newClientXlink));
            }
            if (!XlinkChangedChecker.IsChanged(xL.Xlink, delXlink))
                return xL;

            // This mutates the stored clone, so any later call for the same path also sees these
            // rules.
            xL.Xlink.ExpansionRules = delXlink.ExpansionRules;
            return xL;
        }

        bool RebaseWorkspaceChanges.IXlinkResolver.TryGetLoadedXlinkInfo(
            string cmPath,
            out RebaseWorkspaceChanges.XlinkInfo xlinkInfo)
        {
            return mLoadedXlinksByCmPath.TryGetValue(cmPath, out xlinkInfo);
        }

        static ClientXlink ConvertToClientXlink(Xlink xlink, RepositorySpec parentRep)
        {
            return XlinkResolver.Get().ConvertXlinkToClientXlink(xlink, parentRep);
        }

        /// <summary>
        /// Resolves the revision of the xlink root path at the xlink's changeset in the xlinked
        /// repository, and throws XLINK_ROOT_NOT_FOUND when the server returns null.
        /// </summary>
        static RevisionInfo GetXlinkRootRevision(ClientXlink xlink)
        {
            RevSpec revspec = new RevSpec();
            revspec.changesetNumber = xlink.ChangesetId;
            revspec.cmPath = xlink.Root;
            revspec.repSpec = xlink.RepSpec;

            // The repository info supplies the server for the item handler and the id used to
            // resolve the revision spec.
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(xlink.RepSpec);
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);
            RevisionInfo rev = itemHandler.ResolveRevSpec(repInfo.Id, revspec);

            if (rev != null)
                return rev;

            throw new CmClientException("XLINK_ROOT_NOT_FOUND",
                xlink.Root, xlink.ChangesetId,
                  xlink.RepSpec.Name, xlink.RepSpec.Server);
        }

        /// <summary>
        /// Breadth-first walk that inspects only the children of each dequeued node, so the root
        /// itself is never recorded. A path seen twice keeps the last entry written.
        /// </summary>
        static void FillXlinksInfo(
            TreeChangedNode chgTree,
            Dictionary<string, RebaseWorkspaceChanges.XlinkInfo> loadedXlinksByCmPath,
            Dictionary<string, RebaseWorkspaceChanges.XlinkInfo> deletedXlinksByCmPath)
        {
            if (chgTree == null || !chgTree.HasChildren)
                return;
            Queue<TreeChangedNode> queue = new Queue<TreeChangedNode>();

            queue.Enqueue(chgTree);

            while (queue.Count > 0)
            {
                TreeChangedNode node = queue.Dequeue();
                foreach (TreeChangedNode child in node.Children)
                {
                    // Move sources are skipped together with their whole subtree.
                    if (child.MovedSrc)
                        continue;

                    if (child.Xlinked)
                    {
                        RebaseWorkspaceChanges.XlinkInfo xInfo = new RebaseWorkspaceChanges.XlinkInfo(
                            child.ClientXLink.CloneClientXlink(),
                            child.RevInfo);

                        if (child.Deleted)
                        {
                            deletedXlinksByCmPath[child.GetCmPath()] = xInfo;
                            // The subtree under a deleted xlink is not descended.
                            continue;
                        }

                        // Loaded xlinks fall through, and their children are still queued.
                        loadedXlinksByCmPath[child.GetCmPath()] = xInfo;
                    }

                    if (!child.HasChildren)
                        continue;

                    queue.Enqueue(child);
                }
            }
        }
    }
}
