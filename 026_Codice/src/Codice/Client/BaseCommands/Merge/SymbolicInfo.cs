/*
 * Builds the labels and descriptive text shown for the base, source and destination contributors
 * of a file conflict. Each contributor's revision is turned into a SymbolicContributorInfo holding
 * a workspace-relative path, changeset, owner, date, branch and comment, and from these come the
 * three symbolic names and the ExtraInfo text. Recursive merges produce intermediate revisions
 * with ids below -1; ProcessVirtualChangeset must register each such revision before any lookup of
 * it, because the virtual changeset number is read from a dictionary indexer that throws
 * KeyNotFoundException for an unregistered id. Changeset details are cached per instance.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;
using GluonCommon = Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.Merge
{
    /// <summary>
    /// Holds per-instance state: a counter and map assigning virtual changeset numbers, and a cache
    /// of resolved changesets, so one instance should be kept for all conflicts of a merge.
    /// </summary>
    internal class SymbolicInfoHelper
    {
        public SymbolicInfoHelper(
            RepositorySpec repSpec,
            IItemHandler itemHandler,
            WorkspaceInfo wkInfo)
        {
            mRepSpec = repSpec;
            mItemHandler = itemHandler;
            mWorkspaceInfo = wkInfo;
        }

        /// <summary>
        /// Resolves the contributor changesets for this conflict from the mapping, builds info for
        /// base (from the conflict's Base revision), source and destination, then names each one.
        /// ExtraInfo adds a recursive-merge block ahead of the usual three blocks when the conflict
        /// is intermediate.
        /// </summary>
        public SymbolicInfo ObtainSymbolicInfo(
            GluonCommon.FileConflict fileConflict,
            string filePath,
            ContributorsMapping contributorsMapping)
        {
            SymbolicInfo result = new SymbolicInfo();

            Contributors contributors =
                contributorsMapping.GetContributors(fileConflict);

            SymbolicContributorInfo baseSymbolicInfo =
                GetSymbolicInfo(mRepSpec,
                                filePath,
                                contributors.BaseCsetId,
                                fileConflict.Base);

            SymbolicContributorInfo srcSymbolicInfo =
                GetSymbolicInfo(mRepSpec,
                                filePath,
                                contributors.SrcCsetId,
                                fileConflict.Src.RevInfo);

            SymbolicContributorInfo dstSymbolicInfo =
                GetSymbolicInfo(mRepSpec,
                                filePath,
                                contributors.DstCsetId,
                                fileConflict.Dst.RevInfo);

            result.BaseSymbolicName = GetSymbolicName(baseSymbolicInfo);
            result.SourceSymbolicName = GetSymbolicName(srcSymbolicInfo);
            result.DestinationSymbolicName = GetSymbolicName(dstSymbolicInfo);

            result.ExtraInfo = GetExtraInfo(
                fileConflict, baseSymbolicInfo, srcSymbolicInfo, dstSymbolicInfo);

            return result;
        }

        /// <summary>
        /// Same as ObtainSymbolicInfo, but the contributor changesets come from
        /// GetNormalContributors and the revisions are passed in directly, so no recursive-merge
        /// block is added.
        /// </summary>
        public SymbolicInfo ObtainSymbolicInfoForNonRecursiveMerge(
            RevisionInfo baseRevInfo,
            RevisionInfo srcRevInfo,
            RevisionInfo dstRevInfo,
            string filePath,
            ContributorsMapping contributorsMapping)
        {
            SymbolicInfo result = new SymbolicInfo();

            Contributors contributors =
                contributorsMapping.GetNormalContributors();

            SymbolicContributorInfo baseSymbolicInfo =
                GetSymbolicInfo(mRepSpec,
                                filePath,
                                contributors.BaseCsetId,
                                baseRevInfo);

            SymbolicContributorInfo srcSymbolicInfo =
                GetSymbolicInfo(mRepSpec,
                                filePath,
                                contributors.SrcCsetId,
                                srcRevInfo);

            SymbolicContributorInfo dstSymbolicInfo =
                GetSymbolicInfo(mRepSpec,
                                filePath,
                                contributors.DstCsetId,
                                dstRevInfo);

            result.BaseSymbolicName = GetSymbolicName(baseSymbolicInfo);
            result.SourceSymbolicName = GetSymbolicName(srcSymbolicInfo);
            result.DestinationSymbolicName = GetSymbolicName(dstSymbolicInfo);

            result.ExtraInfo = GetExtraInfoForNonRecursiveMerge(
                 baseSymbolicInfo, srcSymbolicInfo, dstSymbolicInfo);

            return result;
        }

        /// <summary>
        /// Numbers intermediate result revisions in the order they are seen: the first gets 0, the
        /// next 1, and so on. Registering the same result revision id twice makes Dictionary.Add
        /// throw ArgumentException. Non-recursive conflicts are ignored.
        /// </summary>
        internal void ProcessVirtualChangeset(
            GluonCommon.FileConflict conflict)
        {
            if (!IsRecursiveMerge(conflict))
                return;

            IntermediateFileConflict recursiveMergeConflict =
                (conflict as IntermediateFileConflict);

            mVirtualChangesets.Add(
                recursiveMergeConflict.ResultRevision.Id, mVirtualChangesetId);
            mVirtualChangesetId++;
        }

        public static bool IsRecursiveMerge(GluonCommon.FileConflict conflict)
        {
            return conflict is IntermediateFileConflict;
        }

        /// <summary>
        /// The recursive-merge block comes first and the source, base and destination blocks
        /// follow; for a plain conflict only those three blocks are returned.
        /// </summary>
        string GetExtraInfo(
            GluonCommon.FileConflict conflict,
            SymbolicContributorInfo baseSymbolicInfo,
            SymbolicContributorInfo srcSymbolicInfo,
            SymbolicContributorInfo dstSymbolicInfo)
        {
            string result = string.Empty;

            if (IsRecursiveMerge(conflict))
            {
                IntermediateFileConflict recursiveMergeConflict =
                    (conflict as IntermediateFileConflict);

                result += ExtraInfoBuilder.BuildRecursiveMergeInfo(
                    srcSymbolicInfo,
                    dstSymbolicInfo,
                    GetVirtualChangeset(recursiveMergeConflict.ResultRevision));
            }

            result += GetExtraInfoForNonRecursiveMerge(
                baseSymbolicInfo, srcSymbolicInfo, dstSymbolicInfo);

            return result;
        }

        /// <summary>
        /// Blocks are joined in the order source, base, destination, each under its localized
        /// title.
        /// </summary>
        string GetExtraInfoForNonRecursiveMerge(
            SymbolicContributorInfo baseSymbolicInfo,
            SymbolicContributorInfo srcSymbolicInfo,
            SymbolicContributorInfo dstSymbolicInfo)
        {
            string srcHeader =
                BuildHeader(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeExtraInfoSource),
                    srcSymbolicInfo);

            string baseHeader =
                BuildHeader(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeExtraInfoBase),
                    baseSymbolicInfo);
            string dstHeader =
                BuildHeader(
                    BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.MergeExtraInfoDestination),
                    dstSymbolicInfo);

            return ExtraInfoBuilder.BuildExtraInfo(
                    srcHeader, srcSymbolicInfo)
                + ExtraInfoBuilder.BuildExtraInfo(
                    baseHeader, baseSymbolicInfo)
                + ExtraInfoBuilder.BuildExtraInfo(
                    dstHeader, dstSymbolicInfo);
        }

        /// <summary>
        /// A changeset of -1 gives the bare title; otherwise the title is followed by the changeset
        /// spec in parentheses.
        /// </summary>
        string BuildHeader(
            string title, SymbolicContributorInfo contributorInfo)
        {
            if (contributorInfo.Changeset == -1)
                return title;

            return string.Format(
                "{0} ({1})", title, contributorInfo.GetChangesetSpec());
        }

        /// <summary>
        /// Virtual contributors get the virtual changeset number, the current user, the current
        /// time and a fixed localized comment, and return before any branch or changeset lookup.
        /// Real ones take owner and timestamp from the revision, the branch name only when BranchId
        /// is not -1, and the comment of the revision's changeset when the repository and changeset
        /// can both be resolved; otherwise the comment stays unset. Changeset holds the mapping's
        /// contributor changeset, while RevisionChangeset holds the revision's own.
        /// </summary>
        SymbolicContributorInfo GetSymbolicInfo(
            RepositorySpec repSpec,
            string path,
            long changesetId,
            RevisionInfo revInfo)
        {
            bool bIsVirtualContributor = IsVirtualContributor(revInfo);

            long symbolicChangeset =
                bIsVirtualContributor ?
                    GetVirtualChangeset(revInfo) : revInfo.Changeset;

            string symbolicOwner = bIsVirtualContributor ?
                UserInfo.Get().GetCurrentUserName() :
                UserInfo.Get().GetNameFromSeidOnDefaultServer(revInfo.Owner);

            DateTime symbolicDate = bIsVirtualContributor ?
                DateTime.Now : revInfo.LocalTimeStamp;

            SymbolicContributorInfo result = new SymbolicContributorInfo();
            result.Path = GetRelativePath(path);
            result.IsVirtualRevisionChangeset = bIsVirtualContributor;
            result.Changeset = changesetId;
            result.RevisionChangeset = symbolicChangeset;
            result.Owner = symbolicOwner;
            result.TimeStamp = symbolicDate;

            if (bIsVirtualContributor)
            {
                result.Comment = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.MergeVirtualChangesetComment);
                return result;
            }

            if (revInfo.BranchId != -1)
                result.Branch = GetBrName(repSpec, revInfo.BranchId);

            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            if (repInfo == null)
                return result;

            ChangesetInfo changesetInfo =
                GetChangesetInfo(repInfo.Id, result.RevisionChangeset);
            if (changesetInfo == null)
                return result;

            result.Comment = changesetInfo.Comment;
            return result;
        }

        /// <summary>
        /// Throws KeyNotFoundException if the revision was not registered through
        /// ProcessVirtualChangeset.
        /// </summary>
        int GetVirtualChangeset(RevisionInfo revInfo)
        {
            return mVirtualChangesets[revInfo.Id];
        }

        string GetSymbolicName(
            SymbolicContributorInfo symbolicInfo)
        {
            string branch = string.Empty;

            if (!string.IsNullOrEmpty(symbolicInfo.Branch))
            {
                branch = "@" + symbolicInfo.Branch;
            }

            return string.Format(
                "{0}@{1}{2}",
                symbolicInfo.Path,
                symbolicInfo.GetRevisionChangesetSpec(),
                branch);
        }

        /// <summary>
        /// Only ids below -1 count as virtual, so a revision id of -1 is still handled as a real
        /// revision.
        /// </summary>
        bool IsVirtualContributor(RevisionInfo revInfo)
        {
            return revInfo.Id < -1;
        }

        /// <summary>
        /// Paths outside the workspace, or any path when no workspace is set, are returned
        /// unchanged.
        /// </summary>
        string GetRelativePath(string path)
        {
            if (mWorkspaceInfo == null)
                return path;

            if (PathHelper.IsParentOf(mWorkspaceInfo.ClientPath, path))
                return WorkspacePath.GetWorkspaceRelativePath(
                    mWorkspaceInfo.ClientPath, path);

            return path;
        }

        /// <summary>
        /// Returns an empty string when the branch cannot be resolved, which GetSymbolicName then
        /// leaves out.
        /// </summary>
        string GetBrName(RepositorySpec repSpec, long brId)
        {
            BranchInfo brInfo =
                mBranchResolver.GetBranchInfoWithPermissionProtection(
                    repSpec, brId);
            if (brInfo == null)
                return string.Empty;

            return brInfo.Name;
        }

        /// <summary>
        /// Caches every lookup result, null included, so an unresolved changeset is asked of the
        /// item handler only once per instance.
        /// </summary>
        ChangesetInfo GetChangesetInfo(RepId repId, long changesetId)
        {
            if (mResolvedChangesets.ContainsKey(changesetId))
                return mResolvedChangesets[changesetId];

            ChangesetInfo csetInfo = mItemHandler.GetChangesetInfo(repId, changesetId);

            mResolvedChangesets[changesetId] = csetInfo;
            return csetInfo;
        }

        IItemHandler mItemHandler;
        RepositorySpec mRepSpec;
        WorkspaceInfo mWorkspaceInfo;

        int mVirtualChangesetId = 0;

        Dictionary<long, int> mVirtualChangesets =
            new Dictionary<long, int>();

        Dictionary<long, ChangesetInfo> mResolvedChangesets =
            new Dictionary<long, ChangesetInfo>();

        static BranchResolver mBranchResolver = new BranchResolver();
    }

    /// <summary>
    /// Result of the two Obtain methods: the three contributor names and the combined ExtraInfo
    /// text.
    /// </summary>
    internal class SymbolicInfo
    {
        public string SourceSymbolicName;
        public string BaseSymbolicName;
        public string DestinationSymbolicName;
        public string ExtraInfo;
    }
}
