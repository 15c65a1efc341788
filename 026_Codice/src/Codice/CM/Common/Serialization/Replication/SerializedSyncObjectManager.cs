/*
 * Encodes the replication sync objects, such as branch filters, branch infos, pending and new
 * branches, candidates, heads and Guid lists, on a PlasticBinaryWriter and decodes them from a
 * PlasticBinaryReader. Null objects are written as GUID_FOR_NULL_OBJECT in their leading Guid slot
 * and null lists as COUNT_FOR_NULL_LIST; each reader checks that slot first and returns null
 * without reading further. Branch-info owners are written as short ids through mSeidCache.
 * WriteSeids emits that cache after the objects, and readers call ReadSeids and then
 * ResolveSyncBranchInfoSeid, so one instance must serve a whole message.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common.Replication;
using Codice.Utils;

namespace Codice.CM.Common.Serialization.Replication
{
    public class SerializedSyncObjectManager
    {
        public SerializedSyncObjectManager()
        {
        }

        public void SerializeBranchesFilter(
            BranchesFilter filter, PlasticBinaryWriter writer)
        {
            // A null filter is only the -5 marker; otherwise -7 is written, followed by the
            // excluded list and then the included list.
            if (filter == null)
            {
                writer.WriteInt64(-5L);
                return;
            }

            writer.WriteInt64(-7L);

            this.SerializedGuids(filter.ExcludedBranches, writer);
            this.SerializedGuids(filter.IncludedBranches, writer);
        }

        public BranchesFilter DeserializeBranchesFilter(PlasticBinaryReader reader)
        {
            // Only -5 is tested, so any other value is taken as a present filter, and the two
            // lists are read in the same excluded-then-included order.
            if (reader.ReadInt64() == -5L)
                return null;

            return new BranchesFilter()
            {
                ExcludedBranches = DeserializeGuids(reader),
                IncludedBranches = DeserializeGuids(reader)
            };
        }

        internal void SerializedSyncBranchInfo(
            SyncBranchInfo syncBrInfo, PlasticBinaryWriter writer)
        {
            if (syncBrInfo == null)
            {
                SerializedObjectManager.SerializeGUID(GUID_FOR_NULL_OBJECT, writer);
                return;
            }

            // Layout: Guid, name, comment, owner id as Int16, then the timestamp ticks.
            SerializedObjectManager.SerializeGUID(syncBrInfo.GUID, writer);
            writer.WriteString(syncBrInfo.Name);

            // A null comment is written as an empty string, so it reads back as empty rather than
            // null.
            if (syncBrInfo.Comment == null)
            {
                writer.WriteString(string.Empty);
            }
            else
            {
                writer.WriteString(syncBrInfo.Comment);
            }

            // The owner is not written as a SEID itself. A short id is obtained against
            // mSeidCache, and the SEID table later written from that cache is what the reader uses
            // to resolve it.
            writer.WriteInt16(SerializationHelper.GetObjectIdFromCache(
                syncBrInfo.Owner, mSeidCache));
            // Ticks are written unsigned and read back with ReadInt64; DateTime ticks are never
            // negative, so the same value returns.
            writer.WriteUInt64((UInt64)syncBrInfo.UtcTimeStamp.Ticks);
        }

        internal void SerializedNewSyncBranchInfo(
            NewSyncBranchInfo newSyncBrInfo,
            PlasticBinaryWriter writer)
        {
            // A wrapper with no Branch is written exactly like a null one, so its Changesets are
            // not written.
            if (newSyncBrInfo == null || newSyncBrInfo.Branch == null)
            {
                SerializedSyncBranchInfo(null, writer);
                return;
            }

            SerializedSyncBranchInfo(newSyncBrInfo.Branch, writer);

            this.SerializedGuids(newSyncBrInfo.Changesets, writer);
        }

        internal void SerializedPendingBranch(PendingBranch br, PlasticBinaryWriter writer)
        {
            if (br == null || br.Branch == null)
            {
                SerializedSyncBranchInfo(null, writer);
                return;
            }

            SerializedSyncBranchInfo(br.Branch, writer);

            this.SerializedGuids(br.IncommingChangesets, writer);
            this.SerializedGuids(br.OutgoingChangesets, writer);
        }

        #region Serialization part

        /// <summary>
        /// Example: a list of two Guids writes 2 and then both Guids, an empty list writes only 0,
        /// and null writes only -1.
        /// </summary>
        internal void SerializedGuids(IList<Guid> guids, PlasticBinaryWriter writer)
        {
            if (guids == null)
            {
                writer.WriteInt32(COUNT_FOR_NULL_LIST);
                return;
            }

            writer.WriteInt32(guids.Count);

            foreach (Guid guid in guids)
                SerializedObjectManager.SerializeGUID(guid, writer);
        }

        internal void SerializedBranchCandidate(BranchCandidates brCandidates, PlasticBinaryWriter writer)
        {
            if (brCandidates == null)
            {
                SerializedObjectManager.SerializeGUID(GUID_FOR_NULL_OBJECT, writer);
                return;
            }

            SerializedObjectManager.SerializeGUID(
                brCandidates.Branch, writer);
            this.SerializedGuids(brCandidates.Changesets, writer);
        }

        internal void SerializedBranchHead(BranchHead brHead, PlasticBinaryWriter writer)
        {
            if (brHead == null)
            {
                SerializedObjectManager.SerializeGUID(GUID_FOR_NULL_OBJECT, writer);
                return;
            }

            SerializedObjectManager.SerializeGUID(
                brHead.Branch, writer);
            SerializedObjectManager.SerializeGUID(
                brHead.Changeset, writer);
        }
        #endregion

        #region Deserialization part

        /// <summary>
        /// Reads the fields in the order SerializedSyncBranchInfo writes them; a null-object Guid
        /// means nothing else was written for this entry.
        /// </summary>
        internal SyncBranchInfo DeserializeSyncBranchInfo(PlasticBinaryReader reader)
        {
            SyncBranchInfo syncBrInfo = new SyncBranchInfo();

            syncBrInfo.GUID = SerializedObjectManager.DeserializeGUID(reader);
            if (syncBrInfo.GUID == GUID_FOR_NULL_OBJECT)
            {
                return null;
            }

            syncBrInfo.Name = reader.ReadString();
            syncBrInfo.Comment = reader.ReadString();
            // The owner is a placeholder SEID made from the id's text until
            // ResolveSyncBranchInfoSeid replaces it using the SEID table.
            syncBrInfo.Owner = new SEID(reader.ReadInt16().ToString(), false);
            syncBrInfo.UtcTimeStamp = new DateTime(reader.ReadInt64());

            return syncBrInfo;
        }

        internal NewSyncBranchInfo DeserializeNewSyncBranchInfo(PlasticBinaryReader reader)
        {
            NewSyncBranchInfo br = new NewSyncBranchInfo();

            br.Branch = DeserializeSyncBranchInfo(reader);

            // A null branch means the writer emitted only the null marker, so no Changesets list
            // follows.
            if (br.Branch == null)
                return null;

            br.Changesets = DeserializeGuids(reader);

            return br;
        }

        internal PendingBranch DeserializePendingBranch(PlasticBinaryReader reader)
        {
            PendingBranch br = new PendingBranch();

            br.Branch = DeserializeSyncBranchInfo(reader);

            if (br.Branch == null)
                return null;

            br.IncommingChangesets = DeserializeGuids(reader);
            br.OutgoingChangesets = DeserializeGuids(reader);

            return br;
        }

        internal List<Guid> DeserializeGuids(PlasticBinaryReader reader)
        {
            int count = reader.ReadInt32();
            // -1 restores null, and 0 gives an empty list.
            if (count == COUNT_FOR_NULL_LIST)
            {
                return null;
            }

            List<Guid> guids = new List<Guid>();
            for (int iGuid = 0; iGuid < count; iGuid++)
            {
                guids.Add(SerializedObjectManager.DeserializeGUID(reader));
            }
            return guids;
        }

        internal BranchCandidates DeserializeBranchCandidates(PlasticBinaryReader reader)
        {
            BranchCandidates brCandidates = new BranchCandidates();

            brCandidates.Branch = SerializedObjectManager.DeserializeGUID(reader);

            if (brCandidates.Branch == GUID_FOR_NULL_OBJECT)
            {
                return null;
            }

            brCandidates.Changesets = DeserializeGuids(reader);
            return brCandidates;
        }

        internal BranchHead DeserializeBranchHead(PlasticBinaryReader reader)
        {
            BranchHead brHead = new BranchHead();
            brHead.Branch = SerializedObjectManager.DeserializeGUID(reader);

            if (brHead.Branch == GUID_FOR_NULL_OBJECT)
            {
                return null;
            }

            brHead.Changeset = SerializedObjectManager.DeserializeGUID(reader);
            return brHead;
        }
        #endregion

        #region Seid section

        /// <summary>
        /// Must be called after every object whose owner went through mSeidCache, or those ids
        /// would be missing from the table.
        /// </summary>
        internal void WriteSeids(PlasticBinaryWriter writer)
        {
            mHelper.SerializeSEIDHashtable(mSeidCache, writer);
        }

        /// <summary>
        /// Must be called after all objects are read, because the table follows them in the stream.
        /// </summary>
        internal SEID[] ReadSeids(PlasticBinaryReader reader)
        {
            return mHelper.DeserializeSEIDArray(reader);
        }

        /// <summary>
        /// Swaps the placeholder owner read by DeserializeSyncBranchInfo for its entry in seids;
        /// callers must skip null branch infos.
        /// </summary>
        internal void ResolveSyncBranchInfoSeid(SyncBranchInfo brInfo, SEID[] seids)
        {
            brInfo.Owner = mHelper.ResolveSEIDField(brInfo.Owner, seids);
        }
        #endregion

        /// <summary>
        /// Filled while branch infos are written and consumed by WriteSeids; each instance keeps
        /// its own cache, so one message must not be split across instances.
        /// </summary>
        Hashtable mSeidCache = new Hashtable();
        SerializationHelper mHelper = new SerializationHelper();

        internal static readonly Guid GUID_FOR_NULL_OBJECT =
            new Guid("{6373AB5D-41FA-4042-8019-61C1ECED8FE6}");
        internal const int COUNT_FOR_NULL_LIST = -1;
    }
}
