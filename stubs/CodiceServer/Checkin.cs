// Stand-in for the version-control server's check-in: applies a changed tree sent by a client (added, changed,
// deleted and moved items, each change under its parent folder) to the tree of the branch head, makes the new
// changeset from it and moves the branch head there. A changed item gets a new revision (a file's id is the one its
// data was uploaded under); the answer is the changed tree's shape with the revision each item has now. A check-in
// from a workspace that does not have the branch head loaded must merge first. A copied item (as a merge brings it)
// stays the item it was copied from, with the content of that revision; the merges that the check-in brings are
// recorded as merge links to the new changeset. A shelve is checked in on no branch (its BranchInfo has id -1
// and, as head, the workspace's changeset): it becomes a changeset of negative number, and its revisions stay out of
// the items' history. An added xlink is kept in the tree as the client sends it, with a revision of its own.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class Checkin
    {
        internal Checkin(Store store, Repository repository, BranchInfo branch)
        {
            mStore = store;
            mRepository = repository;
            mBranch = branch;
        }

        internal CheckInResult Run(ChangedNode changedRoot, CheckinSource source)
        {
            // An empty top-level branch (as an import makes it) starts where its first check-in comes from.
            if (mBranch.ParentBranch == -1 && source.parentCset >= 0 &&
                !mRepository.Changesets.Values.Any(changeset => changeset.BranchId == mBranch.Id))
                mBranch.Changeset = source.parentCset;

            long head = mBranch.Changeset;
            CheckHead(mBranch, source.parentCset);

            mChangeset = mRepository.New(new ChangesetInfo
            {
                ChangesetId = IsShelve ? mRepository.Changesets.Keys.Min() - 1 : mRepository.Changesets.Keys.Max() + 1,
                BranchId = mBranch.Id, ParentId = head,
                Comment = source.comment
            });
            if (source.utcTimeTicks != 0)
                mChangeset.UtcTimeStamp = new DateTime((long)source.utcTimeTicks, DateTimeKind.Utc);

            TreeNode root = Repository.Copy(mRepository.Trees[head], -1);
            Detach(changedRoot, root);
            for (int i = 0; i < mMovedDirs.Count; i++)
                Detach(mMovedDirs[i], mMoved[mMovedDirs[i].RevInfo.ItemId]);

            TreeNode result = Apply(changedRoot, root);
            mChangeset.RootRevId = root.RevInfo.Id;

            if (!IsShelve)
                mNewRevisions.ForEach(revision => mRepository.Revisions.Add(revision.Id, revision));
            mRepository.Changesets.Add(mChangeset.ChangesetId, mChangeset);
            mMergeLinks = IsShelve || source.pendingMergeLinks == null ? new List<MergeLink>() :
                source.pendingMergeLinks.Data.Where(link => link.MergeType == MergeType.Merge)
                    .Select(link => new MergeLink
                    {
                        SrcCsetId = link.SourceChangesetId, DstCsetId = mChangeset.ChangesetId
                    })
                    .ToList();
            mRepository.MergeLinks.AddRange(mMergeLinks);
            mRepository.Trees.Add(mChangeset.ChangesetId, root);
            mBranch.Changeset = mChangeset.ChangesetId;
            mStore.OnRollback(Undo(head));

            return new CheckInResult
            {
                Tree = new Codice.CM.Common.Serialization.SerializedTreeNode(mRepository.Info.Id, result),
                CreatedChangesetId = mChangeset.ChangesetId,
                CreatedChangesets = IsShelve ?
                    string.Format("sh:{0}@rep:{1}", -mChangeset.ChangesetId, mRepository.Info.Name) :
                    string.Format("cs:{0}@rep:{1}", mChangeset.ChangesetId, mRepository.Info.Name)
            };
        }

        // A check-in from a workspace that has not loaded the branch head must merge first.
        internal static void CheckHead(BranchInfo branch, long loadedChangeset)
        {
            if (loadedChangeset >= 0 && loadedChangeset != branch.Changeset)
                throw new CmMergeNeededException("cs:" + branch.Changeset, "cs:" + loadedChangeset);
        }

        // First takes the deleted items and the sources of moves out of the tree (also those inside a deleted folder),
        // so that a move's destination can be anywhere; what changed inside a moved folder is taken out once the
        // whole tree is walked.
        void Detach(ChangedNode changed, TreeNode node)
        {
            if (!changed.HasChildren)
                return;

            if (changed.MovedDst && node == null)
            {
                mMovedDirs.Add(changed);
                return;
            }

            if (node == null)
                return;

            foreach (ChangedNode child in changed.Children)
            {
                TreeNode existing = FindItem(node, child);
                if (child.Deleted || child.MovedSrc)
                {
                    if (existing == null)
                        throw new CmException("ITEM_NOT_FOUND", child.Name);

                    node.RemoveChild(existing);
                    if (child.MovedSrc)
                        mMoved[child.RevInfo.ItemId] = existing;
                }

                Detach(child, existing);
            }
        }

        // Brings the node in line with the changed node and answers the changed node's shape with the new revisions.
        TreeNode Apply(ChangedNode changed, TreeNode node)
        {
            if (changed.CheckedOut || !changed.Normal)
                node.RevInfo = NewRevision(changed, node.RevInfo);
            if (changed.ItemFSProtection != -1)
                node.ItemFSProtection = changed.ItemFSProtection;

            TreeNode result = Repository.Copy(node, 0);
            if (!changed.HasChildren)
                return result;

            foreach (ChangedNode child in changed.Children)
            {
                if (child.Deleted || child.MovedSrc)
                    continue;

                TreeNode target = FindItem(node, child);
                if (child.Added || child.Copied && target == null)
                {
                    if (node.GetChildByName(child.Name) != null)
                        throw new CmException("ITEM_EXISTS", child.Name);

                    target = new TreeNode(child.Name, null);
                    if (child.Xlinked)
                        target = new XlinkTreeNode(target, child.Xlink);
                    node.AddChildWithoutChecks(target);
                }
                else if (child.MovedDst)
                {
                    node.AddChildWithoutChecks(target = mMoved[child.RevInfo.ItemId]);
                    target.Name = child.Name;
                }
                else if (target == null)
                {
                    throw new CmException("ITEM_NOT_FOUND", child.Name);
                }

                result.AddChildWithoutChecks(Apply(child, target));
            }

            return result;
        }

        RevisionInfo NewRevision(ChangedNode changed, RevisionInfo previous)
        {
            CheckinItemData data = changed.CheckinData;
            bool isFile = data != null && data.Type != EnumRevisionType.enDirectory;
            RevisionInfo copied = changed.Copied ? changed.RevInfo : null;
            if (isFile && data.NewId <= 0 && previous != null && copied == null)
                return previous;    // checked out, not changed

            RevisionInfo result = mRepository.New(new RevisionInfo
            {
                ItemId = previous != null ? previous.ItemId : copied != null ? copied.ItemId : mRepository.NewId(),
                ParentId = previous == null ? Constants.NullId : previous.Id,
                BranchId = mBranch.Id, Changeset = mChangeset.ChangesetId,
                Type = data != null ? data.Type : changed.RevInfo.Type
            });

            if (isFile && data.NewId > 0)
            {
                result.Id = data.NewId;
                result.Size = data.Size;
                result.Hash = data.Hash;
                if (!mRepository.Data.ContainsKey(result.Id))
                    throw new CmException("CI_MISSING_REVISION_DATA", changed.Name);
            }
            else if (isFile && copied != null)
            {
                result.Size = copied.Size;
                result.Hash = copied.Hash;
                mRepository.Data[result.Id] = mRepository.Data[copied.Id];
            }
            else if (isFile)
            {
                mRepository.Data[result.Id] = new List<BaseObjectDataInfo>
                {
                    new ObjectDataInfo { Data = new byte[0], bLastSegment = true }
                };
            }

            mNewRevisions.Add(result);
            return result;
        }

        // The item of the changed node among the node's children; items the client adds have ids of its own.
        static TreeNode FindItem(TreeNode node, ChangedNode changed)
        {
            if (changed.Added || changed.RevInfo == null)
                return null;

            foreach (TreeNode child in node.Children ?? new TreeNode[0])
            {
                if (child.RevInfo.ItemId == changed.RevInfo.ItemId)
                    return child;
            }

            return null;
        }

        bool IsShelve { get { return mBranch.Id < 0; } }

        Action Undo(long previousHead)
        {
            long changeset = mChangeset.ChangesetId;
            return () =>
            {
                mRepository.Changesets.Remove(changeset);
                mRepository.Trees.Remove(changeset);
                mNewRevisions.ForEach(revision => mRepository.Revisions.Remove(revision.Id));
                mMergeLinks.ForEach(link => mRepository.MergeLinks.Remove(link));
                mBranch.Changeset = previousHead;
            };
        }

        readonly Store mStore;
        readonly Repository mRepository;
        readonly BranchInfo mBranch;
        readonly Dictionary<long, TreeNode> mMoved = new Dictionary<long, TreeNode>();
        readonly List<ChangedNode> mMovedDirs = new List<ChangedNode>();
        readonly List<RevisionInfo> mNewRevisions = new List<RevisionInfo>();
        ChangesetInfo mChangeset;
        List<MergeLink> mMergeLinks;
    }
}
