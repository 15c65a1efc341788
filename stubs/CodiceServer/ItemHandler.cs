// Stand-in for the version-control server's item handler, over the store's repositories: it keeps the data the
// client uploads and sends it back, checks in changed trees and tells whether one may be (see Checkin), and answers
// changesets, their trees (with the cloaked items left out when asked), the history of an item and the lock rule; the
// other calls are not served.
// It also answers revisions, find and SQL queries (see Queries), the differences between changesets and the ancestors
// of a revision for its annotations (see History), merges (see Merge), and hands the lock calls to the lock handler.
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
    /// <summary>
    /// Serves item calls from the store's repositories, and most members hold the lock on the
    /// shared store for the whole call, so those calls run one at a time and each sees the others'
    /// changes complete. File content is kept per object id as a list of segments indexed by
    /// segment number. SetObjectData and SetObjectsData fill that list, GetObjectsData reads it
    /// back, and RemoveFilesData drops the lists that no stored revision owns. Trees are sent as
    /// copies made by Repository.Copy: one level deep, or the whole subtree when
    /// TreeOptions.Recursive is set. Check-ins, queries, histories, merges and locks are handed to
    /// Checkin, Queries, History, Merge and LockHandler, and the one-line members whose body throws
    /// NotSupportedException are not served.
    /// </summary>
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
                    throw new CmException("REP_NOT_FOUND", repname);

                return repository.LockRule;
            }
        }

        public SerializedTreeNode GetChangesetTree(RepId repId, long csetNumber, string cmpath, TreeOptions options)
        {
            lock (mStore)
                return new SerializedTreeNode(repId,
                    GetTree(mStore.Get(repId).FindNode(csetNumber, cmpath), options));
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
                    Tree = GetTree(repository.FindNode(head, cmpath), options), ChangesetId = head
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

        /// <summary>
        /// In this stub, this member and the other one-line members whose body only throws
        /// NotSupportedException fail on every call, while the real server answers them.
        /// </summary>
        public RevisionInfoArray GetRevisionsInfo(RepId repId, List<long> revisionIds) { throw new NotSupportedException(); }
        public ChildItem[] GetRevisionChildren(RepId repId, long directoryRevisionId) { throw new NotSupportedException(); }
        // Only the check-in's own refusal is foreseen: a workspace that has not loaded the branch head; a shelve (on
        // branch -1) is always allowed.
        public Codice.CM.Common.Tree.CheckinException[] TryCheckIn(RepId repId, long brId, SerializedTreeChangedNode changedTree, TryCheckinSource tryCiSource)
        {
            lock (mStore)
            {
                if (brId != -1)
                    Checkin.CheckHead(mStore.Get(repId).GetBranch(brId), tryCiSource.loadedChangesetId);
            }

            return new Codice.CM.Common.Tree.CheckinException[0];
        }

        public CheckInResult CheckIn(RepId repId, long brId, long rootRevId, CheckinSource ciSource) { throw new NotSupportedException(); }
        public HistoryBase[] GetRevisionTree(RepId repId, long itemId) { throw new NotSupportedException(); }
        public ItemInfo GetItemInfo(RepId repId, long itemId) { throw new NotSupportedException(); }
        // Each item's name in the newest changeset that has it; null for an item that none has.
        public string[] GetLastItemNames(RepId repId, LongArray itemIds)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                return itemIds.Data.Select(itemId => repository.Changesets.Keys.Where(number => number >= 0).Reverse()
                    .Select(number => repository.FindItem(number, itemId)).FirstOrDefault(node => node != null))
                    .Select(node => node == null ? null : node.Name).ToArray();
            }
        }

        // The item's last revision takes the type.
        public void ChangeRevisionType(RepId repId, long itemId, EnumRevisionType type)
        {
            lock (mStore)
            {
                mStore.Get(repId).Revisions.Values.Where(rev => rev.ItemId == itemId)
                    .OrderBy(rev => rev.Changeset).Last().Type = type;
            }
        }

        public object GetReleaseDiagramInfo(RepId repId, long utcStartTicks, long utcEndTicks, int stage) { throw new NotSupportedException(); }
        public BranchExplorerData GetBranchExplorer(RepId repId, long utcStartTicks, long utcEndTicks)
        {
            lock (mStore)
                return History.Explorer(mStore.Get(repId), utcStartTicks, utcEndTicks);
        }

        public object ExecuteSimpleQuery(RepId repId, Query query)
        {
            lock (mStore)
                return new Queries(mStore.Get(repId)).Run(query);
        }

        public QueryResultWithOffset ExecuteSimpleQueryWithOffsetResult(RepId repId, Query query, EnumQueryDirection direction) { throw new NotSupportedException(); }
        public object[] ExecuteSimpleQuery(RepIdArray repIds, Query[] queries) { throw new NotSupportedException(); }
        public object ExecuteQuery(RepId repId, string query)
        {
            lock (mStore)
                return new Queries(mStore.Get(repId)).Run(query);
        }

        // Null when there is none.
        public RevisionInfo ResolveRevSpec(RepId repId, RevSpec spec)
        {
            lock (mStore)
            {
                TreeNode node = Find(mStore.Get(repId), spec);
                return node == null ? null : node.RevInfo;
            }
        }

        // The object takes the comment given.
        public void UpdateObject(RepId repId, RepObjectInfo repObjInfo)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                RepObjectInfo stored = repository.FindObject(repObjInfo.Id) ??
                    repository.Attributes.Find(att => att.Id == repObjInfo.Id);
                if (stored == null)
                    throw new CmException("CANT_LOCATE_OBJECT_IN_REP", repObjInfo.Id);

                stored.Comment = repObjInfo.Comment;
            }
        }

        public List<ChangesetInfo> GetChangesetsInfo(RepId repId, List<long> csNumbers)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                return csNumbers.Select(number => repository.GetChangeset(number)).ToList();
            }
        }

        // Null for a changeset that does not exist.
        public ChangesetInfo GetChangesetInfo(RepId repId, Guid csGuid)
        {
            lock (mStore)
                return mStore.Get(repId).Changesets.Values.FirstOrDefault(changeset => changeset.GUID == csGuid);
        }

        public MergeResult CalculateMerge(MergeSource mergeSource)
        {
            lock (mStore)
                return new Merge(mStore.Get(mergeSource.repInfo.Id)).Calculate(mergeSource);
        }

        public Codice.CM.Common.Merge.CalculateMergeResult InternalCalculateMergeToForXlink(MergeSource mergeSource) { throw new NotSupportedException(); }
        public MergeToResult MergeTo(MergeSource mergeSource, string comment)
        {
            lock (mStore)
                return new Merge(mStore.Get(mergeSource.repInfo.Id)).To(mergeSource, comment);
        }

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
        public SerializedTreeNode GetChangesetCloakedTree(RepId repId, long csetNumber, string cmpath, TreeOptions treeOptions, List<string> cloakedRules, string mountPath, CloakedOptions cloakedOptions)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                return new SerializedTreeNode(repId, Cloak(repository, csetNumber, cmpath,
                    GetTree(repository.FindNode(csetNumber, cmpath), treeOptions), cloakedRules, mountPath,
                    cloakedOptions));
            }
        }

        public SerializedTreeNode GetChangesetTreeForRevision(RepId repId, long revId, TreeOptions options) { throw new NotSupportedException(); }
        // Null when there is none.
        public SerializedTreeNode GetChangesetTreeForRevisionByRevSpec(RepId repId, RevSpec revSpec, TreeOptions options)
        {
            lock (mStore)
            {
                return new SerializedTreeNode(repId, GetTree(Find(mStore.Get(repId), revSpec), options));
            }
        }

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
        // The changeset and those after it on its branch go to the branch given, whose head must be its parent; the
        // branch it leaves has its parent as head again.
        public void MoveChangeset(RepId repId, long changesetId, long branchId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                ChangesetInfo changeset = repository.GetChangeset(changesetId);
                BranchInfo source = repository.GetBranch(changeset.BranchId);
                BranchInfo destination = repository.GetBranch(branchId);
                if (destination.Changeset != changeset.ParentId)
                    throw new CmException("CHANGESET_MOVE_DESTINATION_NOT_AT_PARENT", destination.Name);

                List<ChangesetInfo> moved = repository.Changesets.Values
                    .Where(cset => cset.BranchId == source.Id && cset.ChangesetId >= changesetId).ToList();
                moved.ForEach(cset => cset.BranchId = destination.Id);
                foreach (RevisionInfo revision in repository.Revisions.Values.Where(
                    rev => moved.Exists(cset => cset.ChangesetId == rev.Changeset)))
                    revision.BranchId = destination.Id;

                destination.Changeset = source.Changeset;
                source.Changeset = changeset.ParentId;
            }
        }

        // Only a changeset that no other comes from, no other branch starts from and no label marks; its branch has
        // its parent as head again. Changeset 0's parent, -1, is the first shelve's id, not a changeset it comes from.
        public bool DeleteChangeset(RepId repId, long changesetId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                ChangesetInfo changeset = repository.GetChangeset(changesetId);
                if (changesetId == 0 ||
                    repository.Changesets.Values.Any(cset => cset.ParentId == changesetId && cset.ChangesetId != 0) ||
                    repository.Branches.Exists(br => br.Changeset == changesetId && br.Id != changeset.BranchId) ||
                    repository.Labels.Exists(label => label.Changeset == changesetId))
                    throw new CmException("CHANGESET_CANNOT_BE_DELETED", changesetId);

                repository.Changesets.Remove(changesetId);
                repository.Trees.Remove(changesetId);
                foreach (RevisionInfo revision in repository.Revisions.Values.Where(rev => rev.Changeset == changesetId).ToList())
                    repository.Revisions.Remove(revision.Id);
                repository.MergeLinks.RemoveAll(link => link.SrcCsetId == changesetId || link.DstCsetId == changesetId);
                BranchInfo branch = repository.Branches.Find(br => br.Id == changeset.BranchId);
                if (branch != null)
                    branch.Changeset = changeset.ParentId;
                return true;
            }
        }

        // The date of the repository (its main branch, changeset 0 and root) becomes the one given, as an import asks
        // once its changesets are in: unless a changeset of the repository is older, from before the import.
        public void ResetRepositoryDateIfEmpty(RepId repId, ulong utcTimeTicks)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                DateTime date = new DateTime((long)utcTimeTicks, DateTimeKind.Utc);
                if (repository.Changesets.Values.Any(cset => cset.ChangesetId != 0 && cset.UtcTimeStamp < date))
                    return;

                ChangesetInfo first = repository.Changesets[0];
                repository.Branches[0].UtcTimeStamp = first.UtcTimeStamp = date;
                repository.Revisions[first.RootRevId].UtcTimeStamp = date;
            }
        }

        public IList<ChangesetInfo> GetChangesetsInfo(RepId repId, IList<Guid> csets) { throw new NotSupportedException(); }
        public IList<ChangesetInfo> GetNotMergedHeadsOnBranch(RepId repId, long brId) { throw new NotSupportedException(); }
        public IList<ChangesetInfo> GetUnlinkedFromBaseChangesets(RepId repId, IList<long> baseCsets, IList<long> heads) { throw new NotSupportedException(); }
        public ChangesetWalkResult GetUnlinkedFromBaseChangesets(RepId repId, IList<long> baseCsets, IList<long> heads, ChangesetWalkOptions options) { throw new NotSupportedException(); }
        public IList<MergeLink> GetMergeLinks(RepId repId, ulong fromUtcTicks) { throw new NotSupportedException(); }
        public SerializedTreeNode GetChangesetTreeForVirtualRevision(MergeSource mergeSource, long itemId) { throw new NotSupportedException(); }
        // The guids of items, in the order of their ids, as the locks list them.
        public Guid[] GetObjectGuids(RepId repId, LongArray objIds)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                return objIds.Data.Select(itemId => LockHandler.ItemGuid(repository, itemId)).ToArray();
            }
        }
        public void AddLockRule(RepId repId, string newRule, bool dryRun) { new LockHandler(mStore).AddLockRule(repId, newRule, dryRun); }
        /// <summary>
        /// This stub throws NotSupportedException for LockItems, yet serves LockExtendedItems
        /// through LockHandler; the real server serves both calls.
        /// </summary>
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

        // The node with its children, or all below it for a recursive tree; null for no node.
        static TreeNode GetTree(TreeNode node, TreeOptions options)
        {
            if (node == null)
                return null;

            return Repository.Copy(node, (options & TreeOptions.Recursive) != 0 ? -1 : 1);
        }

        // The node of the item, or at the path, of a revision spec in the changeset it names: by number, or the one
        // its label marks, or the head of its branch; null when there is none.
        static TreeNode Find(Repository repository, RevSpec spec)
        {
            long changeset = spec.changesetNumber;
            MarkerInfo label = repository.Labels.Find(lb => lb.Name == spec.lbName);
            BranchInfo branch = repository.Branches.Find(br => br.Name == spec.brName);
            if (changeset < 0)
                changeset = label != null ? label.Changeset : branch != null ? branch.Changeset : -1;
            if (changeset < 0 || !repository.Changesets.ContainsKey(changeset))
                return null;

            return spec.itemId != Constants.NullId ?
                repository.FindItem(changeset, spec.itemId) : repository.FindNode(changeset, spec.cmPath);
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
