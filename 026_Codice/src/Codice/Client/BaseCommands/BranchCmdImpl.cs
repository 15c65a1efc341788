/*
 * Runs branch operations against the branch handler of the repository's server, fetched from
 * CmConnection on each call. Create fills a BranchInfo and sends it to the server. Rename and
 * delete first turn a user-given branch spec into a BranchInfo through ResolveBranch, which throws
 * CmException when the spec names no branch. History wraps the server's merge links in a
 * BranchHistory.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Branch operations on the repository server: create a branch from a changeset, rename,
    /// delete, and read a branch's merge history.
    /// </summary>
    internal class BranchCmdImpl
    {
        internal BranchCmdImpl(ICmdNotifier notifier)
        {
            mNotifier = notifier;
        }

        /// <summary>
        /// The branch name may be a full name ("/main/task"); the branch is created under its
        /// parent, taken from the changeset; changeset -1 takes the parent named by the branch name
        /// and leaves its head to the server.
        /// </summary>
        internal BranchInfo CreateBranch(
            RepositoryInfo repInfo, string branchName, long changeset, string comment)
        {
            // With -1, the parent is looked up by the part of the name before its last '/', so
            // "/main/task" gives parent "/main". The name must contain a '/', or Substring gets a
            // negative length and throws. The -1 itself is passed on unchanged to the
            // five-argument overload.
            if (changeset == -1)
                return CreateBranch(repInfo, branchName, GetBranchHandler(repInfo).GetBranchInfoByName(
                    repInfo.Id, branchName.Substring(0, branchName.LastIndexOf('/'))).Id, changeset, comment);

            // Otherwise the parent is the branch the changeset lives on, so a branch made from a
            // changeset of /main gets /main as parent.
            ChangesetInfo csInfo = CmConnection.Get().GetItemHandler(repInfo.Server)
                .GetChangesetInfo(repInfo.Id, changeset);

            return CreateBranch(repInfo, branchName, csInfo.BranchId, changeset, comment);
        }

        internal BranchInfo CreateBranch(
            RepositoryInfo repInfo,
            string branchName,
            long parentBranch,
            long changeset,
            string comment)
        {
            BranchInfo info = new BranchInfo(branchName);
            info.ParentBranch = parentBranch;
            info.Changeset = changeset;
            info.Comment = comment;
            info.RepId = repInfo.Id;

            return GetBranchHandler(repInfo).CreateBranch(info);
        }

        internal BranchInfo RenameBranch(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo, string branchSpec, string newName)
        {
            BranchInfo branch = ResolveBranch(repInfo, branchSpec);

            GetBranchHandler(repInfo).RenameBranch(repInfo.Id, branch.Id, newName);

            // The branch is read back after the rename so the caller gets the server's updated
            // branch, not the one resolved before the rename.
            return GetBranchHandler(repInfo).GetBranchInfo(repInfo.Id, branch.Id);
        }

        internal void DeleteBranch(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo, string branchSpec)
        {
            BranchInfo branch = ResolveBranch(repInfo, branchSpec);

            GetBranchHandler(repInfo).DeleteBranch(repInfo.Id, branch.Id);
        }

        internal BranchHistory GetBranchHistory(RepositoryInfo repInfo, BranchInfo branchInfo)
        {
            MergeLink[] links = GetBranchHandler(repInfo).GetBranchHistory(
                repInfo.Id, branchInfo.Id);

            // A null answer from the server becomes an empty list, so callers can iterate without
            // a null check.
            return new BranchHistory(
                branchInfo,
                links == null ? new List<MergeLink>() : new List<MergeLink>(links));
        }

        static BranchInfo ResolveBranch(RepositoryInfo repInfo, string branchSpec)
        {
            BranchSpec spec = new SpecGenerator(repInfo).GenBranchSpec(false, branchSpec);

            // A spec that can't be generated and a spec that resolves to something other than a
            // branch both end in the exception below.
            BranchInfo result = spec == null ? null :
                new SpecResolver(repInfo).GetObjectInfoFromSpec(spec) as BranchInfo;

            if (result == null)
                throw new CmException("BR_NOT_FOUND", branchSpec);

            return result;
        }

        static IBranchHandler GetBranchHandler(RepositoryInfo repInfo)
        {
            return CmConnection.Get().GetBranchHandler(repInfo.Server);
        }

        readonly ICmdNotifier mNotifier;
    }
}
