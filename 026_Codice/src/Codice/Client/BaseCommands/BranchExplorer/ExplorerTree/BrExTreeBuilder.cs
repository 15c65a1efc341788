/*
 * Turns the server's branch explorer data into a BrExTree. Build indexes the raw branches by id
 * and the changesets by a Guid rebuilt from two longs, then asks GetShownBranches which branch ids
 * the filters keep. It creates explorer branches and changesets only for those ids and sorts the
 * changesets once. It then hands each changeset to its branch in that order, and keeps only the
 * links and labels whose changesets survived. BuildFromSerializedData skips all of this and wraps
 * collections already read from a stream.
 */
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer.ExplorerData;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerTree
{
    public static class BrExTreeBuilder
    {
        /// <summary>
        /// Builds the tree from the server data. With included filters, only the branches they
        /// select (and the related ones their flags ask for) and their changesets are kept.
        /// </summary>
        public static BrExTree Build(
            RepositoryInfo repInfo,
            BrExData brExData,
            long workspaceChangesetId,
            string workspaceBranch,
            BrExWorkspaceCheckoutInfo wkCoInfo,
            List<PendingMergeLink> pendingMergeLinks,
            ReplicationSourceSelection replicationSourceSelection,
            FilterCollection filters)
        {
            BranchExplorerData data = brExData.Data;

            var branchesById = new Dictionary<long, BranchExplorerData.Branch>();
            foreach (BranchExplorerData.Branch branch in data.Branches)
                branchesById[branch.BrId] = branch;

            var changesetsByGuid = new Dictionary<Guid, BranchExplorerData.Changeset>();
            foreach (BranchExplorerData.Changeset cset in data.Changesets)
                changesetsByGuid[ToGuid(cset.GuidHigh, cset.GuidLow)] = cset;

            // Every id in this set is also a key of branchesById, so each shown id gets an
            // explorer branch below.
            HashSet<long> shownBranches = GetShownBranches(data, branchesById, changesetsByGuid, filters);

            var indexedBranches = new SortedList<Guid, BrExBranch>();
            var brExBranchesById = new Dictionary<long, BrExBranch>();
            foreach (BranchExplorerData.Branch branch in data.Branches)
            {
                if (!shownBranches.Contains(branch.BrId))
                    continue;

                BrExBranch brExBranch = new BrExBranch();
                brExBranch.Guid = ToGuid(branch.GuidHigh, branch.GuidLow);
                brExBranch.Name = branch.FullName;
                indexedBranches[brExBranch.Guid] = brExBranch;
                brExBranchesById[branch.BrId] = brExBranch;
            }

            var indexedChangesets = new Dictionary<Guid, BrExChangeset>();
            var changesetsById = new Dictionary<long, BrExChangeset>();
            foreach (KeyValuePair<Guid, BranchExplorerData.Changeset> pair in changesetsByGuid)
            {
                // A changeset on a branch that is not shown, or whose branch is absent from the
                // data, is dropped here, together with its links and labels further down.
                if (!shownBranches.Contains(pair.Value.BrId))
                    continue;

                BrExChangeset brExCset = new BrExChangeset(
                    pair.Value.CsetId, pair.Key, pair.Value.TimeStamp);
                brExCset.IsRelevant = true;
                indexedChangesets[pair.Key] = brExCset;
                changesetsById[pair.Value.CsetId] = brExCset;
            }

            List<BrExChangeset> changesets = new List<BrExChangeset>(indexedChangesets.Values);
            // The list sorted here becomes the tree's date-ordered list and, through the loop
            // below, sets the order of each branch's changesets.
            changesets.Sort(new BrExChangesetDateComparer());

            // Appending in sorted order keeps each branch's Changesets in the comparer's order
            // without sorting per branch. Both lookups have an entry, because the changeset passed
            // the shown-branch check and every shown id got an explorer branch.
            foreach (BrExChangeset cset in changesets)
                brExBranchesById[changesetsByGuid[cset.Guid].BrId].Changesets.Add(cset);

            List<BrExLink> links = new List<BrExLink>();
            foreach (BranchExplorerData.MergeLink mergeLink in data.MergeLinks)
            {
                BrExChangeset source;
                BrExChangeset destination;
                indexedChangesets.TryGetValue(
                    ToGuid(mergeLink.SourceGuidHigh, mergeLink.SourceGuidLow), out source);
                indexedChangesets.TryGetValue(
                    ToGuid(mergeLink.DestinationGuidHigh, mergeLink.DestinationGuidLow), out destination);

                // A link is kept only when both ends are shown, so a merge from a hidden branch
                // into a shown one disappears. No interval is filled in, so MergeInterval is null.
                if (source == null || destination == null)
                    continue;

                BrExLink link = new BrExLink();
                link.Guid = ToGuid(mergeLink.GuidHigh, mergeLink.GuidLow);
                BrExLink.LinkSerializationBuilder.FillReferences(link, source, destination, null);
                links.Add(link);
            }

            List<BrExLabel> labels = new List<BrExLabel>();
            foreach (BranchExplorerData.Label label in data.Labels)
            {
                BrExChangeset cset;
                // Labels are matched by changeset id, not Guid. A label on a hidden changeset is
                // dropped, while a label whose branch is not shown keeps a null Branch.
                if (!changesetsById.TryGetValue(label.CsetId, out cset))
                    continue;

                BrExLabel brExLabel = new BrExLabel();
                brExLabel.Guid = ToGuid(label.GuidHigh, label.GuidLow);
                brExLabel.Name = label.Name;
                brExLabel.Changeset = cset;
                brExBranchesById.TryGetValue(label.BrId, out BrExBranch labelBranch);
                brExLabel.Branch = labelBranch;
                labels.Add(brExLabel);
            }

            return new BrExTree(repInfo, indexedBranches, indexedChangesets, changesets, labels, links);
        }

        public static BrExTree BuildFromSerializedData(
            RepositoryInfo repInfo,
            SortedList<Guid, BrExBranch> indexedBranches,
            Dictionary<Guid, BrExChangeset> indexedChangesets,
            List<BrExChangeset> changesetsSortedByDate,
            List<BrExLabel> labels,
            List<BrExLink> links)
        {
            return new BrExTree(
                repInfo, indexedBranches, indexedChangesets,
                changesetsSortedByDate, labels, links);
        }

        static HashSet<long> GetShownBranches(
            BranchExplorerData data,
            Dictionary<long, BranchExplorerData.Branch> branchesById,
            Dictionary<Guid, BranchExplorerData.Changeset> changesetsByGuid,
            FilterCollection filters)
        {
            var result = new HashSet<long>();

            // A null filter collection, or one without included filters, shows every branch in the
            // data.
            if (filters == null || filters.IncludedFilters.Count == 0)
            {
                result.UnionWith(branchesById.Keys);
                return result;
            }

            foreach (BrExLayoutFilter filter in filters.IncludedFilters)
            {
                // selected holds only the filter's own picks, so related branches are added one
                // level out: with IncludeParentBranches, picking /main/task adds /main but not the
                // parent of /main.
                var selected = new HashSet<long>();
                foreach (BranchExplorerData.Branch branch in data.Branches)
                {
                    if (filter.Branches.Contains(ToGuid(branch.GuidHigh, branch.GuidLow)))
                        selected.Add(branch.BrId);
                }

                result.UnionWith(selected);

                foreach (BranchExplorerData.Branch branch in data.Branches)
                {
                    if (Has(filter, RelatedBranchFlags.IncludeParentBranches)
                        && selected.Contains(branch.BrId))
                        result.Add(branch.ParentBrId);

                    if (Has(filter, RelatedBranchFlags.IncludeChildBranches)
                        && selected.Contains(branch.ParentBrId))
                        result.Add(branch.BrId);
                }

                // Links whose ends are not both in the data are skipped. A source branch is added
                // when a selected branch received the merge, and a destination branch when a
                // selected branch was the source.
                foreach (BranchExplorerData.MergeLink link in data.MergeLinks)
                {
                    BranchExplorerData.Changeset src;
                    BranchExplorerData.Changeset dst;
                    if (!changesetsByGuid.TryGetValue(ToGuid(link.SourceGuidHigh, link.SourceGuidLow), out src)
                        || !changesetsByGuid.TryGetValue(ToGuid(link.DestinationGuidHigh, link.DestinationGuidLow), out dst))
                        continue;

                    if (Has(filter, RelatedBranchFlags.IncludeMergeSourceBranches)
                        && selected.Contains(dst.BrId))
                        result.Add(src.BrId);

                    if (Has(filter, RelatedBranchFlags.IncludeMergeDestinationBranches)
                        && selected.Contains(src.BrId))
                        result.Add(dst.BrId);
                }
            }

            // Drops ids added for parents or links that are not branches in the data, such as the
            // parent id of a top-level branch. Build indexes brExBranchesById by these ids.
            result.IntersectWith(branchesById.Keys);
            return result;
        }

        static bool Has(BrExLayoutFilter filter, RelatedBranchFlags flag)
        {
            // All bits of flag must be set in the filter's RelatedBranches, so passing a combined
            // flag asks for every part of it.
            return (filter.RelatedBranches & flag) == flag;
        }

        static Guid ToGuid(long high, long low)
        {
            // The two longs are laid into the 16-byte array high first, each in BitConverter's
            // machine byte order, and the array is read by Guid's byte-array constructor. Every
            // Guid in Build, and those in the filters' Branches, is compared in this form, so the
            // layout must match how the server split it.
            byte[] bytes = new byte[16];
            BitConverter.GetBytes(high).CopyTo(bytes, 0);
            BitConverter.GetBytes(low).CopyTo(bytes, 8);
            return new Guid(bytes);
        }
    }
}
