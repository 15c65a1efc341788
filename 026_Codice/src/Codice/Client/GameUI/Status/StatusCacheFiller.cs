/*
 * Fills a status cache with flags for workspace nodes by comparing the local tree with the head
 * tree, the pending-change cache and the files on disk. FillStatusCache first builds the head
 * cache. It then walks the local tree breadth-first: controlled directories come first, and disk
 * entries the tree does not know about are set aside as private. Files that are not checked out
 * are gathered as lock candidates on the way. After the walk, server locks are looked up for those
 * candidates and locked nodes are flagged. Finally, lockable nodes that are both changed and out
 * of date are marked CannotMerge. Cancellation is checked between stages, so a cancelled run
 * leaves the cache partly filled.
 */
using System.IO;
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.Common.Locks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Utils;

namespace Codice.Client.GameUI.Status
{
    internal static class StatusCacheFiller
    {
        internal static void FillStatusCache(
            WorkspaceInfo wkInfo,
            ConfigurationTreeNode headTree,
            ConfigurationTreeNode localTree,
            StatusChangedCache changedCache,
            FsReader fsReader,
            IIgnoredFilter ignoredFilter,
            bool bSkipPrivate,
            Dictionary<ConfigurationTreeNode, LocalConfigurationNodeStatus> statusCache,
            CancelToken cancelToken)
        {
            if (cancelToken.IsCancelled())
                return;

            StatusHeadCache headCache = new StatusHeadCache(headTree);
            // Only the root mount is initialized here. Xlinked mounts are initialized as the walk
            // reaches them.
            headCache.InitializeMountCache(localTree.Mount.Id);

            if (cancelToken.IsCancelled())
                return;

            Dictionary<MountPoint, IList<ConfigurationTreeNode>> locksCandidates
                = new Dictionary<MountPoint, IList<ConfigurationTreeNode>>();

            WalkLocalTree(
                wkInfo.ClientPath, localTree,
                changedCache, headCache, fsReader, ignoredFilter,
                bSkipPrivate,
                locksCandidates, statusCache,
                cancelToken);

            if (cancelToken.IsCancelled())
                return;

            // LocksSearcher fills this set with every candidate that passed its mount's lock rule.
            HashSet<ConfigurationTreeNode> lockableItems = new HashSet<ConfigurationTreeNode>();
            Dictionary<ConfigurationTreeNode, LockInfo> locks =
                LocksSearcher.GetLocksInfo(wkInfo, locksCandidates, headCache, lockableItems);

            // FillLockedItems may add entries that had no other flags. Such entries have neither
            // Changed nor OutOfDate set, so FillCannotMergeItems leaves them alone.
            FillLockedItems(locks, statusCache);
            FillCannotMergeItems(lockableItems, statusCache);
        }

        static void WalkLocalTree(
            string path,
            ConfigurationTreeNode localTree,
            StatusChangedCache changedCache,
            StatusHeadCache headCache,
            FsReader fsReader,
            IIgnoredFilter ignoredFilter,
            bool bSkipPrivate,
            Dictionary<MountPoint, IList<ConfigurationTreeNode>> lockCandidates,
            Dictionary<ConfigurationTreeNode, LocalConfigurationNodeStatus> statusCache,
            CancelToken cancelToken)
        {
            // A leaf root gives no controlled children, and without a filter no private entry can
            // be marked. With a filter, even a childless root is still read from disk.
            if (!localTree.HasChildren && ignoredFilter == null)
                return;

            // Controlled directories are walked first. Private directories found along the way
            // wait in a second queue until every controlled directory is done.
            Queue<NodeWithPath> pendingControlledDirs = new Queue<NodeWithPath>();
            pendingControlledDirs.Enqueue(new NodeWithPath(localTree, path));

            Queue<PathWithMount> pendingPrivateDirs = new Queue<PathWithMount>();

            while (pendingControlledDirs.Count > 0)
            {
                NodeWithPath currentDir = pendingControlledDirs.Dequeue();

                if (cancelToken.IsCancelled())
                    return;

                // A null result is replaced by an empty dictionary using the platform path
                // comparer. This lets the Remove and FindFsNode calls below work unchanged.
                Dictionary<string, FsNode> fsChildren = fsReader.GetNodesHashed(currentDir.Path)
                    ?? new Dictionary<string, FsNode>(PathHelper.GetPathComparer());

                // This call removes every controlled child's name from fsChildren. Only disk
                // entries absent from the tree are left for WalkPrivateChildren.
                WalkControlledChildren(
                    currentDir.Path, currentDir.Node, fsChildren,
                    changedCache, headCache, fsReader,
                    lockCandidates, statusCache,
                    pendingControlledDirs);

                if (bSkipPrivate)
                    continue;

                WalkPrivateChildren(
                    currentDir.Node.Mount, currentDir.Path, fsChildren, ignoredFilter,
                    statusCache, pendingPrivateDirs);
            }

            if (bSkipPrivate || cancelToken.IsCancelled())
                return;

            // Private directories keep queueing their own subdirectories, so this loop runs until
            // the whole private subtree has been read. A null disk listing is handled by the check
            // inside WalkPrivateChildren.
            while (pendingPrivateDirs.Count > 0)
            {
                PathWithMount currentDir = pendingPrivateDirs.Dequeue();

                if (cancelToken.IsCancelled())
                    return;

                WalkPrivateChildren(
                    currentDir.Mount, currentDir.Path,
                    fsReader.GetNodesHashed(currentDir.Path),
                    ignoredFilter,
                    statusCache, pendingPrivateDirs);
            }
        }

        static void WalkControlledChildren(
            string dirPath,
            ConfigurationTreeNode dirNode,
            Dictionary<string, FsNode> fsChildren,
            StatusChangedCache changedCache,
            StatusHeadCache headCache,
            FsReader fsReader,
            Dictionary<MountPoint, IList<ConfigurationTreeNode>> lockCandidates,
            Dictionary<ConfigurationTreeNode, LocalConfigurationNodeStatus> statusCache,
            Queue<NodeWithPath> pendings)
        {
            if (!dirNode.HasChildren)
                return;

            foreach (ConfigurationTreeNode child in dirNode.Children)
            {
                string childPath = Path.Combine(dirPath, child.Name);

                // An xlinked child starts another mount. Its head cache is initialized before the
                // child's status, or any of its descendants' statuses, is computed.
                if (child.IsXlink)
                    headCache.InitializeMountCache(child.Mount.Id);

                // Directories are queued even when they are missing on disk. Their names are
                // removed from fsChildren so they are never treated as private.
                if (child.IsDirectory)
                {
                    FillDirStatus(
                        childPath, child, changedCache, headCache, statusCache);
                    fsChildren.Remove(child.Name);

                    pendings.Enqueue(new NodeWithPath(child, childPath));
                    continue;
                }

                // GetFileStatuses reads fsNode.IsMissing without a null check, so the node found
                // here is expected to be non-null. Absence on disk is expressed through IsMissing.
                FillFileStatus(
                    childPath, child, fsReader.FindFsNode(fsChildren, child.Name), changedCache,
                    headCache, lockCandidates, statusCache);
                fsChildren.Remove(child.Name);
            }
        }

        static void WalkPrivateChildren(
            MountPoint mount,
            string dirPath,
            Dictionary<string, FsNode> fsChildren,
            IIgnoredFilter ignoredFilter,
            Dictionary<ConfigurationTreeNode, LocalConfigurationNodeStatus> statusCache,
            Queue<PathWithMount> pendingPrivatedDirs)
        {
            if (ignoredFilter == null || fsChildren == null || fsChildren.Count == 0)
                return;

            foreach (FsNode fsChild in fsChildren.Values)
            {
                string privatePath = Path.Combine(dirPath, fsChild.Name);

                // Private directories are queued whether or not they are ignored, so entries below
                // a non-ignored directory are still checked. A directory is flagged itself only
                // when the filter matches it.
                if (fsChild.IsDir)
                    pendingPrivatedDirs.Enqueue(new PathWithMount(privatePath, mount));

                if (!ignoredFilter.IsIgnored(privatePath))
                    continue;

                PrivateConfigurationTreeNode pNode =
                    new PrivateConfigurationTreeNode(mount, fsChild, dirPath);

                // Ignored is the only flag private entries ever receive here.
                statusCache[pNode] = new LocalConfigurationNodeStatus(
                    LocalConfigurationNodeStatus.Statuses.Ignored);
            }
        }

        static void FillFileStatus(
            string path,
            ConfigurationTreeNode cfgNode,
            FsNode fsNode,
            StatusChangedCache changedCache,
            StatusHeadCache headCache,
            Dictionary<MountPoint, IList<ConfigurationTreeNode>> lockCandidates,
            Dictionary<ConfigurationTreeNode, LocalConfigurationNodeStatus> statusCache)
        {
            LocalConfigurationNodeStatus.Statuses status = GetFileStatuses(
                path, cfgNode, fsNode,
                changedCache, headCache, lockCandidates);

            // Nodes with no flags are not stored, so a missing cache entry means no status to
            // show.
            if (status == LocalConfigurationNodeStatus.Statuses.None)
                return;

            LocalConfigurationNodeStatus lcnStatus = new LocalConfigurationNodeStatus(status);

            // The xlink is fetched only when the flag is set, which keeps the two in step.
            if (lcnStatus.IsUnderUnresolvedXlink)
                lcnStatus.SetUnresolvedXlink(headCache.GetUnresolvedXlink(cfgNode));

            statusCache[cfgNode] = lcnStatus;
        }

        static LocalConfigurationNodeStatus.Statuses GetFileStatuses(
            string path,
            ConfigurationTreeNode cfgNode,
            FsNode fsNode,
            StatusChangedCache changedCache,
            StatusHeadCache headCache,
            Dictionary<MountPoint, IList<ConfigurationTreeNode>> lockCandidates)
        {
            LocalConfigurationNodeStatus.Statuses status = LocalConfigurationNodeStatus.Statuses.None;

            // NotOnDisk and UnderUnresolvedXlink are set before the RevInfo check. A node without
            // revision info returns just these flags.
            if (fsNode.IsMissing)
                status |= LocalConfigurationNodeStatus.Statuses.NotOnDisk;

            bool bIsUnderUnresolvedXlink = headCache.IsUnderUnresolvedXlink(cfgNode);

            if (bIsUnderUnresolvedXlink)
                status |= LocalConfigurationNodeStatus.Statuses.UnderUnresolvedXlink;

            if (cfgNode.RevInfo == null)
                return status;

            StatusChangedCache.Entry chgEntry = changedCache.GetEntry(cfgNode.Mount.Id, cfgNode.RevInfo);

            // An added file returns Added alone. This drops NotOnDisk or UnderUnresolvedXlink, and
            // the early return skips lock candidacy.
            if (chgEntry != null && chgEntry.Added)
                return LocalConfigurationNodeStatus.Statuses.Added;

            if (chgEntry != null && chgEntry.Copied)
                status |= LocalConfigurationNodeStatus.Statuses.Copied;

            if (chgEntry != null && chgEntry.Replaced)
                status |= LocalConfigurationNodeStatus.Statuses.Replaced;

            if (IsChanged(path, cfgNode, fsNode))
                status |= LocalConfigurationNodeStatus.Statuses.Changed;

            // Head comparisons are skipped for nodes under an unresolved xlink, so those nodes are
            // never DeletedOnServer or OutOfDate.
            if (!bIsUnderUnresolvedXlink)
            {
                RevisionInfo headRev = headCache.GetHeadRevision(cfgNode);

                if (IsDeletedOnHead(chgEntry, headRev))
                    status |= LocalConfigurationNodeStatus.Statuses.DeletedOnServer;

                if (IsOutOfDate(cfgNode, chgEntry, headRev))
                    status |= LocalConfigurationNodeStatus.Statuses.OutOfDate;
            }

            // Checked-out files return here and never become lock candidates. Every other file
            // that reaches this point does.
            if (cfgNode.RevInfo.CheckedOut)
            {
                status |= LocalConfigurationNodeStatus.Statuses.CheckedOut;
                return status;
            }

            AddLockCandidate(cfgNode, lockCandidates);

            return status;
        }

        static void FillDirStatus(
          string path,
          ConfigurationTreeNode cfgNode,
          StatusChangedCache changedCache,
          StatusHeadCache headCache,
          Dictionary<ConfigurationTreeNode, LocalConfigurationNodeStatus> statusCache)
        {
            LocalConfigurationNodeStatus.Statuses status = GetDirStatuses(
                path, cfgNode, changedCache, headCache);

            if (status == LocalConfigurationNodeStatus.Statuses.None)
                return;

            LocalConfigurationNodeStatus lcnStatus = new LocalConfigurationNodeStatus(status);

            if (lcnStatus.IsUnderUnresolvedXlink)
                lcnStatus.SetUnresolvedXlink(headCache.GetUnresolvedXlink(cfgNode));

            statusCache[cfgNode] = lcnStatus;
        }

        static LocalConfigurationNodeStatus.Statuses GetDirStatuses(
            string path,
            ConfigurationTreeNode cfgNode,
            StatusChangedCache changedCache,
            StatusHeadCache headCache)
        {
            LocalConfigurationNodeStatus.Statuses status = LocalConfigurationNodeStatus.Statuses.None;

            bool bIsUnderUnresolvedXlink = headCache.IsUnderUnresolvedXlink(cfgNode);

            // Unlike files, a directory under an unresolved xlink gets only that flag.
            if (bIsUnderUnresolvedXlink)
            {
                status |= LocalConfigurationNodeStatus.Statuses.UnderUnresolvedXlink;
                return status;
            }

            if (cfgNode.RevInfo == null)
                return status;

            StatusChangedCache.Entry chgEntry = changedCache.GetEntry(cfgNode.Mount.Id, cfgNode.RevInfo);

            if (chgEntry != null && chgEntry.Added)
                return LocalConfigurationNodeStatus.Statuses.Added;

            RevisionInfo headRev = headCache.GetHeadRevision(cfgNode);

            if (IsDeletedOnHead(chgEntry, headRev))
                status |= LocalConfigurationNodeStatus.Statuses.DeletedOnServer;

            return status;
        }

        static bool IsChanged(
            string path, ConfigurationTreeNode cfgNode, FsNode fsNode)
        {
            // Missing nodes and directory nodes on disk are never counted as changed. A file
            // replaced by a directory on disk is therefore not Changed.
            if (fsNode.IsMissing || fsNode.IsDir)
                return false;

            return ChangedFileChecker.IsChangedFsNode(
                cfgNode.LocalInfo, path, fsNode, cfgNode.RevInfo.CheckedOut);
        }

        static bool IsDeletedOnHead(
            StatusChangedCache.Entry chgEntry, RevisionInfo headRev)
        {
            // With no head revision, the node counts as deleted unless its change entry is a plain
            // copy. So no entry gives true, Copied with no replaced revision gives false, and
            // Copied with a replaced revision gives true.
            if (headRev != null)
                return false;

            return chgEntry == null || !chgEntry.SimpleCopied;
        }

        static bool IsOutOfDate(
            ConfigurationTreeNode localNode,
            StatusChangedCache.Entry chgEntry, RevisionInfo headRev)
        {
            if (headRev == null)
                return false;

            // Picks which revision to compare with head: the local revision when there is no
            // change entry, the replaced revision when the entry is replaced, and otherwise the
            // entry's revision. For example, local revision 10 against head 12 gives out of date.
            if (chgEntry == null)
                return localNode.RevInfo.Id != headRev.Id;

            if (chgEntry.Replaced)
                return chgEntry.ReplacedRevInfo.Id != headRev.Id;

            return chgEntry.RevInfo.Id != headRev.Id;
        }

        static void AddLockCandidate(
            ConfigurationTreeNode node,
            Dictionary<MountPoint, IList<ConfigurationTreeNode>> lockCandidates)
        {
            IList<ConfigurationTreeNode> nodes;
            // Groups candidates by mount, so LocksSearcher reads one lock rule and one guid batch
            // per mount.
            if (!lockCandidates.TryGetValue(node.Mount, out nodes))
            {
                nodes = new List<ConfigurationTreeNode>();
                lockCandidates.Add(node.Mount, nodes);
            }
            nodes.Add(node);
        }

        static void FillLockedItems(
            Dictionary<ConfigurationTreeNode, LockInfo> serverLocks,
            Dictionary<ConfigurationTreeNode, LocalConfigurationNodeStatus> statusCache)
        {
            LockOwnerNameResolver ownerResolver = new LockOwnerNameResolver();

            foreach (KeyValuePair<ConfigurationTreeNode, LockInfo> kv in serverLocks)
            {
                LocalConfigurationNodeStatus status;

                // A locked node with no other flags gets a new None entry so the lock is still
                // reported.
                if (!statusCache.TryGetValue(kv.Key, out status))
                {
                    status = new LocalConfigurationNodeStatus(
                        LocalConfigurationNodeStatus.Statuses.None);
                    statusCache[kv.Key] = status;
                }

                // One resolver instance turns each lock's SEIDData into an owner name.
                status.AddLockInfo(kv.Value.Status, ownerResolver.GetSeidName(kv.Value.SEIDData));
            }
        }

        static void FillCannotMergeItems(
            HashSet<ConfigurationTreeNode> lockableItems,
            Dictionary<ConfigurationTreeNode, LocalConfigurationNodeStatus> statusCache)
        {
            foreach (KeyValuePair<ConfigurationTreeNode, LocalConfigurationNodeStatus> kv in statusCache)
            {
                if (!lockableItems.Contains(kv.Key))
                    continue;

                // CannotMerge needs all three conditions: the node is lockable, changed locally
                // and out of date. A lockable changed file already at head is not flagged.
                if (!kv.Value.IsOutOfDate || !kv.Value.IsChanged)
                    continue;

                kv.Value.SetCannotMerge();
            }
        }

        /// <summary>
        /// Pairs a controlled directory node with its full disk path for the walk queue.
        /// </summary>
        class NodeWithPath
        {
            internal readonly ConfigurationTreeNode Node;
            internal readonly string Path;

            internal NodeWithPath(ConfigurationTreeNode node, string path)
            {
                Node = node;
                Path = path;
            }
        }

        /// <summary>
        /// Keeps the mount of a private directory so the nodes created under it are tied to that
        /// mount.
        /// </summary>
        class PathWithMount
        {
            internal readonly MountPoint Mount;
            internal readonly string Path;

            internal PathWithMount(string path, MountPoint mount)
            {
                Mount = mount;
                Path = path;
            }
        }
    }
}
