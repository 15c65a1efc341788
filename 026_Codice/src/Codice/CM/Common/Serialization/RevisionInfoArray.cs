/*
 * Serializes a list of revision entries in the same layout as the generic repository-object array.
 * The layout is an Int32 count, then each revision written by the serializer's own revision
 * routine, then the identifier table. Owners are resolved from that table once all revisions have
 * been read. The class derives directly from SerializationBase rather than from that generic
 * array, so it keeps its own copy of the layout.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common.Serialization;

namespace Codice.CM.Common.Serialization
{
    [Serializable]
    public class RevisionInfoArray : SerializationBase
    {
        protected RevisionInfoArray(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public RevisionInfoArray(IList data)
        {
            mData = data;
        }

        public IList Data
        {
            get
            {
                return mData;
            }
        }

        /// <summary>
        /// Only clears the inherited mbSerializeOnSink flag; nothing in this class reads it.
        /// </summary>
        public void InitializeForAgregation()
        {
            mbSerializeOnSink = false;
        }

        public override void Serialize(PlasticBinaryWriter bw)
        {
            // A null or empty list writes only a zero count, and Deserialize returns on that zero
            // without reading an identifier table.
            if (mData == null || mData.Count == 0)
            {
                bw.WriteInt32(0);
                return;
            }

            int tickCount = Environment.TickCount;

            bw.WriteInt32(Data.Count);

            Hashtable seidHashtable = new Hashtable();
            SerializedObjectManager mng = new SerializedObjectManager(seidHashtable, true, true);
            SerializationHelper serializationHelper = new SerializationHelper();

            foreach (RevisionInfo revisionInfo in Data)
            {
                mng.SerializeRevisionInfo(revisionInfo, bw);
            }

            serializationHelper.SerializeSEIDHashtable(seidHashtable, bw);

            mLog.InfoFormat("RevisionInfoArray[{0}] serialized in {1} ms.",
                mData.Count, Environment.TickCount - tickCount);
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            // A null reader leaves an empty list instead of failing.
            if (br == null)
            {
                mData = new ArrayList();
                return;
            }

            int tickCount = Environment.TickCount;

            int count = br.ReadInt32();

            if (count < 0)
                throw new SerializationException(
                    string.Format("Invalid element count: {0}", count));

            mData = new ArrayList();

            if (count == 0)
                return;

            SerializedObjectManager mng = new SerializedObjectManager(null, true, true);
            SerializationHelper serializationHelper = new SerializationHelper();

            for (int i = 0; i < count; i++)
                mData.Add(mng.DeserializeRevisionInfo(br));

            // The identifier table follows every revision, so owners are fixed up in a second pass
            // over the finished list.
            SEID[] seidArray = serializationHelper.DeserializeSEIDArray(br);

            foreach (RevisionInfo revInfo in mData)
            {
                // Null revisions stay in the list and are skipped here.
                if (revInfo == null)
                    continue;

                revInfo.Owner = serializationHelper.ResolveSEIDField(revInfo.Owner, seidArray);
            }

            mLog.InfoFormat("RevisionInfoArray[{0}] deserialized in {1} ms.",
                mData.Count, Environment.TickCount - tickCount);
        }

        IList mData = null;
    }
}
