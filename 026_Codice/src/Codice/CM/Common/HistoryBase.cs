using System;
using Codice.CM.Common;

namespace Codice.CM.Common
{
	/// <summary>
	/// History records are equal when their Id is equal, whatever their name or other fields.
	/// </summary>
	[Serializable]
	public class HistoryBase : RepObjectInfo
	{
		public String Name;

		public override bool Equals(Object obj)
		{
			if (obj is HistoryBase)
			{
				return (((HistoryBase)obj).Id == Id);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}

	[Serializable]
	public class HistoryBranch : HistoryBase
	{
		public long ParentBranchId;
	}

	[Serializable]
	public class HistoryRevision : HistoryBase
	{
		/// <summary>
		/// The byte values are explicit because the status is stored and transmitted as a number.
		/// </summary>
		public enum DataAvailability : byte
		{
			/// <summary>Data of revision are available.</summary>
			Available = 0,
			/// <summary>Data of revision are archived or moved off-line.</summary>
			Archived = 1,
			/// <summary>Data of revision are removed for ever.</summary>
			Purged = 2
		}

		public long ParentRevisionId;
		public long BranchId;
		/// <summary>
		/// The id of the changeset that this revision belongs to.
		/// Can be used to detect if the revision has been
		/// checked-in, since it will carry -1.
		/// </summary>
		public long ChangeSet;
		public long Size;
		public EnumRevisionType Type;
		/// <summary>
		/// Integer view of Type that converts both ways without validation.
		/// </summary>
		public int IType
		{
			get { return (int) Type; }
			set { Type = (EnumRevisionType) value; }
		}
		/// <summary>
		/// A changeset of -1 marks a revision that is still checked out.
		/// </summary>
		public bool InCheckOut { get { return ChangeSet == -1; } }
		public string Hash; // content hash
		public DataAvailability DataStatus;
	}

    [Serializable]
    public class TryCheckinSource
    {
        public Codice.CM.Common.Serialization.SerializedPendingMergeLinks pendingMergeLinks;
        public long loadedChangesetId;
        public string comment;
        public bool bCheckChanged;
    }
}
