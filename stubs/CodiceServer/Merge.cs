// Stand-in for the version-control server's merge calculation, in its plainest form. The base is the ancestor the
// client gives, the parent of the source for a cherry-pick (a shelve is merged as one), or else the newest changeset
// that both the source and the destination come from through their parents and the merge links checked in. From
// the base, what changed on one side only is applied: items the source added, deleted or moved, and files whose
// content only the source changed; a file whose content both sides changed apart is a file conflict. An item that
// the destination deleted or moved elsewhere, and a file that the source deleted and the destination changed, keep
// the destination's change. The destination is the changeset the client names; the workspace's pending changes are
// not taken into account. A merge to a branch checks in the merge calculated so on that branch, when it has no
// conflict.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

using Entry = CodiceServer.History.Entry;

namespace CodiceServer
{
    class Merge
    {
        internal Merge(Repository repository)
        {
            mRepository = repository;
        }

        internal MergeResult Calculate(MergeSource source)
        {
            ChangesetInfo src = mRepository.GetChangeset(source.srcCsetId);
            ChangesetInfo dst = mRepository.GetChangeset(source.dstCsetId);

            MergeResult result = new MergeResult { ResultStatus = MergeResultStatus.AncestorCalculated };
            long ancestor = source.ancestorCsetId;
            if (ancestor < 0 && MergeOptionsChecker.IsCherrypick(source.mergeOptions))
                ancestor = src.ParentId;

            if (ancestor < 0)
            {
                HashSet<long> fromSource = Ancestors(src.ChangesetId, true);
                ancestor = Ancestors(dst.ChangesetId, true).Where(fromSource.Contains).Max();
                if (ancestor == src.ChangesetId)
                {
                    result.ResultStatus = Ancestors(dst.ChangesetId, false).Contains(ancestor) ?
                        MergeResultStatus.MergeNotNeeded : MergeResultStatus.MergeNotNeededAlreadyConnected;
                }
            }

            result.AncestorCsetIds = new[] { ancestor };
            if (result.ResultStatus != MergeResultStatus.AncestorCalculated ||
                MergeOptionsChecker.IsOptionSet(source.mergeOptions, MergeOptions.GetOnlyCommonAncestor))
                return result;

            result.ResultConflicts = Compare(Index(ancestor), Index(src.ChangesetId), Index(dst.ChangesetId));
            return result;
        }

        // The merge into the destination branch's head, which the client must have named: when it has no conflict,
        // it is checked in on that branch with its merge link. What the source added comes in with its revisions,
        // what it changed gets a new revision with the source's content, what it deleted or moved goes.
        internal MergeToResult To(MergeSource source, string comment)
        {
            BranchInfo branch = mRepository.GetBranch(source.dstBrId);
            Checkin.CheckHead(branch, source.dstCsetId);
            MergeToResult result = new MergeToResult { MergeResult = Calculate(source), CreatedChangesetId = -1 };
            MergeTreeResult changes = result.MergeResult.ResultConflicts;
            if (result.MergeResult.ResultStatus != MergeResultStatus.AncestorCalculated)
                return result;
            if (changes.FileConflicts.Count > 0)
                throw new CmException("MERGE_TO_FOUND_CONFLICTS");

            ChangesetInfo changeset = mRepository.New(new ChangesetInfo
            {
                ChangesetId = mRepository.Changesets.Keys.Max() + 1, BranchId = branch.Id, ParentId = branch.Changeset,
                Comment = comment
            });
            TreeNode root = Repository.Copy(mRepository.Trees[branch.Changeset], -1);
            Dictionary<long, Entry> items = History.Entries(root);
            foreach (DiffChanged deleted in changes.DeletesToApply)
                items[deleted.RevInfo.ItemId].Parent.RemoveChild(items[deleted.RevInfo.ItemId].Node);
            foreach (DiffMoved moved in changes.MovesToApply)
            {
                Entry entry = items[moved.DstRevInfo.ItemId];
                entry.Parent.RemoveChild(entry.Node);
                entry.Node.Name = MergePathOperations.GetName(moved.DstPath);
                items[moved.DstParentItemId].Node.AddChildWithoutChecks(entry.Node);
            }
            foreach (DiffChanged added in changes.AddsToApply)
            {
                TreeNode node = new TreeNode(MergePathOperations.GetName(added.Path), added.RevInfo, added.ItemFSProtection);
                items[added.ParentItemId].Node.AddChildWithoutChecks(node);
                items[added.RevInfo.ItemId] = new Entry { Node = node };
            }
            foreach (FileConflict changed in changes.FilesModifiedOnSource)
            {
                RevisionInfo content = changed.Src.RevInfo;
                TreeNode node = items[content.ItemId].Node;
                node.RevInfo = mRepository.New(new RevisionInfo
                {
                    ItemId = content.ItemId, ParentId = node.RevInfo.Id, BranchId = branch.Id,
                    Changeset = changeset.ChangesetId, Type = content.Type, Size = content.Size, Hash = content.Hash
                });
                mRepository.Revisions.Add(node.RevInfo.Id, node.RevInfo);
                mRepository.Data[node.RevInfo.Id] = mRepository.Data[content.Id];
            }

            changeset.RootRevId = root.RevInfo.Id;
            mRepository.Changesets.Add(changeset.ChangesetId, changeset);
            mRepository.Trees.Add(changeset.ChangesetId, root);
            mRepository.MergeLinks.Add(new MergeLink { SrcCsetId = source.srcCsetId, DstCsetId = changeset.ChangesetId });
            branch.Changeset = changeset.ChangesetId;
            result.CreatedChangesetId = changeset.ChangesetId;
            return result;
        }

        static MergeTreeResult Compare(
            Dictionary<long, Entry> baseItems, Dictionary<long, Entry> srcItems,
            Dictionary<long, Entry> dstItems)
        {
            MergeTreeResult result = new MergeTreeResult();
            foreach (Entry s in srcItems.Values)
            {
                Entry b, d;
                baseItems.TryGetValue(s.Rev.ItemId, out b);
                dstItems.TryGetValue(s.Rev.ItemId, out d);

                if (b == null)
                {
                    if (d == null)
                        result.AddsToApply.Add(new DiffChanged(s.Rev, s.Node.ItemFSProtection, s.Path, s.ParentItemId,
                            Difference.DiffNodeStatus.Added));
                    continue;
                }

                if (d == null)
                    continue;

                if (!History.IsSamePlace(s, b) && History.IsSamePlace(d, b))
                    result.MovesToApply.Add(new DiffMoved(d.Rev, s.Rev, s.Node.ItemFSProtection, d.Path, d.ParentItemId,
                        s.Path, s.ParentItemId));

                if (s.Rev.Type == EnumRevisionType.enDirectory || SameContent(s, b) || SameContent(s, d))
                    continue;

                FileConflict conflict = new FileConflict(
                    new DiffChanged(s.Rev, s.Node.ItemFSProtection, s.Path, s.ParentItemId,
                        Difference.DiffNodeStatus.Changed, b.Rev, b.Node.ItemFSProtection),
                    new DiffChanged(d.Rev, d.Node.ItemFSProtection, d.Path, d.ParentItemId,
                        Difference.DiffNodeStatus.Changed, b.Rev, b.Node.ItemFSProtection));
                if (SameContent(d, b))
                    result.FilesModifiedOnSource.Add(conflict);
                else
                    result.FileConflicts.Add(conflict);
            }

            // A deleted folder takes what is inside it along.
            foreach (Entry b in baseItems.Values)
            {
                Entry d;
                if (srcItems.ContainsKey(b.Rev.ItemId) || !srcItems.ContainsKey(b.ParentItemId) ||
                    !dstItems.TryGetValue(b.Rev.ItemId, out d) ||
                    d.Rev.Type != EnumRevisionType.enDirectory && !SameContent(d, b))
                    continue;

                result.DeletesToApply.Add(new DiffChanged(d.Rev, d.Node.ItemFSProtection, d.Path, d.ParentItemId,
                    Difference.DiffNodeStatus.Deleted));
            }

            return result;
        }

        // A revision made by a merge has the content of the one merged.
        static bool SameContent(Entry one, Entry other)
        {
            return one.Rev.Id == other.Rev.Id || one.Rev.Hash != null && one.Rev.Hash == other.Rev.Hash;
        }

        // The changeset with those it comes from through its parents and, when asked, the merges into it.
        HashSet<long> Ancestors(long changeset, bool withMerges)
        {
            HashSet<long> result = new HashSet<long>();
            Stack<long> pending = new Stack<long>();
            pending.Push(changeset);
            while (pending.Count > 0)
            {
                long current = pending.Pop();
                if (current == Constants.NullId || !result.Add(current))
                    continue;

                pending.Push(mRepository.GetChangeset(current).ParentId);
                if (withMerges)
                {
                    foreach (MergeLink link in mRepository.MergeLinks.Where(link => link.DstCsetId == current))
                        pending.Push(link.SrcCsetId);
                }
            }

            return result;
        }

        // The items of the changeset's tree, by item id.
        Dictionary<long, Entry> Index(long changeset)
        {
            return History.Entries(mRepository.FindNode(changeset, "/"));
        }

        readonly Repository mRepository;
    }
}
