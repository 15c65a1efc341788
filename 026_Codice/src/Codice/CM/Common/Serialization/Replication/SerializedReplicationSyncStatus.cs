/*
 * Writes and reads a ReplicationSyncStatus as a short presence marker, then the source info, then
 * the pending-branch list, and last a table of owner SEIDs. Branch owners are written as small ids
 * through one SerializedSyncObjectManager, which gathers the SEIDs they refer to and emits that
 * table at the end, so the same manager must serve both the branches and the table.
 * Deserialization follows the same order and, once the table has been read, rewrites each branch
 * owner from it.
 */
using System;
using System.Runtime.Serialization;

using Codice.CM.Common.Replication;

namespace Codice.CM.Common.Serialization.Replication
{
    [Serializable]
    public class SerializedReplicationSyncStatus : SerializationBase
    {
        #region Constructors

        protected SerializedReplicationSyncStatus(
            SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        public SerializedReplicationSyncStatus(
            ReplicationSyncStatus data)
        {
            mData = data;
        }

        public ReplicationSyncStatus Data
        {
            get { return mData; }
        }

        #endregion

        #region Overrides of SerializationBase

        public override void Serialize(PlasticBinaryWriter bw)
        {
            int iStart = Environment.TickCount;

            // A null status is written as the NULL_DATA marker alone with nothing after it, so
            // Deserialize returns null after a single read.
            if (mData == null)
            {
                bw.WriteInt16(NULL_DATA);
                return;
            }

            bw.WriteInt16(VALID_DATA);

            SerializedSyncObjectManager serializator =
                new SerializedSyncObjectManager();

            ReplicationSourceInfoSerializer.SerializeReplicationSourceInfo(
                bw, mData.Source);

            SerializePendingBranches(bw, serializator);

            // Must follow the branches, because the owner ids written for them are collected in
            // the manager's cache only while they are serialized.
            serializator.WriteSeids(bw);

            mLog.InfoFormat(
                "ReplicationSyncStatus[Br:{0}] serialized in {1} ms.",
                mData.Branches == null ? 0 : mData.Branches.Count,
                Environment.TickCount - iStart);
        }

        void SerializePendingBranches(
            PlasticBinaryWriter bw,
            SerializedSyncObjectManager serializator)
        {
            // -1 marks a null list so it comes back as null, distinct from an empty list, which is
            // written as count 0.
            if (mData.Branches == null)
            {
                bw.WriteInt32(-1);
                return;
            }

            bw.WriteInt32(mData.Branches.Count);

            foreach (PendingBranch br in mData.Branches)
            {
                serializator.SerializedPendingBranch(br, bw);
            }
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            int iStart = Environment.TickCount;

            // A null reader also yields null data and consumes nothing.
            if (br == null ||
                br.ReadInt16() == NULL_DATA)
            {
                mData = null;
                return;
            }

            mData = new ReplicationSyncStatus();

            SerializedSyncObjectManager serializator =
                new SerializedSyncObjectManager();

            mData.Source =
                ReplicationSourceInfoSerializer.DeserializeReplicationSourceInfo(
                    br);

            DeserializePendingBranches(br, serializator);

            // The owners read so far are placeholders built from the written id; the SEID table
            // that gives their real value comes only after all branches.
            SEID[] seids = serializator.ReadSeids(br);

            ResolveSeids(serializator, seids);

            mLog.InfoFormat(
                "ReplicationSyncStatus[Br:{0}] deserialized in {1} ms.",
                mData.Branches == null ? 0 : mData.Branches.Count,
                Environment.TickCount - iStart);
        }

        void DeserializePendingBranches(
            PlasticBinaryReader br,
            SerializedSyncObjectManager serializator)
        {
            int iBranchesCount = br.ReadInt32();

            // Branches stays unset for a null list.
            if (iBranchesCount == -1)
                return;

            mData.Branches = new System.Collections.Generic.List<PendingBranch>();
            for (int i = 0; i < iBranchesCount; i++)
            {
                mData.Branches.Add(
                    serializator.DeserializePendingBranch(br));
            }
        }

        void ResolveSeids(SerializedSyncObjectManager serializator, SEID[] seids)
        {
            if (mData.Branches != null)
            {
                foreach (PendingBranch br in mData.Branches)
                {
                    // Null entries come from branches written with the null-object marker and have
                    // no owner to resolve.
                    if (br == null || br.Branch == null)
                        continue;

                    serializator.ResolveSyncBranchInfoSeid(br.Branch, seids);
                }
            }
        }
        #endregion

        ReplicationSyncStatus mData = null;

        const short NULL_DATA = -1;
        const short VALID_DATA = 0;
    }
}
