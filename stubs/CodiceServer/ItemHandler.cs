// Stand-in for the version-control server's item handler, over the store's repositories: it keeps the data the
// client uploads and sends it back, checks in changed trees and tells whether one may be (see Checkin), and answers
// changesets, their trees (with the cloaked items left out when asked), the history of an item and the lock rule; the
// other calls are not served.
// It also answers revisions, find queries (see Queries), the differences between changesets and the ancestors of a
// revision for its annotations (see History), merges (see Merge), and hands the lock calls to the lock handler.
// It marks revisions' data archived, and restored, and refuses check-ins while the server is read-only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Filters;
using Codice.Client.Common.Cloaked;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class ItemHandler : IItemHandler
    {
        internal ItemHandler(Store store)
        {
            mStore = store;
        }

        public IList GetNewRepositoryIds(RepId repId, int size)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                ArrayList result = new ArrayList();
                for (int i = 0; i < size; i++)
                    result.Add(repository.NewId());

                return result;
            }
        }

        public void SetObjectData(RepId repId, long objId, BaseObjectDataInfo data, ulong segment)
        {
            lock (mStore)
                SetData(mStore.Get(repId), objId, data, segment);
        }

        public void SetObjectsData(RepId repId, LongArray objId, BaseObjectDataInfo[] data, ULongArray segment)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                for (int i = 0; i < data.Length; i++)
                    SetData(repository, objId.Data[i], data[i], segment.Data[i]);
            }
        }

        // A segment of a big file.
        public DataPacket GetObjectData(RepId repId, long objId, EnumDataType dataType, ulong segment)
        {
            return GetObjectsData(repId, new LongArray(new[] { objId }), new[] { dataType }, new ULongArray(new[] { segment }));
        }

        public DataPacket GetObjectsData(RepId repId, LongArray revIds, EnumDataType[] types, ULongArray segments)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                DataPacket result = new DataPacket();
                DataPacketWriter writer = result.GetWriter();
                for (int i = 0; i < revIds.Length; i++)
                {
                    List<BaseObjectDataInfo> data;
                    if (!repository.Data.TryGetValue(revIds.Data[i], out data))
                        throw new CmException("REVISION_DATA_NOT_FOUND", revIds.Data[i]);

                    BaseObjectDataInfo segment = data[(int)segments.Data[i]];
                    writer.WriteData(revIds.Data[i], (short)segment.CompressionType, segments.Data[i],
                        segment.bLastSegment, segment.Data ?? new byte[0]);
                }

                writer.EndWrite();
                return result;
            }
        }

        // Drops data uploaded for a check-in that did not happen.
        public void RemoveFilesData(RepId repId, LongArray objIds)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                foreach (long objId in objIds.Data)
                {
                    if (!repository.Revisions.ContainsKey(objId))
                        repository.Data.Remove(objId);
                }
            }
        }

        public ChangesetInfo GetChangesetInfo(RepId repId, long csNumber)
        {
            ChangesetInfo result;
            lock (mStore)
                return mStore.Get(repId).Changesets.TryGetValue(csNumber, out result) ? result : null;
        }

        public ChangesetInfo GetLastChangesetOnBranch(RepId repId, long brId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                return repository.GetChangeset(repository.GetBranch(brId).Changeset);
            }
        }

        public CheckInResult CheckIn(RepId repId, long brId, SerializedTreeChangedNode changedTree, CheckinSource ciSource)
        {
            lock (mStore)
            {
                if (mStore.ReadOnly)
                    throw new CmException("SERVER_READONLY_ENABLED");

                Repository repository = mStore.Get(repId);
                BranchInfo branch = brId == -1 ?
                    new BranchInfo("shelve") { Id = -1, Changeset = ciSource.parentCset } : repository.GetBranch(brId);
                return new Checkin(mStore, repository, branch).Run(changedTree.Data, ciSource);
            }
        }

        // The revisions of the item in changeset order, with the changeset's comment, and the branches they are on;
        // null for an item that has none.
        public HistoryBase[] GetRevisionHistory(RepId repId, long itemId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                List<HistoryBase> result = new List<HistoryBase>();
                foreach (RevisionInfo revision in repository.Revisions.Values.Where(rev => rev.ItemId == itemId)
                    .OrderBy(rev => rev.Changeset))
                {
                    result.Add(new HistoryRevision
                    {
                        Id = revision.Id, RepId = repId, GUID = revision.GUID, Owner = revision.Owner,
                        UtcTimeStamp = revision.UtcTimeStamp, Comment = repository.GetChangeset(revision.Changeset).Comment,
                        Name = repository.FindItem(revision.Changeset, itemId).Name, ParentRevisionId = revision.ParentId,
                        BranchId = revision.BranchId, ChangeSet = revision.Changeset, Size = revision.Size,
                        Type = revision.Type, Hash = revision.Hash
                    });

                    BranchInfo branch = repository.GetBranch(revision.BranchId);
                    if (!result.Exists(history => history is HistoryBranch && history.Id == branch.Id))
                        result.Add(new HistoryBranch { Id = branch.Id, Name = branch.Name, ParentBranchId = branch.ParentBranch });
                }

                return result.Count == 0 ? null : result.ToArray();
            }
        }

        public LockRule GetLockRule(string repname)
        {
            lock (mStore)
            {
                Repository repository = mStore.Find(repname);
                if (repository == null)
                    throw new CmException("REPOSITORY_NOT_FOUND", repname);

                return repository.LockRule;
            }
        }

        public SerializedTreeNode GetChangesetTree(RepId repId, long csetNumber, string cmpath, TreeOptions options)
        {
            lock (mStore)
                return new SerializedTreeNode(repId, GetTree(mStore.Get(repId), csetNumber, cmpath, options));
        }

        public SerializedSelectorContent GetLastChangesetTreeOnBranch(RepId repId, long brId, string cmpath,
            TreeOptions options)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                long head = repository.GetBranch(brId).Changeset;
                return new SerializedSelectorContent(repId, new SelectorContent
                {
                    Tree = GetTree(repository, head, cmpath, options), ChangesetId = head
                });
            }
        }

        public SerializedSelectorContent GetLastChangesetCloakedTreeOnBranch(RepId repId, long brId, string cmpath,
            TreeOptions treeOptions, List<string> cloakedRules, string mountPath, CloakedOptions cloakedOptions)
        {
            lock (mStore)
            {
                SelectorContent content = GetLastChangesetTreeOnBranch(repId, brId, cmpath, treeOptions).Data;
                content.Tree = Cloak(mStore.Get(repId), content.ChangesetId, cmpath, content.Tree,
                    cloakedRules, mountPath, cloakedOptions);
                return new SerializedSelectorContent(repId, content);
            }
        }

        // Null for a revision that does not exist.
        public RevisionInfo GetRevisionInfo(RepId repId, long revisionId)
        {
            RevisionInfo result;
            lock (mStore)
                return mStore.Get(repId).Revisions.TryGetValue(revisionId, out result) ? result : null;
        }

        public RevisionInfoArray GetRevisionsInfo(RepId repId, List<long> revisionIds) { throw new NotSupportedException(); }
        public ChildItem[] GetRevisionChildren(RepId repId, long directoryRevisionId) { throw new NotSupportedException(); }
        // Only the check-in's own refusal is foreseen: a workspace that has not loaded the branch head.
        public Codice.CM.Common.Tree.CheckinException[] TryCheckIn(RepId repId, long brId, SerializedTreeChangedNode changedTree, TryCheckinSource tryCiSource)
        {
            lock (mStore)
                Checkin.CheckHead(mStore.Get(repId).GetBranch(brId), tryCiSource.loadedChangesetId);

            return new Codice.CM.Common.Tree.CheckinException[0];
        }

        public CheckInResult CheckIn(RepId repId, long brId, long rootRevId, CheckinSource ciSource) { throw new NotSupportedException(); }
        public HistoryBase[] GetRevisionTree(RepId repId, long itemId) { throw new NotSupportedException(); }
        public ItemInfo GetItemInfo(RepId repId, long itemId) { throw new NotSupportedException(); }
        public string[] GetLastItemNames(RepId repId, LongArray itemIds) { throw new NotSupportedException(); }
        public void ChangeRevisionType(RepId repId, long itemId, EnumRevisionType type) { throw new NotSupportedException(); }
        public object GetReleaseDiagramInfo(RepId repId, long utcStartTicks, long utcEndTicks, int stage) { throw new NotSupportedException(); }
        public BranchExplorerData GetBranchExplorer(RepId repId, long utcStartTicks, long utcEndTicks) { throw new NotSupportedException(); }
        public object ExecuteSimpleQuery(RepId repId, Query query)
        {
            lock (mStore)
                return new Queries(mStore.Get(repId)).Run(query);
        }

        public QueryResultWithOffset ExecuteSimpleQueryWithOffsetResult(RepId repId, Query query, EnumQueryDirection direction) { throw new NotSupportedException(); }
        public object[] ExecuteSimpleQuery(RepIdArray repIds, Query[] queries) { throw new NotSupportedException(); }
        public object ExecuteQuery(RepId repId, string query) { throw new NotSupportedException(); }
        public RevisionInfo ResolveRevSpec(RepId repId, RevSpec spec) { throw new NotSupportedException(); }
        public void UpdateObject(RepId repId, RepObjectInfo repObjInfo) { throw new NotSupportedException(); }
        public List<ChangesetInfo> GetChangesetsInfo(RepId repId, List<long> csNumbers)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                return csNumbers.Select(number => repository.GetChangeset(number)).ToList();
            }
        }

        public ChangesetInfo GetChangesetInfo(RepId repId, Guid csGuid) { throw new NotSupportedException(); }

        public MergeResult CalculateMerge(MergeSource mergeSource)
        {
            lock (mStore)
                return new Merge(mStore.Get(mergeSource.repInfo.Id)).Calculate(mergeSource);
        }

        public Codice.CM.Common.Merge.CalculateMergeResult InternalCalculateMergeToForXlink(MergeSource mergeSource) { throw new NotSupportedException(); }
        public MergeToResult MergeTo(MergeSource mergeSource, string comment) { throw new NotSupportedException(); }
        public MergeToResult InternalMergeToWithEncryption(MergeSource mergeSource, string comment, EncryptionSettings encryptionSettings) { throw new NotSupportedException(); }
        public AnnotateNode GetAnnotate(RevisionInfo revInfo)
        {
            lock (mStore)
                return History.Annotate(mStore.Get(revInfo.RepId), revInfo.Id);
        }

        public AnnotateNode GetAnnotateGraphForBranchDifferences(RepId repId, long brId, long itemId, long revId) { throw new NotSupportedException(); }
        public AnnotateNode GetAnnotateGraphForChangesetDifferences(RepId repId, long csetId, long itemId, long revId) { throw new NotSupportedException(); }
        public ChangesetInfo GetFirstChangesetOnBranch(RepId repId, long brId) { throw new NotSupportedException(); }
        public ChangesetInfo GetParentChangesetForBranch(RepId repId, long brId) { throw new NotSupportedException(); }
        public ChangesetInfo GetNewestChangesetForRepository(RepId repId) { throw new NotSupportedException(); }
        public SerializedTreeNode GetChangesetCloakedTree(RepId repId, long csetNumber, string cmpath, TreeOptions treeOptions, List<string> cloakedRules, string mountPath, CloakedOptions cloakedOptions) { throw new NotSupportedException(); }
        public SerializedTreeNode GetChangesetTreeForRevision(RepId repId, long revId, TreeOptions options) { throw new NotSupportedException(); }
        public SerializedTreeNode GetChangesetTreeForRevisionByRevSpec(RepId repId, RevSpec revSpec, TreeOptions options) { throw new NotSupportedException(); }
        public SerializedTreeNode GetChangesetCloakedTreeForRevisionByRevSpec(RepId repId, RevSpec revSpec, string cmPath, TreeOptions treeOptions, List<string> cloakedRules, string mountPath, CloakedOptions cloakedOptions) { throw new NotSupportedException(); }
        public SerializedTreeNode GetPartialChangesetTree(RepId repId, long csetId) { throw new NotSupportedException(); }
        // No merge information: the stand-in keeps none per revision.
        public DiffResult Diff(RepId repId, long srcCsetId, long dstCsetId, Codice.CM.Common.Merge.DiffModifiers flags)
        {
            lock (mStore)
                return new DiffResult { Diffs = History.Diff(mStore.Get(repId), srcCsetId, dstCsetId) };
        }

        public DiffResult DiffWithChanges(RepId repId, long srcCsetId, long dstCsetId, SerializedTreeChangedNode srcChangedTree, SerializedTreeChangedNode dstChangedTree, Codice.CM.Common.Merge.DiffModifiers flags, MergeCloakedInfo cloakedInfo) { throw new NotSupportedException(); }
        public DiffResult SubtreeDiff(RepId repId, long srcCsetId, long dstCsetId, string cmPath, Codice.CM.Common.Merge.DiffModifiers flags) { throw new NotSupportedException(); }
        public void MoveChangeset(RepId repId, long changesetId, long branchId) { throw new NotSupportedException(); }
        public bool DeleteChangeset(RepId repId, long changesetId) { throw new NotSupportedException(); }
        public void ResetRepositoryDateIfEmpty(RepId repId, ulong utcTimeTicks) { throw new NotSupportedException(); }
        public IList<ChangesetInfo> GetChangesetsInfo(RepId repId, IList<Guid> csets) { throw new NotSupportedException(); }
        public IList<ChangesetInfo> GetNotMergedHeadsOnBranch(RepId repId, long brId) { throw new NotSupportedException(); }
        public IList<ChangesetInfo> GetUnlinkedFromBaseChangesets(RepId repId, IList<long> baseCsets, IList<long> heads) { throw new NotSupportedException(); }
        public ChangesetWalkResult GetUnlinkedFromBaseChangesets(RepId repId, IList<long> baseCsets, IList<long> heads, ChangesetWalkOptions options) { throw new NotSupportedException(); }
        public IList<MergeLink> GetMergeLinks(RepId repId, ulong fromUtcTicks) { throw new NotSupportedException(); }
        public SerializedTreeNode GetChangesetTreeForVirtualRevision(MergeSource mergeSource, long itemId) { throw new NotSupportedException(); }
        public Guid[] GetObjectGuids(RepId repId, LongArray objIds) { throw new NotSupportedException(); }
        public void AddLockRule(RepId repId, string newRule, bool dryRun) { new LockHandler(mStore).AddLockRule(repId, newRule, dryRun); }
        public void LockItems(RepId repId, LockRepSource lockSource) { throw new NotSupportedException(); }
        public void LockExtendedItems(RepId repId, ExtendedLockRepSource lockSource, LockOptions options) { new LockHandler(mStore).LockExtendedItems(repId, lockSource); }
        public void EditLockedItems(RepId repId, long brId, LockRepItem[] items, EditLockType editLockType) { new LockHandler(mStore).EditLockedItems(repId, brId, items, editLockType); }
        public SerializedRevisionMerges GetRevisionMerges(RepId repId, long objId, ObjectType type, MergeChangeType changeType) { throw new NotSupportedException(); }
        public List<FileWithSize> ListBindingsFiles(RepId repId) { throw new NotSupportedException(); }
        public void UploadBindingsFile(RepId repId, ObjectDataInfoWithSize file) { throw new NotSupportedException(); }
        public DataPacket DownloadBindingsFiles(RepId repId, List<string> names) { throw new NotSupportedException(); }
        public Guid RegisterPurgeRequest(RepId repId, List<Codice.CM.Common.Purge.PurgeFileTypeRequest> fileTypes) { throw new NotSupportedException(); }
        public bool TryUnregisterPurgeRequest(Guid purgeId) { throw new NotSupportedException(); }
        public Codice.CM.Common.Purge.PurgeReport GetPurgeReport(Guid purgeId, Codice.CM.Common.Purge.PurgeReportOptions options) { throw new NotSupportedException(); }
        public Codice.CM.Common.Purge.PurgeHistoryResult GetPurgeHistory(int start, int limit, OrderType sort, Codice.CM.Common.Purge.PurgeHistoryOptions options) { throw new NotSupportedException(); }
        public bool TryExecutePurge(Guid purgeId) { throw new NotSupportedException(); }

        // The segments of a big file may come in any order; a segment sent again replaces the one sent before.
        static void SetData(Repository repository, long objId, BaseObjectDataInfo data, ulong segment)
        {
            List<BaseObjectDataInfo> segments;
            if (!repository.Data.TryGetValue(objId, out segments))
                repository.Data.Add(objId, segments = new List<BaseObjectDataInfo>());

            while (segments.Count <= (int)segment)
                segments.Add(null);

            segments[(int)segment] = data;
        }

        // The node at the path with its children, or all below it for a recursive tree; null when the path is not
        // in the changeset.
        static TreeNode GetTree(Repository repository, long changeset, string cmPath, TreeOptions options)
        {
            TreeNode node = repository.FindNode(changeset, cmPath);
            if (node == null)
                return null;

            return Repository.Copy(node, (options & TreeOptions.Recursive) != 0 ? -1 : 1);
        }

        // Drops the cloaked items from the tree: those the client's rules match and, unless the client sent them,
        // those the rules of the changeset's own cloaked.conf match.
        static TreeNode Cloak(Repository repository, long changeset, string cmPath, TreeNode tree,
            List<string> rules, string mountPath, CloakedOptions options)
        {
            rules = new List<string>(rules);
            TreeNode rulesFile = repository.FindNode(changeset, "/" + CloakedFilesFilter.PATTERNS_FILE_NAME);
            if ((options & CloakedOptions.WkCloakedRulesFromClient) == 0 && rulesFile != null)
            {
                foreach (string line in Encoding.UTF8.GetString(repository.ReadFile(rulesFile.RevInfo)).Split('\n'))
                {
                    string rule = line.Trim();
                    if (rule.Length > 0 && !rule.StartsWith("#"))
                        rules.Add(CloakedRuleCleaner.CleanCloakedRule(rule));
                }
            }

            return TreeCloaker.CloakTree(cmPath, tree, mountPath, rules);
        }

        // The client has written the segments to the volume's files: each keeps only where its data is, marked as
        // archived data.
        public void ArchiveData(RepId repId, ArchiveSegment[] segments, Guid volume, string comment, string baseFileName)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                foreach (ArchiveSegment segment in segments)
                {
                    repository.Data[segment.RevId][(int)segment.Segment] = new ObjectDataInfo
                    {
                        CompressionType = EnumCompressionType.NoneExternal, DataType = EnumDataType.enExternal,
                        bLastSegment = segment.bLast,
                        Data = ExternalDataInfo.Create(volume, comment, baseFileName, repId, segment.RevId).ToByteArray()
                    };
                }
            }
        }

        // Drops the archived marks: the client uploads the restored data next, in the same transaction.
        public void UnarchiveData(RepId repId, LongArray revIds)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                foreach (long revId in revIds.Data)
                {
                    List<BaseObjectDataInfo> archived = repository.Data[revId];
                    repository.Data.Remove(revId);
                    mStore.OnRollback(() => repository.Data[revId] = archived);
                }
            }
        }

        readonly Store mStore;
    }
}
