using System;
using System.Collections.Generic;
using System.Linq;

namespace Codice.CM.Interfaces
{
    /// <summary>
    /// Provides the methods for the IItem interface, defined for all client or server items.
    /// </summary>
    public interface IItemHandler
    {

        /// <summary>
        /// Gets the <see cref="RevisionInfo"/> associated with the given revision.
        /// </summary>
        /// <param name="repId">Repository to which the revision belongs.</param>
        /// <param name="revisionId">Identifier of the desired revision.</param>
        /// <returns>
        /// The revision info obtained.
        /// </returns>
        Codice.CM.Common.RevisionInfo GetRevisionInfo(
            Codice.CM.Common.RepId repId,
            long revisionId);

        /// <summary>
        /// Gets the revision infos associated with the given revision identifiers in the same order.
        /// </summary>
        /// <param name="repId">Repository to which the revisions belongs.</param>
        /// <param name="revisionIds">Identifiers of the desired revisions.</param>
        Codice.CM.Common.Serialization.RevisionInfoArray GetRevisionsInfo(
            Codice.CM.Common.RepId repId,
            List<long> revisionIds);

        /// <summary>
        /// Reads one segment of the data stored for an object; the segment number selects which
        /// part of the data of the given type is returned.
        /// </summary>
        Codice.CM.Common.Serialization.DataPacket GetObjectData(
            Codice.CM.Common.RepId repId,
            long objId,
            Codice.CM.Common.EnumDataType dataType,
            ulong segment);

        /// <summary>
        /// Batch form of GetObjectData; revIds, types and segments are read as parallel lists, so
        /// entry i of each describes the same request and the three must have the same length.
        /// </summary>
        Codice.CM.Common.Serialization.DataPacket GetObjectsData(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.Serialization.LongArray revIds,
            Codice.CM.Common.EnumDataType[] types,
            Codice.CM.Common.Serialization.ULongArray segments);

        /// <summary>
        /// Stores one segment of data for an object; the segment number says which part of the
        /// object's data this packet fills.
        /// </summary>
        void SetObjectData(
            Codice.CM.Common.RepId repId,
            long objId,
            Codice.CM.Common.BaseObjectDataInfo data,
            ulong segment);

        /// <summary>
        /// Batch form of SetObjectData; objId, data and segment are parallel lists, so entry i of
        /// each goes together and the three must have the same length.
        /// </summary>
        void SetObjectsData(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.Serialization.LongArray objId,
            Codice.CM.Common.BaseObjectDataInfo[] data,
            Codice.CM.Common.Serialization.ULongArray segment);

        /// <summary>
        /// Removes the stored file data of the given objects in a single call.
        /// </summary>
        void RemoveFilesData(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.Serialization.LongArray objIds);

        /// <summary>
        /// Gets an IList with the set of Revision Children for a given item. 
        /// Revision Children includes only revision parents (Directories).
        /// Files are not included.
        /// </summary>
        /// <param name="repId">Repository to which the revision belongs.</param>
        /// <returns>
        /// Returns an IList with all Children for a given Node.
        /// </returns>
        Codice.CM.Common.ChildItem[] GetRevisionChildren(
            Codice.CM.Common.RepId repId,
            long directoryRevisionId);

        /// <summary>
        /// Checks whether the changed tree could be checked in on the branch and returns the
        /// problems found as an array of exceptions instead of throwing them.
        /// </summary>
        Codice.CM.Common.Tree.CheckinException[] TryCheckIn(
            Codice.CM.Common.RepId repId,
            long brId,
            Codice.CM.Common.Serialization.SerializedTreeChangedNode changedTree,
            Codice.CM.Common.TryCheckinSource tryCiSource);

        /// <summary>
        /// Checks in the changes described by the changed tree on the given branch.
        /// </summary>
        CheckInResult CheckIn(
            Codice.CM.Common.RepId repId,
            long brId,
            Codice.CM.Common.Serialization.SerializedTreeChangedNode changedTree,
            Codice.CM.Common.CheckinSource ciSource);

        /// <summary>
        /// Overload that checks in on the branch starting from an existing root revision id instead
        /// of a serialized changed tree.
        /// </summary>
        CheckInResult CheckIn(
            Codice.CM.Common.RepId repId,
            long brId,
            long rootRevId,
            Codice.CM.Common.CheckinSource ciSource);

        /// <summary>
        /// Returns the history entries of the given item.
        /// </summary>
        Codice.CM.Common.HistoryBase[] GetRevisionHistory(
            Codice.CM.Common.RepId repId,
            long itemId);

        /// <summary>
        /// Returns the history of the given item as a tree of entries; the return type is the same
        /// as GetRevisionHistory.
        /// </summary>
        Codice.CM.Common.HistoryBase[] GetRevisionTree(
            Codice.CM.Common.RepId repId,
            long itemId);


        /// <summary>
        /// Gets the <see cref="ItemInfo"/> associated with the given item.
        /// </summary>
        /// <remarks>
        /// An <i>item</i> is a versioned entity in the repository.
        /// </remarks>
        /// <param name="repId">
        /// <see cref="RepId"/> of the repository to which the item belongs.
        /// </param>
        /// <param name="itemId">Identifier of the item.</param>
        Codice.CM.Common.ItemInfo GetItemInfo(
            Codice.CM.Common.RepId repId,
            long itemId);

        /// <summary>
        /// Gets the name of a list of items.
        /// </summary>
        /// <remarks>
        /// Returned value is an array of those items that the user hasn't security to know 
        /// his name will have null value.
        /// An <i>item</i> is a versioned entity in the repository.
        /// </remarks>
        /// <param name="repId">
        /// <see cref="RepId"/> of the repository to which the items belong.
        /// </param>
        /// <param name="itemIds">Identifiers of the item.</param>
        string[] GetLastItemNames(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.Serialization.LongArray itemIds);



        /// <summary>
        /// Changes the <see cref="EnumRevisionType"/> of the revision being
        /// currently pointed by the given item.
        /// </summary>
        /// <param name="repId">
        /// <see cref="RepId"/> of the repository to which the revision belongs.
        /// </param>
        /// <param name="itemId">
        /// Item from which the revision pointed should be updated.
        /// </param>
        /// <param name="type">
        /// New type of the revision.
        /// </param>
        void ChangeRevisionType(
            Codice.CM.Common.RepId repId,
            long itemId,
            Codice.CM.Common.EnumRevisionType type);

        /// <summary>
        /// The time range is given as UTC ticks; the result is typed as object, so callers must
        /// cast it to the expected type.
        /// </summary>
        object GetReleaseDiagramInfo(
            Codice.CM.Common.RepId repId,
            long utcStartTicks,
            long utcEndTicks,
            int stage);

        /// <summary>
        /// Returns branch explorer data for the repository limited to the UTC tick range from
        /// utcStartTicks to utcEndTicks.
        /// </summary>
        Codice.CM.Common.BranchExplorerData GetBranchExplorer(
            Codice.CM.Common.RepId repId,
            long utcStartTicks,
            long utcEndTicks);

        /// <summary>
        /// Runs a Query object; the result is typed as object, so callers must cast it to the
        /// expected type.
        /// </summary>
        object ExecuteSimpleQuery(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.Query query);

        /// <summary>
        /// Executes a query, returning a part of the result set.
        /// </summary>
        /// <param name="repId">
        /// <see cref="RepId"/> of the repository the query will be run in.
        /// </param>
        /// <param name="query">
        /// <see cref="Query"/> object containing all the information of the query.
        /// </param>
        /// <param name="direction">Direction of the query relative to the offset.</param>
        /// <returns>
        /// The query result.
        /// </returns>
        Codice.CM.Common.QueryResultWithOffset ExecuteSimpleQueryWithOffsetResult(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.Query query,
            Codice.CM.Common.EnumQueryDirection direction);

        /// <summary>
        /// Batch form; repIds and queries are read as parallel lists, so query i runs in repository
        /// i and the result array follows the same order.
        /// </summary>
        object[] ExecuteSimpleQuery(
            Codice.CM.Common.Serialization.RepIdArray repIds,
            Codice.CM.Common.Query[] queries);

        /// <summary>
        /// Runs a query given as a string rather than as a Query object.
        /// </summary>
        object ExecuteQuery(
            Codice.CM.Common.RepId repId,
            string query);

        /// <summary>
        /// Calculates <see cref="RevisionInfo"/> of a <see cref="RevSpec"/>.
        /// </summary>
        /// <param name="repId"><see cref="RepId" /> where <c>revSpec</c> will be resolved.</param>
        /// <param name="spec">The <see cref="RevSpec"/>.</param>
        Codice.CM.Common.RevisionInfo ResolveRevSpec(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.RevSpec spec);

        /// <summary>
        /// Updates a changeset existing in the specified repository. A changeset 
        /// exists already given a code. A user only can update a changeset if it has comment permissions.
        /// </summary>
        /// <param name="repId">Repository id of existing repository.</param>
        /// <param name="repObjInfo"><see cref="RepObjectInfo"/>object which holds the changeset data to be updated.
        /// This object content remains <b>unchanged</b> after this method call.
        /// </param>
        void UpdateObject(Codice.CM.Common.RepId repId, Codice.CM.Common.RepObjectInfo repObjInfo);


        /// <summary>
        /// Gets the <see cref="ChangesetInfo" /> of a given changeset represented by its code.
        /// This method doesn't return merges to the given changeset.
        /// </summary>
        /// <param name="repId">Valid repository id.</param>
        /// <param name="csNumber">Number of the changeset.</param>
        /// <returns>
        /// The <see cref="ChangesetInfo" /> for the given changeset code.
        /// </returns>
        Codice.CM.Common.ChangesetInfo GetChangesetInfo(
            Codice.CM.Common.RepId repId, long csNumber);

        /// <summary>
        /// Gets the <see cref="ChangesetInfo" /> of a set of changesets represented by its code.
        /// This method doesn't return merges to the given changeset.
        /// </summary>
        /// <param name="repId">Valid repository id.</param>
        /// <param name="csNumbers">List of changeset numbers.</param>
        /// <returns>
        /// List of <see cref="ChangesetInfo" /> for the given changeset codes.
        /// </returns>
        List<Codice.CM.Common.ChangesetInfo> GetChangesetsInfo(
            Codice.CM.Common.RepId repId, List<long> csNumbers);

        /// <summary>
        /// Gets the changeset information (<see cref="ChangesetInfo"/>) for a given changeset id.
        /// This method doesn't return merges to the given changeset.
        /// This method doesn't return changesets not already indexed.
        /// </summary>
        /// <param name="repId">Repository Id.</param>
        /// <param name="csGuid">Changeset Guid.</param>
        Codice.CM.Common.ChangesetInfo GetChangesetInfo(
             Codice.CM.Common.RepId repId, Guid csGuid);

        /// <summary>
        /// Calculates the merge between 2 changesets given their ids.
        /// </summary>
        /// <param name="mergeSource"> object with merge Source information.</param>
        Codice.CM.Common.MergeResult CalculateMerge(
            Codice.CM.Common.MergeSource mergeSource);

        /// <summary>
        /// Needed for FindRevision.
        /// </summary>
        Codice.CM.Common.Merge.CalculateMergeResult InternalCalculateMergeToForXlink(
            Codice.CM.Common.MergeSource mergeSource);

        /// <summary>
        /// Perform a merge between the two given revisions.
        /// </summary>
        /// <param name="mergeSource"> object with merge Source information.</param>
        /// <param name="comment">Comment of the merge.</param>
        Codice.CM.Common.MergeToResult MergeTo(
            Codice.CM.Common.MergeSource mergeSource,
            string comment);

        /// <summary>
        /// Same as MergeTo, but takes encryption settings that apply to the merge.
        /// </summary>
        Codice.CM.Common.MergeToResult InternalMergeToWithEncryption(
            Codice.CM.Common.MergeSource mergeSource,
            string comment,
            Codice.CM.Common.EncryptionSettings encryptionSettings);

        /// <summary>
        /// Gets a <see cref="AnnotateNode" /> object with the history of a <see ref="RevisionInfo"/>.
        /// The search is performed in the branch the revision is located.
        /// </summary>
        /// <remarks>
        /// Uses of this method are <i>annotate</i>, i.e. find the set of changes
        /// performed along the existance of a file.
        /// </remarks>
        /// <param name="revInfo">
        /// Revision to which the annotation will be calculated. 
        /// </param>
        Codice.CM.Common.AnnotateNode GetAnnotate(
            Codice.CM.Common.RevisionInfo revInfo);

        /// <summary>
        /// Returns the annotate graph of a revision restricted to the changes made on the given
        /// branch.
        /// </summary>
        Codice.CM.Common.AnnotateNode GetAnnotateGraphForBranchDifferences(
            Codice.CM.Common.RepId repId,
            long brId,
            long itemId,
            long revId);

        /// <summary>
        /// Returns the annotate graph of a revision restricted to the changes made in the given
        /// changeset.
        /// </summary>
        Codice.CM.Common.AnnotateNode GetAnnotateGraphForChangesetDifferences(
            Codice.CM.Common.RepId repId,
            long csetId,
            long itemId,
            long revId);

        /// <summary>
        /// Archive a set of revisions.
        /// </summary>
        /// <param name="repId">The repository id.</param>
        /// <param name="segments">Segments to be archived in the specified volume.</param>
        /// <param name="volume">Volume where the segment will be stored.</param>
        /// <param name="comment">Comment with information about the archive operation.</param>
        /// <param name="baseFileName">Base filename of where the archived segments are located.
        /// The rest of the filename is generated based on the volume and the segment id.</param>
        void ArchiveData(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.ArchiveSegment[] segments,
            Guid volume,
            string comment,
            string baseFileName);

        /// <summary>
        /// Unarchives the data linked to a set of revisions. If part of the data
        /// linked to the revisions are stored internally (archived data not
        /// otherwise needed is stored internally if incremental archiving is
        /// enabled), then the revisions pointed will be returned to their
        /// <see cref="EnumArchiveType.EArchiveTypeNotArchived"/> state. Otherwise
        /// remaining archived data linked to one of the given revisions will be
        /// unarchived.
        /// </summary>
        /// <param name="repId">The repository id.</param>
        /// <param name="revIds">Revision identifiers of the data to unarchive.</param>
        void UnarchiveData(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.Serialization.LongArray revIds);

        /// <summary>
        /// Gets the first <see cref="ChangesetInfo" /> created on a given branch.
        /// </summary>
        /// <param name="repId">Valid repository id.</param>
        /// <param name="brId">Id of the branch object.</param>
        /// <exception cref="EntityNotFoundException">
        /// Thrown when branch id does not belong to the given repository.
        /// </exception>
        Codice.CM.Common.ChangesetInfo GetFirstChangesetOnBranch(
            Codice.CM.Common.RepId repId, long brId);

        /// <summary>
        /// Gets the parent <see cref="ChangesetInfo" /> for a given branch.
        /// </summary>
        /// <param name="repId">Valid repository id.</param>
        /// <param name="brId">Id of the branch object.</param>
        /// <exception cref="EntityNotFoundException">
        /// Thrown when branch id does not belong to the given repository.
        /// </exception>
        Codice.CM.Common.ChangesetInfo GetParentChangesetForBranch(
            Codice.CM.Common.RepId repId, long brId);

        /// <summary>
        /// Gets the last <see cref="ChangesetInfo" /> known in a given branch.
        /// The last changeset doesn't have to be the current theorical
        /// size of the branch, but the current head of the branch.
        /// </summary>
        /// <param name="repId">Valid repository id.</param>
        /// <param name="brId">Id of the branch object.</param>
        /// <exception cref="EntityNotFoundException">
        /// Thrown when branch id does not belong to the given repository.
        /// </exception>
        Codice.CM.Common.ChangesetInfo GetLastChangesetOnBranch(
            Codice.CM.Common.RepId repId, long brId);

        /// <summary>
        /// Gets the newest <see cref="ChangesetInfo" /> of a repository (that is, the changeset
        /// with the greatest changeset number).
        /// </summary>
        /// <param name="repId">Valid repository id.</param>
        Codice.CM.Common.ChangesetInfo GetNewestChangesetForRepository(
            Codice.CM.Common.RepId repId);

        /// <summary>
        /// Gets a <see cref="SerializedTreeNode" /> with the information of a repository's
        /// branch's root along with its direct descendants in the tree 
        /// (branches, children-items and 
        /// <see cref="RevisionInfo" /> for each changed item).
        /// </summary>
        /// <param name="repId">
        /// <see cref="RepId" /> of the repository the branch belongs to
        /// </param>
        /// <param name="csetNumber">id of the wanted changeset.</param>
        /// <param name="cmpath">an empty string if the root is wanted; otherwise
        /// "/&lt;dirname&gt;" of the wanted branch.</param>
        Codice.CM.Common.Serialization.SerializedTreeNode GetChangesetTree(
            Codice.CM.Common.RepId repId,
            long csetNumber,
            string cmpath,
            Codice.CM.Common.TreeOptions options);

        /// <summary>
        /// Cloaked form of GetChangesetTree; paths matching cloakedRules, resolved against
        /// mountPath, are handled as cloakedOptions sets.
        /// </summary>
        Codice.CM.Common.Serialization.SerializedTreeNode GetChangesetCloakedTree(
            Codice.CM.Common.RepId repId, 
            long csetNumber,
            string cmpath,
            Codice.CM.Common.TreeOptions treeOptions,
            List<string> cloakedRules,
            string mountPath, 
            Codice.CM.Common.CloakedOptions cloakedOptions);

        /// <summary>
        /// Gets a <see cref="SerializedSelectorContent" /> with the information of a repository's
        /// branch root along with its direct descendants in the tree 
        /// (branches, children-items and 
        /// <see cref="RevisionInfo" /> for each changed item).
        /// </summary>
        /// <param name="repId">
        /// <see cref="RepId" /> of the repository the branch belongs to.
        /// </param>
        /// <param name="brId">
        /// ID of the branch to retrieve from the server.
        /// </param>
        Codice.CM.Common.Serialization.SerializedSelectorContent GetLastChangesetTreeOnBranch(
            Codice.CM.Common.RepId repId, long brId, 
            string cmpath,
            Codice.CM.Common.TreeOptions options);

        /// <summary>
        /// Cloaked form of GetLastChangesetTreeOnBranch, taking the same cloaking arguments as
        /// GetChangesetCloakedTree.
        /// </summary>
        Codice.CM.Common.Serialization.SerializedSelectorContent GetLastChangesetCloakedTreeOnBranch(
            Codice.CM.Common.RepId repId, 
            long brId,
            string cmpath, 
            Codice.CM.Common.TreeOptions treeOptions,
            List<string> cloakedRules, 
            string mountPath, 
            Codice.CM.Common.CloakedOptions cloakedOptions);

        /// <summary>
        /// Gets a <see cref="SerializedTreeNode" /> with the information of a revision's
        /// tree. The returned object starts in the selected revision to its children.
        /// </summary>
        /// <param name="repId">
        /// <see cref="RepId" /> of the repository the changeset belongs to
        /// </param>
        /// <param name="revId"> Root revision id. </param>
        Codice.CM.Common.Serialization.SerializedTreeNode GetChangesetTreeForRevision(
            Codice.CM.Common.RepId repId,
            long revId,
            Codice.CM.Common.TreeOptions options);

        /// <summary>
        /// Gets a <see cref="SerializedTreeNode" /> with the information of a revision's
        /// tree. The root revision is resolved by a given <see cref="RevSpec" />.
        /// The returned object starts in the selected revision to its children.
        /// </summary>
        /// <param name="repId">
        /// <see cref="RepId" /> of the repository the changeset belongs to
        /// </param>
        /// <param name="revSpec"> Root revision specification. </param>
        /// <exception cref="SpecResolveException">
        /// Thrown when <c>revspec</c> can't be resolved.
        /// </exception>
        /// <exception cref="EntityNotFoundException">
        /// Thrown when the revision id which corresponds to <c>revSpec</c> can't be found.
        /// </exception>
        Codice.CM.Common.Serialization.SerializedTreeNode GetChangesetTreeForRevisionByRevSpec(
            Codice.CM.Common.RepId repId,
            Codice.CM.Common.RevSpec revSpec,
            Codice.CM.Common.TreeOptions options);

        /// <summary>
        /// Cloaked form of GetChangesetTreeForRevisionByRevSpec, taking the same cloaking arguments
        /// as GetChangesetCloakedTree.
        /// </summary>
        Codice.CM.Common.Serialization.SerializedTreeNode GetChangesetCloakedTreeForRevisionByRevSpec(
            Codice.CM.Common.RepId repId, 
            Codice.CM.Common.RevSpec revSpec,
            string cmPath, 
            Codice.CM.Common.TreeOptions treeOptions, 
            List<string> cloakedRules, 
            string mountPath, 
            Codice.CM.Common.CloakedOptions cloakedOptions);

        /// <summary>
        /// Recursively returns a partial changeset tree starting from a changeset, which
        /// contains only the changed nodes and their direct parents. The parents contain
        /// the full set of children (even the children that weren't modified in the changeset).
        /// </summary>
        /// <param name="repId">The target repository.</param>
        /// <param name="csetId">The changeset id to start from.</param>
        Codice.CM.Common.Serialization.SerializedTreeNode GetPartialChangesetTree(
            Codice.CM.Common.RepId repId, long csetId);

        /// <summary>
        /// Gets a list of 32-bit repository ids that are not used in the workspace.
        /// 
        /// Each repository created on worspace will have a unique 32-bit id that will be used
        /// to distinguish elements that come from that repository.
        /// </summary>
        /// <param name="repId">Id of the repository.</param>
        /// <param name="size">Number of ids requested.</param>
        System.Collections.IList GetNewRepositoryIds(
            Codice.CM.Common.RepId repId,
            int size);

        /// <summary>
        /// Gets a <see cref="DiffResult"/> that contains the information of all changes from one changeset to another in its tree structure
        /// </summary>
        /// <param name="repId">
        /// <see cref="RepId" /> of the repository the branch belongs to
        /// </param>
        /// <param name="srcCsetId">Source changeset id</param>
        /// <param name="dstCsetId">Destination changeset id</param>
        /// <param name="flags">Flags used for the diff operation</param>
        Codice.CM.Common.DiffResult Diff(
            Codice.CM.Common.RepId repId,
            long srcCsetId,
            long dstCsetId,
            Codice.CM.Common.Merge.DiffModifiers flags);

        /// <summary>
        /// Same as Diff, but takes changed trees for the source and the destination, together with
        /// cloaking information, as input to the diff.
        /// </summary>
        Codice.CM.Common.DiffResult DiffWithChanges(
            Codice.CM.Common.RepId repId,
            long srcCsetId,
            long dstCsetId,
            Codice.CM.Common.Serialization.SerializedTreeChangedNode srcChangedTree,
            Codice.CM.Common.Serialization.SerializedTreeChangedNode dstChangedTree,
            Codice.CM.Common.Merge.DiffModifiers flags,
            Codice.CM.Common.MergeCloakedInfo cloakedInfo);

        /// <summary>
        /// Gets a <see cref="DiffResult"/> that contains the information of all changes from one changeset to another in its tree structure.
        /// The root directory in the two changesets will be the base of the diff operation.
        /// </summary>
        /// <param name="repId">
        /// <see cref="RepId" /> of the repository the branch belongs to
        /// </param>
        /// <param name="srcCsetId">Source changeset id</param>
        /// <param name="dstCsetId">Destination changeset id</param>
        /// <param name="cmPath">Path to the base of the diff operation</param>
        /// <param name="flags">Flags used for the diff operation</param>
        Codice.CM.Common.DiffResult SubtreeDiff(
            Codice.CM.Common.RepId repId,
            long srcCsetId,
            long dstCsetId,
            string cmPath,
            Codice.CM.Common.Merge.DiffModifiers flags);

        /// <summary>
        /// Moves a given <see cref="ChangesetInfo"/> from the branch where it is currently located to a given branch
        /// </summary>
        /// <param name="repId">
        /// <see cref="RepId" /> of the repository the branch belongs to
        /// </param>
        /// <param name="changesetId"><see cref="ChangesetInfo"/> id to move</param>
        /// <param name="branchId">Target <see cref="BranchInfo"/> id - it is possible to use only the branchId attribute - all other attributes will be ignored</param>
        void MoveChangeset(
            Codice.CM.Common.RepId repId, long changesetId, long branchId);

        /// <summary>
        /// Deletes a given <see cref="ChangesetInfo"/> from a repository.
        /// </summary>
        /// <param name="repId">
        /// <see cref="RepId" /> of the repository the branch belongs to
        /// </param>
        /// <param name="changesetId"><see cref="ChangesetInfo"/> id to delete</param>
        bool DeleteChangeset(
            Codice.CM.Common.RepId repId, long changesetId);

        /// <summary>
        /// Changes the internal repository uts up to the greatest changeset date being stored.
        /// </summary>
        /// <param name="repId">The <see cref="RepId"/> of the repository to change the uts.</param>
        /// <param name="utcTimeTicks">The new repository uts.</param>
        void ResetRepositoryDateIfEmpty(Codice.CM.Common.RepId repId, ulong utcTimeTicks);

        /// <summary>
        /// Overload that looks changesets up by Guid instead of by changeset number.
        /// </summary>
        IList<Codice.CM.Common.ChangesetInfo> GetChangesetsInfo(Codice.CM.Common.RepId repId,
            IList<Guid> csets);

        /// <summary>
        /// Returns the heads on the branch that have not been merged.
        /// </summary>
        IList<Codice.CM.Common.ChangesetInfo> GetNotMergedHeadsOnBranch(Codice.CM.Common.RepId repId,
            long brId);

        /// <summary>
        /// Walks back from the heads and returns the changesets that are not linked to the base
        /// changesets.
        /// </summary>
        IList<Codice.CM.Common.ChangesetInfo> GetUnlinkedFromBaseChangesets(Codice.CM.Common.RepId repId,
            IList<long> baseCsets, IList<long> heads);

        /// <summary>
        /// Same walk as the overload above, with options, and returns a ChangesetWalkResult instead
        /// of a plain list.
        /// </summary>
        Codice.CM.Common.ChangesetWalkResult GetUnlinkedFromBaseChangesets(Codice.CM.Common.RepId repId,
            IList<long> baseCsets, IList<long> heads,
            Codice.CM.Common.ChangesetWalkOptions options);

        /// <summary>
        /// Returns the merge links starting from the given UTC tick value.
        /// </summary>
        IList<Codice.CM.Common.MergeLink> GetMergeLinks(Codice.CM.Common.RepId repId, ulong fromUtcTicks);

        /// <summary>
        /// Builds the tree for the item resolved from the merge source.
        /// </summary>
        Codice.CM.Common.Serialization.SerializedTreeNode GetChangesetTreeForVirtualRevision(
           Codice.CM.Common.MergeSource mergeSource, long itemId);

        /// <summary>
        /// Maps object ids to Guids; the result is an array, expected to follow the order of
        /// objIds.
        /// </summary>
        Guid[] GetObjectGuids(Codice.CM.Common.RepId repId, Codice.CM.Common.Serialization.LongArray objIds);

        /// <summary>
        /// Looks the lock rule up by repository name, not by RepId.
        /// </summary>
        Codice.CM.Common.LockRule GetLockRule(string repname);

        /// <summary>
        /// When dryRun is true the new rule is only checked and not stored.
        /// </summary>
        void AddLockRule(Codice.CM.Common.RepId repId, string newRule, bool dryRun);

        /// <summary>
        /// Locks the items described by the lock source.
        /// </summary>
        void LockItems(Codice.CM.Common.RepId repId, Codice.CM.Common.LockRepSource lockSource);

        /// <summary>
        /// Extended form of LockItems that also takes lock options.
        /// </summary>
        void LockExtendedItems(Codice.CM.Common.RepId repId,
            Codice.CM.Common.ExtendedLockRepSource lockSource,
            Codice.CM.Common.LockOptions options);

        /// <summary>
        /// Changes the locked items of the given branch as editLockType sets.
        /// </summary>
        void EditLockedItems(Codice.CM.Common.RepId repId, long brId,
            Codice.CM.Common.LockRepItem[] items, Codice.CM.Common.EditLockType editLockType);

        /// <summary>
        /// Returns the merges of an object of the given type, filtered by the change type.
        /// </summary>
        Codice.CM.Common.Serialization.SerializedRevisionMerges GetRevisionMerges(Codice.CM.Common.RepId repId,
            long objId, Codice.CM.Common.ObjectType type,
            Codice.CM.Common.MergeChangeType changeType);

        /// <summary>
        /// Lists the bindings files of the repository together with their sizes.
        /// </summary>
        List<Codice.CM.Common.FileWithSize> ListBindingsFiles(Codice.CM.Common.RepId repId);

        /// <summary>
        /// Uploads one bindings file, sent together with its size.
        /// </summary>
        void UploadBindingsFile(Codice.CM.Common.RepId repId, Codice.CM.Common.ObjectDataInfoWithSize file);

        /// <summary>
        /// Downloads the bindings files that match the given names as a single data packet.
        /// </summary>
        Codice.CM.Common.Serialization.DataPacket DownloadBindingsFiles(Codice.CM.Common.RepId repId,
            List<string> names);

        /// <summary>
        /// Only registers a purge for the given file types; the returned Guid is the id used by the
        /// report, execute and unregister calls.
        /// </summary>
        Guid RegisterPurgeRequest(Codice.CM.Common.RepId repId,
            List<Codice.CM.Common.Purge.PurgeFileTypeRequest> fileTypes);

        /// <summary>
        /// Returns false when the request could not be removed, instead of throwing.
        /// </summary>
        bool TryUnregisterPurgeRequest(Guid purgeId);

        /// <summary>
        /// Reports on a purge request registered by RegisterPurgeRequest.
        /// </summary>
        Codice.CM.Common.Purge.PurgeReport GetPurgeReport(Guid purgeId,
            Codice.CM.Common.Purge.PurgeReportOptions options);

        /// <summary>
        /// Paged history of purges; start is the offset and limit the number of entries returned.
        /// </summary>
        Codice.CM.Common.Purge.PurgeHistoryResult GetPurgeHistory(int start, int limit,
            Codice.CM.Common.OrderType sort,
            Codice.CM.Common.Purge.PurgeHistoryOptions options);

        /// <summary>
        /// Runs a registered purge; returns false when it was not run, instead of throwing.
        /// </summary>
        bool TryExecutePurge(Guid purgeId);
    }
}
