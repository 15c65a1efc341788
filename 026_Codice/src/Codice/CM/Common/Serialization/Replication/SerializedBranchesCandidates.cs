/*
 * Serializes a list of branch candidates as an Int32 count followed by one entry per item,
 * delegating each entry to SerializedSyncObjectManager, and logs how long each direction took. A
 * null list is written as count -1 and reads back as null. An empty list is written as count 0 and
 * reads back as an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace Codice.CM.Common.Serialization.Replication
{
    [Serializable]
    public class SerializedBranchesCandidates : SerializationBase
    {
        /// <summary>
        /// Both constructors turn off the inherited mbSerializeOnSink flag.
        /// </summary>
        protected SerializedBranchesCandidates(SerializationInfo info, StreamingContext context) : base (info, context)
        {
            mbSerializeOnSink = false;
        }

        public SerializedBranchesCandidates(IList<BranchCandidates> data)
        {
            mbSerializeOnSink = false;
            mData = data;
        }

        public IList<BranchCandidates> Data
        {
            get
            {
                return mData;
            }
        }

        public override void Serialize(PlasticBinaryWriter bw)
        {
            int ticksStart = Environment.TickCount;

            SerializedSyncObjectManager serializator = new SerializedSyncObjectManager();

            SerializeBranchesCandidates(bw, serializator);

            mLog.InfoFormat("BranchCandidates[{0}] serialized in {1} ms.", mData == null ? 0 : mData.Count, Environment.TickCount - ticksStart);
        }

        void SerializeBranchesCandidates(PlasticBinaryWriter bw, SerializedSyncObjectManager serializator)
        {
            if (mData == null)
            {
                bw.WriteInt32(-1);
                return;
            }

            bw.WriteInt32(mData.Count);

            foreach (BranchCandidates branchCandidates in mData)
            {
                serializator.SerializedBranchCandidate(branchCandidates, bw);
            }
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            int ticksStart = Environment.TickCount;

            // A null reader leaves the current data untouched and skips the timing log.
            if (br == null)
            {
                return;
            }

            SerializedSyncObjectManager serializator = new SerializedSyncObjectManager();

            DeserializeBranchesCandidates(br, serializator);

            mLog.InfoFormat("BranchCandidates[{0}] deserialized in {1} ms.", mData == null ? 0 : mData.Count, Environment.TickCount - ticksStart);
        }

        void DeserializeBranchesCandidates(PlasticBinaryReader br, SerializedSyncObjectManager serializator)
        {
            int count = br.ReadInt32();

            // -1 marks a null list and leaves mData unchanged.
            if (count == -1)
                return;

            // The count is also the initial capacity, so any other negative count makes the List
            // constructor throw.
            mData = new List<BranchCandidates>(count);

            for (int i=0;i<count;i++)
            {
                mData.Add(serializator.DeserializeBranchCandidates(br));
            }
        }

        IList<BranchCandidates> mData = null;
    }
}
