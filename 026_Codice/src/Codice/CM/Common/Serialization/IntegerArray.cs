/*
 * Binary serializers for arrays, each written as an Int32 element count followed by the elements.
 * IntegerArray<T> handles the count framing and leaves the encoding of each element to Write and
 * Read, which LongArray, RepIdArray and ULongArray implement with fixed-width integers.
 * MergeConflictArray wraps an ArrayList of merge conflicts and exposes it as an IList. It
 * serializes the conflicts followed by a table of the SEIDs they reference, and on reading uses
 * that table to resolve the conflicts' SEID fields. SerializationBase calls Serialize and
 * Deserialize from the runtime serialization hooks.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;

namespace Codice.CM.Common.Serialization
{
    /// <summary>
    /// IntegerArray class is a serializable array of integer values. 
    /// </summary>
    [Serializable]
    public abstract class IntegerArray<T> : SerializationBase
    {
        /// <summary>
        /// Can be null when the object is built with null; Serialize then writes a zero count, so
        /// it deserializes as an empty array rather than null.
        /// </summary>
        T[] mData = null;

        protected IntegerArray(
            SerializationInfo info,
            StreamingContext context) : base(info, context) {}

        public IntegerArray(T[] data)
        {
            mData = data;
        }

        public T[] Data
        {
            get { return mData; }
        }

        public int Length
        {
            get { return mData.Length; }
        }

        /// <summary>
        /// Clears the sink flag so that GetObjectData writes this array's own bytes instead of a
        /// null placeholder.
        /// </summary>
        public void InitializeForAgregation()
        {
            mbSerializeOnSink = false;
        }

        public override void Serialize(PlasticBinaryWriter bw)
        {
            if (mData == null)
            {
                bw.WriteInt32(0);
                return;
            }

            bw.WriteInt32(Data.Length);
            foreach (T val in Data)
            {
                Write(bw, val);
            }
        }

        public override void Deserialize(PlasticBinaryReader br)
        {
            // SerializationBase passes a null reader when the stored payload was null, so the
            // array becomes empty rather than null.
            if (br == null)
            {
                mData = new T[0];
                return;
            }

            int len = br.ReadInt32();
            DeserializeForLength(br, len);
        }

        /// <summary>
        /// Lets a caller that already read the count decode the elements. A negative count throws,
        /// and zero gives an empty array. Elements are read one at a time, so a count larger than
        /// the remaining data fails inside the reader.
        /// </summary>
        public void DeserializeForLength(PlasticBinaryReader br, int len)
        {
            if (len < 0)
                throw new SerializationException("Invalid array length: " + len);

            if (len == 0)
            {
                mData = new T[0];
                return;
            }

            List<T> items = new List<T>();
            for (int i = 0; i < len; i++)
            {
                items.Add(Read(br));
            }
            mData = items.ToArray();
        }

        protected abstract void Write(PlasticBinaryWriter bw, T value);
        protected abstract T Read(PlasticBinaryReader br);
    }


    /// <summary>
    /// LongArray class is a serializable long array. 
    /// </summary>
    [Serializable]
    public class LongArray : IntegerArray<long>
    {
        protected LongArray(
            SerializationInfo info,
            StreamingContext context) : base(info, context) {}

        public LongArray(long[] data) : base(data)
        {
        }

        protected override void Write(PlasticBinaryWriter bw, long value)
        {
            bw.WriteInt64(value);
        }

        protected override long Read(PlasticBinaryReader br)
        {
            return br.ReadInt64();
        }
    }

    /// <summary>
    /// RepIdArray class is a serializable RepId array. 
    /// </summary>
    [Serializable]
    public class RepIdArray : IntegerArray<RepId>
    {
        protected RepIdArray(
            SerializationInfo info,
            StreamingContext context) : base(info, context) {}

        public RepIdArray(RepId[] data) : base(data)
        {
        }

        /// <summary>
        /// Eight bytes per element, Id first and then ModuleId; Read must use the same order.
        /// </summary>
        protected override void Write(PlasticBinaryWriter bw, RepId value)
        {
            bw.WriteUInt32(value.Id);
            bw.WriteUInt32(value.ModuleId);
        }

        protected override RepId Read(PlasticBinaryReader br)
        {
            RepId ret = new RepId();
            ret.Id = br.ReadUInt32();
            ret.ModuleId = br.ReadUInt32();
            return ret;
        }
    }

    [Serializable]
    public class ULongArray : IntegerArray<ulong>
    {
        protected ULongArray(
            SerializationInfo info,
            StreamingContext context) : base(info, context) {}

        public ULongArray(ulong[] data) : base(data) {}

        protected override void Write(PlasticBinaryWriter bw, ulong value)
        {
            bw.WriteUInt64(value);
        }

        protected override ulong Read(PlasticBinaryReader br)
        {
            return br.ReadUInt64();
        }
    }


    /// <summary>
    /// MergeConflictArray class is a serializable MergeConflict arraylist. 
    /// </summary>
    [Serializable]
    public class MergeConflictArray : SerializationBase, IList
    {
        protected MergeConflictArray(
            SerializationInfo info,
            StreamingContext context) : base(info, context) {}

        public MergeConflictArray()
        {
            mData = new ArrayList();
        }

        public MergeConflictArray(ArrayList data)
        {
            mData = data;
        }

        public ArrayList Data
        {
            get { return mData; }
        }

        public void InitializeForAgregation()
        {
            mbSerializeOnSink = false;
        }

        /// <summary>
        /// Layout: an Int32 count, then each conflict written by SerializedObjectManager, then the
        /// SEID table collected in sids while the conflicts were written. The table must come last
        /// because it is filled during conflict serialization. A null list and an empty list both
        /// write only a zero count.
        /// </summary>
        public override void Serialize(PlasticBinaryWriter bw)
        {
            if (mData == null || mData.Count==0)
            {
                bw.WriteInt32(0);
                return;
            }
            int start=Environment.TickCount;

            bw.WriteInt32(Data.Count);

            Hashtable sids = new Hashtable();

            SerializedObjectManager serializedObjectManager =
                new SerializedObjectManager(sids, true, true); //No indirection , serialize on sink
            SerializationHelper sehlp = new SerializationHelper();

            foreach (Codice.CM.Common.Merge.MergeConflict val in Data)
            {
                serializedObjectManager.SerializeMergeConflict(val, bw);
            }

            sehlp.SerializeSEIDHashtable(sids, bw);

            mLog.InfoFormat("MergeConflictArray[{0}] serialized in {1} ms.",mData.Count,Environment.TickCount-start);
        }

        /// <summary>
        /// Reverses Serialize: reads the conflicts, then the SEID array, then resolves each
        /// conflict's SEID fields against that array, which is only possible once the array has
        /// been read. A null reader or a zero count gives an empty list, and a negative count
        /// throws.
        /// </summary>
        public override void Deserialize(PlasticBinaryReader br)
        {
            if (br == null)
            {
                mData = new ArrayList();
                return;
            }
            int start=Environment.TickCount;
            int len = br.ReadInt32();
            if (len < 0)
                throw new SerializationException("Invalid array length: " + len);
            mData =new ArrayList();

            if (len == 0)
            {
                return;
            }

            SerializedObjectManager serializedObjectManager =
                new SerializedObjectManager(null, true, true); //No indirection, serialize on sink 
            SerializationHelper sehlp = new SerializationHelper();

            for (int i = 0; i < len; i++)
            {
                mData.Add(serializedObjectManager.DeserializeMergeConflict(br));
            }

            SEID[] sids = sehlp.DeserializeSEIDArray(br);
            foreach(Codice.CM.Common.Merge.MergeConflict mc in mData)
            {
                sehlp.ResolveSEIDFielsMergeConflict(mc,sids);
            }
            mLog.InfoFormat("MergeConflictArray[{0}] deserialized in {1} ms.",mData.Count,Environment.TickCount-start);

            return;
        }

        #region IList Members

        /// <summary>
        /// These properties and the collection members below forward to the backing ArrayList.
        /// </summary>
        public bool IsReadOnly
        {
            get { return mData.IsReadOnly; }
        }

        public bool IsFixedSize
        {
            get { return mData.IsFixedSize; }
        }

        #endregion

        #region ICollection Members

        public bool IsSynchronized
        {
            get { return mData.IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return mData.SyncRoot; }
        }

        public int Count
        {
            get { return mData.Count; }
        }

        public void CopyTo(
            Array array,
            int index)
        {
            mData.CopyTo(array, index);
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return mData.GetEnumerator();
        }

        #endregion

        #region IList Members

        public object this[int i]
        {
            get
            {
                return mData[i];
            }
            set
            {
                mData[i] = value;
            }
        }

        public void RemoveAt(
            int index)
        {
            mData.RemoveAt(index);
        }

        public void Remove(
            object conflict)
        {
            mData.Remove(conflict);
        }

        /// <summary>
        /// ArrayList.Clone is shallow, so the copy gets its own list but shares the conflict
        /// objects with the original.
        /// </summary>
        public MergeConflictArray Clone()
        {
            ArrayList clonedList = mData.Clone() as ArrayList;
            return new MergeConflictArray(clonedList);
        }

        public int Add(
            object newConflict)
        {
            // Any object is accepted, but Serialize casts every item to MergeConflict, so an item
            // of another type makes serialization throw.
            return mData.Add(newConflict);
        }

        public void AddRange(
            ICollection arrayList)
        {
            mData.AddRange(arrayList);
        }

        public void Clear()
        {
            mData.Clear();
        }

        public bool Contains(
            object conflict)
        {
            return mData.Contains(conflict);
        }

        public int IndexOf(
            object value)
        {
            return mData.IndexOf(value);
        }

        public void Insert(
            int index,
            object value)
        {
            mData.Insert(index, value);
        }

        #endregion

        /// <summary>
        /// Backing list used by every member; the ArrayList constructor keeps the caller's list
        /// itself, so later changes made through either reference are seen by both.
        /// </summary>
        ArrayList mData = null;
    }
}
