/*
 * Resolves command-line object specs into a pair of changesets and computes the differences
 * between them. A single spec is tried first as a branch and diffed from a base changeset to the
 * branch head. That base is the common ancestor with the parent branch when integration is
 * requested, and otherwise the changeset the branch started from. Failing that, the spec is tried
 * as a changeset, label or shelve and diffed against its parent changeset. Two specs are each
 * resolved the non-branch way and must share a repository. Parsed flags choose applying mode,
 * cleaning of merge differences and change-type filters.
 */
using Codice.CM.Client.Differences;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    class TreeDiffer
    {
        /// <summary>
        /// The spec generator and resolver are built once from the default repository and reused
        /// for every spec this instance handles.
        /// </summary>
        internal TreeDiffer(
            RepositoryInfo defaultRepInfo,
            WorkspaceInfo wkInfo,
            Flags flags,
            ICmdNotifier notifier)
        {
            mWkInfo = wkInfo;
            mFlags = flags;
            mNotifier = notifier;

            mSpg = new SpecGenerator(defaultRepInfo);
            mSpr = new SpecResolver(defaultRepInfo);
        }

        internal Result DiffOneSpec(string spec)
        {
            // A branch spec takes priority; the text is tried as a changeset, label or shelve only
            // when it does not parse as a branch.
            BranchDiffInfo brDiffInfo = BuildBranchDiff(
                mSpg, mSpr, spec, mFlags.ShowPendingChangesToIntegrate);

            if (brDiffInfo != null)
            {
                return Diff(
                    brDiffInfo.BaseChangesetId, brDiffInfo.Branch.Changeset,
                    brDiffInfo.Branch, brDiffInfo.RepInfo);
            }

            RepositoryInfo repInfo;
            // A null changeset means the spec matched none of the three kinds, so the caller gets
            // null rather than an exception.
            ChangesetInfo csetInfo = GetChangesetSpec(spec, out repInfo);

            if (csetInfo == null)
                return null;

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            // A changeset, label or shelve is diffed against its direct parent changeset, and a
            // missing parent is an error.
            ChangesetInfo parentCset = itemHandler.GetChangesetInfo(repInfo.Id, csetInfo.ParentId);
            if (parentCset == null)
                throw new CmClientException("CANT_DIFF_CSET_NO_PARENT", spec);

            return Diff(parentCset.ChangesetId, csetInfo.ChangesetId, null, repInfo);
        }

        internal Result DiffTwoSpecs(
            string spec1,
            string spec2)
        {
            if (string.IsNullOrEmpty(spec2))
                mSpg.ExceptIncorrectSpec(spec2);

            RepositoryInfo repInfo1;
            ChangesetInfo csetInfo1 = GetChangesetSpec(spec1, out repInfo1);

            if (csetInfo1 == null)
                return null;

            RepositoryInfo repInfo2;
            ChangesetInfo csetInfo2 = GetChangesetSpec(spec2, out repInfo2);

            if (csetInfo2 == null)
                return null;

            // Both changesets must come from equal repositories (two nulls count as equal),
            // because the diff runs against repInfo1 only.
            if (!AreEqualRepositoryInfos(repInfo1, repInfo2))
                throw new CmClientException("MUST_BE_ON_SAME_REP", spec1, spec2);

            return Diff(
                csetInfo1.ChangesetId, csetInfo2.ChangesetId, null, repInfo1);
        }

        static BranchDiffInfo BuildBranchDiff(
            SpecGenerator specGenerator,
            SpecResolver specResolver,
            string specString,
            bool bShowPendingChangesToIntegrate)
        {
            BranchSpec branchSpec = specGenerator.GenBranchSpec(true, specString);

            if (branchSpec == null)
                return null;

            RepositoryInfo repInfo = specResolver.GetRepInfo(branchSpec.repSpec);

            BranchInfo brInfo = (BranchInfo)specResolver.GetObjectInfoFromSpec(branchSpec);

            if (brInfo == null)
                throw new CmException("BR_NOT_FOUND", branchSpec.brName);

            long ancestorCsetId;
            // With --integration the base is the common ancestor with the parent branch, so only
            // changes still pending integration show. If no ancestor is found, it falls back to
            // the branch's starting changeset.
            if (bShowPendingChangesToIntegrate &&
                GetParentBranchCommonAncestor.TryGet(repInfo, brInfo, out ancestorCsetId))
            {
                return new BranchDiffInfo(brInfo, ancestorCsetId, repInfo);
            }

            ChangesetInfo parentCset = CmConnection.Get().GetItemHandler(repInfo.Server).
                                              GetParentChangesetForBranch(repInfo.Id, brInfo.Id);

            if (parentCset == null)
                throw new CmClientException("CANT_DIFF_BRANCH_NO_PARENT", specString);

            return new BranchDiffInfo(brInfo, parentCset.ChangesetId, repInfo);
        }

        Result Diff(
            long srcCsetId,
            long dstCsetId,
            BranchInfo brInfo,
            RepositoryInfo defaultRepInfo)
        {
            DiffChangesetCmdImpl diffChangesetCmd = new DiffChangesetCmdImpl(mNotifier);

            // The --forapplying flag switches the diff to ReturnForApplying mode; otherwise no
            // modifiers are used.
            System.Collections.Generic.List<ClientDiff> diffs = diffChangesetCmd.Diff(
                defaultRepInfo, srcCsetId, dstCsetId,
                mFlags.ForApplying ? DiffModifiers.ReturnForApplying : DiffModifiers.None);

            // Cleaning merge differences needs a branch, so it applies only to branch diffs.
            // Changeset, label and shelve diffs pass null and keep every difference.
            if (brInfo != null && mFlags.HasToCleanDifferences)
            {
                diffs = diffChangesetCmd.GetBranchWithoutMergeDifferences(
                    defaultRepInfo, brInfo, diffs, new ProgressStatus());
            }

            return new Result(srcCsetId, dstCsetId, diffs, defaultRepInfo);
        }

        ChangesetInfo GetChangesetSpec(
            string objSpec,
            out RepositoryInfo repInfo)
        {
            // Attempts run in the order changeset, then label, then shelve, and the first kind
            // that recognises the text wins. A recognised spec that does not resolve throws
            // instead of falling through to the next kind.
            ChangesetInfo csetInfo = GetChangesetInfoFromChangesetSpec(objSpec, out repInfo);

            if (csetInfo != null)
                return csetInfo;

            csetInfo = GetChangesetInfoFromMarkerSpec(objSpec, out repInfo);

            if (csetInfo != null)
                return csetInfo;

            return GetChangesetInfoFromShelveSpec(objSpec, mSpg, mSpr, out repInfo);
        }

        ChangesetInfo GetChangesetInfoFromMarkerSpec(
            string objectSpec, out RepositoryInfo repInfo)
        {
            repInfo = null;

            MarkerSpec markerSpec = mSpg.GenMarkerSpec(true, objectSpec);

            if (markerSpec == null)
                // Not a marker spec...
                return null;

            MarkerInfo marker = mSpr.GetObjectInfoFromSpec(markerSpec) as MarkerInfo;

            if (marker == null)
                throw new CmException("LABEL_DOESNTEXIST", objectSpec);

            // The label is rewritten as a changeset spec in the same repository, so a label on
            // changeset 57 becomes "cs:57@" plus the label's repository spec. It then resolves
            // through the changeset path, which also fills repInfo.
            string changesetSpec = string.Format("cs:{0}@{1}",
                marker.Changeset, markerSpec.repSpec);

            return GetChangesetInfoFromChangesetSpec(changesetSpec, out repInfo);
        }

        ChangesetInfo GetChangesetInfoFromChangesetSpec(
            string objectSpec, out RepositoryInfo repInfo)
        {
            repInfo = null;

            ChangesetSpec changesetSpec = mSpg.GenChangesetSpec(false, objectSpec);

            // A spec without a repository part returns null, so the caller moves on to the next
            // kind.
            if (changesetSpec == null || changesetSpec.repSpec == null)
                return null;

            repInfo = mSpr.GetRepInfo(changesetSpec.repSpec);

            ChangesetInfo changeset = mSpr.GetObjectInfoFromSpec(changesetSpec) as ChangesetInfo;

            if (changeset == null)
                throw new CmException("CS_NOT_FOUND", objectSpec);

            return changeset;
        }

        static ChangesetInfo GetChangesetInfoFromShelveSpec(
            string objectSpec,
            SpecGenerator specGenerator,
            SpecResolver specResolver,
            out RepositoryInfo repInfo)
        {
            repInfo = null;

            ShelveSpec shelveSpec = specGenerator.GenShelveSpec(false, objectSpec);

            if (shelveSpec == null || shelveSpec.repSpec == null)
                return null;

            repInfo = specResolver.GetRepInfo(shelveSpec.repSpec);

            ChangesetInfo shelveCsetInfo = specResolver.ResolveShelveSpec(shelveSpec);

            if (shelveCsetInfo == null)
                throw new CmException("SHELVE_DOESNTEXIST", objectSpec);

            return shelveCsetInfo;
        }

        static bool AreEqualRepositoryInfos(RepositoryInfo x, RepositoryInfo y)
        {
            // Two nulls count as equal; otherwise RepositoryInfo.Equals decides.
            if (x == null)
                return y == null;

            if (y == null)
                return false;

            return x.Equals(y);
        }

        SpecGenerator mSpg;
        SpecResolver mSpr;
        ICmdNotifier mNotifier;
        WorkspaceInfo mWkInfo;
        Flags mFlags;

        internal class Flags
        {
            internal readonly bool ForApplying = false;
            internal readonly bool HasToPrintRepositoryPaths;
            internal readonly bool HideDifferenceChar;
            internal readonly bool IsFormatSpecified;
            internal readonly bool HasToCleanDifferences;
            internal readonly bool ShowPendingChangesToIntegrate;
            internal readonly bool HasToPrintAbsolutePaths;
            internal readonly string DownloadDir;
            internal readonly string DateFormat;
            internal readonly string Format;
            internal readonly DiffSelectedUserChanges SelectedChanges = new DiffSelectedUserChanges();

            /// <summary>
            /// Leaves every switch off, and the strings null.
            /// </summary>
            internal Flags()
            {
            }

            internal Flags(CommandLineArguments cla)
            {
                DownloadDir = cla["--download"];

                DateFormat = cla["--dateformat"];
                // Without --dateformat, the output date format from the client configuration is
                // used.
                if (string.IsNullOrEmpty(DateFormat))
                    DateFormat = ClientConfig.Get().GetClientConfigData().OutputDateFormat;

                HasToPrintRepositoryPaths = (cla["--repositorypaths"] != null);
                HasToCleanDifferences = (cla["--clean"] != null);
                // --integration is tested with ContainsOption, unlike the other switches, which
                // test for a non-null value.
                ShowPendingChangesToIntegrate = cla.ContainsOption("--integration");
                // Any of three aliases turns on absolute paths.
                HasToPrintAbsolutePaths = (cla["--fullpaths"] != null) || (cla["--fullpath"] != null) || (cla["--fp"] != null);

                IsFormatSpecified = cla["--format"] != null;
                if (IsFormatSpecified)
                    Format = cla["--format"];

                ForApplying = (cla["--forapplying"] != null);

                SelectedChanges.bChanged = (cla["--changed"] != null);
                SelectedChanges.bAdded = (cla["--added"] != null);
                SelectedChanges.bDeleted = (cla["--deleted"] != null);
                SelectedChanges.bMoved = (cla["--moved"] != null);

                int iFiltersCount = 0;

                if (SelectedChanges.bAdded) ++iFiltersCount;
                if (SelectedChanges.bChanged) ++iFiltersCount;
                if (SelectedChanges.bDeleted) ++iFiltersCount;
                if (SelectedChanges.bMoved) ++iFiltersCount;

                // The difference character is hidden only when exactly one change type is
                // selected, such as --added alone; with zero or several selected it stays visible.
                HideDifferenceChar = iFiltersCount == 1;

                // When no filter is given, all four change types are enabled, and
                // HideDifferenceChar stays false.
                if (iFiltersCount > 0)
                    return;

                SelectedChanges.bChanged = true;
                SelectedChanges.bAdded = true;
                SelectedChanges.bDeleted = true;
                SelectedChanges.bMoved = true;
            }
        }

        /// <summary>
        /// Pairs a branch with the changeset its diff starts from and the repository both were
        /// resolved in.
        /// </summary>
        private class BranchDiffInfo
        {
            internal readonly BranchInfo Branch;
            internal readonly long BaseChangesetId;
            internal readonly RepositoryInfo RepInfo;

            internal BranchDiffInfo(BranchInfo branch, long baseCsetId, RepositoryInfo repInfo)
            {
                Branch = branch;
                BaseChangesetId = baseCsetId;
                RepInfo = repInfo;
            }
        }

        /// <summary>
        /// Returned by both diff entry points. It holds the source and destination ids in the order
        /// they were diffed, plus the differences and the repository they were computed in.
        /// </summary>
        internal class Result
        {
            internal readonly long SrcCsetId;
            internal readonly long DstCsetId;
            internal readonly System.Collections.Generic.List<ClientDiff> Diffs;
            internal readonly RepositoryInfo RepInfo;

            internal Result(
                long srcCsetId,
                long dstCsetId,
                System.Collections.Generic.List<ClientDiff> diffs,
                RepositoryInfo repInfo)
            {
                SrcCsetId = srcCsetId;
                DstCsetId = dstCsetId;
                Diffs = diffs;
                RepInfo = repInfo;
            }
        }
    }
}
