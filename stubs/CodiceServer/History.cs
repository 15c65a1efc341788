// Stand-in for what the version-control server works out from a repository's history: the items that each changeset
// moved or removed, the differences between the trees of two changesets, the ancestors of a revision and the branch
// explorer's branches, changesets, merge links and labels, all found by comparing the stored trees and revisions.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;
using Codice.Utils;

namespace CodiceServer
{
    static class History
    {
        // An item of a tree, with where it is.
        internal class Entry
        {
            internal TreeNode Node;
            internal TreeNode Parent;
            internal string Path;

            internal RevisionInfo Rev { get { return Node.RevInfo; } }
            internal long ParentItemId { get { return Parent == null ? Constants.NullId : Parent.RevInfo.ItemId; } }
        }

        // The items that each changeset moved or renamed, from where they were in its parent changeset.
        internal static IEnumerable<MoveRealizationInfo> Moves(Repository repository)
        {
            foreach (ChangesetInfo changeset in WithParent(repository))
            {
                Dictionary<long, Entry> before = Entries(repository.Trees[changeset.ParentId]);
                foreach (Entry entry in Entries(repository.Trees[changeset.ChangesetId]).Values)
                {
                    Entry source;
                    if (entry.Parent == null || !before.TryGetValue(entry.Node.RevInfo.ItemId, out source) ||
                        IsSamePlace(source, entry))
                        continue;

                    yield return Realization(changeset, new MoveRealizationInfo
                    {
                        ItemId = entry.Node.RevInfo.ItemId, SrcDirRev = source.Parent.RevInfo, SrcCmPath = source.Path,
                        DstDirRev = entry.Parent.RevInfo, DstCmPath = entry.Path
                    });
                }
            }
        }

        // The items that each changeset deleted (a deleted folder's content goes with it).
        internal static IEnumerable<RemovedRealizationInfo> Removals(Repository repository)
        {
            foreach (ChangesetInfo changeset in WithParent(repository))
            {
                Dictionary<long, Entry> after = Entries(repository.Trees[changeset.ChangesetId]);
                foreach (Entry entry in Entries(repository.Trees[changeset.ParentId]).Values)
                {
                    Entry folder;
                    if (entry.Parent == null || after.ContainsKey(entry.Node.RevInfo.ItemId) ||
                        !after.TryGetValue(entry.Parent.RevInfo.ItemId, out folder))
                        continue;

                    yield return Realization(changeset, new RemovedRealizationInfo
                    {
                        ItemId = entry.Node.RevInfo.ItemId, DirRev = folder.Node.RevInfo, CmPath = entry.Path
                    });
                }
            }
        }

        // What changed from the source changeset's tree to the destination's: added, deleted, moved and changed
        // items (a folder changes with its content, so only files are changed).
        internal static List<Difference> Diff(Repository repository, long srcCset, long dstCset)
        {
            Dictionary<long, Entry> src = Entries(repository.FindNode(srcCset, "/"));
            Dictionary<long, Entry> dst = Entries(repository.FindNode(dstCset, "/"));
            List<Difference> result = new List<Difference>();

            foreach (Entry entry in dst.Values.Where(entry => entry.Parent != null))
            {
                Entry before;
                TreeNode node = entry.Node;
                if (!src.TryGetValue(node.RevInfo.ItemId, out before))
                {
                    result.Add(new DiffChanged(node.RevInfo, node.ItemFSProtection, entry.Path,
                        entry.Parent.RevInfo.ItemId, Difference.DiffNodeStatus.Added));
                }
                else if (!IsSamePlace(before, entry))
                {
                    result.Add(new DiffMoved(before.Node.RevInfo, node.RevInfo, node.ItemFSProtection, before.Path,
                        before.Parent.RevInfo.ItemId, entry.Path, entry.Parent.RevInfo.ItemId));
                }
                else if (node.RevInfo.Type != EnumRevisionType.enDirectory && node.RevInfo.Id != before.Node.RevInfo.Id)
                {
                    result.Add(new DiffChanged(node.RevInfo, node.ItemFSProtection, entry.Path,
                        entry.Parent.RevInfo.ItemId, Difference.DiffNodeStatus.Changed,
                        before.Node.RevInfo, before.Node.ItemFSProtection));
                }
            }

            foreach (Entry entry in src.Values.Where(entry => entry.Parent != null && !dst.ContainsKey(entry.Node.RevInfo.ItemId)))
            {
                result.Add(new DiffChanged(entry.Node.RevInfo, entry.Node.ItemFSProtection, entry.Path,
                    entry.Parent.RevInfo.ItemId, Difference.DiffNodeStatus.Deleted));
            }

            return result;
        }

        // The branches, with the changesets checked in during the time span, the merge links between those and their
        // labels; objects are known by their guids, a merge link's is new each time.
        internal static BranchExplorerData Explorer(Repository repository, long utcStartTicks, long utcEndTicks)
        {
            List<ChangesetInfo> changesets = repository.Changesets.Values.Where(cset => cset.ChangesetId >= 0 &&
                cset.UtcTimeStamp.Ticks >= utcStartTicks && cset.UtcTimeStamp.Ticks <= utcEndTicks).ToList();
            long high, low, sourceHigh, sourceLow, destinationHigh, destinationLow;
            return new BranchExplorerData
            {
                Branches = repository.Branches.Select(branch =>
                {
                    ConfigurationSection.GuidToLongs(branch.GUID, out high, out low);
                    return new BranchExplorerData.Branch
                    {
                        BrId = branch.Id, GuidHigh = high, GuidLow = low, FullName = branch.Name,
                        TimeStamp = branch.UtcTimeStamp, ParentBrId = branch.ParentBranch, HeadCset = branch.Changeset
                    };
                }).ToList(),
                Changesets = changesets.Select(cset =>
                {
                    ConfigurationSection.GuidToLongs(cset.GUID, out high, out low);
                    return new BranchExplorerData.Changeset
                    {
                        CsetId = cset.ChangesetId, ObjectId = cset.Id, ReplicationSourceRepServer = string.Empty,
                        ReplicationSourceRepName = string.Empty, GuidHigh = high, GuidLow = low,
                        TimeStamp = cset.UtcTimeStamp, BrId = cset.BranchId, ParentCsetId = cset.ParentId,
                        SeidData = cset.Owner.Data
                    };
                }).ToList(),
                MergeLinks = repository.MergeLinks.Where(link => changesets.Exists(cset => cset.ChangesetId == link.SrcCsetId) &&
                    changesets.Exists(cset => cset.ChangesetId == link.DstCsetId)).Select(link =>
                {
                    ConfigurationSection.GuidToLongs(Guid.NewGuid(), out high, out low);
                    ConfigurationSection.GuidToLongs(repository.GetChangeset(link.SrcCsetId).GUID, out sourceHigh, out sourceLow);
                    ConfigurationSection.GuidToLongs(repository.GetChangeset(link.DstCsetId).GUID, out destinationHigh, out destinationLow);
                    return new BranchExplorerData.MergeLink
                    {
                        GuidHigh = high, GuidLow = low, SourceGuidHigh = sourceHigh, SourceGuidLow = sourceLow,
                        DestinationGuidHigh = destinationHigh, DestinationGuidLow = destinationLow, Name = string.Empty
                    };
                }).ToList(),
                Labels = repository.Labels.Where(label => changesets.Exists(cset => cset.ChangesetId == label.Changeset))
                    .Select(label =>
                {
                    ConfigurationSection.GuidToLongs(label.GUID, out high, out low);
                    return new BranchExplorerData.Label
                    {
                        LabelId = label.Id, Name = label.Name, BrId = repository.GetChangeset(label.Changeset).BranchId,
                        GuidHigh = high, GuidLow = low, CsetId = label.Changeset
                    };
                }).ToList()
            };
        }

        // The revision with the revisions it comes from, each with its own, down to the first one.
        internal static AnnotateNode Annotate(Repository repository, long revisionId)
        {
            RevisionInfo revision;
            if (!repository.Revisions.TryGetValue(revisionId, out revision))
                throw new CmException("REV_NOT_FOUND_IN_REP", revisionId);

            AnnotateNode result = new AnnotateNode { RevInfo = revision };
            if (repository.Revisions.ContainsKey(revision.ParentId))
                result.Ancestors = new List<AnnotateNode> { Annotate(repository, revision.ParentId) };

            return result;
        }

        static IEnumerable<ChangesetInfo> WithParent(Repository repository)
        {
            return repository.Changesets.Values.Where(cset => cset.ParentId >= 0).ToList();
        }

        internal static bool IsSamePlace(Entry one, Entry other)
        {
            return one.Node.Name == other.Node.Name && one.ParentItemId == other.ParentItemId;
        }

        // A move or removal takes the object id, owner, time and guid of the changeset that made it.
        static T Realization<T>(ChangesetInfo changeset, T realization) where T : RepObjectInfo
        {
            realization.Id = changeset.Id;
            realization.RepId = changeset.RepId;
            realization.Owner = changeset.Owner;
            realization.UtcTimeStamp = changeset.UtcTimeStamp;
            realization.GUID = changeset.GUID;
            return realization;
        }

        // Every item of the tree by its id, in the order of the tree.
        internal static Dictionary<long, Entry> Entries(TreeNode root)
        {
            Dictionary<long, Entry> result = new Dictionary<long, Entry>();
            Add(result, root, null, "/");
            return result;
        }

        static void Add(Dictionary<long, Entry> entries, TreeNode node, TreeNode parent, string path)
        {
            entries[node.RevInfo.ItemId] = new Entry { Node = node, Parent = parent, Path = path };
            foreach (TreeNode child in node.Children ?? new TreeNode[0])
                Add(entries, child, node, MergePathOperations.CombineCmPath(path, child.Name));
        }
    }
}
