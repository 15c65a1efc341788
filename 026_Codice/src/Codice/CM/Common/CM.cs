/*
 * Defines serializable records for repository objects such as revisions, markers, attributes,
 * links and changelists, plus the child entries of a directory revision. DirectoryRevisionDataInfo
 * holds those children in an array that AddItem and RemoveItem rebuild, and CalcHashCode sorts
 * them by name before hashing. A shared sorted flag lets the sort run once until the next edit.
 * ServerLocator is a process-wide holder for server-comparison and default-server providers set
 * through Init, with simple fallbacks when they are absent, and RepositorySpec relies on it for
 * equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;

using Codice.CM.Common.Tree;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.CM.Common  
{
    [System.Serializable]
    public class RevisionInfo : RepObjectInfo
    {
	    /// <summary>
	    /// Ids start at Constants.NullId so an unset revision can be told apart from a stored one.
	    /// </summary>
	    public Int64    ItemId = Constants.NullId;
	    public Int64    ParentId = Constants.NullId;
        public Int64 BranchId = Constants.NullId;
        public EnumRevisionType Type;
        public long Size;
        public string Hash;

        public long Changeset;

        public bool CheckedOut
        {
            get { return bCheckedOut; }
            set { bCheckedOut = value; }
        }
        private bool bCheckedOut = false;

        /// <summary>
        /// Shows "CO" instead of a number while checked out; otherwise Changeset 42 yields "42".
        /// </summary>
        public string ChangesetToString()
        {
            if (bCheckedOut)
                return "CO";

            return Changeset.ToString();
        }

        /// <summary>
        /// True only when ItemId is strictly below the Constants.NullId sentinel; an ItemId equal
        /// to it returns false.
        /// </summary>
        public bool IsAutoSavePrivate()
        {
            return ItemId < Constants.NullId;
        }
    }

    public static class RevisionInfoCloner
    {
        /// <summary>
        /// Copies the listed fields one by one into a new instance, so reference-typed values are
        /// shared rather than deep-copied. A null input returns null.
        /// </summary>
        public static RevisionInfo CloneRevision(RevisionInfo revInfo)
        {
            if (revInfo == null)
                return null;

            return new RevisionInfo
            {
                BranchId = revInfo.BranchId,
                Changeset = revInfo.Changeset,
                CheckedOut = revInfo.CheckedOut,
                Comment = revInfo.Comment,
                FIdAcl = revInfo.FIdAcl,
                FIdOwner = revInfo.FIdOwner,
                GUID = revInfo.GUID,
                Hash = revInfo.Hash,
                Id = revInfo.Id,
                ItemId = revInfo.ItemId,
                Owner = revInfo.Owner,
                ParentId = revInfo.ParentId,
                RepId = revInfo.RepId,
                Size = revInfo.Size,
                Type = revInfo.Type,
                UtcTimeStamp = revInfo.UtcTimeStamp
            };
        }
    }

    [System.Serializable]
	public class MarkerInfo : RepObjectInfo
	{
		public string	Name;
		public long		Changeset;
	}

    [System.Serializable]
    public class MarkerExtendedInfo : MarkerInfo
    {
        public long BranchId;
        public string BranchName;
    }

    [System.Serializable]
	public class AttributeInfo : RepObjectInfo
	{
        public string Name;

        public override string ToString()
        {
            return Name;
        }
	}

    [System.Serializable]
    public class AttributeRealizationInfo : RepObjectInfo
    {
	    public long IdAttribute;
	    public RepObjectInfo SourceObject = null;
        public string AttributeName;
        public string Value;
    }

    [System.Serializable]
	public class ChangelistInfo : RepObjectInfo
	{
		public string	Name;
		public string	Description;
	}
	
	[System.Serializable]
	public class LinkInfo : RepObjectInfo
	{
		public string	Name;
	}

    [System.Serializable]
    public class LinkRealizationInfo : RepObjectInfo
    {
        public long IdLink;
        public String LinkName;
        public RepObjectInfo SourceObject = null;
        public RepObjectInfo DestinationObject = null;
    }

    [System.Serializable]
    public class MergeLinkRealizationInfo : LinkRealizationInfo
    {
        public RepObjectInfo BaseObject = null;
    }

    /// <summary>
    /// Each id defaults to Constants.NullId and the protection value defaults to Constants.NullInt,
    /// so a field the constructor leaves unset keeps its sentinel.
    /// </summary>
    [System.Serializable]
	public class ChildItem
	{
		public string	Name;
		public bool		IsDirectory;
		public long		DirectoryRevisionId = Constants.NullId;
        public long FileRevisionId = Constants.NullId;
        public long FileItemId = Constants.NullId;
        public int ItemFSProtection = Constants.NullInt;

        public ChildItem()
		{
		}

        /// <summary>
        /// Leaves FileItemId at Constants.NullId and IsDirectory false; the five-argument overload
        /// also sets the item id.
        /// </summary>
        public ChildItem(string name, long dirRevId, long revId, int itemFSProtection)
        {
            Name = name;
            DirectoryRevisionId = dirRevId;
            FileRevisionId = revId;
            ItemFSProtection = itemFSProtection;
        }

        public ChildItem(string name, long dirRevId, long revId, long itemId, int itemFSProtection)
            :this(name, dirRevId, revId, itemFSProtection)
        {
            FileItemId = itemId;
        }
	}

    [System.Serializable]
    public class ChildXlink : ChildItem
    {
        public Xlink Xlink;

        public ChildXlink()
        {
            IsDirectory = false;
        }

        /// <summary>
        /// Takes its name from the xlink and passes Constants.NullId as the file revision id, so
        /// xlink must be non-null.
        /// </summary>
        public ChildXlink(Xlink xlink, long dirRevId, int itemFSProtection)
            :base(xlink.Name, dirRevId, Constants.NullId, itemFSProtection)
        {
            IsDirectory = false;
            Xlink = xlink;
        }

        public static bool IsChildXlinkInfo(ChildItem childItem)
        {
            return (childItem as ChildXlink) != null;
        }

        /// <summary>
        /// Uses an as-cast, so a plain ChildItem throws NullReferenceException; call
        /// IsChildXlinkInfo first.
        /// </summary>
        public static Xlink GetXlink(ChildItem childItem)
        {
            return (childItem as ChildXlink).Xlink;
        }
    }

    [System.Serializable]
    public abstract class BaseObjectDataInfo : ObjectInfo
    {
        public Int64 Id = Constants.NullId;
        public EnumCompressionType CompressionType = EnumCompressionType.None;
        public EnumDataType DataType = EnumDataType.enData;

        public bool bLastSegment;

        protected abstract byte[] GetData();
        protected abstract void SetData(byte[] data);

        /// <summary>
        /// Routes through the abstract accessors so each subclass decides where the bytes live, or
        /// whether any exist.
        /// </summary>
        public byte[] Data
        {
            get { return GetData(); }
            set { SetData(value); }
        }
    }

    [System.Serializable]
    public class ObjectDataInfo : BaseObjectDataInfo
    {
        public bool bBinary = false;
        public byte[] mData = null;

        protected override byte[] GetData()
        {
            return mData;
        }
        protected override void SetData(byte[] data)
        {
            mData = data;
        }
    }

	public class ObjectDataInfoWithSize : ObjectDataInfo
	{
		public int Length = 0;
	}

    /// <summary>
    /// mAreSorted records whether mItems is currently in name order, and every edit resets it.
    /// </summary>
    [System.Serializable]
    public class DirectoryRevisionDataInfo : BaseObjectDataInfo
    {
        private class ChildrenComparer : IComparer<ChildItem>
        {
            /// <summary>
            /// String.Compare with two strings is culture-sensitive, so the sort order, and with it
            /// the hash, can depend on the current culture.
            /// </summary>
            public int Compare(ChildItem x, ChildItem y)
            {
                return String.Compare(x.Name, y.Name);
            }
        }

        public DirectoryRevisionDataInfo(ChildItem[] data)
        {
            mItems = data;
        }

        /// <summary>
        /// The directory data is the child list, so Data reads null and writes are dropped.
        /// </summary>
        protected override byte[] GetData() { return null; }
        protected override void SetData(byte[] data) { }

        public ChildItem this[int index]
        {
            get { return mItems[index]; }
            set { mItems[index] = value; }
        }

        /// <summary>
        /// A null array counts as zero children, which AddItem relies on for the first insertion.
        /// </summary>
        public int Length
        {
            get { return mItems != null ? mItems.Length : 0; }
        }

        /// <summary>
        /// Write-only; it replaces the array without touching mAreSorted, so callers must reset the
        /// flag themselves.
        /// </summary>
        public ChildItem[] Items
        {
            set { mItems = value; }
        }

        /// <summary>
        /// Builds "name,itemId,protection" for one child, for example "a.txt,5,0". Casting each
        /// UTF-16 char to byte keeps only its low 8 bits.
        /// </summary>
        private byte[] GetChildItemData(ChildItem item)
        {
            String data = String.Format("{0},{1},{2}", item.Name, item.FileItemId, item.ItemFSProtection);

            char[] c = data.ToCharArray();

            byte[] res = new byte[c.Length];

            for (int i = 0; i < c.Length; ++i)
                res[i] = (byte)c[i];

            return res;
        }

        /// <summary>
        /// Returns an empty string when there are no children. Otherwise it concatenates the
        /// children's bytes with no separator and returns the Base64 of the hash from the algorithm
        /// chosen by the FIPS flag. Revision ids are left out, so only names, item ids and
        /// protections affect the result.
        /// </summary>
        public string CalcHashCode(bool isFIPSCompliant)
        {
            if (mItems == null)
                return String.Empty;

            if (mItems.Length == 0)
                return String.Empty;

            // Sorting first makes the hash independent of insertion order. It also reorders mItems
            // in place, which changes what the indexer returns afterward.
            SortChildren();

            List<byte[]> childItemData = new List<byte[]>();

            int total = 0;

            for (int i = 0; i < mItems.Length; ++i)
            {
                byte[] data = GetChildItemData(mItems[i]);

                childItemData.Add(data);

                total += data.Length;
            }

            // The sizes were summed in the first pass, so one exact buffer can be filled without
            // resizing.
            byte[] reducedBuffer = new byte[total];

            //Reduce in memory
            int offset = 0;

            foreach (byte[]data in childItemData)
            {
                data.CopyTo(reducedBuffer, offset);
                offset += data.Length;
            }

            //Use the reduced buffer to calculate the hash code
            byte[] hash = CryptoServices.GetHashAlgorithm(isFIPSCompliant).ComputeHash(reducedBuffer);
            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Appends at the end even if a child with the same name exists, and allocates an array one
        /// element longer on each call.
        /// </summary>
        public void AddItem(ChildItem item)
        {
            // Adding one new item the children are not sorted anymore
            mAreSorted = false;

            ChildItem[] aux;

            // Both branches size the array to Length + 1; with no children that is 1.
            if (Length == 0)
                aux = new ChildItem[1];
            else
                aux = new ChildItem[Length + 1];

            int inext = 0;

            if (Length > 0)
            {
                for (int i = 0; i < Length; i++)
                {
                    ChildItem child = this[i];

                    aux[inext++] = child;
                }
            }

            aux[inext] = item;

            Items = aux;
        }
        /// <summary>
        /// Removes the first child whose Name matches exactly (ordinal, case-sensitive) and returns
        /// it. Returns null when the list is empty or nothing matches.
        /// </summary>
        public ChildItem RemoveItem(string itemName)
        {
            if (Length == 0)
                return null;

            ChildItem removeItem = null;

            for (int i = 0; i < Length; i++)
            {
                if (this[i].Name.Equals(itemName))
                {
                    removeItem = this[i];
                    // Nulling the slot marks it to be skipped during the compaction below.
                    this[i] = null;

                    break;
                }
            }

            if (removeItem == null)
                return null;

            // We've removed one item (obviously) so now the children are no more sorted
            mAreSorted = false;

            // Length still reports the old array here, because Items is replaced only after
            // compaction.
            ChildItem[] aux = new ChildItem[Length - 1];

            int inext = 0;

            for (int i = 0; i < Length; i++)
            {
                ChildItem child = this[i];

                if (child != null)
                    aux[inext++] = child;
            }

            Items = aux;

            return removeItem;
        }

        /// <summary>
        /// Skipped when already sorted; otherwise it copies into a List, sorts, and stores the
        /// sorted array back.
        /// </summary>
        private void SortChildren()
        {
            if (mAreSorted)
                return;

            List<ChildItem> lItems = new List<ChildItem>(mItems);

            lItems.Sort(new ChildrenComparer());

            mItems = lItems.ToArray();

            mAreSorted = true;
        }

        private ChildItem[] mItems;
        private bool mAreSorted = false;
    }

    /// <summary>
    /// Lazily created singleton; Init stores the providers that every later call consults.
    /// </summary>
    public class ServerLocator
    {
        #region Singleton

        public void Init(IIsSameServer srv, IGetDefaultServer def)
        {
            mIsSameServer = srv;
            mDefaultServer = def;
        }

        public static ServerLocator Get()
        {
            if (mInstance == null)
                mInstance = new ServerLocator();

            return mInstance;
        }

        static ServerLocator mInstance = null;

        #endregion

        /// <summary>
        /// With no provider, no server counts as this one.
        /// </summary>
        public bool IsSameServer(string server)
        {
            if (mIsSameServer == null)
                return false;

            return mIsSameServer.IsSameServer(server);
        }

        /// <summary>
        /// Without a provider, falls back to case-insensitive ordinal equality, so "SRV" equals
        /// "srv".
        /// </summary>
        public bool AreSameServer(string serverA, string serverB)
        {
            if (mIsSameServer == null)
                return serverA.Equals(serverB, StringComparison.OrdinalIgnoreCase);

            return mIsSameServer.AreSameServer(serverA, serverB);
        }

        /// <summary>
        /// Without a provider, returns a new random Guid on each call, so two calls for the same
        /// server differ.
        /// </summary>
        public Guid GetServerId(string server)
        {
            if (mIsSameServer == null)
                return Guid.NewGuid();

            return mIsSameServer.GetServerId(server);
        }

        /// <summary>
        /// Requires Init with a non-null default-server provider; unlike the other lookups there is
        /// no fallback.
        /// </summary>
        public string GetDefaultServer()
        {
            return mDefaultServer.GetDefaultServer();
        }

        IIsSameServer mIsSameServer = null;
        IGetDefaultServer mDefaultServer = null;
    }

    [Serializable]
    public class AnnotateNode
    {
        public RevisionInfo RevInfo;
        public IList Ancestors;
    }
}
