/*
 * Generic base that turns a list of repository object entries into a length-prefixed binary block
 * and back, leaving the layout of each element to a subclass. Serialize writes the count, then
 * each element through the subclass hook, then the identifier table handed to the serializer.
 * Deserialize reads the same three parts and then replaces each entry's Owner with the value
 * resolved from that table. Both directions log the element count and elapsed time under the
 * subclass-provided Name.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common.Serialization;

namespace Codice.CM.Common.Serialization
{
    [Serializable]
    public abstract class RepObjectInfoArray<T> : SerializationBase
        where T : RepObjectInfo
    {
        protected RepObjectInfoArray(
            SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }

        public RepObjectInfoArray(IList data)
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

        public override void Serialize(PlasticBinaryWriter bw)
        {
            // A null or empty list is written as a zero count with no identifier table after it,
            // and Deserialize matches this by returning on zero before it looks for one.
            if (mData == null || mData.Count == 0)
            {
                bw.WriteInt32(0);
                return;
            }

            int tickCount = Environment.TickCount;

            bw.WriteInt32(Data.Count);

            Hashtable seidHashtable = new Hashtable();
            // The manager receives this table, and the table is written only after the loop, so
            // readers find it after the last element.
            SerializedObjectManager mng = new SerializedObjectManager(
                seidHashtable, true, true);
            SerializationHelper serializationHelper = new SerializationHelper();

            foreach (T repObjectInfo in Data)
            {
                SerializeRepObjectInfoElement(bw, mng, repObjectInfo);
            }

            serializationHelper.SerializeSEIDHashtable(seidHashtable, bw);

            mLog.InfoFormat("{0} [{1}] serialized in {2} ms.",
                Name, mData.Count, Environment.TickCount - tickCount);
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            if (br == null)
            {
                mData = new ArrayList();
                return;
            }

            int tickCount = Environment.TickCount;

            int count = br.ReadInt32();

            // Serialize never writes a negative count, so one here is rejected as invalid input.
            if (count < 0)
                throw new SerializationException(
                    string.Format("Invalid element count: {0}", count));

            mData = new ArrayList();

            if (count == 0)
                return;

            SerializedObjectManager mng = new SerializedObjectManager(
                null, true, true);
            SerializationHelper serializationHelper = new SerializationHelper();

            for (int i = 0; i < count; i++)
            {
                T repObjInfo = DeserializeRepObjectInfoElement(br, mng);
                mData.Add(repObjInfo);
            }

            // Owners can be resolved only at this point, after every element has been read,
            // because the identifier table follows the elements in the stream.
            SEID[] seidArray = serializationHelper.DeserializeSEIDArray(br);

            foreach (object data in mData)
            {
                T repObjInfo = (T)data;

                // Null entries from the subclass stay in the list but are skipped during owner
                // resolution.
                if (repObjInfo == null)
                    continue;

                repObjInfo.Owner = serializationHelper.ResolveSEIDField(
                    repObjInfo.Owner, seidArray);
            }

            mLog.InfoFormat("{0} [{1}] deserialized in {2} ms.",
                Name, mData.Count, Environment.TickCount - tickCount);
        }

        protected abstract void SerializeRepObjectInfoElement(
            PlasticBinaryWriter bw,
            SerializedObjectManager serializator,
            T repObjectInfo);

        protected abstract T DeserializeRepObjectInfoElement(
            PlasticBinaryReader br,
            SerializedObjectManager serializator);

        protected abstract string Name { get; }

        IList mData = null;
    }
}
