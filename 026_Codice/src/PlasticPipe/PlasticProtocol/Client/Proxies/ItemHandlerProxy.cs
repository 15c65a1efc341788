/*
 * Client-side implementation of IItemHandler that forwards each repository operation to a Plastic
 * server through the protocol layer. Every call follows one pattern: build a request message from
 * the arguments, create an empty typed response, pass both to IInvokeMethod.Invoke with the stored
 * PlasticServer and a PlasticMethods identifier, then return the field that Invoke filled in on
 * the response. The only shared state is the server and invoker captured by the constructor, and
 * no method reassigns them. Several calls negotiate the protocol version, either by pinning
 * Version before the first send when no newer feature is requested, or by resending with a set
 * Version after a MethodVersionNotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Purge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

using PlasticPipe.PlasticProtocol.Messages;
using static PlasticPipe.PlasticProtocol.Messages.MethodVersion;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    /// <summary>
    /// Each method allocates its own request and response objects, so calls do not share message
    /// state; only the two fields at the bottom are common to all of them.
    /// </summary>
    public class ItemHandlerProxy : IItemHandler, IPlasticProtocolProxy
    {
        /// <summary>
        /// Both arguments are stored without checks. Every later call passes the server to the
        /// invoker, so a null invoker fails with a NullReferenceException at the first call rather
        /// than here.
        /// </summary>
        public ItemHandlerProxy(PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        # region IItemHandler Members
        /// <summary>
        /// Segments, target volume, comment and base file name travel in one request. A VoidMessage
        /// is still passed because Invoke needs a response object even when nothing is read back.
        /// </summary>
        void IItemHandler.ArchiveData(RepId repId, ArchiveSegment[] segments, Guid volume, string comment, string baseFileName)
        {
            ArchiveDataMessage message = new ArchiveDataMessage();
            message.RepId = repId;
            message.Segments = segments;
            message.Volume = volume;
            message.Comment = comment;
            message.BaseFileName = baseFileName;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.ArchiveData, message, response);
        }

        /// <summary>
        /// Negotiates the version for merge calculation in two stages: an optional pin before
        /// sending, then a single resend at Version 1 if the server rejects the version that was
        /// sent.
        /// </summary>
        MergeResult IItemHandler.CalculateMerge(MergeSource mergeSource)
        {
            CalculateMergeMessage message = new CalculateMergeMessage();
            message.MergeSource = mergeSource;

            // Only a request without cloaking info is pinned to Version 1 up front; a request that
            // carries CloakedInfo is first tried at the version the message was constructed with.
            if (mergeSource.CloakedInfo == null)
                message.Version = 1;

            try
            {
                // Each attempt gets its own response object, so the value returned never mixes
                // data from two sends.
                MergeResultResponseMessage response = new MergeResultResponseMessage();
                mInvokeMethod.Invoke(mServer, PlasticMethods.CalculateMerge, message, response);
                return response.MergeResult;
            }
            catch (MethodVersionNotSupportedException)
            {
                // Reached when the server rejects the version sent. The same message is reused
                // with Version 1, and because this resend sits outside the try, a second rejection
                // propagates to the caller.
                message.Version = 1;

                MergeResultResponseMessage response = new MergeResultResponseMessage();
                mInvokeMethod.Invoke(mServer, PlasticMethods.CalculateMerge, message, response);
                return response.MergeResult;
            }
        }

        /// <summary>
        /// Identifies the target by item id, not revision id. The VoidMessage is filled by Invoke
        /// but never read.
        /// </summary>
        void IItemHandler.ChangeRevisionType(RepId repId, long itemId, EnumRevisionType type)
        {
            ChangeRevisionTypeMessage message = new ChangeRevisionTypeMessage();
            message.RepId = repId;
            message.ItemId = itemId;
            message.RevisionType = type;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.ChangeRevisionType, message, response);
        }

        /// <summary>
        /// Check-in that names the tree by an existing root revision id and uses the CheckIn method
        /// id. The overload below sends a changed-tree description under CheckInChangedTree
        /// instead, and both read CheckInResult from the same response type.
        /// </summary>
        CheckInResult IItemHandler.CheckIn(RepId repId, long brId, long rootRevId, CheckinSource ciSource)
        {
            CheckInMessage message = new CheckInMessage();
            message.RepId = repId;
            message.BranchId = brId;
            message.RootRevId = rootRevId;
            message.CiSource = ciSource;

            CheckInResultResponseMessage response = new CheckInResultResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.CheckIn, message, response);
            return response.CheckInResult;
        }

        /// <summary>
        /// Sends only the changed part of the tree as a SerializedTreeChangedNode; no root revision
        /// id is included.
        /// </summary>
        CheckInResult IItemHandler.CheckIn(
            RepId repId,
            long brId,
            SerializedTreeChangedNode changedTree,
            CheckinSource ciSource)
        {
            CheckInChangedTreeMessage message = new CheckInChangedTreeMessage();
            message.RepId = repId;
            message.BranchId = brId;
            message.ChangedTree = changedTree;
            message.CiSource = ciSource;

            CheckInResultResponseMessage response = new CheckInResultResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.CheckInChangedTree, message, response);
            return response.CheckInResult;
        }

        /// <summary>
        /// Moves changeset changesetId onto branch branchId. The proxy itself reports nothing back
        /// to the caller.
        /// </summary>
        void IItemHandler.MoveChangeset(RepId repId, long changesetId, long branchId)
        {
            MoveChangesetMessage message = new MoveChangesetMessage();
            message.RepId = repId;
            message.ChangesetId = changesetId;
            message.BranchId = branchId;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.MoveChangeset, message, response);
        }

        /// <summary>
        /// The bool is taken straight from the server's BoolResponseMessage; the proxy adds no
        /// meaning of its own to true or false.
        /// </summary>
        bool IItemHandler.DeleteChangeset(RepId repId, long changesetId)
        {
            DeleteChangesetMessage message = new DeleteChangesetMessage();
            message.RepId = repId;
            message.ChangesetId = changesetId;

            BoolResponseMessage response = new BoolResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.DeleteChangeset, message, response);
            return response.Response;
        }

        /// <summary>
        /// Compares two changesets by id using the given DiffModifiers. SubtreeDiff adds a cmpath
        /// to this request, and DiffWithChanges adds pending trees and cloaking info.
        /// </summary>
        DiffResult IItemHandler.Diff(RepId repId, long srcCsetId, long dstCsetId, DiffModifiers flags)
        {
            DiffMessage message = new DiffMessage();
            message.RepId = repId;
            message.SrcCsetId = srcCsetId;
            message.DstCsetId = dstCsetId;
            message.Flags = flags;

            DiffResultResponseMessage response = new DiffResultResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.Diff, message, response);
            return response.DiffResult;
        }

        /// <summary>
        /// Sends both changeset ids along with their changed trees. Unlike CalculateMerge there is
        /// no retry, so a MethodVersionNotSupportedException from Invoke reaches the caller
        /// unchanged.
        /// </summary>
        DiffResult IItemHandler.DiffWithChanges(
            RepId repId,
            long srcCsetId,
            long dstCsetId,
            SerializedTreeChangedNode srcChangedTree,
            SerializedTreeChangedNode dstChangedTree,
            DiffModifiers flags,
            MergeCloakedInfo cloakedInfo)
        {
            DiffWithChangesMessage message = new DiffWithChangesMessage();
            message.RepId = repId;
            message.SrcCsetId = srcCsetId;
            message.DstCsetId = dstCsetId;
            message.SrcChangedTree = srcChangedTree;
            message.DstChangedTree = dstChangedTree;
            message.Flags = flags;
            message.CloakedInfo = cloakedInfo;

            // With no cloaking info the request is pinned to Version 0; when cloakedInfo is set,
            // the message keeps its constructed version and CloakedInfo travels with it.
            if (cloakedInfo == null)
                message.Version = 0;

            DiffResultResponseMessage response = new DiffResultResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.DiffWithChanges, message, response);
            return response.DiffResult;
        }

        /// <summary>
        /// Same request shape as Diff plus CmPath, read from the same DiffResultResponseMessage.
        /// </summary>
        DiffResult IItemHandler.SubtreeDiff(RepId repId, long srcCsetId, long dstCsetId, string cmpath, DiffModifiers flags)
        {
            SubTreeDiffMessage message = new SubTreeDiffMessage();
            message.RepId = repId;
            message.SrcCsetId = srcCsetId;
            message.DstCsetId = dstCsetId;
            message.CmPath = cmpath;
            message.Flags = flags;

            DiffResultResponseMessage response = new DiffResultResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.SubtreeDiff, message, response);
            return response.DiffResult;
        }

        /// <summary>
        /// Sends the raw query string and returns the server's result as a plain object. The proxy
        /// performs no cast, so the caller must know the runtime type.
        /// </summary>
        object IItemHandler.ExecuteQuery(RepId repId, string query)
        {
            ExecuteQueryMessage message = new ExecuteQueryMessage();
            message.RepId = repId;
            message.Query = query;

            ExecuteQueryResultResponseMessage response = new ExecuteQueryResultResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.ExecuteQuery, message, response);
            return response.QueryResult;
        }

        /// <summary>
        /// Runs several queries against several repositories in one request. The request is pinned
        /// to Version 0 unless at least one query asks for pagination or sorting, and a version
        /// rejection from the server is turned into a CmException instead of being retried.
        /// </summary>
        object[] IItemHandler.ExecuteSimpleQuery(
            RepIdArray repIds,
            Query[] queries)
        {
            ExecuteSimpleQueriesMessage message = new ExecuteSimpleQueriesMessage();
            message.RepIds = repIds;
            message.Queries = queries;

            // The flags are ORed, so one paged or sorted query is enough. For example, queries
            // {plain, Limit=50} yield true. An empty array leaves it false, and a null array
            // throws in the foreach before anything is sent.
            bool usePagination = false;
            foreach (Query query in queries)
            {
                usePagination |= UsePaginationOrSorting(query);
            }

            // Version 0 is used only when no query needs paging or sorting; otherwise the message
            // keeps its constructed version.
            if (!usePagination)
                message.Version = 0;

            try
            {
                QueryResultArrayResponseMessage response = new QueryResultArrayResponseMessage();
                mInvokeMethod.Invoke(mServer, PlasticMethods.ExecuteSimpleQueries, message, response);
                return response.QueryResults;
            }
            catch (MethodVersionNotSupportedException)
            {
                // The version rejection is replaced by a CmException that carries this key and the
                // server's OriginalUrl. This happens even when Version 0 was already pinned,
                // because the catch does not check which version was sent.
                throw new CmException(
                    "FIND_SORTING_PAGINATION_NOT_SUPPORTED",
                    mServer.OriginalUrl);
            }
        }

        /// <summary>
        /// Single-query form with the same rule: UsePaginationOrSorting on this one query decides
        /// whether Version 0 is pinned.
        /// </summary>
        object IItemHandler.ExecuteSimpleQuery(
            RepId repId,
            Query query)
        {
            ExecuteSimpleQueryMessage message = new ExecuteSimpleQueryMessage();
            message.RepId = repId;
            message.Query = query;

            if (!UsePaginationOrSorting(query))
                message.Version = 0;

            try
            {
                QueryResultResponseMessage response = new QueryResultResponseMessage();
                mInvokeMethod.Invoke(mServer, PlasticMethods.ExecuteSimpleQuery, message, response);
                return response.QueryResult;
            }
            catch (MethodVersionNotSupportedException)
            {
                // Same translation as the array overload: no resend, just a CmException naming the
                // server URL.
                throw new CmException(
                    "FIND_SORTING_PAGINATION_NOT_SUPPORTED",
                    mServer.OriginalUrl);
            }
        }

        QueryResultWithOffset IItemHandler.ExecuteSimpleQueryWithOffsetResult(
            RepId repId,
            Query query,
            EnumQueryDirection direction)
        {
            throw new NotImplementedException(
                "ExecuteSimpleQueryWithOffsetResult is only used by the WebApi at the moment");
        }

        /// <summary>
        /// Takes the whole RevisionInfo rather than ids, and the annotate result comes back as a
        /// single AnnotateNode tree.
        /// </summary>
        AnnotateNode IItemHandler.GetAnnotate(RevisionInfo revInfo)
        {
            GetAnnotateMessage message = new GetAnnotateMessage();
            message.RevisionInfo = revInfo;

            AnnotateNodeResponseMessage response = new AnnotateNodeResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetAnnotate, message, response);
            return response.Node;
        }

        /// <summary>
        /// Same AnnotateNode response as GetAnnotate, scoped by branch id, item id and revision id.
        /// The changeset variant below differs only in sending CsetId in place of BranchId.
        /// </summary>
        AnnotateNode IItemHandler.GetAnnotateGraphForBranchDifferences(
            RepId repId,
            long brId,
            long itemId,
            long revId)
        {
            GetAnnotateGraphForBranchDifferencesMessage message = new GetAnnotateGraphForBranchDifferencesMessage();
            message.RepId = repId;
            message.BranchId = brId;
            message.ItemId = itemId;
            message.RevId = revId;

            AnnotateNodeResponseMessage response = new AnnotateNodeResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetAnnotateGraphForBranchDifferences, message, response);
            return response.Node;
        }

        /// <summary>
        /// Sends the changeset id under CsetId and otherwise mirrors the branch variant.
        /// </summary>
        AnnotateNode IItemHandler.GetAnnotateGraphForChangesetDifferences(
            RepId repId,
            long csetId,
            long itemId,
            long revId)
        {
            GetAnnotateGraphForChangesetDifferencesMessage message =
                new GetAnnotateGraphForChangesetDifferencesMessage();
            message.RepId = repId;
            message.CsetId = csetId;
            message.ItemId = itemId;
            message.RevId = revId;

            AnnotateNodeResponseMessage response = new AnnotateNodeResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetAnnotateGraphForChangesetDifferences, message, response);
            return response.Node;
        }

        /// <summary>
        /// Looks up a changeset by number. The Guid overload below uses a separate method id but
        /// reads the same ChangesetInfoResponseMessage.
        /// </summary>
        ChangesetInfo IItemHandler.GetChangesetInfo(
            RepId repId,
            long csNumber)
        {
            GetChangesetInfoByCsetNumberMessage message = new GetChangesetInfoByCsetNumberMessage();
            message.RepId = repId;
            message.CsetNumber = csNumber;

            ChangesetInfoResponseMessage response = new ChangesetInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetChangesetInfoByNumber, message, response);
            return response.CsetInfo;
        }

        /// <summary>
        /// Looks up a changeset by Guid, set on the message's GUID property.
        /// </summary>
        ChangesetInfo IItemHandler.GetChangesetInfo(
            RepId repId,
            Guid csGuid)
        {
            GetChangesetInfoByGuidMessage message = new GetChangesetInfoByGuidMessage();
            message.RepId = repId;
            message.GUID = csGuid;

            ChangesetInfoResponseMessage response = new ChangesetInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetChangesetInfoByGuid, message, response);
            return response.CsetInfo;
        }

        /// <summary>
        /// Bulk lookup keyed by Guid. Both bulk lookups read ChangesetsInfo from
        /// ChangesetInfoListResponseMessage; the next one is keyed by changeset number.
        /// </summary>
        IList<ChangesetInfo> IItemHandler.GetChangesetsInfo(
            RepId repId,
            IList<Guid> csets)
        {
            GetChangesetsInfoByGuidMessage message = new GetChangesetsInfoByGuidMessage();
            message.RepId = repId;
            message.GUIDS = csets;

            ChangesetInfoListResponseMessage response = new ChangesetInfoListResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetChangesetsInfoByGuid, message, response);
            return response.ChangesetsInfo;
        }

        /// <summary>
        /// Bulk lookup by changeset number. The proxy does not check that the returned list matches
        /// the requested numbers in count or order.
        /// </summary>
        List<ChangesetInfo> IItemHandler.GetChangesetsInfo(
            RepId repId,
            List<long> csNumbers)
        {
            GetChangesetsInfoByCsetNumberMessage message = new GetChangesetsInfoByCsetNumberMessage();
            message.RepId = repId;
            message.CsetNumbers = csNumbers;

            ChangesetInfoListResponseMessage response = new ChangesetInfoListResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetChangesetsInfoByNumber, message, response);
            return response.ChangesetsInfo;
        }

        /// <summary>
        /// Returns the tree for a changeset number, with cmpath and TreeOptions forwarded
        /// unchanged.
        /// </summary>
        SerializedTreeNode IItemHandler.GetChangesetTree(
            RepId repId,
            long csetNumber,
            string cmpath,
            TreeOptions options)
        {
            GetChangesetTreeMessage message = new GetChangesetTreeMessage();
            message.RepId = repId;
            message.CsetNumber = csetNumber;
            message.CmPath = cmpath;
            message.TreeOptions = options;

            SerializedTreeNodeResponseMessage response = new SerializedTreeNodeResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetChangesetTree, message, response);
            return response.TreeNode;
        }

        /// <summary>
        /// Same request as GetChangesetTree plus cloaking rules, a mount path and CloakedOptions.
        /// The response type is shared with every SerializedTreeNode call in this class.
        /// </summary>
        SerializedTreeNode IItemHandler.GetChangesetCloakedTree(
            RepId repId,
            long csetNumber,
            string cmpath,
            TreeOptions treeOptions,
            List<string> cloakedRules,
            string mountPath,
            CloakedOptions cloakedOptions)
        {
            GetChangesetCloakedTreeMessage message = new GetChangesetCloakedTreeMessage();
            message.RepId = repId;
            message.CsetNumber = csetNumber;
            message.CmPath = cmpath;
            message.TreeOptions = treeOptions;
            message.CloakedRules = cloakedRules;
            message.MountPath = mountPath;
            message.CloakedOptions = cloakedOptions;

            SerializedTreeNodeResponseMessage response = new SerializedTreeNodeResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetChangesetCloakedTree, message, response);
            return response.TreeNode;
        }

        /// <summary>
        /// Identifies the changeset through one of its revisions by id. Note the message property
        /// is Options here, not TreeOptions.
        /// </summary>
        SerializedTreeNode IItemHandler.GetChangesetTreeForRevision(
            RepId repId,
            long revId,
            TreeOptions options)
        {
            GetChangesetTreeForRevisionMessage message = new GetChangesetTreeForRevisionMessage();
            message.RepId = repId;
            message.RevId = revId;
            message.Options = options;

            SerializedTreeNodeResponseMessage response = new SerializedTreeNodeResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetChangesetTreeForRevision, message, response);
            return response.TreeNode;
        }

        /// <summary>
        /// Same as the revision-id form but resolves the revision from a RevSpec.
        /// </summary>
        SerializedTreeNode IItemHandler.GetChangesetTreeForRevisionByRevSpec(
            RepId repId,
            RevSpec revSpec,
            TreeOptions options)
        {
            GetChangesetTreeForRevisionByRevSpecMessage message = new GetChangesetTreeForRevisionByRevSpecMessage();
            message.RepId = repId;
            message.RevSpec = revSpec;
            message.Options = options;

            SerializedTreeNodeResponseMessage response = new SerializedTreeNodeResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetChangesetTreeForRevisionByRevSpec, message, response);
            return response.TreeNode;
        }

        /// <summary>
        /// Cloaked variant of the RevSpec lookup, carrying the same cloaking fields as
        /// GetChangesetCloakedTree.
        /// </summary>
        SerializedTreeNode IItemHandler.GetChangesetCloakedTreeForRevisionByRevSpec(
            RepId repId,
            RevSpec revSpec,
            string cmPath,
            TreeOptions treeOptions,
            List<string> cloakedRules,
            string mountPath,
            CloakedOptions cloakedOptions)
        {
            GetChangesetCloakedTreeForRevisionByRevSpecMessage message =
                new GetChangesetCloakedTreeForRevisionByRevSpecMessage();
            message.RepId = repId;
            message.RevSpec = revSpec;
            message.CmPath = cmPath;
            message.TreeOptions = treeOptions;
            message.CloakedRules = cloakedRules;
            message.MountPath = mountPath;
            message.CloakedOptions = cloakedOptions;

            SerializedTreeNodeResponseMessage response = new SerializedTreeNodeResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetChangesetCloakedTreeForRevisionByRevSpec, message, response);
            return response.TreeNode;
        }

        /// <summary>
        /// Builds the tree from a MergeSource rather than a stored changeset, for the item itemId.
        /// </summary>
        SerializedTreeNode IItemHandler.GetChangesetTreeForVirtualRevision(
            MergeSource mergeSource,
            long itemId)
        {
            GetChangesetTreeForVirtualRevisionMessage message = new GetChangesetTreeForVirtualRevisionMessage();
            message.MergeSource = mergeSource;
            message.ItemId = itemId;

            SerializedTreeNodeResponseMessage response = new SerializedTreeNodeResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetChangesetTreeForVirtualRevision, message, response);
            return response.TreeNode;
        }

        /// <summary>
        /// Branch lookup returning a single ChangesetInfo. GetLastChangesetOnBranch and
        /// GetParentChangesetForBranch follow the same shape.
        /// </summary>
        ChangesetInfo IItemHandler.GetFirstChangesetOnBranch(
            RepId repId,
            long brId)
        {
            GetFirstChangesetOnBranchMessage message = new GetFirstChangesetOnBranchMessage();
            message.RepId = repId;
            message.BranchId = brId;

            ChangesetInfoResponseMessage response = new ChangesetInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetFirstChangesetOnBranch, message, response);
            return response.CsetInfo;
        }


        /// <summary>
        /// Fetches item metadata by item id from ItemInfoResponseMessage.
        /// </summary>
        ItemInfo IItemHandler.GetItemInfo(
            RepId repId,
            long itemId)
        {
            GetItemInfoMessage message = new GetItemInfoMessage();
            message.RepId = repId;
            message.ItemId = itemId;

            ItemInfoResponseMessage response = new ItemInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetItemInfo, message, response);
            return response.ItemInfo;
        }

        /// <summary>
        /// Counterpart of GetFirstChangesetOnBranch with its own message type and method id.
        /// </summary>
        ChangesetInfo IItemHandler.GetLastChangesetOnBranch(
            RepId repId,
            long brId)
        {
            GetLastChangesetOnBranchMessage message = new GetLastChangesetOnBranchMessage();
            message.RepId = repId;
            message.BranchId = brId;

            ChangesetInfoResponseMessage response = new ChangesetInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetLastChangesetOnBranch, message, response);
            return response.CsetInfo;
        }

        /// <summary>
        /// Reuses GetLastChangesetOnBranchMessage with only RepId set, leaving BranchId at the
        /// message's initial value, but sends it under GetNewestChangesetForRepository, so the
        /// server method decides how the message is read.
        /// </summary>
        ChangesetInfo IItemHandler.GetNewestChangesetForRepository(
            RepId repId)
        {
            GetLastChangesetOnBranchMessage message = new GetLastChangesetOnBranchMessage
            {
                RepId = repId
            };

            ChangesetInfoResponseMessage response = new ChangesetInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetNewestChangesetForRepository, message, response);
            return response.CsetInfo;
        }

        /// <summary>
        /// Returns SerializedSelectorContent rather than a SerializedTreeNode, read from its own
        /// response type.
        /// </summary>
        SerializedSelectorContent IItemHandler.GetLastChangesetTreeOnBranch(
            RepId repId,
            long brId,
            string cmpath,
            TreeOptions options)
        {
            GetLastChangesetTreeOnBranchMessage message = new GetLastChangesetTreeOnBranchMessage();
            message.RepId = repId;
            message.BranchId = brId;
            message.CmPath = cmpath;
            message.TreeOptions = options;

            SerializedSelectorContentResponseMessage response = new SerializedSelectorContentResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetLastChangesetTreeOnBranch, message, response);
            return response.SelectorContent;
        }

        /// <summary>
        /// Cloaked form of GetLastChangesetTreeOnBranch, with the same cloaking fields as the other
        /// cloaked calls.
        /// </summary>
        SerializedSelectorContent IItemHandler.GetLastChangesetCloakedTreeOnBranch(
            RepId repId,
            long brId,
            string cmpath,
            TreeOptions treeOptions,
            List<string> cloakedRules,
            string mountPath,
            CloakedOptions cloakedOptions)
        {
            GetLastChangesetCloakedTreeOnBranchMessage message = new GetLastChangesetCloakedTreeOnBranchMessage();
            message.RepId = repId;
            message.BranchId = brId;
            message.CmPath = cmpath;
            message.TreeOptions = treeOptions;
            message.CloakedRules = cloakedRules;
            message.MountPath = mountPath;
            message.CloakedOptions = cloakedOptions;

            SerializedSelectorContentResponseMessage response = new SerializedSelectorContentResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetLastChangesetCloakedTreeOnBranch, message, response);
            return response.SelectorContent;
        }

        /// <summary>
        /// Returns the server's string array as is; its length is not checked against itemIds.
        /// </summary>
        string[] IItemHandler.GetLastItemNames(
            RepId repId,
            LongArray itemIds)
        {
            GetLastItemNamesMessage message = new GetLastItemNamesMessage();
            message.RepId = repId;
            message.ItemIds = itemIds;

            StringArrayResponseMessage response = new StringArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetLastItemNames, message, response);
            return response.Response;
        }

        /// <summary>
        /// Works in the reverse order from the cloaking cases. The first send always uses the
        /// message's constructed version, and only a MethodVersionNotSupportedException triggers a
        /// resend pinned to Version 1. A second rejection propagates to the caller.
        /// </summary>
        LockRule IItemHandler.GetLockRule(string repname)
        {
            GetLockRuleMessage message = new GetLockRuleMessage();
            message.RepName = repname;

            try
            {
                LockRuleResponseMessage response = new LockRuleResponseMessage();
                mInvokeMethod.Invoke(mServer, PlasticMethods.GetLockRule, message, response);
                return response.LockRule;
            }
            catch (MethodVersionNotSupportedException)
            {
                message.Version = 1;

                LockRuleResponseMessage response = new LockRuleResponseMessage();
                mInvokeMethod.Invoke(mServer, PlasticMethods.GetLockRule, message, response);
                return response.LockRule;
            }
        }

        /// <summary>
        /// Forwards dryRun unchanged; nothing is returned, whether or not the call is a dry run.
        /// </summary>
        void IItemHandler.AddLockRule(RepId repId, string newRule, bool dryRun)
        {
            AddLockRuleMessage message = new AddLockRuleMessage();
            message.RepId = repId;
            message.NewRule = newRule;
            message.DryRun = dryRun;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.AddLockRule, message, response);
        }

        /// <summary>
        /// fromUtcTicks is an unsigned UTC tick count sent as given; the list comes from
        /// MergeLinkListResponseMessage.
        /// </summary>
        IList<MergeLink> IItemHandler.GetMergeLinks(RepId repId, ulong fromUtcTicks)
        {
            GetMergeLinksMessage message = new GetMergeLinksMessage();
            message.RepId = repId;
            message.FromUtcTicks = fromUtcTicks;

            MergeLinkListResponseMessage response = new MergeLinkListResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetMergeLinks, message, response);
            return response.MergeLinks;
        }

        /// <summary>
        /// Asks for size new ids and returns a non-generic IList whose element type this proxy does
        /// not fix.
        /// </summary>
        IList IItemHandler.GetNewRepositoryIds(RepId repId, int size)
        {
            GetNewRepositoryIdsMessage message = new GetNewRepositoryIdsMessage();
            message.RepId = repId;
            message.Size = size;

            NewRepositoryIdsResponseMessage response = new NewRepositoryIdsResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetNewRepositoryIds, message, response);
            return response.NewRepositoryIds;
        }

        /// <summary>
        /// Returns unmerged head changesets of a branch using the shared list response type.
        /// </summary>
        IList<ChangesetInfo> IItemHandler.GetNotMergedHeadsOnBranch(
            RepId repId,
            long brId)
        {
            GetNotMergedHeadsOnBranchMessage message = new GetNotMergedHeadsOnBranchMessage();
            message.RepId = repId;
            message.BranchId = brId;

            ChangesetInfoListResponseMessage response = new ChangesetInfoListResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetNotMergedHeadsOnBranch, message, response);
            return response.ChangesetsInfo;
        }

        /// <summary>
        /// segment selects which piece of the object's data the server returns in the DataPacket.
        /// </summary>
        DataPacket IItemHandler.GetObjectData(
            RepId repId,
            long objId,
            EnumDataType dataType,
            ulong segment)
        {
            GetObjectDataMessage message = new GetObjectDataMessage();
            message.RepId = repId;
            message.ObjId = objId;
            message.DataType = dataType;
            message.Segment = segment;

            DataPacketMessage response = new DataPacketMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetObjectData, message, response);
            return response.DataPacket;
        }

        /// <summary>
        /// Maps object ids to Guids through GuidArrayResponseMessage. The proxy does not check that
        /// the array length matches objIds.
        /// </summary>
        Guid[] IItemHandler.GetObjectGuids(RepId repId, LongArray objIds)
        {
            GetObjectGuidsMessage message = new GetObjectGuidsMessage();
            message.RepId = repId;
            message.ObjIds = objIds;

            GuidArrayResponseMessage response = new GuidArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetObjectGuids, message, response);
            return response.GUIDs;
        }


        /// <summary>
        /// Batch form of GetObjectData. Ids, types and segments are sent as separate arrays without
        /// any length check here.
        /// </summary>
        DataPacket IItemHandler.GetObjectsData(RepId repId, LongArray revIds, EnumDataType[] types, ULongArray segments)
        {
            GetObjectsDataMessage message = new GetObjectsDataMessage();
            message.RepId = repId;
            message.RevIds = revIds;
            message.Types = types;
            message.Segments = segments;

            DataPacketMessage response = new DataPacketMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetObjectsData, message, response);
            return response.DataPacket;
        }

        /// <summary>
        /// Returns the changeset a branch starts from, using the shared ChangesetInfo response.
        /// </summary>
        ChangesetInfo IItemHandler.GetParentChangesetForBranch(
            RepId repId,
            long brId)
        {
            GetParentChangesetForBranchMessage message = new GetParentChangesetForBranchMessage();
            message.RepId = repId;
            message.BranchId = brId;

            ChangesetInfoResponseMessage response = new ChangesetInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetParentChangesetForBranch, message, response);
            return response.CsetInfo;
        }

        /// <summary>
        /// Requests the tree by changeset id (CsetId), not by changeset number as GetChangesetTree
        /// does.
        /// </summary>
        SerializedTreeNode IItemHandler.GetPartialChangesetTree(
            RepId repId,
            long csetId)
        {
            GetPartialChangesetTreeMessage message = new GetPartialChangesetTreeMessage();
            message.RepId = repId;
            message.CsetId = csetId;

            SerializedTreeNodeResponseMessage response = new SerializedTreeNodeResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetPartialChangesetTree, message, response);
            return response.TreeNode;
        }

        object IItemHandler.GetReleaseDiagramInfo(RepId repId, long utcStartTicks, long utcEndTicks, int stage)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Declared public rather than as an explicit interface member, so it can also be called on
        /// an ItemHandlerProxy reference. The time window is sent as two UTC tick values.
        /// </summary>
        public BranchExplorerData GetBranchExplorer(RepId repId, long utcStartTicks, long utcEndTicks)
        {
            GetBranchExplorerMessage message = new GetBranchExplorerMessage();
            message.RepId = repId;
            message.UtcStartTicks = utcStartTicks;
            message.UtcEndTicks = utcEndTicks;

            BranchExplorerDataResponseMessage response = new BranchExplorerDataResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetBranchExplorer, message, response);
            return response.BranchExplorerData;
        }

        /// <summary>
        /// Lists the children of one directory revision.
        /// </summary>
        ChildItem[] IItemHandler.GetRevisionChildren(RepId repId,
                                                     long directoryRevisionId)
        {
            GetRevisionChildrenMessage message = new GetRevisionChildrenMessage();
            message.RepId = repId;
            message.DirectoryRevisionId = directoryRevisionId;

            ChildItemArrayResponseMessage response = new ChildItemArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetRevisionChildren, message, response);
            return response.ChildItems;
        }

        /// <summary>
        /// The first send uses the constructed version. On rejection the same message is resent at
        /// Version 0, outside the try, so a further rejection propagates to the caller.
        /// </summary>
        HistoryBase[] IItemHandler.GetRevisionHistory(
            RepId repId,
            long itemId)
        {
            GetRevisionHistoryMessage message = new GetRevisionHistoryMessage();
            message.RepId = repId;
            message.ItemId = itemId;

            try
            {
                HistoryBaseArrayResponseMessage response = new HistoryBaseArrayResponseMessage();
                mInvokeMethod.Invoke(mServer, PlasticMethods.GetRevisionHistory, message, response);
                return response.History;
            }
            catch (MethodVersionNotSupportedException)
            {
                message.Version = 0;

                HistoryBaseArrayResponseMessage response = new HistoryBaseArrayResponseMessage();
                mInvokeMethod.Invoke(mServer, PlasticMethods.GetRevisionHistory, message, response);
                return response.History;
            }
        }

        /// <summary>
        /// Single revision lookup by id. ResolveRevSpec reads the same response type.
        /// </summary>
        RevisionInfo IItemHandler.GetRevisionInfo(
            RepId repId,
            long revisionId)
        {
            GetRevisionInfoMessage message = new GetRevisionInfoMessage();
            message.RepId = repId;
            message.RevisionId = revisionId;

            RevisionInfoResponseMessage response = new RevisionInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetRevisionInfo, message, response);
            return response.RevisionInfo;
        }

        /// <summary>
        /// Sends the object id with its ObjectType and MergeChangeType to filter which merges come
        /// back.
        /// </summary>
        SerializedRevisionMerges IItemHandler.GetRevisionMerges(
            RepId repId,
            long objId,
            ObjectType type,
            MergeChangeType changeType)
        {
            GetRevisionMergesMessage message = new GetRevisionMergesMessage();
            message.RepId = repId;
            message.ObjId = objId;
            message.ObjectType = type;
            message.MergeChangeType = changeType;

            SerializedRevisionMergesResponseMessage response = new SerializedRevisionMergesResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetRevisionMerges, message, response);
            return response.RevisionMerges;
        }

        /// <summary>
        /// Bulk form of GetRevisionInfo returning a RevisionInfoArray.
        /// </summary>
        RevisionInfoArray IItemHandler.GetRevisionsInfo(
            RepId repId,
            List<long> revisionIds)
        {
            GetRevisionsInfoMessage message = new GetRevisionsInfoMessage();
            message.RepId = repId;
            message.RevisionIds = revisionIds;

            RevisionInfoArrayResponseMessage response = new RevisionInfoArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetRevisionsInfo, message, response);
            return response.RevisionInfos;
        }

        /// <summary>
        /// Shares HistoryBaseArrayResponseMessage with GetRevisionHistory but has no version
        /// fallback.
        /// </summary>
        HistoryBase[] IItemHandler.GetRevisionTree(
            RepId repId,
            long itemId)
        {
            GetRevisionTreeMessage message = new GetRevisionTreeMessage();
            message.RepId = repId;
            message.ItemId = itemId;

            HistoryBaseArrayResponseMessage response = new HistoryBaseArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetRevisionTree, message, response);
            return response.History;
        }

        /// <summary>
        /// Sends base changesets and heads as two lists and returns ChangesetInfo entries.
        /// </summary>
        IList<ChangesetInfo> IItemHandler.GetUnlinkedFromBaseChangesets(
            RepId repId,
            IList<long> baseCsets,
            IList<long> heads)
        {
            GetUnlinkedFromBaseChangesetMessage message = new GetUnlinkedFromBaseChangesetMessage();
            message.RepId = repId;
            message.BaseCsets = baseCsets;
            message.Heads = heads;

            ChangesetInfoListResponseMessage response = new ChangesetInfoListResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetUnlinkedFromBaseChangesets, message, response);
            return response.ChangesetsInfo;
        }

        ChangesetWalkResult IItemHandler.GetUnlinkedFromBaseChangesets(
            RepId repId,
            IList<long> baseCsets,
            IList<long> heads,
            ChangesetWalkOptions options)
        {
            throw new NotImplementedException();
        }

        CalculateMergeResult IItemHandler.InternalCalculateMergeToForXlink(MergeSource mergeSource)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Locks items described by a LockRepSource; nothing is returned.
        /// </summary>
        void IItemHandler.LockItems(RepId repId, LockRepSource lockSource)
        {
            LockItemsMessage message = new LockItemsMessage();
            message.RepId = repId;
            message.LockSource = lockSource;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.LockItems, message, response);
        }

        /// <summary>
        /// Sent under the same PlasticMethods.LockItems identifier as LockItems, but with
        /// LockExtendedItemsMessage and LockOptions.
        /// </summary>
        void IItemHandler.LockExtendedItems(
            RepId repId,
            ExtendedLockRepSource lockSource,
            LockOptions options)
        {
            LockExtendedItemsMessage message = new LockExtendedItemsMessage();
            message.RepId = repId;
            message.LockSource = lockSource;
            message.Options = options;

            // With LockOptions.None the request is pinned to Version 2; any other options keep the
            // constructed version. There is no fallback if the server rejects it.
            if (options == LockOptions.None)
                message.Version = 2;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.LockItems, message, response);
        }

        /// <summary>
        /// Follows the same pattern as GetLockRule: the first send uses the constructed version,
        /// and a version rejection leads to one resend at Version 1.
        /// </summary>
        MergeToResult IItemHandler.MergeTo(
            MergeSource mergeSource,
            string comment)
        {
            MergeToMessage message = new MergeToMessage();
            message.MergeSource = mergeSource;
            message.Comment = comment;

            MergeToResultResponseMessage response = new MergeToResultResponseMessage();

            try
            {
                mInvokeMethod.Invoke(mServer, PlasticMethods.MergeTo, message, response);
            }
            catch (MethodVersionNotSupportedException)
            {
                message.Version = 1;
                // A new response replaces the one passed to the failed call, so the returned
                // MergeToResult comes only from the retry.
                response = new MergeToResultResponseMessage();
                mInvokeMethod.Invoke(mServer, PlasticMethods.MergeTo, message, response);
            }

            return response.MergeToResult;
        }

        MergeToResult IItemHandler.InternalMergeToWithEncryption(
            MergeSource mergeSource,
            string comment,
            EncryptionSettings encryptionSettings)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends object ids whose file data is to be removed; nothing is returned.
        /// </summary>
        void IItemHandler.RemoveFilesData(RepId repId, LongArray objIds)
        {
            RemoveFilesDataMessage message = new RemoveFilesDataMessage();
            message.RepId = repId;
            message.ObjIds = objIds;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.RemoveFilesData, message, response);
        }

        /// <summary>
        /// The proxy performs no emptiness check itself; it only sends the repository id and tick
        /// value.
        /// </summary>
        void IItemHandler.ResetRepositoryDateIfEmpty(RepId repId, ulong utcTimeTicks)
        {
            ResetRepositoryDateIfEmptyMessage message = new ResetRepositoryDateIfEmptyMessage();
            message.RepId = repId;
            message.UtcTimeTicks = utcTimeTicks;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.ResetRepositoryDateIfEmpty, message, response);
        }

        /// <summary>
        /// Resolves a RevSpec to a RevisionInfo through the same response type as GetRevisionInfo.
        /// </summary>
        RevisionInfo IItemHandler.ResolveRevSpec(RepId repId, RevSpec spec)
        {
            ResolveRevSpecMessage message = new ResolveRevSpecMessage();
            message.RepId = repId;
            message.Spec = spec;

            RevisionInfoResponseMessage response = new RevisionInfoResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.ResolveRevSpec, message, response);
            return response.RevisionInfo;
        }

        /// <summary>
        /// Uploads one segment of one object's data.
        /// </summary>
        void IItemHandler.SetObjectData(
            RepId repId,
            long objId,
            BaseObjectDataInfo data,
            ulong segment)
        {
            SetObjectDataMessage message = new SetObjectDataMessage();
            message.RepId = repId;
            message.ObjId = objId;
            message.Data = data;
            message.Segment = segment;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.SetObjectData, message, response);
        }

        /// <summary>
        /// Batch form of SetObjectData. The three arrays are sent as given, without any length
        /// check.
        /// </summary>
        void IItemHandler.SetObjectsData(
            RepId repId,
            LongArray objId,
            BaseObjectDataInfo[] data,
            ULongArray segment)
        {
            SetObjectsDataMessage message = new SetObjectsDataMessage();
            message.RepId = repId;
            message.ObjIds = objId;
            message.Data = data;
            message.Segments = segment;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.SetObjectsData, message, response);
        }

        /// <summary>
        /// Takes the same changed-tree input as the CheckInChangedTree overload but returns an
        /// array of CheckinException objects instead of a CheckInResult; nothing in the proxy
        /// throws them.
        /// </summary>
        CheckinException[] IItemHandler.TryCheckIn(
            RepId repId,
            long brId,
            SerializedTreeChangedNode changedTree,
            TryCheckinSource tryCiSource)
        {
            TryCheckInMessage message = new TryCheckInMessage();
            message.RepId = repId;
            message.BranchId = brId;
            message.ChangedTree = changedTree;
            message.TryCiSource = tryCiSource;

            CheckInExceptionArrayResponseMessage response = new CheckInExceptionArrayResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.TryCheckIn, message, response);
            return response.CheckInExceptionArray;
        }

        /// <summary>
        /// Takes revision ids, whereas ArchiveData takes segments and a volume.
        /// </summary>
        void IItemHandler.UnarchiveData(RepId repId, LongArray revIds)
        {
            UnarchiveDataMessage message = new UnarchiveDataMessage();
            message.RepId = repId;
            message.RevIds = revIds;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.UnarchiveData, message, response);
        }

        /// <summary>
        /// Edits locked items on a branch, with the same MethodVersionNotSupportedException
        /// fallback pattern used elsewhere.
        /// </summary>
        void IItemHandler.EditLockedItems(
            RepId repId,
            long brId,
            LockRepItem[] items,
            EditLockType editLockType)
        {
            EditLockedItemsMessage message = new EditLockedItemsMessage();
            message.RepId = repId;
            message.BranchId = brId;
            message.LockItems = items;
            message.EditLockType = editLockType;

            VoidMessage response = new VoidMessage();

            try
            {
                mInvokeMethod.Invoke(mServer, PlasticMethods.EditLockedItems, message, response);
            }
            catch (MethodVersionNotSupportedException)
            {
                // Against a server that rejects the version, an UpdateLockedRevision edit is
                // dropped: the method returns without resending and without any error. Any other
                // edit type is resent at Version 1.
                if (editLockType == EditLockType.UpdateLockedRevision)
                    return;

                message.Version = 1;
                response = new VoidMessage();
                mInvokeMethod.Invoke(mServer, PlasticMethods.EditLockedItems, message, response);
            }
        }

        /// <summary>
        /// Sends a RepObjectInfo to update one repository object.
        /// </summary>
        void IItemHandler.UpdateObject(RepId repId, RepObjectInfo repObjInfo)
        {
            UpdateObjectMessage message = new UpdateObjectMessage();
            message.RepId = repId;
            message.RepObjectInfo = repObjInfo;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.UpdateObject, message, response);
        }

        /// <summary>
        /// Lists binding files with their sizes for one repository.
        /// </summary>
        List<FileWithSize> IItemHandler.ListBindingsFiles(RepId repId)
        {
            ListBindingFilesMessage message = new ListBindingFilesMessage();
            message.RepId = repId;

            FileWithSizeListResponseMessage response = new FileWithSizeListResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.ListBindingsFiles, message, response);
            return response.FilesWithSize;
        }

        /// <summary>
        /// Downloads the named binding files into a single DataPacket.
        /// </summary>
        DataPacket IItemHandler.DownloadBindingsFiles(
            RepId repId,
            List<string> names)
        {
            DownloadBindingsFilesMessage message = new DownloadBindingsFilesMessage();
            message.RepId = repId;
            message.FileNames = names;

            DataPacketMessage response = new DataPacketMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.DownloadBindingsFiles, message, response);
            return response.DataPacket;
        }

        /// <summary>
        /// Uploads one binding file, passed as an ObjectDataInfoWithSize.
        /// </summary>
        void IItemHandler.UploadBindingsFile(RepId repId, ObjectDataInfoWithSize file)
        {
            UploadBindingsFileMessage message = new UploadBindingsFileMessage();
            message.RepId = repId;
            message.File = file;

            VoidMessage response = new VoidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.UploadBindingsFile, message, response);
        }

        /// <summary>
        /// Returns the Guid the server assigns. GetPurgeReport, TryExecutePurge and
        /// TryUnregisterPurgeRequest all take that Guid.
        /// </summary>
        Guid IItemHandler.RegisterPurgeRequest(
            RepId repId,
            List<PurgeFileTypeRequest> fileTypes)
        {
            RegisterPurgeRequestMessage message = new RegisterPurgeRequestMessage();
            message.RepId = repId;
            message.FileTypes = fileTypes;

            GuidMessage response = new GuidMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.RegisterPurgeRequest, message, response);
            return response.Guid;
        }

        /// <summary>
        /// GuidMessage serves as the request here, while RegisterPurgeRequest uses it as the
        /// response.
        /// </summary>
        bool IItemHandler.TryUnregisterPurgeRequest(Guid purgeId)
        {
            GuidMessage message = new GuidMessage();
            message.Guid = purgeId;

            BoolResponseMessage response = new BoolResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.TryUnregisterPurgeRequest, message, response);
            return response.Response;
        }

        /// <summary>
        /// Fetches the report for a registered purge Guid, filtered by PurgeReportOptions.
        /// </summary>
        PurgeReport IItemHandler.GetPurgeReport(Guid purgeId, PurgeReportOptions options)
        {
            GetPurgeReportMessage message = new GetPurgeReportMessage();
            message.PurgeId = purgeId;
            message.Options = options;

            PurgeReportMessage response = new PurgeReportMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetPurgeReport, message, response);
            return response.PurgeReport;
        }

        /// <summary>
        /// Paging and sort values are forwarded unchanged. No repository id is sent.
        /// </summary>
        PurgeHistoryResult IItemHandler.GetPurgeHistory(
            int start,
            int limit,
            OrderType sort,
            PurgeHistoryOptions options)
        {
            GetPurgeHistoryMessage message = new GetPurgeHistoryMessage();
            message.Start = start;
            message.Limit = limit;
            message.Sort = sort;
            message.Options = options;

            PurgeHistoryResultMessage response = new PurgeHistoryResultMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.GetPurgeHistory, message, response);
            return response.HistoryResult;
        }

        /// <summary>
        /// Like TryUnregisterPurgeRequest: sends the purge Guid and returns the server's bool.
        /// </summary>
        bool IItemHandler.TryExecutePurge(Guid purgeId)
        {
            GuidMessage message = new GuidMessage();
            message.Guid = purgeId;

            BoolResponseMessage response = new BoolResponseMessage();
            mInvokeMethod.Invoke(mServer, PlasticMethods.TryExecutePurge, message, response);
            return response.Response;
        }
        #endregion

        /// <summary>
        /// Returns the invoker given to the constructor, so other code can send requests through
        /// the same channel.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        /// <summary>
        /// Returns true when any limit, offset or ordering is set. For example, Limit 0, Offset 0
        /// and OrderByType None give false; Limit 50 gives true; Limit 0 and Offset 0 with an
        /// ordering set also give true.
        /// </summary>
        static bool UsePaginationOrSorting(Query query)
        {
            return !(query.Limit == 0 && query.Offset == 0) ||
                query.OrderByType != OrderType.None;
        }

        /// <summary>
        /// Target passed to every Invoke call, and the source of OriginalUrl in the query error
        /// messages.
        /// </summary>
        PlasticServer mServer;
        /// <summary>
        /// Sends every request built here and fills the response objects that the methods read.
        /// </summary>
        IInvokeMethod mInvokeMethod;
    }
}
