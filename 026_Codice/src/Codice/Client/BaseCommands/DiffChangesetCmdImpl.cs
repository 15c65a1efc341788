using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Lists the differences between two changesets of one repository as the server computes
    /// them, one ClientDiff per difference, tagged with the mount point it belongs to and, when
    /// the server sent merge information (DiffModifiers.ExtendedMergeInfo), with the merges that
    /// produced the destination revision. Paths are workspace paths: a difference under an xlink
    /// mount gets the mount's path in front, unless the caller keeps them relative to the mount.
    /// Differences inside xlinked repositories are not expanded; a changed xlink comes back as
    /// its DiffXlinkChanged.
    /// </summary>
    public class DiffChangesetCmdImpl : CmdImpl
    {
        public DiffChangesetCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        public List<ClientDiff> Diff(
            RepositoryInfo repInfo, long srcCsetId, long dstCsetId, DiffModifiers modifiers)
        {
            MountPointWithPath rootMount = new MountPointWithPath(
                MountPointId.WORKSPACE_ROOT, repInfo.GetRepSpec(), "/");

            return DoDiff(repInfo, rootMount, srcCsetId, dstCsetId, modifiers, false);
        }

        public List<ClientDiff> Diff(
            MountPointWithPath mount, long srcCsetId, long dstCsetId, DiffModifiers modifiers)
        {
            return DiffWithKeepMountRelativePathOption(
                mount, srcCsetId, dstCsetId, modifiers, false);
        }

        public List<ClientDiff> DiffWithKeepMountRelativePathOption(
            MountPointWithPath mount,
            long srcCsetId,
            long dstCsetId,
            DiffModifiers modifiers,
            bool bKeepMountRelativePath)
        {
            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(mount.RepSpec);

            return DoDiff(
                repInfo, mount, srcCsetId, dstCsetId, modifiers, bKeepMountRelativePath);
        }

        /// <summary>
        /// The spec names a changeset of the repository (or a shelve); its differences are the
        /// ones from its parent to it, with merge information.
        /// </summary>
        public List<ClientDiff> WebDiff(RepositorySpec repSpec, string spec)
        {
            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            SpecGenerator specGenerator = new SpecGenerator(repInfo);
            SpecResolver specResolver = new SpecResolver(repInfo);

            ChangesetInfo csetInfo = spec.StartsWith("sh:") ?
                specResolver.ResolveShelveSpec(specGenerator.GenShelveSpec(false, spec)) :
                specResolver.ResolveChangesetSpec(specGenerator.GenChangesetSpec(false, spec));

            return Diff(repInfo, csetInfo.ParentId, csetInfo.ChangesetId,
                DiffModifiers.ExtendedMergeInfo);
        }

        /// <summary>
        /// Drops from a branch's differences the ones a merge into the branch caused: a
        /// difference whose revision is the destination of a merge into the branch that added,
        /// copied, replaced, moved or deleted the item as the source had it. A revision where the
        /// merge combined both contributors (Merged) was also worked on the branch, so it stays,
        /// as does every difference without a revision. The order of the rest is kept. Stops,
        /// returning what it kept so far, when the progress is cancelled.
        /// </summary>
        public List<ClientDiff> GetBranchWithoutMergeDifferences(
            RepositoryInfo repInfo,
            BranchInfo brInfo,
            List<ClientDiff> diffs,
            ProgressStatus progress)
        {
            MergeChangeType mergeOnlyChanges = MergeChangeType.All & ~MergeChangeType.Merged;

            SerializedRevisionMerges branchMerges = CmConnection.Get().
                GetItemHandler(repInfo.Server).GetRevisionMerges(
                    repInfo.Id, brInfo.Id, ObjectType.Branch, mergeOnlyChanges);

            HashSet<long> revisionsFromMerges = new HashSet<long>();

            if (branchMerges != null && branchMerges.Data != null)
            {
                foreach (RevisionMerge merge in branchMerges.Data)
                {
                    if ((merge.Type & mergeOnlyChanges) != MergeChangeType.None)
                        revisionsFromMerges.Add(merge.DstRevId);
                }
            }

            List<ClientDiff> result = new List<ClientDiff>(diffs.Count);

            if (progress != null)
                progress.SetTotalWork(diffs.Count);

            foreach (ClientDiff clientDiff in diffs)
            {
                if (progress != null)
                {
                    if (progress.IsCancelled())
                        break;

                    progress.IncremetWorkDone();
                }

                if (clientDiff.Diff.RevInfo != null &&
                    revisionsFromMerges.Contains(clientDiff.Diff.RevInfo.Id))
                    continue;

                result.Add(clientDiff);
            }

            return result;
        }

        /// <summary>
        /// Two xlinks are the same when nothing of the link changed: target, changeset,
        /// writability, relative flags, expansion rules and repository.
        /// </summary>
        public static bool IsSameXlink(Xlink xlink, Xlink other)
        {
            return !XlinkChangedChecker.IsChanged(xlink, other);
        }

        static List<ClientDiff> DoDiff(
            RepositoryInfo repInfo,
            MountPointWithPath mount,
            long srcCsetId,
            long dstCsetId,
            DiffModifiers modifiers,
            bool bKeepMountRelativePath)
        {
            DiffResult diffResult = CmConnection.Get().GetItemHandler(repInfo.Server).Diff(
                repInfo.Id, srcCsetId, dstCsetId, modifiers);

            List<ClientDiff> result = new List<ClientDiff>();

            if (diffResult == null || diffResult.Diffs == null)
                return result;

            Dictionary<long, List<RevisionMerge>> mergesByDstRevision =
                GetMergesByDestinationRevision(diffResult);

            string mountPath = bKeepMountRelativePath || mount.Id.IsRoot ?
                null : mount.MountPath;

            foreach (Difference diff in diffResult.Diffs)
            {
                if (mountPath != null)
                    diff.AppendPath(mountPath);

                result.Add(new ClientDiff(
                    mount, diff, GetItemMerge(diff, mergesByDstRevision)));
            }

            return result;
        }

        static Dictionary<long, List<RevisionMerge>> GetMergesByDestinationRevision(
            DiffResult diffResult)
        {
            Dictionary<long, List<RevisionMerge>> result =
                new Dictionary<long, List<RevisionMerge>>();

            if (diffResult.MergeChanges == null || diffResult.MergeChanges.Data == null)
                return result;

            foreach (RevisionMerge merge in diffResult.MergeChanges.Data)
            {
                List<RevisionMerge> merges;
                if (!result.TryGetValue(merge.DstRevId, out merges))
                {
                    merges = new List<RevisionMerge>();
                    result.Add(merge.DstRevId, merges);
                }

                merges.Add(merge);
            }

            return result;
        }

        static ItemDiffMerge GetItemMerge(
            Difference diff, Dictionary<long, List<RevisionMerge>> mergesByDstRevision)
        {
            if (diff.RevInfo == null)
                return null;

            List<RevisionMerge> merges;
            if (!mergesByDstRevision.TryGetValue(diff.RevInfo.Id, out merges))
                return null;

            return new ItemDiffMerge(merges);
        }
    }
}
