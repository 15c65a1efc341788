/*
 * Holds a list of Difference objects behind IList and reads and writes them in a custom binary
 * format. Serialize writes the count and then each difference through a SerializedObjectManager,
 * which collects the SEIDs the differences refer to in a shared hashtable. That table goes last in
 * the stream. Deserialize reads the same layout in the same order and then resolves each
 * difference's SEID fields against the array read at the end. The IList members all forward to the
 * wrapped ArrayList.
 */
using System;
using System.Collections;

using Codice.CM.Common.Merge;
using Codice.CM.Common;

namespace Codice.CM.Common.Serialization
{
	[Serializable]
	public class DifferenceArray : SerializationBase, IList
	{
		ArrayList mData= null;

		/// <summary>
		/// Leaves mData null, so the list members can only be used after Deserialize assigns it.
		/// </summary>
		protected DifferenceArray( System.Runtime.Serialization.SerializationInfo info,  System.Runtime.Serialization.StreamingContext context):
		base(info,context)
		{
		
		}
		/// <summary>
		/// Default constructor for serialization purposes.
		/// </summary>
		public DifferenceArray()
		{
			mData = new ArrayList();
		}

		/// <summary>
		/// Keeps the given ArrayList itself rather than a copy, so changes made through either
		/// reference are seen by both.
		/// </summary>
		public DifferenceArray(ArrayList data)
		{
			mData = data;
		}

		/// <summary>
		/// Copies the items into a new ArrayList, so later changes to the source list are not
		/// reflected here.
		/// </summary>
		public DifferenceArray(IList data)
		{
			mData = new ArrayList(data);
		}

		public ArrayList Data{
			get{ return mData; }
		}

		public void InitializeForAgregation()
		{
			mbSerializeOnSink = false;
		}

		public override void Serialize(PlasticBinaryWriter bw)
		{
			// A null list and an empty list are both written as a single zero count with no SEID
			// table, which matches Deserialize returning right after reading a zero length.
			if (mData==null || mData.Count==0)
			{
				bw.WriteInt32(0);
				return;
			}
			int iStart = Environment.TickCount;

			bw.WriteInt32(Data.Count );

			// Gathers the SEIDs met while the differences are written, so the table can only be
			// written after the loop ends.
			Hashtable objectManagement = new Hashtable();
			SerializedObjectManager manager = 
				new SerializedObjectManager(
				objectManagement, 
				true, 
				true);

			SerializationHelper serializationHelper = new SerializationHelper();

			foreach(Difference tmpDif in Data)
			{
				manager.SerializeDifference(tmpDif,bw);	
			}

			serializationHelper.SerializeSEIDHashtable(objectManagement,bw);

			mLog.InfoFormat("DifferenceArray[{0}] serialized in {1} ms.", mData.Count,
				Environment.TickCount-iStart);
		}

		public override void Deserialize(PlasticBinaryReader br)
		{
			// A null reader gives an empty list instead of an exception.
			if (br == null)
			{
				mData = new ArrayList();
				return; //we are mr Null object
			}
			int iStart = Environment.TickCount;

			int iLength = br.ReadInt32();

			// Allocates capacity for the stored count up front; a zero count returns before any
			// SEID data is read, matching what Serialize writes.
			mData = new ArrayList(iLength);

			if (iLength==0) {
				return;
			}

			// Passes no table on the read side, because the SEID array is read separately once all
			// differences are read.
			SerializedObjectManager manager = 
				new SerializedObjectManager(null,true,true);

			SerializationHelper serializationHelper = new SerializationHelper();

			for (int i=0; i<iLength; i++)
			{
				mData.Add(manager.DeserializeDifference(br));
			}

			// The SEID array follows the differences in the stream, so resolution needs this
			// second pass over the already built list.
			SEID[] elements = serializationHelper.DeserializeSEIDArray(br);
			//cycle fixing the SEIDs
			foreach(Difference tmpDifference in mData)
			{
				serializationHelper.ResolveSEIDFielsDifference(tmpDifference,elements);
			}

			mLog.InfoFormat("DifferenceArray[{0}] deserialized in {1} ms.", mData.Count,
				Environment.TickCount-iStart);
		}

		#region "IList"

        public bool IsReadOnly
        {
            get
            {
                return mData.IsReadOnly;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return mData.IsFixedSize;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return mData.IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get
            {
                return mData.SyncRoot;
            }
        }

        public int Count
        {
            get
            {
                return mData.Count;
            }
        }

        public void CopyTo(Array array, int index)
        {
            mData.CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            return mData.GetEnumerator();
        }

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

        public int IndexOf(object move)
        {
            return mData.IndexOf(move);
        }

        public void RemoveAt(int index)
        {
            mData.RemoveAt(index);
        }

        public void Remove(object difference)
        {
            mData.Remove(difference);
        }

        public void Insert(int index, object tmpSrcMove)
        {
            mData.Insert(index, tmpSrcMove);
        }

        /// <summary>
        /// ArrayList.Clone is shallow, so the new instance has its own list but shares the same
        /// Difference objects.
        /// </summary>
        public DifferenceArray Clone()
        {
            ArrayList clonedArray = mData.Clone() as ArrayList;
            return new DifferenceArray(clonedArray);
        }

        public int Add(object newDiff)
        {
            return mData.Add(newDiff);
        }

        public bool Contains(object diff)
        {
            return mData.Contains(diff);
        }

		public void AddRange(System.Collections.ICollection arrayList)
		{
			mData.AddRange(arrayList);
		}

		public void Clear()
		{
			mData.Clear();
	}

		#endregion
	}
}
