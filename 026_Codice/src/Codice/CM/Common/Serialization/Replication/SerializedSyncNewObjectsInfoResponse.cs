/*
 * Transfers a SyncNewObjectsInfoResponse as a presence marker, the list of SyncBranchInfo, the
 * list of NewSyncBranchInfo, and then the SEID table that the owners in both lists refer to. One
 * SerializedSyncObjectManager is shared across a whole call. On writing, branch infos fill its
 * SEID cache, which WriteSeids later emits; on reading, owners stay placeholders until
 * ResolveSeids maps them through the array read last. Each list uses count -1 for null, so null
 * and empty lists both survive the round trip.
 */
using System;
using System.Runtime.Serialization;

using Codice.CM.Common.Replication;

namespace Codice.CM.Common.Serialization.Replication
{
    [Serializable]
    public class SerializedSyncNewObjectsInfoResponse : SerializationBase
    {
        protected SerializedSyncNewObjectsInfoResponse(
            SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
        }

        public SerializedSyncNewObjectsInfoResponse(
            SyncNewObjectsInfoResponse data)
        {
            mData = data;
        }

        public SyncNewObjectsInfoResponse Data
        {
            get { return mData; }
        }

        #region Implementation of SerializationBase.Serialize

        public override void Serialize(PlasticBinaryWriter bw)
        {
            int iStart = Environment.TickCount;

            // Null data is only the NULL_DATA marker; no lists or SEID table follow it.
            if (mData == null)
            {
                bw.WriteInt16(NULL_DATA);
                return;
            }

            bw.WriteInt16(VALID_DATA);

            SerializedSyncObjectManager serializator =
                new SerializedSyncObjectManager();

            // Branches must come before NewBranches, and both must come before WriteSeids;
            // Deserialize reads in the same order.
            SerializeBranches(bw, serializator);
            SerializeNewBranches(bw, serializator);

            serializator.WriteSeids(bw);

            mLog.InfoFormat(
                "SyncNewObjectsInfoResponse[Br:{0} NewBrs:{1}] serialized in {2} ms.",
                mData.Branches == null ? 0 : mData.Branches.Count,
                mData.NewBranches == null ? 0 : mData.NewBranches.Count,
                Environment.TickCount - iStart);
        }

        void SerializeBranches(
            PlasticBinaryWriter bw,
            SerializedSyncObjectManager serializator)
        {
            if (mData.Branches == null)
            {
                // -1 stands for a null list; an empty list writes 0 and reads back as an empty
                // list.
                bw.WriteInt32(-1);
                return;
            }

            bw.WriteInt32(mData.Branches.Count);

            // Null elements are written as the null-object Guid and come back as null entries.
            foreach (SyncBranchInfo brInfo in mData.Branches)
            {
                serializator.SerializedSyncBranchInfo(brInfo, bw);
            }
        }

        void SerializeNewBranches(
            PlasticBinaryWriter bw,
            SerializedSyncObjectManager serializator)
        {
            if (mData.NewBranches == null)
            {
                bw.WriteInt32(-1);
                return;
            }

            bw.WriteInt32(mData.NewBranches.Count);

            foreach (NewSyncBranchInfo br in mData.NewBranches)
            {
                // A wrapper with a null Branch is written like a null one, so it is read back as a
                // null entry.
                serializator.SerializedNewSyncBranchInfo(
                    br, bw);
            }
        }
        #endregion

        #region Implementation of SerializationBase.Deserialize

        public override void Deserialize(PlasticBinaryReader br)
        {
            int iStart = Environment.TickCount;

            // A null reader also gives null data, without reading the marker.
            if (br == null ||
                br.ReadInt16() == NULL_DATA)
            {
                mData = null;
                return;
            }

            mData = new SyncNewObjectsInfoResponse();

            SerializedSyncObjectManager serializator =
                new SerializedSyncObjectManager();

            DeserializeBranches(br, serializator);

            DeserializeNewBranches(br, serializator);

            // The table sits after both lists, so it can be read only once every branch has been
            // read.
            SEID[] seids = serializator.ReadSeids(br);

            ResolveSeids(serializator, seids);

            mLog.InfoFormat(
                "SyncNewObjectsInfoResponse[Br:{0} NewBrs:{1}] deserialized in {2} ms.",
                mData.Branches == null ? 0 : mData.Branches.Count,
                mData.NewBranches == null ? 0 : mData.NewBranches.Count,
                Environment.TickCount - iStart);
        }

        void DeserializeBranches(
            PlasticBinaryReader br,
            SerializedSyncObjectManager serializator)
        {
            int iBranchesCount = br.ReadInt32();

            // Branches stays null when -1 was written.
            if (iBranchesCount == -1)
                return;

            mData.Branches =
                new System.Collections.Generic.List<SyncBranchInfo>();

            for (int i = 0; i < iBranchesCount; i++)
            {
                mData.Branches.Add(
                    serializator.DeserializeSyncBranchInfo(br));
            }
        }

        void DeserializeNewBranches(
            PlasticBinaryReader br,
            SerializedSyncObjectManager serializator)
        {
            int iBranchesCount = br.ReadInt32();

            // NewBranches stays null when -1 was written.
            if (iBranchesCount == -1)
                return;

            mData.NewBranches =
                new System.Collections.Generic.List<NewSyncBranchInfo>();

            for (int i = 0; i < iBranchesCount; i++)
            {
                mData.NewBranches.Add(serializator.DeserializeNewSyncBranchInfo(br));
            }
        }
        #endregion

        /// <summary>
        /// Replaces each placeholder owner with the SEID from the table, both for plain branch
        /// infos and for the branch inside each new-branch entry; null entries are skipped because
        /// they carry no owner.
        /// </summary>
        void ResolveSeids(SerializedSyncObjectManager serializator, SEID[] seids)
        {
            if (mData.Branches != null)
            {
                foreach (SyncBranchInfo brInfo in mData.Branches)
                {
                    if (brInfo == null)
                        continue;

                    serializator.ResolveSyncBranchInfoSeid(brInfo, seids);
                }
            }

            if (mData.NewBranches != null)
            {
                foreach (NewSyncBranchInfo br in mData.NewBranches)
                {
                    if (br == null || br.Branch == null)
                        continue;

                    serializator.ResolveSyncBranchInfoSeid(br.Branch, seids);
                }
            }
        }

        SyncNewObjectsInfoResponse mData = null;

        const short NULL_DATA = -1;
        const short VALID_DATA = 0;
    }
}
