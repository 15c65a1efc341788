/*
 * Wraps a list of Guids so it can travel through the SerializationBase binary path. Serialize
 * hands the list to a fresh SerializedSyncObjectManager, which writes a count followed by each
 * Guid, and Deserialize reads that layout back into mData. Both directions log the element count
 * and the elapsed milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Codice.CM.Common.Serialization.Replication
{
    [Serializable]
    public class SerializedGuids : SerializationBase
    {
        protected SerializedGuids(SerializationInfo info, StreamingContext context):
            base(info, context)
        {
            mbSerializeOnSink = false;
        }

        public SerializedGuids(List<Guid> data)
        {
            mbSerializeOnSink = false;
            mData = data;
        }

        public List<Guid> Data
        {
            get { return mData; }
        }

        /// <summary>
        /// A null list is not rejected: the manager writes the null-list count, and the reader
        /// later returns null for it.
        /// </summary>
        public override void Serialize(PlasticBinaryWriter bw)
        {
            int iStart = Environment.TickCount;

            SerializedSyncObjectManager serializator =
                new SerializedSyncObjectManager();
            serializator.SerializedGuids(mData, bw);

            mLog.InfoFormat(
                "SerializedGuids[{0}] serialized in {1} ms.",
                mData == null ? 0 : mData.Count,
                Environment.TickCount - iStart);
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            int iStart = Environment.TickCount;

            // With no reader, mData keeps whatever it held before.
            if (br == null)
                return;

            SerializedSyncObjectManager serializator =
                new SerializedSyncObjectManager();

            mData = serializator.DeserializeGuids(br);

            mLog.InfoFormat(
                "SerializedGuids[{0}] deserialized in {1} ms.",
                mData == null ? 0 : mData.Count,
                Environment.TickCount - iStart);
        }

        List<Guid> mData = null;
    }
}
