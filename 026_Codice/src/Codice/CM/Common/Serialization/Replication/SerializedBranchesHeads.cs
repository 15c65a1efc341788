/*
 * Serializes a list of branch heads as an Int32 count, or -1 for a null list, followed by each
 * head through SerializedSyncObjectManager. Deserialization logs the exception message and stack
 * trace before rethrowing. It also logs the elapsed time and item count every time, even on
 * failure or a null reader.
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
    public class SerializedBranchesHeads : SerializationBase
    {
        /// <summary>
        /// Unlike the candidates list, neither constructor changes mbSerializeOnSink.
        /// </summary>
        protected SerializedBranchesHeads(SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }

        public SerializedBranchesHeads(IList<BranchHead> data)
        {
            mData = data;
        }

        public IList<BranchHead> Data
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

            SerializeBranchesHeads(bw, serializator);

            mLog.InfoFormat("BranchesHeads[{0}] serialized in {1} ms.", mData == null ? 0 : mData.Count, Environment.TickCount - ticksStart);
        }

        void SerializeBranchesHeads(PlasticBinaryWriter bw, SerializedSyncObjectManager serializator)
        {
            if (mData == null)
            {
                bw.WriteInt32(-1);
                return;
            }

            bw.WriteInt32(mData.Count);

            foreach (BranchHead branchHead in mData)
            {
                serializator.SerializedBranchHead(branchHead, bw);
            }
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            int ticksStart = Environment.TickCount;
            try
            {
                // A null reader leaves the data untouched, though the finally block still logs.
                if (br == null)
                {
                    return;
                }

                SerializedSyncObjectManager serializator = new SerializedSyncObjectManager();

                DeserializeBranchesHeads(br, serializator);
            }
            catch (Exception ex)
            {
                // After logging, the original exception is rethrown unchanged.
                mLog.ErrorFormat("Error deserializing SerializedBranchesHeads. {0}", ex.Message);
                mLog.Debug(ex.StackTrace);
                throw;
            }
            finally
            {
                // On failure mData may hold only the items read so far, and that partial count is
                // what gets logged.
                mLog.InfoFormat("BranchesHeads[{0}] deserialized in {1} ms.", mData == null ? 0 : mData.Count, Environment.TickCount - ticksStart);
            }
        }

        void DeserializeBranchesHeads(PlasticBinaryReader br, SerializedSyncObjectManager serializator)
        {
            int count = br.ReadInt32();

            mLog.DebugFormat("DeserializeBranchesHeads. Count = {0}", count);

            // -1 marks a null list and leaves mData unchanged.
            if (count == -1)
                return;

            // The count is also the initial capacity, so any other negative count makes the List
            // constructor throw, which the catch above logs.
            mData = new List<BranchHead>(count);

            for (int i=0;i<count;i++)
            {
                mData.Add(serializator.DeserializeBranchHead(br));
            }
        }

        IList<BranchHead> mData = null;
    }
}
