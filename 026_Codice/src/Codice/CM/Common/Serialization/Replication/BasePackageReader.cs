/*
 * Reads a replication package file from disk. The constructor opens the file and checks its
 * version string, then reads the source replication info, a metadata size and a table of sixteen
 * Int64 section offsets keyed by ObjectIndex. Callers then call ReadCount(ObjectIndex) to seek to
 * a section and read its uint count. The revision readers take revision records, and for
 * directories their child entries, from wherever the stream currently sits. Errors other than
 * CmException are rewrapped as REPLICATION_DATA_CORRUPTED, and Dispose closes the file and then
 * deletes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common.Merge;
using Codice.CM.Common.Replication;

namespace Codice.CM.Common.Serialization.Replication
{
    public class BasePackageReader
    {
        public delegate object DeserializeObject(PlasticBinaryReader reader);

        protected static readonly Codice.LogWrapper.ILog logSer =
            Codice.LogWrapper.LogManager.GetLogger("Serialization");

        protected PlasticBinaryReader mReader;
        protected ReplicationOperationInfo mRepSource = null;
        /// <summary>
        /// Read from the header right after the source info; the constructor sets it and nothing
        /// changes it afterwards.
        /// </summary>
        uint mPackageMetadataSize;

        public BasePackageReader(string fileName)
        {
            try
            {
                mFileName = fileName;
                mFile = new FileStream(fileName, FileMode.Open);
                mReader = new PlasticBinaryReader(mFile);
                string version = mReader.ReadString();
                // A version mismatch raises CmException, which the first catch rethrows unchanged,
                // so callers see this message rather than the generic corruption error.
                if (version != PackageConst.PLASTIC_PACKAGE_VERSION)
                    throw new CmException("ERROR_CANT_IMPORT_INVALID_PACKAGE");
                mRepSource = ReplicationSourceInfoSerializer.DeserializeReplicationInfo(mReader);
                mPackageMetadataSize = ReadCount();
                // The header fields must be read in this exact order (version, source info,
                // metadata size, index) because each read starts where the previous one ended.
                ReadIndex();
            }
            catch (CmException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CmException("REPLICATION_DATA_CORRUPTED", ex.Message);
            }
        }

        public uint GetPackageMetadataSize()
        {
            return mPackageMetadataSize;
        }

        public void Close()
        {
            // A null mFile means Close already ran, so repeated calls return here without closing
            // the reader twice.
            if (mFile == null)
                return;

            mReader.Close();

            if (mFile != null)
            {
                mFile.Close();
                mFile = null;
            }
        }

        public void Dispose()
        {
            try
            {
                Close();
                // The file is closed first so its handle is released before deletion; a failure is
                // only logged as a warning and never thrown.
                if (File.Exists(mFileName))
                    File.Delete(mFileName);
            }
            catch
            {
                logSer.WarnFormat("The replication package {0} could not be deleted.", mFileName);
            }
        }

        public ReplicationOperationInfo GetSource()
        {
            return mRepSource;
        }

        public IList GetRevisions()
        {
            // Callers of GetRevisions get the revisions only; the collected child items are
            // discarded.
            IList dummyList;
            return ReadRevInfosAndChildren(out dummyList);
        }

        protected IList ReadRevInfosAndChildren(out IList children)
        {
            children = new List<ChildItem>();
            try
            {
                // Reading starts at the current stream position, so the caller must already have
                // positioned the stream at the revisions section.
                uint revInfoCount = ReadCount();
                List<RevisionInfo> ris = new List<RevisionInfo>();
                for (uint iRev = 0; iRev < revInfoCount; iRev++)
                    ris.Add(ReadRevInfoAndChildren(children));

                return ris;
            }
            catch (Exception ex)
            {
                throw new CmException("REPLICATION_DATA_CORRUPTED", ex.Message);
            }
        }

        protected RevisionInfo ReadRevInfoAndChildren(IList children)
        {
            RevisionInfo ri = mSerMgr.DeserializeRevisionInfo(mReader);
            // Every revision is stamped with the repository id of the package source rather than
            // any value stored in the record.
            ri.RepId = mRepSource.RepId;
            // Only directory revisions are followed by a child count and child entries in the
            // stream.
            if (ri.Type != EnumRevisionType.enDirectory)
                return ri;

            uint childrenCount = ReadCount();
            for (uint iChild = 0; iChild < childrenCount; iChild++)
            {
                ChildItem child = ReadChildItem(mReader);

                // The base ReadChildItem returns null, so its bytes are consumed but nothing is
                // added unless a subclass returns an item.
                if (child == null)
                    continue;

                child.DirectoryRevisionId = ri.Id;
                children.Add(child);
            }
            return ri;
        }

        protected virtual ChildItem ReadChildItem(
            PlasticBinaryReader reader)
        {
            // The entry is read only to advance the stream past it.
            mChildSer.ReadChild(reader);
            return null;
        }

        public uint ReadCount(ObjectIndex index)
        {
            try
            {
                // An offset of 0 marks an absent section, which yields a count of 0 without any
                // seek.
                if (!SetStreamPosition(index))
                    return 0;
                return ReadCount();
            }
            catch (Exception ex)
            {
                throw new CmException("REPLICATION_DATA_CORRUPTED",
                    ex.Message + ". ReadCount error: " + index);
            }
        }

        void ReadIndex()
        {
            ReadIndexEntry(ObjectIndex.TreeNodes);
            ReadIndexEntry(ObjectIndex.Branches);
            ReadIndexEntry(ObjectIndex.Items);
            ReadIndexEntry(ObjectIndex.Labels);
            ReadIndexEntry(ObjectIndex.Links);
            ReadIndexEntry(ObjectIndex.LinkReals);
            ReadIndexEntry(ObjectIndex.RevisionMerges);
            ReadIndexEntry(ObjectIndex.Changesets);
            ReadIndexEntry(ObjectIndex.MoveReals);
            ReadIndexEntry(ObjectIndex.Attributes);
            ReadIndexEntry(ObjectIndex.AttributeReals);
            ReadIndexEntry(ObjectIndex.Reviews);
            ReadIndexEntry(ObjectIndex.ReviewComments);
            ReadIndexEntry(ObjectIndex.ACLs);
            ReadIndexEntry(ObjectIndex.SEIDs);
            ReadIndexEntry(ObjectIndex.ReplicatedObjects);
        }

        void ReadIndexEntry(ObjectIndex entry)
        {
            // Hashtable.Add throws on a duplicate key; ReadIndex adds each entry once.
            mIndex.Add(entry, mReader.ReadInt64());
        }

        protected uint ReadCount()
        {
            return mReader.ReadUInt32();
        }

        protected bool SetStreamPosition(ObjectIndex index)
        {
            // Only the sixteen keys added by ReadIndex are present, and each maps to the boxed
            // Int64 offset read for it.
            long res = (long)mIndex[index];
            if (res == 0)
                return false;

            mFile.Position = res;
            return true;
        }

        string mFileName;
        FileStream mFile;
        SerializedObjectManager mSerMgr = new SerializedObjectManager(null, false, false);
        Hashtable mIndex = new Hashtable();
        BaseChildItemSerializer mChildSer = new BaseChildItemSerializer();
    }
}
