// Stand-in for the version-control server's branch handler: finds, creates, renames and deletes the branches of the
// store's repositories; the other calls are not served.
// It also answers a branch's history: the merges into it and out of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class BranchHandler : IBranchHandler
    {
        internal BranchHandler(Store store)
        {
            mStore = store;
        }

        // A branch starts at the given changeset, or at its parent's head when it is given none (a top-level branch
        // at changeset 0).
        public BranchInfo CreateBranch(BranchInfo info)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(info.RepId);
                // A name given without its path (as an import gives it) goes under its parent, or the root.
                if (!info.Name.StartsWith("/"))
                    info.Name = (info.ParentBranch == -1 ? "" : repository.GetBranch(info.ParentBranch).Name) +
                        "/" + info.Name;
                if (repository.Branches.Exists(br => br.Name == info.Name))
                    throw new CmException("BRANCH_ALREADY_EXISTS", info.Name);

                long changeset = info.Changeset >= 0 ?
                    repository.GetChangeset(info.Changeset).ChangesetId :
                    info.ParentBranch == -1 ? 0 : repository.GetBranch(info.ParentBranch).Changeset;

                BranchInfo result = repository.New(new BranchInfo(info.Name)
                {
                    ParentBranch = info.ParentBranch, Changeset = changeset, Comment = info.Comment
                });
                repository.Branches.Add(result);
                mStore.OnRollback(() => repository.Branches.Remove(result));
                return result;
            }
        }

        public BranchInfo GetMainBranch(RepId repId)
        {
            lock (mStore)
                return mStore.Get(repId).Branches[0];
        }

        public BranchInfo GetBranchInfo(RepId repId, long branchId)
        {
            lock (mStore)
                return mStore.Get(repId).Branches.Find(br => br.Id == branchId);
        }

        public BranchInfo GetBranchInfoByName(RepId repId, string brName)
        {
            lock (mStore)
                return mStore.Get(repId).Branches.Find(br => br.Name == brName);
        }

        // An imported branch keeps the date it had where it comes from.
        public BranchInfo CreateBranch(BranchInfo info, ulong utcTimeTicks)
        {
            BranchInfo result = CreateBranch(info);
            result.UtcTimeStamp = new DateTime((long)utcTimeTicks, DateTimeKind.Utc);
            return result;
        }
        public bool CheckBranchExists(BranchInfo info) { throw new NotSupportedException(); }
        // Only a branch with no changeset and no child branch may go.
        public void DeleteBranch(RepId repId, long branchId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                BranchInfo branch = repository.GetBranch(branchId);
                if (repository.Changesets.Values.Any(cset => cset.BranchId == branchId))
                    throw new CmException("CANT_REMOVE_BRANCH_WITH_CHANGESETS", branch.Name);
                if (repository.Branches.Exists(br => br.ParentBranch == branchId))
                    throw new CmException("CANT_REMOVE_BRANCH_WITH_CHILD_BRANCHES", branch.Name);

                mStore.Replace(repository.Branches, branch, null);
            }
        }

        // The new name replaces the last part of the branch's path, in its child branches' names too.
        public void RenameBranch(RepId repId, long branchId, string newName)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                BranchInfo branch = repository.GetBranch(branchId);
                string oldName = branch.Name;
                newName = oldName.Substring(0, oldName.LastIndexOf('/') + 1) + newName;
                if (repository.Branches.Exists(br => br.Name == newName))
                    throw new CmException("BRANCH_ALREADY_EXISTS", newName);

                foreach (BranchInfo br in repository.Branches.Where(br => br == branch || br.Name.StartsWith(oldName + "/")))
                    br.Name = newName + br.Name.Substring(oldName.Length);
            }
        }

        public BranchInfo GetBranchInfo(RepId repId, Guid brGuid) { throw new NotSupportedException(); }
        public List<BranchInfo> GetBranchInfos(RepId repId, List<long> branchIds) { throw new NotSupportedException(); }
        public BranchInfo[] GetBranchList(RepId repId) { throw new NotSupportedException(); }
        // The merges into the branch and out of it, in the order they were checked in.
        public MergeLink[] GetBranchHistory(RepId repId, long branchId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                long branch = repository.GetBranch(branchId).Id;
                return repository.MergeLinks.FindAll(link =>
                    repository.GetChangeset(link.SrcCsetId).BranchId == branch ||
                    repository.GetChangeset(link.DstCsetId).BranchId == branch).ToArray();
            }
        }

        public void UpdateBranchHead(RepId repId, long branchId, long changesetId) { throw new NotSupportedException(); }
        public bool IsBranchEmpty(RepId repId, long branchId) { throw new NotSupportedException(); }

        readonly Store mStore;
    }
}
