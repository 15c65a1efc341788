/*
 * Loads blame-style annotations for a file's differences, either against a branch
 * (DiffBranchAnnotateLoader) or against a changeset (DiffChangesetAnnotateLoader), and
 * BuildDiffAnnotateLoader picks which one to create from a repository object. Each loader keeps a
 * map from mount point to the id to annotate against. The constructor seeds that map with one root
 * mount, FillXlinksTargets adds one entry for each changed xlink, and LoadAnnotations looks up the
 * file's mount and hands off to the annotate command. FillXlinksTargets must therefore run before
 * LoadAnnotations, or files inside xlinked repositories find no entry and get null.
 */
using AnnotateDifferencesForBranches = Codice.Client.BaseCommands.Annotate.ForDifferences.AnnotateForBranchDifferences;
using AnnotateDifferencesForChangesets = Codice.Client.BaseCommands.Annotate.ForDifferences.AnnotateForChangesetDifferences;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Gui;
using Codice.CM.Interfaces;

using System.Collections.Generic;

namespace PlasticGui.Diff.Annotate
{
    /// <summary>
    /// Annotates file differences against a branch; xlink targets are turned into the branch that
    /// holds the xlinked changeset.
    /// </summary>
    public class DiffBranchAnnotateLoader : IDiffAnnotateLoader<DiffAnnotation>
    {
        public DiffBranchAnnotateLoader(
            MountPoint mount,
            long brId,
            string comparisongMethod,
            string encoding)
        {
            // Add is safe here because the dictionary is new, so this root mount is its only key
            // at this point.
            mBrByMount.Add(mount, brId);

            // The comparison method and encoding are converted once here and reused by every
            // LoadAnnotations call.
            ComparisonMethod.TryGetTypeFromString(
                comparisongMethod, out mComparisonMethod);
            mEncoding = EncodingManager.GetEncodingFromType(encoding);
        }

        public List<DiffAnnotation> LoadAnnotations(
            MountPoint mount,
            RevisionInfo revInfo,
            string extension,
            string localPath)
        {
            long brId;
            // A mount not in the map yields null rather than an empty list, for example a file
            // under an xlink when FillXlinksTargets was never called.
            if (!mBrByMount.TryGetValue(mount, out brId))
                return null;

            return AnnotateDifferencesForBranches.
                CalculateBranchDifferencesAnnotations(
                    mount.RepSpec, revInfo,
                    extension, brId, mComparisonMethod, mEncoding);
        }

        /// <summary>
        /// A null list is ignored, and only DiffXlinkChanged entries are considered, so ordinary
        /// file diffs add no mounts.
        /// </summary>
        public void FillXlinksTargets(List<ClientDiff> diffs)
        {
            if (diffs == null)
                return;

            foreach (ClientDiff diff in diffs)
            {
                if (!(diff.Diff is DiffXlinkChanged))
                    continue;

                AddXlinkTargetBranch(diff);
            }
        }

        void AddXlinkTargetBranch(ClientDiff diff)
        {
            DiffXlinkChanged xlinkChanged = (DiffXlinkChanged)diff.Diff;

            // Only xlinks whose status is Changed and that have an Xlink object get a target
            // entry; added or deleted xlinks are skipped.
            if (xlinkChanged.Status != Codice.CM.Common.Merge.Difference.DiffNodeStatus.Changed)
                return;

            if (xlinkChanged.Xlink == null)
                return;

            RepositorySpec targetRepSpec =
                XlinkResolver.Get().GetValidRepositorySpec(
                    xlinkChanged.Xlink, diff.Mount.RepSpec);

            long csetId = XlinkResolver.Get().GetChangesetId(
                xlinkChanged.Xlink, diff.Mount.RepSpec);

            var targetMount = new MountPoint(
                MountPointId.BuildForXlink(xlinkChanged.Xlink.GUID, diff.Mount.Id),
                targetRepSpec);

            // The xlink points at a changeset, but this loader needs a branch id, so the changeset
            // is fetched from the target repository's server to read its BranchId.
            RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(targetRepSpec);


            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(targetRepSpec.Server);

            ChangesetInfo csetInfo =
                itemHandler.GetChangesetInfo(repInfo.Id, csetId);

            // A changeset the server doesn't return raises CmException, which leaves the foreach
            // in FillXlinksTargets without registering any xlinks that come after it.
            if (csetInfo == null)
                throw new CmException("CHANGESET_DOESNTEXIST", csetId);

            // The indexer is used instead of Add, so calling FillXlinksTargets twice, or meeting
            // the same target mount again, overwrites the entry instead of throwing.
            mBrByMount[targetMount] = csetInfo.BranchId;
        }

        /// <summary>
        /// Lookups depend on MountPoint equality: the mount passed to LoadAnnotations must equal a
        /// key stored by the constructor or by AddXlinkTargetBranch.
        /// </summary>
        readonly Dictionary<MountPoint, long> mBrByMount =
            new Dictionary<MountPoint, long>();

        readonly ComparisonMethodTypes mComparisonMethod;
        readonly System.Text.Encoding mEncoding;
    }

    /// <summary>
    /// Annotates file differences against a changeset; works the same way as the branch loader,
    /// with changeset ids as values.
    /// </summary>
    public class DiffChangesetAnnotateLoader : IDiffAnnotateLoader<DiffAnnotation>
    {
        public DiffChangesetAnnotateLoader(
            MountPoint mount,
            long csetId,
            string comparisongMethod,
            string encoding)
        {
            mCsetByMount.Add(mount, csetId);

            ComparisonMethod.TryGetTypeFromString(
                comparisongMethod, out mComparisonMethod);
            mEncoding = EncodingManager.GetEncodingFromType(encoding);
        }

        public List<DiffAnnotation> LoadAnnotations(
            MountPoint mount,
            RevisionInfo revInfo,
            string extension,
            string localPath)
        {
            long csetId;
            if (!mCsetByMount.TryGetValue(mount, out csetId))
                return null;

            return AnnotateDifferencesForChangesets.
                CalculateChangesetDifferencesAnnotations(
                    mount.RepSpec, revInfo,
                    extension, csetId, mComparisonMethod, mEncoding);
        }

        public void FillXlinksTargets(List<ClientDiff> diffs)
        {
            if (diffs == null)
                return;

            foreach (ClientDiff diff in diffs)
            {
                if (!(diff.Diff is DiffXlinkChanged))
                    continue;

                AddXlinkTargetChangeset(diff);
            }
        }

        /// <summary>
        /// Unlike the branch version, the xlink's changeset id is stored directly, so no server
        /// call is made and no exception is raised for a missing changeset.
        /// </summary>
        void AddXlinkTargetChangeset(ClientDiff diff)
        {
            DiffXlinkChanged xlinkChanged = (DiffXlinkChanged)diff.Diff;

            if (xlinkChanged.Status != Codice.CM.Common.Merge.Difference.DiffNodeStatus.Changed)
                return;

            if (xlinkChanged.Xlink == null)
                return;

            long csetId = XlinkResolver.Get().GetChangesetId(
                xlinkChanged.Xlink, diff.Mount.RepSpec);

            var targetMount = new MountPoint(
                MountPointId.BuildForXlink(xlinkChanged.Xlink.GUID, diff.Mount.Id),
                XlinkResolver.Get().GetValidRepositorySpec(
                    xlinkChanged.Xlink, diff.Mount.RepSpec));

            mCsetByMount[targetMount] = csetId;
        }

        readonly Dictionary<MountPoint, long> mCsetByMount =
            new Dictionary<MountPoint, long>();

        readonly ComparisonMethodTypes mComparisonMethod;
        readonly System.Text.Encoding mEncoding;
    }

    public static class BuildDiffAnnotateLoader
    {
        /// <summary>
        /// Takes the comparison method and encoding from the GUI configuration at every call, then
        /// delegates to the overload below.
        /// </summary>
        public static IDiffAnnotateLoader<DiffAnnotation> FromObjectInfo(
            RepositorySpec repSpec, RepObjectInfo obj)
        {
            return FromObjectInfo(
                repSpec, obj,
                PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                PlasticGuiConfig.Get().Configuration.Encoding);
        }

        public static IDiffAnnotateLoader<DiffAnnotation> FromObjectInfo(
            RepositorySpec repSpec, RepObjectInfo obj,
            string comparisonMethod, string encoding)
        {
            // Null input for either argument gives null, the same result as an object type with no
            // matching loader.
            if (obj == null)
                return null;

            if (repSpec == null)
                return null;

            // Every loader starts from the repository's not-loaded root mount; xlink mounts are
            // added to it later.
            MountPoint mountForRepository =
                MountPoint.BuildNotLoadedRootMountPoint(repSpec);

            if (obj is BranchInfo)
                return new DiffBranchAnnotateLoader(
                    mountForRepository, ((BranchInfo)obj).Id, 
                    comparisonMethod, encoding);

            if (obj is ChangesetInfo)
                return new DiffChangesetAnnotateLoader(
                    mountForRepository, ((ChangesetInfo) obj).ChangesetId,
                    comparisonMethod, encoding);

            // A MarkerInfo is annotated as its Changeset, so it gets a changeset loader rather
            // than a loader of its own.
            if (obj is MarkerInfo)
                return new DiffChangesetAnnotateLoader(
                    mountForRepository, ((MarkerInfo) obj).Changeset,
                    comparisonMethod, encoding);

            return null;
        }
    }
}
