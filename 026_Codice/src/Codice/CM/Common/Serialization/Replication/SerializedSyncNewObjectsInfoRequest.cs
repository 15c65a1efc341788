/*
 * Carries a SyncNewObjectsInfoRequest as a presence marker followed by two Guid lists, Branches
 * then NewBranches, which are written and read in that order through a
 * SerializedSyncObjectManager. Unlike the response types it has no SEID table, because only Guids
 * are sent.
 */
using System;
using System.Runtime.Serialization;

using Codice.CM.Common.Replication;

namespace Codice.CM.Common.Serialization.Replication
{
    [Serializable]
    public class SerializedSyncNewObjectsInfoRequest : SerializationBase
    {
        protected SerializedSyncNewObjectsInfoRequest(
            SerializationInfo info, StreamingContext context):
            base(info, context)
        {
            mbSerializeOnSink = false;
        }

        public SerializedSyncNewObjectsInfoRequest(
            SyncNewObjectsInfoRequest data)
        {
            mbSerializeOnSink = false;
            mData = data;
        }

        public SyncNewObjectsInfoRequest Data
        {
            get { return mData; }
        }

        public override void Serialize(PlasticBinaryWriter bw)
        {
            int iStart = Environment.TickCount;

            // Null data becomes the NULL_DATA marker alone, and the reader then returns null
            // without reading any lists.
            if (mData == null)
            {
                bw.WriteInt16(NULL_DATA);
                return;
            }

            bw.WriteInt16(VALID_DATA);

            SerializedSyncObjectManager serializator =
                new SerializedSyncObjectManager();

            // Each list is a count followed by its Guids; a null list is written with count -1 and
            // read back as null, so null and empty lists stay distinct.
            serializator.SerializedGuids(mData.Branches, bw);
            serializator.SerializedGuids(mData.NewBranches, bw);

            mLog.InfoFormat(
                "SyncNewObjectsInfoRequest[Brs:{0} NewBrs:{1}] serialized in {2} ms.",
                mData.Branches == null ? 0 : mData.Branches.Count,
                mData.NewBranches == null ? 0 : mData.NewBranches.Count,
                Environment.TickCount - iStart);
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            int iStart = Environment.TickCount;

            // A null reader also leaves mData null; the marker is read only when a reader exists.
            if (br == null ||
                br.ReadInt16() == NULL_DATA)
            {
                mData = null;
                return;
            }

            mData = new SyncNewObjectsInfoRequest();

            SerializedSyncObjectManager serializator =
                new SerializedSyncObjectManager();

            // The read order must match the write order above, with Branches first.
            mData.Branches = serializator.DeserializeGuids(br);
            mData.NewBranches = serializator.DeserializeGuids(br);

            mLog.InfoFormat(
                "SyncNewObjectsInfoRequest[Brs:{0} NewBrs:{1}] deserialized in {2} ms.",
                mData.Branches == null ? 0 : mData.Branches.Count,
                mData.NewBranches == null ? 0 : mData.NewBranches.Count,
                Environment.TickCount - iStart);
        }

        SyncNewObjectsInfoRequest mData = null;

        const short NULL_DATA = -1;
        const short VALID_DATA = 0;
    }
}
