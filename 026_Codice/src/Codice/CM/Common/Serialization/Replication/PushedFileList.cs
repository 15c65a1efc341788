/*
 * Serializes a list of pushed files, each a destination revision id plus source revision info,
 * into a binary stream and back. Owner values are written as references into a single SEID table
 * stored after all items. Deserialization must therefore read every item before it can resolve any
 * owner from that table. Each direction logs its item count and elapsed milliseconds.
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
    public class PushedFileList : SerializationBase
    {
        protected PushedFileList(SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }

        public PushedFileList(IList<PushedFile> data)
        {
            mData = data;
        }

        public IList<PushedFile> Data
        {
            get
            {
                return mData;
            }
        }

        /// <summary>
        /// Turns off the inherited mbSerializeOnSink flag; the constructors leave it unchanged.
        /// </summary>
        public void InitializeForAgregation()
        {
            mbSerializeOnSink = false;
        }

        public override void Serialize(PlasticBinaryWriter bw)
        {
            // Null and empty lists are both written as count 0 with no SEID table, and both read
            // back as an empty list.
            if (mData == null || mData.Count == 0)
            {
                bw.WriteInt32(0);
                return;
            }

            int ticksStart = Environment.TickCount;

            bw.WriteInt32(Data.Count);

            Hashtable seidList = new Hashtable();
            // Collects the SEIDs of each revision into seidList while items are written; that
            // table is written out below as one block.
            SerializedObjectManager soMng = new SerializedObjectManager(seidList, true, true);
            SerializationHelper shelper = new SerializationHelper();

            foreach (PushedFile pushedInfo in Data)
            {
                bw.WriteInt64(pushedInfo.DstRevId);
                soMng.SerializeRevisionInfo(pushedInfo.SrcRevInfo, bw);
            }

            shelper.SerializeSEIDHashtable(seidList, bw);

            mLog.InfoFormat("PushedFileRevisionInfoArray[{0}] serialized in {1} ms.", mData.Count, Environment.TickCount - ticksStart);
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            // A null reader yields an empty list rather than null.
            if (br == null)
            {
                mData = new List<PushedFile>();
                return;
            }

            int iTicksStart = Environment.TickCount;

            int count = br.ReadInt32();

            mData = new List<PushedFile>(count);

            if (count == 0)
            {
                return;
            }

            SerializedObjectManager soMng = new SerializedObjectManager(null, true, true);
            SerializationHelper shelper = new SerializationHelper();

            for (int i = 0; i < count; i++)
            {
                PushedFile pushedFile = new PushedFile();
                pushedFile.DstRevId = br.ReadInt64();
                pushedFile.SrcRevInfo = soMng.DeserializeRevisionInfo(br);
                mData.Add(pushedFile);
            }

            // The table follows the last item, so owners stay unresolved until this point.
            SEID[] seids = shelper.DeserializeSEIDArray(br);

            foreach (PushedFile pushedFile in mData)
            {
                if (pushedFile == null)
                    continue;

                // Replaces each owner reference with the matching entry of the array just read.
                pushedFile.SrcRevInfo.Owner = shelper.ResolveSEIDField(pushedFile.SrcRevInfo.Owner, seids);
            }

            mLog.InfoFormat("PushedFileRevisionInfoArray[{0}] deserialized in {1} ms.", mData.Count, Environment.TickCount - iTicksStart);
        }

        IList<PushedFile> mData = null;
    }
}
