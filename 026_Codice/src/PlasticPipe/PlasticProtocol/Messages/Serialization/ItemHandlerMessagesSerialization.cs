/*
 * Converts item-handler protocol messages to and from PlasticBinaryWriter and PlasticBinaryReader
 * streams: revision specs, child items, checkin, lock, data blocks, history, merge and annotate
 * payloads. Every Serialize method has a Deserialize partner that must read exactly the fields,
 * flags and counts it wrote, in the same order, because the stream carries no field names.
 * Optional parts are preceded by a boolean presence flag and collections by an Int32 or Int16
 * count. Several methods take a version byte that adds or drops fields, so both ends must pass the
 * same version. History, merge warnings and annotate graphs collect owner SEIDs into a Hashtable
 * through SerializedObjectManager while writing and append that table after the payload; the
 * reader reads the payload first, then the table, then resolves each Owner against it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Merge;
using Codice.CM.Interfaces;

namespace PlasticPipe.PlasticProtocol.Messages.Serialization
{
    /// <summary>
    /// Holds no state of its own; each method builds any SerializedObjectManager or
    /// SerializationHelper it needs, so separate calls share nothing.
    /// </summary>
    public static class ItemHandlerMessagesSerialization
    {
        /// <summary>
        /// Writes cmPath, itemId, lbName, brName and changesetNumber, then a repSpec presence flag
        /// followed by the repSpec itself when there is one.
        /// </summary>
        public static void SerializeRevSpec(RevSpec revSpec, PlasticBinaryWriter writer)
        {
            // Null and empty are both sent as an empty string, so DeserializeRevSpec returns an
            // empty string rather than null for this name and for the two below.
            if (string.IsNullOrEmpty(revSpec.cmPath))
                writer.WriteString(string.Empty);
            else
                writer.WriteString(revSpec.cmPath);

            writer.WriteInt64(revSpec.itemId);

            if (string.IsNullOrEmpty(revSpec.lbName))
                writer.WriteString(string.Empty);
            else
                writer.WriteString(revSpec.lbName);

            if (string.IsNullOrEmpty(revSpec.brName))
                writer.WriteString(string.Empty);
            else
                writer.WriteString(revSpec.brName);

            writer.WriteInt64(revSpec.changesetNumber);

            // This flag tells DeserializeRevSpec whether to call DeserializeRepSpec; without it
            // the reader could not tell whether a repSpec record follows.
            writer.WriteBool(revSpec.repSpec != null);

            if (revSpec.repSpec != null)
                SerializedObjectManager.SerializeRepSpec(revSpec.repSpec, writer);
        }

        /// <summary>
        /// Reads the fields in exactly the order SerializeRevSpec writes them; repSpec stays null
        /// when the presence flag is false.
        /// </summary>
        public static RevSpec DeserializeRevSpec(PlasticBinaryReader reader)
        {
            RevSpec revSpec = new RevSpec();

            revSpec.cmPath = reader.ReadString();
            revSpec.itemId = reader.ReadInt64();
            revSpec.lbName = reader.ReadString();
            revSpec.brName = reader.ReadString();
            revSpec.changesetNumber = reader.ReadInt64();

            if (reader.ReadBoolean())
                revSpec.repSpec = SerializedObjectManager.DeserializeRepSpec(reader);

            return revSpec;
        }

        /// <summary>
        /// Writes an Int32 count followed by each child; childInfos must not be null, since its
        /// Length is read unconditionally. For example, three children produce the count 3 and then
        /// three SerializeChildItem records.
        /// </summary>
        public static void SerializeChildItemArray(ChildItem[] childInfos, PlasticBinaryWriter writer)
        {
            writer.WriteInt32(childInfos.Length);

            for (int i = 0; i < childInfos.Length; i++)
            {
                SerializeChildItem(childInfos[i], writer);
            }
        }

        /// <summary>
        /// The count read first sizes the array, so a count of 0 yields an empty array rather than
        /// null.
        /// </summary>
        public static ChildItem[] DeserializeChildItemArray(PlasticBinaryReader reader)
        {
            int length = reader.ReadInt32();
            ChildItem[] arrayToReturn = new ChildItem[length];

            for (int i = 0; i < length; i++)
            {
                arrayToReturn[i] = DeserializeChildItem(reader);
            }

            return arrayToReturn;
        }

        /// <summary>
        /// Appends FileItemId after the shared child-item encoding, so these records differ from
        /// plain SerializedObjectManager.SerializeChildItem output and must be read back with
        /// DeserializeChildItem below.
        /// </summary>
        static void SerializeChildItem(ChildItem item, PlasticBinaryWriter writer)
        {
            SerializedObjectManager.SerializeChildItem(item, writer);
            writer.WriteInt64(item.FileItemId);
        }

        static ChildItem DeserializeChildItem(PlasticBinaryReader reader)
        {
            // Reads the shared child-item encoding first, then the trailing FileItemId that
            // SerializeChildItem appended.
            ChildItem item = SerializedObjectManager.DeserializeChildItem(reader) as ChildItem;
            item.FileItemId = reader.ReadInt64();
            return item;
        }

        /// <summary>
        /// Checkin request and result payloads; each Serialize and Deserialize pair below must keep
        /// the same field order.
        /// </summary>
        public static class Checkin
        {
            /// <summary>
            /// Writes pending merge links, comment, UTC ticks, parent changeset and new changeset
            /// id; pendingMergeLinks is serialized without a presence flag, so it must be set.
            /// </summary>
            public static void SerializeCheckinSource(
                CheckinSource ciSource, PlasticBinaryWriter writer)
            {
                ciSource.pendingMergeLinks.Serialize(writer);
                writer.WriteString(ciSource.comment);
                writer.WriteUInt64(ciSource.utcTimeTicks);
                writer.WriteInt64(ciSource.parentCset);
                writer.WriteInt64(ciSource.newCsetId);
            }

            public static CheckinSource DeserializeCheckinSource(
                PlasticBinaryReader reader)
            {
                CheckinSource newCheckinSource = new CheckinSource();

                // A fresh SerializedPendingMergeLinks is filled from the stream; unlike
                // MergeSource there is no presence flag here, so the links are always read.
                SerializedPendingMergeLinks pendingMergeLinks =
                    new SerializedPendingMergeLinks(null);

                pendingMergeLinks.Deserialize(reader);

                newCheckinSource.pendingMergeLinks = pendingMergeLinks;
                newCheckinSource.comment = reader.ReadString();
                // utcTimeTicks travels as an unsigned 64-bit value on both sides.
                newCheckinSource.utcTimeTicks = reader.ReadUInt64();
                newCheckinSource.parentCset = reader.ReadInt64();
                newCheckinSource.newCsetId = reader.ReadInt64();

                return newCheckinSource;
            }

            /// <summary>
            /// A null Tree is replaced by an empty SerializedTreeNode(RepId.Invalid, null) because
            /// the reader always deserializes a tree; after a round trip Tree is therefore never
            /// null.
            /// </summary>
            public static void SerializeCheckInResult(
                CheckInResult ciResult, PlasticBinaryWriter writer)
            {
                SerializedTreeNode treeNode =
                    (ciResult.Tree != null) ? ciResult.Tree : new SerializedTreeNode(RepId.Invalid, null);

                treeNode.Serialize(writer);

                writer.WriteBool(ciResult.HasAfterTrigger);
                writer.WriteInt64(ciResult.CreatedChangesetId);
                writer.WriteString(ciResult.CreatedChangesets);
            }

            public static CheckInResult DeserializeCheckInResult(
                PlasticBinaryReader reader)
            {
                CheckInResult newCiResult = new CheckInResult();

                // The tree is always read, matching the writer's substitution of an empty node for
                // a null one.
                newCiResult.Tree = new SerializedTreeNode(RepId.Invalid, null);
                newCiResult.Tree.Deserialize(reader);

                newCiResult.HasAfterTrigger = reader.ReadBoolean();
                newCiResult.CreatedChangesetId = reader.ReadInt64();
                newCiResult.CreatedChangesets = reader.ReadString();

                return newCiResult;
            }

            /// <summary>
            /// Request for a trial checkin: pending merge links, the loaded changeset id, the
            /// comment and the bCheckChanged flag, in that order.
            /// </summary>
            public static void SerializeTryCheckinSource(
                TryCheckinSource ciSource, PlasticBinaryWriter writer)
            {
                ciSource.pendingMergeLinks.Serialize(writer);
                writer.WriteInt64(ciSource.loadedChangesetId);
                writer.WriteString(ciSource.comment);
                writer.WriteBool(ciSource.bCheckChanged);
            }

            /// <summary>
            /// Mirror of SerializeTryCheckinSource; the pending merge links are always present in
            /// this format and are read first.
            /// </summary>
            public static TryCheckinSource DeserializeTryCheckinSource(
                PlasticBinaryReader reader)
            {
                TryCheckinSource newCheckinSource = new TryCheckinSource();

                SerializedPendingMergeLinks pendingMergeLinks =
                    new SerializedPendingMergeLinks(null);

                pendingMergeLinks.Deserialize(reader);

                newCheckinSource.pendingMergeLinks = pendingMergeLinks;

                newCheckinSource.loadedChangesetId = reader.ReadInt64();
                newCheckinSource.comment = reader.ReadString();
                newCheckinSource.bCheckChanged = reader.ReadBoolean();

                return newCheckinSource;
            }

            /// <summary>
            /// Encodes ItemId as a boolean selector and then either an Int64 or a GUID, followed by
            /// a no-exception flag and, when an exception exists, the CmException.
            /// </summary>
            public static void SerializeCheckInException(
                CheckinException ciExcept, PlasticBinaryWriter writer)
            {
                // Anything that is not a Guid is treated as a numeric id and passed through
                // Convert.ToInt64, so it must be convertible; an int ItemId of 42, for example, is
                // sent as the Int64 42.
                bool bIsParentCsetId = !(ciExcept.ItemId is Guid);
                writer.WriteBool(bIsParentCsetId);

                if (bIsParentCsetId)
                    writer.WriteInt64(Convert.ToInt64(ciExcept.ItemId));
                else
                    SerializedObjectManager.SerializeGUID((Guid)ciExcept.ItemId, writer);

                // This flag is true when there is no exception, the reverse sense of the presence
                // flags used elsewhere in this file.
                writer.WriteBool(ciExcept.Exception == null);

                if (ciExcept.Exception == null)
                    return;

                PlasticExceptionSerialization.SerializeCmException(
                    ciExcept.Exception, writer);
            }

            /// <summary>
            /// Numeric ids come back boxed as long whatever integral type was sent, so an int
            /// ItemId of 42 is returned as a boxed long 42.
            /// </summary>
            public static CheckinException DeserializeCheckInException(
                PlasticBinaryReader reader)
            {
                bool bIsParentCsetId = reader.ReadBoolean();

                object receivedId;

                if (bIsParentCsetId)
                    receivedId = reader.ReadInt64();
                else
                    receivedId = SerializedObjectManager.DeserializeGUID(reader);

                // True means the writer had no exception, so nothing more is read for this entry.
                if (reader.ReadBoolean())
                {
                    return new CheckinException(
                        receivedId, null);
                }

                CmException exception = PlasticExceptionSerialization.DeserializeCmException(reader);

                return new CheckinException(receivedId, exception);
            }
        }

        /// <summary>
        /// Lock request payloads; the extended variants add a copied revision id when the version
        /// is 2 or higher.
        /// </summary>
        public static class Lock
        {
            /// <summary>
            /// Writes an Int32 count and then each item through SerializeLockRepItem; lockItems
            /// must not be null.
            /// </summary>
            public static void SerializeLockRepItemArray(LockRepItem[] lockItems, PlasticBinaryWriter writer)
            {
                writer.WriteInt32(lockItems.Length);

                for (int i = 0; i < lockItems.Length; i++)
                {
                    SerializeLockRepItem(lockItems[i], writer);
                }
            }

            public static LockRepItem[] DeserializeLockRepItemArray(PlasticBinaryReader reader)
            {
                int length = reader.ReadInt32();
                LockRepItem[] arrayToReturn = new LockRepItem[length];

                for (int i = 0; i < length; i++)
                {
                    arrayToReturn[i] = DeserializeLockRepItem(reader);
                }

                return arrayToReturn;
            }

            /// <summary>
            /// Three fields per item: item id, revision id and CmPath.
            /// </summary>
            public static void SerializeLockRepItem(LockRepItem lockItem, PlasticBinaryWriter writer)
            {
                writer.WriteInt64(lockItem.ItemId);
                writer.WriteInt64(lockItem.RevId);
                writer.WriteString(lockItem.CmPath);
            }

            /// <summary>
            /// Rebuilds the item around a new RevisionInfo that holds only ItemId and Id; no other
            /// revision fields travel in this format.
            /// </summary>
            public static LockRepItem DeserializeLockRepItem(PlasticBinaryReader reader)
            {
                long itemId = reader.ReadInt64();
                long revId = reader.ReadInt64();

                string cmPath = reader.ReadString();

                return new LockRepItem(
                    new RevisionInfo() { ItemId = itemId, Id = revId }, cmPath);
            }

            /// <summary>
            /// Layout is branch id, a repSpec presence flag, the workspace name and the lock items.
            /// </summary>
            public static void SerializeLockRepSource(
                LockRepSource lockSrc, PlasticBinaryWriter writer)
            {
                writer.WriteInt64(lockSrc.BranchId);

                // It no longer sends repSpec but it keeps sending it
                // for support to clients prior to 3.0.5
                bool bHasRepSpec = false;
                // Always false, so this writer never emits the repSpec string the reader is still
                // able to skip.
                writer.WriteBool(bHasRepSpec);

                writer.WriteString(lockSrc.WorkspaceName);

                SerializeLockRepItemArray(lockSrc.LockItems, writer);
            }

            public static LockRepSource DeserializeLockRepSource(
                PlasticBinaryReader reader)
            {
                LockRepSource newLockSrc = new LockRepSource();

                newLockSrc.BranchId = reader.ReadInt64();

                // It no longer sends repSpec but it keeps sending it
                // for support to clients prior to 3.0.5
                bool bHasRepSpec = reader.ReadBoolean();
                // When the flag is true the repSpec is read as a single string and discarded,
                // which keeps the stream aligned for the workspace name and items.
                if (bHasRepSpec)
                    reader.ReadString();

                newLockSrc.WorkspaceName = reader.ReadString();
                newLockSrc.LockItems = DeserializeLockRepItemArray(reader);

                return newLockSrc;
            }

            /// <summary>
            /// Same layout as SerializeLockRepSource, but the items use the versioned extended
            /// encoding, so the reader must be given the same version.
            /// </summary>
            public static void SerializeExtendedLockRepSource(
                ExtendedLockRepSource lockSource, byte version, PlasticBinaryWriter writer)
            {
                writer.WriteInt64(lockSource.BranchId);

                // It no longer sends repSpec but it keeps sending it
                // for support to clients prior to 3.0.5
                bool bHasRepSpec = false;
                writer.WriteBool(bHasRepSpec);

                writer.WriteString(lockSource.WorkspaceName);

                SerializeExtendedLockRepItemArray(
                    lockSource.LockItems, version, writer);
            }

            /// <summary>
            /// Reads the items with DeserializeExtendedLockRepItemArray at the given version; a
            /// different version than the writer's shifts every item after the first.
            /// </summary>
            public static ExtendedLockRepSource DeserializeExtendedLockRepSource(
                PlasticBinaryReader reader, byte version)
            {
                ExtendedLockRepSource newLockSrc = new ExtendedLockRepSource();

                newLockSrc.BranchId = reader.ReadInt64();

                // It no longer sends repSpec but it keeps sending it
                // for support to clients prior to 3.0.5
                bool bHasRepSpec = reader.ReadBoolean();
                if (bHasRepSpec)
                    reader.ReadString();

                newLockSrc.WorkspaceName = reader.ReadString();
                newLockSrc.LockItems = DeserializeExtendedLockRepItemArray(
                    reader, version);

                return newLockSrc;
            }

            /// <summary>
            /// Writes an Int32 count followed by each item; how many fields an item has depends on
            /// version.
            /// </summary>
            static void SerializeExtendedLockRepItemArray(
                ExtendedLockRepItem[] lockItems, byte version, PlasticBinaryWriter writer)
            {
                writer.WriteInt32(lockItems.Length);

                for (int i = 0; i < lockItems.Length; i++)
                {
                    ExtendedLockRepItem lockItem = lockItems[i];
                    SerializedExtendedLockRepItem(
                        lockItem, version, writer);
                }
            }

            /// <summary>
            /// Writes item id, loaded revision id, the copied revision id only from version 2 on,
            /// then CmPath: three Int64 ids at version 2 or higher, two below.
            /// </summary>
            static void SerializedExtendedLockRepItem(
                ExtendedLockRepItem lockItem, byte version, PlasticBinaryWriter writer)
            {
                writer.WriteInt64(lockItem.ItemId);
                writer.WriteInt64(lockItem.LoadedRevId);
                // CopiedRevId exists in the stream only from version 2, so an older peer never
                // sees it.
                if (version >= 2)
                    writer.WriteInt64(lockItem.CopiedRevId);
                writer.WriteString(lockItem.CmPath);
            }

            static ExtendedLockRepItem[] DeserializeExtendedLockRepItemArray(
                PlasticBinaryReader reader, byte version)
            {
                int length = reader.ReadInt32();
                ExtendedLockRepItem[] arrayToReturn = new ExtendedLockRepItem[length];

                for (int i = 0; i < length; i++)
                    arrayToReturn[i] = DeserializeExtendedLockRepItem(reader, version);

                return arrayToReturn;
            }

            static ExtendedLockRepItem DeserializeExtendedLockRepItem(
                PlasticBinaryReader reader, byte version)
            {
                long itemId = reader.ReadInt64();
                long revId = reader.ReadInt64();
                // Peers below version 2 send no copied revision, so -1 is used in its place.
                long copiedRev = version >= 2 ? reader.ReadInt64() : -1L;

                string cmPath = reader.ReadString();

                return new ExtendedLockRepItem(itemId, revId, copiedRev, cmPath);
            }
        }

        /// <summary>
        /// Data block payloads: one BaseObjectDataInfo or an array of them, each either file data
        /// as ObjectDataInfo or a directory revision listing.
        /// </summary>
        public static class Data
        {
            /// <summary>
            /// Uses a fresh SerializedObjectManager; whether an owner SEID index is written depends
            /// on what that manager's GetSeidIndex returns.
            /// </summary>
            public static void SerializeSingleBaseObjectDataInfo(
                BaseObjectDataInfo dataInfo, PlasticBinaryWriter writer)
            {
                SerializedObjectManager manager = new SerializedObjectManager(null, false, false);
                SerializeBaseObjectDataInfo(manager, dataInfo, writer);
            }

            /// <summary>
            /// buffer is optional; when it is given and large enough, file data is read into it
            /// instead of into a new array (see DeserializeObjectDataInfo).
            /// </summary>
            public static BaseObjectDataInfo DeserializeSingleBaseObjectDataInfo(
                PlasticBinaryReader reader, byte[] buffer)
            {
                SerializedObjectManager manager = new SerializedObjectManager(null, false, false);

                return DeserializeBaseObjectDataInfo(
                    manager, reader, buffer);
            }

            /// <summary>
            /// Writes an Int32 count and then each element through one shared manager; null
            /// elements are allowed and are sent as a null flag.
            /// </summary>
            public static void SerializeBaseObjectDataInfoArray(
                BaseObjectDataInfo[] dataInfos, PlasticBinaryWriter writer)
            {
                SerializedObjectManager manager = new SerializedObjectManager(null, false, false);
                writer.WriteInt32(dataInfos.Length);
                for (int i = 0; i < dataInfos.Length; i++)
                {
                    SerializeBaseObjectDataInfo(manager, dataInfos[i], writer);
                }
            }

            /// <summary>
            /// Every element is read with the same manager and the same buffer argument.
            /// </summary>
            public static BaseObjectDataInfo[] DeserializeBaseObjectDataInfoArray(
                PlasticBinaryReader reader, byte[] buffer)
            {
                SerializedObjectManager manager = new SerializedObjectManager(null, false, false);

                int length = reader.ReadInt32();
                BaseObjectDataInfo[] arrayToReturn = new BaseObjectDataInfo[length];

                for (int i = 0; i < length; i++)
                {
                    arrayToReturn[i] = DeserializeBaseObjectDataInfo(manager, reader, buffer);
                }

                return arrayToReturn;
            }

            /// <summary>
            /// Layout: child count, each child item, id, optional owner SEID index, last-segment
            /// flag, compression type as Int16 and data type as one byte.
            /// </summary>
            static void SerializeDirectoryRevisionDataInfo(
                SerializedObjectManager manager, DirectoryRevisionDataInfo dirInfo,
                PlasticBinaryWriter writer)
            {
                writer.WriteInt32(dirInfo.Length);

                for (int i = 0; i < dirInfo.Length; i++)
                {
                    SerializedObjectManager.SerializeChildItem(
                       dirInfo[i], writer);
                }

                writer.WriteInt64(dirInfo.Id);

                // The index is written only when GetSeidIndex returns something other than -1,
                // while the reader decides by HasToSerializeSeid, so the two must agree for a
                // given manager or every later field shifts.
                short seidIndex = manager.GetSeidIndex(dirInfo.Owner);
                if (seidIndex != -1)
                    writer.WriteInt16(seidIndex);

                writer.WriteBool(dirInfo.bLastSegment);
                writer.WriteInt16((short)dirInfo.CompressionType);
                // DataType goes through short and then byte, so only values 0 to 255 survive; the
                // reader reads it back from a single byte.
                writer.WriteByte((byte)(short)dirInfo.DataType);
            }

            static DirectoryRevisionDataInfo DeserializeDirectoryRevisionDataInfo(
                SerializedObjectManager manager, PlasticBinaryReader reader)
            {
                // Children are decoded with the shared encoding only; there is no trailing
                // FileItemId here, unlike DeserializeChildItemArray.
                int iLength = reader.ReadInt32();
                ChildItem[] info = new ChildItem[iLength];

                for (int i = 0; i < iLength; i++)
                {
                    info[i] = SerializedObjectManager.DeserializeChildItem(
                        reader) as ChildItem;
                }

                DirectoryRevisionDataInfo dirInfo = new DirectoryRevisionDataInfo(info);

                dirInfo.Id = reader.ReadInt64();

                if (manager.HasToSerializeSeid())
                {
                    // The owner is rebuilt from the index's decimal text, so index 3 gives new
                    // SEID("3", false); it is not resolved to a full identity here.
                    dirInfo.Owner = new SEID(reader.ReadInt16().ToString(), false);
                }

                dirInfo.bLastSegment = reader.ReadBoolean();
                dirInfo.CompressionType = (EnumCompressionType)reader.ReadInt16();
                dirInfo.DataType = (EnumDataType)reader.ReadByte();

                return dirInfo;
            }

            /// <summary>
            /// Layout: id, optional owner index, binary and last-segment flags, compression type,
            /// data type, an Int32 length and that many bytes of mData.
            /// </summary>
            static void SerializeObjectDataInfo(
                SerializedObjectManager manager, ObjectDataInfo objInfo, PlasticBinaryWriter writer)
            {
                writer.WriteInt64(objInfo.Id);

                // GetSeidIndex's result is held as an int here and narrowed back to Int16 for
                // writing.
                int seidIndex = manager.GetSeidIndex(objInfo.Owner);
                if (seidIndex != -1)
                {
                    writer.WriteInt16((short)seidIndex);
                }

                writer.WriteBool(objInfo.bBinary);
                writer.WriteBool(objInfo.bLastSegment);
                writer.WriteInt16((short)objInfo.CompressionType);
                writer.WriteByte((byte)(short)objInfo.DataType);

                // For ObjectDataInfoWithSize only the first Length bytes of mData are meaningful,
                // so only those are sent; a 65536-byte mData with Length 1000 writes 1000 and then
                // bytes 0 to 999.
                int sendLength = objInfo.mData.Length;

                if (objInfo is ObjectDataInfoWithSize)
                    sendLength = ((ObjectDataInfoWithSize)objInfo).Length;

                writer.WriteInt32(sendLength);
                writer.WriteBytes(objInfo.mData, 0, sendLength);
            }

            /// <summary>
            /// Always returns an ObjectDataInfoWithSize whose Length holds the byte count that was
            /// sent, because mData may be an array longer than the data.
            /// </summary>
            static ObjectDataInfo DeserializeObjectDataInfo(
                SerializedObjectManager manager, PlasticBinaryReader reader, byte[] buffer)
            {
                ObjectDataInfoWithSize objInfo =
                    new ObjectDataInfoWithSize();
                objInfo.Id = reader.ReadInt64();

                if (manager.HasToSerializeSeid())
                {
                    objInfo.Owner = new SEID(reader.ReadInt16().ToString(), false);
                }

                objInfo.bBinary = reader.ReadBoolean();
                objInfo.bLastSegment = reader.ReadBoolean();
                objInfo.CompressionType = (EnumCompressionType)reader.ReadInt16();
                objInfo.DataType = (EnumDataType)reader.ReadByte();

                int iLength = reader.ReadInt32();

                // When the caller's buffer can hold the payload it is filled in place and assigned
                // as mData by reference, so mData can be longer than the data and only Length
                // bytes are valid; otherwise a new array of exactly iLength bytes is read.
                if (buffer != null && iLength >= 0 && iLength <= buffer.Length)
                {
                    reader.Read(buffer, 0, iLength);
                    objInfo.mData = buffer;
                }
                else
                {
                    objInfo.Data = reader.ReadBytes(iLength);
                }

                // Length is set on both paths, so serializing this object again sends just this
                // many bytes.
                objInfo.Length = iLength;
                return objInfo;
            }

            /// <summary>
            /// Writes a null flag, then a type tag byte and the body for that type; anything that
            /// is not an ObjectDataInfo is cast to DirectoryRevisionDataInfo.
            /// </summary>
            static void SerializeBaseObjectDataInfo(
                SerializedObjectManager manager, BaseObjectDataInfo dataInfo,
                PlasticBinaryWriter writer)
            {
                // True means null and ends this element, so no tag or body follows.
                writer.WriteBool(dataInfo == null);

                if (dataInfo == null)
                    return;

                if (dataInfo is ObjectDataInfo)
                {
                    writer.WriteByte(IS_OBJECT_DATA_INFO);
                    SerializeObjectDataInfo(manager, (ObjectDataInfo)dataInfo, writer);
                    return;
                }

                writer.WriteByte(IS_DIR_REV_DATA_INFO);
                SerializeDirectoryRevisionDataInfo(
                    manager, (DirectoryRevisionDataInfo)dataInfo, writer);
            }

            /// <summary>
            /// Tag 0 selects ObjectDataInfo; any other tag value is read as a directory revision.
            /// </summary>
            static BaseObjectDataInfo DeserializeBaseObjectDataInfo(
                SerializedObjectManager manager, PlasticBinaryReader reader, byte[] buffer)
            {
                bool bIsNull = reader.ReadBoolean();

                if (bIsNull)
                    return null;

                byte bIsObjectDataInfo = reader.ReadByte();

                if (bIsObjectDataInfo == IS_OBJECT_DATA_INFO)
                    return DeserializeObjectDataInfo(manager, reader, buffer);

                return DeserializeDirectoryRevisionDataInfo(manager, reader);
            }

            /// <summary>
            /// Tag byte values on the wire; changing either makes this end disagree with peers that
            /// use the current values.
            /// </summary>
            static readonly byte IS_OBJECT_DATA_INFO = 0;
            static readonly byte IS_DIR_REV_DATA_INFO = 1;
        }

        /// <summary>
        /// Item history payloads: an array of HistoryBase entries that may be branches or
        /// revisions, followed by the SEID table their owners refer to.
        /// </summary>
        public static class History
        {
            public static void SerializeHistoryBaseArray(
                HistoryBase[] hsArray, PlasticBinaryWriter writer, byte version)
            {
                // A null or empty array is sent as just a count of 0 with no SEID table; the
                // reader turns a count of 0 into null, so an empty array comes back as null.
                if (hsArray == null || hsArray.Length == 0)
                {
                    writer.WriteInt32(0);
                    return;
                }

                // The Hashtable collects the SEIDs met while the entries are written; its content
                // goes out once, after them.
                Hashtable serializedSEIDFinder = new Hashtable();
                SerializedObjectManager manager =
                    new SerializedObjectManager(serializedSEIDFinder, true, true);

                writer.WriteInt32(hsArray.Length);

                for (int i = 0; i < hsArray.Length; i++)
                {
                    SerializeHistoryBase(manager, hsArray[i], writer, version);
                }

                SerializationHelper helper = new SerializationHelper();
                // Must come after all entries, because the table is complete only once every entry
                // has been written.
                helper.SerializeSEIDHashtable(serializedSEIDFinder, writer);
            }

            /// <summary>
            /// Reads every entry first, then the SEID array, then replaces each entry's Owner with
            /// the SEID it resolves to.
            /// </summary>
            public static HistoryBase[] DeserializeHistoryBaseArray(
                PlasticBinaryReader reader, byte version)
            {
                int length = reader.ReadInt32();
                // No SEID table follows a zero count, so returning here keeps the stream aligned
                // with the writer.
                if (length == 0)
                    return null;

                SerializedObjectManager manager =
                    new SerializedObjectManager(null, true, true);

                HistoryBase[] arrayToReturn = new HistoryBase[length];

                for (int i = 0; i < length; i++)
                {
                    arrayToReturn[i] = DeserializeHistoryBase(
                        manager, reader, version);
                }

                SerializationHelper helper = new SerializationHelper();
                SEID[] seids = helper.DeserializeSEIDArray(reader);

                // Null entries are skipped, since they have no Owner to resolve.
                for (int i = 0; i < length; i++)
                {
                    if (arrayToReturn[i] == null)
                        continue;

                    arrayToReturn[i].Owner = helper.ResolveSEIDField(
                        arrayToReturn[i].Owner, seids);
                }

                return arrayToReturn;
            }

            /// <summary>
            /// Writes the common repository-object fields, then, for non-null entries, the name, a
            /// type byte and the fields of the subtype.
            /// </summary>
            static void SerializeHistoryBase(
                SerializedObjectManager manager, HistoryBase hsBase,
                PlasticBinaryWriter writer, byte version)
            {
                manager.SerializeRepObjectInfo(hsBase, writer);

                // A null entry ends after SerializeRepObjectInfo; the reader recognises such
                // entries by an Id of -5.
                if (hsBase == null)
                    return;

                if (string.IsNullOrEmpty(hsBase.Name))
                    writer.WriteString(String.Empty);
                else
                    writer.WriteString(hsBase.Name);

                // HistoryBranch is tested before HistoryRevision; entries of neither type are
                // tagged HistoryBase and carry no extra fields.
                if (hsBase is HistoryBranch)
                {
                    writer.WriteByte((byte)EnumHistoryTypes.HistoryBranch);
                    SerializeHistoryBranch((HistoryBranch)hsBase, writer);
                }
                else if (hsBase is HistoryRevision)
                {
                    writer.WriteByte((byte)EnumHistoryTypes.HistoryRevision);
                    SerializeHistoryRevision((HistoryRevision)hsBase, writer, version);
                }
                else
                    writer.WriteByte((byte)EnumHistoryTypes.HistoryBase);
            }

            /// <summary>
            /// The concrete type is known only after the type byte, so the common fields are read
            /// into a scratch HistoryBase and copied into the real object afterwards.
            /// </summary>
            static HistoryBase DeserializeHistoryBase(
                SerializedObjectManager manager, PlasticBinaryReader reader, byte version)
            {
                HistoryBase receivedHisBase = new HistoryBase();

                manager.DeserializeRepObjectInfo(receivedHisBase, reader);

                // The reader takes an Id of -5 as a null entry and reads nothing more for it.
                if (receivedHisBase.Id == -5L)
                    return null;

                string hsBaseName = reader.ReadString();

                HistoryBase returnedHsBase;
                EnumHistoryTypes hsTypes = (EnumHistoryTypes)reader.ReadByte();

                // An unknown type byte falls to the default case and reads no subtype fields,
                // which stays aligned only if the writer also wrote none.
                switch (hsTypes)
                {
                    case EnumHistoryTypes.HistoryBranch:
                        returnedHsBase = new HistoryBranch();
                        DeserializeHistoryBranch((HistoryBranch)returnedHsBase, reader);
                        break;

                    case EnumHistoryTypes.HistoryRevision:
                        returnedHsBase = new HistoryRevision();
                        DeserializeHistoryRevision((HistoryRevision)returnedHsBase, reader, version);
                        break;

                    default:
                        returnedHsBase = new HistoryBase();
                        break;
                }

                // Copies the common fields from the scratch object; Name is set separately because
                // CopyCompleteRepObject does not copy it.
                CopyCompleteRepObject(receivedHisBase, returnedHsBase);
                returnedHsBase.Name = hsBaseName;

                return returnedHsBase;
            }

            static void SerializeHistoryBranch(HistoryBranch hsBranch, PlasticBinaryWriter writer)
            {
                writer.WriteInt64(hsBranch.ParentBranchId);
            }

            static void DeserializeHistoryBranch(HistoryBranch hsBranch, PlasticBinaryReader reader)
            {
                hsBranch.ParentBranchId = reader.ReadInt64();
            }

            /// <summary>
            /// Layout: parent revision, branch, changeset, size, type as Int16, hash with null sent
            /// as empty, then DataStatus as one byte only at version 1.
            /// </summary>
            static void SerializeHistoryRevision(
                HistoryRevision hsRevision, PlasticBinaryWriter writer, byte version)
            {
                writer.WriteInt64(hsRevision.ParentRevisionId);
                writer.WriteInt64(hsRevision.BranchId);
                writer.WriteInt64(hsRevision.ChangeSet);
                writer.WriteInt64(hsRevision.Size);
                writer.WriteInt16((short)hsRevision.Type);

                if (hsRevision.Hash == null)
                    writer.WriteString(string.Empty);
                else
                    writer.WriteString(hsRevision.Hash);

                // DataStatus versus effectively Data.
                // DataStatus is version 1 in opposite to version 0 and Data.
                // We just want to make the server and client talk and agree
                // whether the Data is available or not, thus we just need a boolean
                // and we can write the same as Data.
                if (version == 1)
                    writer.WriteByte((byte)hsRevision.DataStatus);
            }

            /// <summary>
            /// DataStatus is read only when the version is exactly 1; at any other version it keeps
            /// its default value.
            /// </summary>
            static void DeserializeHistoryRevision(
                HistoryRevision hsRevision, PlasticBinaryReader reader, byte version)
            {
                hsRevision.ParentRevisionId = reader.ReadInt64();
                hsRevision.BranchId = reader.ReadInt64();
                hsRevision.ChangeSet = reader.ReadInt64();
                hsRevision.Size = reader.ReadInt64();
                hsRevision.Type = (EnumRevisionType)reader.ReadInt16();
                hsRevision.Hash = reader.ReadString();

                if (version == 1)
                    hsRevision.DataStatus =
                        (HistoryRevision.DataAvailability)reader.ReadByte();
            }

            /// <summary>
            /// Copies Comment, GUID, UtcTimeStamp, RepId, Id and Owner; a null src leaves dst
            /// unchanged.
            /// </summary>
            static void CopyCompleteRepObject(RepObjectInfo src, RepObjectInfo dst)
            {
                if (src == null)
                    return;

                dst.Comment = src.Comment;
                dst.GUID = src.GUID;
                dst.UtcTimeStamp = src.UtcTimeStamp;
                dst.RepId = src.RepId;
                dst.Id = src.Id;
                dst.Owner = src.Owner;
            }
            /// <summary>
            /// The values 0, 1 and 2 are what the type byte carries, so their order is part of the
            /// wire format.
            /// </summary>
            enum EnumHistoryTypes { HistoryBase, HistoryBranch, HistoryRevision }
        }

        /// <summary>
        /// Merge request and result payloads; the version byte gates virtual ancestors (non-zero)
        /// and created xlink changesets and cloaked info (2 or higher).
        /// </summary>
        public static class Merge
        {
            /// <summary>
            /// Fixed ids and options come first, then repInfo, then three optional parts each
            /// behind a presence flag, and from version 2 a cloaked-info flag and body.
            /// </summary>
            public static void SerializeMergeSource(
                MergeSource mergeSource, PlasticBinaryWriter writer, byte version)
            {
                writer.WriteInt64(mergeSource.ancestorCsetId);
                writer.WriteInt64(mergeSource.srcCsetId);
                writer.WriteInt64(mergeSource.dstCsetId);
                writer.WriteInt64(mergeSource.dstBrId);

                // MergeOptions is sent as a UInt32, so its numeric values must fit in 32 bits.
                writer.WriteUInt32((uint)mergeSource.mergeOptions);

                // repSpec is not serialized anymore but we want the client to
                // keep talking to the server, so
                // RepInfo has been serialized instead.
                SerializedObjectManager.SerializeClientSideRepositoryInfo(mergeSource.repInfo, writer);

                writer.WriteBool(mergeSource.pendingMergeLinks != null);

                if (mergeSource.pendingMergeLinks != null)
                    mergeSource.pendingMergeLinks.Serialize(writer);

                writer.WriteBool(mergeSource.PreviousSolvedConflicts != null);

                if (mergeSource.PreviousSolvedConflicts != null)
                    mergeSource.PreviousSolvedConflicts.Serialize(writer);

                writer.WriteBool(mergeSource.wkChanges != null);

                if (mergeSource.wkChanges != null)
                    mergeSource.wkChanges.Serialize(writer);

                // Below version 2 the reader does not read a cloaked-info flag, so nothing more is
                // written.
                if (version < 2)
                    return;

                writer.WriteBool(mergeSource.CloakedInfo != null);

                if (mergeSource.CloakedInfo == null)
                    return;

                SerializeMergeCloakedInfo(mergeSource.CloakedInfo, writer);
            }

            /// <summary>
            /// Mirror of SerializeMergeSource; optional parts whose flag is false stay at
            /// MergeSource's defaults.
            /// </summary>
            public static MergeSource DeserializeMergeSource(
                PlasticBinaryReader reader, byte version)
            {
                MergeSource mergeSource = new MergeSource();

                mergeSource.ancestorCsetId = reader.ReadInt64();
                mergeSource.srcCsetId = reader.ReadInt64();
                mergeSource.dstCsetId = reader.ReadInt64();
                mergeSource.dstBrId = reader.ReadInt64();

                mergeSource.mergeOptions = (MergeOptions)reader.ReadUInt32();

                mergeSource.repInfo =
                    SerializedObjectManager.DeserializeClientSideRepositoryInfo(reader);

                bool bHasPendingMergeLinks = reader.ReadBoolean();
                if (bHasPendingMergeLinks)
                {
                    SerializedPendingMergeLinks pendingMergeLinks =
                        new SerializedPendingMergeLinks(null);

                    pendingMergeLinks.Deserialize(reader);
                    mergeSource.pendingMergeLinks = pendingMergeLinks;
                }

                bool bHasPreviousSolvedConflicts = reader.ReadBoolean();
                if (bHasPreviousSolvedConflicts)
                {
                    MergeConflictArray solvedConflicts = new MergeConflictArray();

                    solvedConflicts.Deserialize(reader);
                    mergeSource.PreviousSolvedConflicts = solvedConflicts;
                }

                bool bHasWkChanges = reader.ReadBoolean();
                if (bHasWkChanges)
                {
                    // wkChanges is read into a fresh SerializedTreeChangedNode(RepId.Invalid,
                    // null, false).
                    SerializedTreeChangedNode changesNode = new SerializedTreeChangedNode(
                        RepId.Invalid, null, false);

                    changesNode.Deserialize(reader);
                    mergeSource.wkChanges = changesNode;
                }

                // Versions below 2 stop before the cloaked-info flag, matching the writer.
                if (version < 2)
                    return mergeSource;

                bool bHasMergeCloakedInfo = reader.ReadBoolean();
                if (bHasMergeCloakedInfo)
                    mergeSource.CloakedInfo = DeserializeMergeCloakedInfo(reader);

                return mergeSource;
            }

            /// <summary>
            /// Version 0 omits virtual ancestors; version 2 or higher adds the xlink changesets
            /// list after CreatedChangesetId.
            /// </summary>
            public static void SerializeMergeToResult(
                MergeToResult mergeToResult, PlasticBinaryWriter writer, byte version)
            {
                bool bSerializeVirtualAncestors = (version != 0);

                SerializeMergeResult(
                    mergeToResult.MergeResult, writer, bSerializeVirtualAncestors);

                writer.WriteInt64(mergeToResult.CreatedChangesetId);

                if (version < 2)
                    return;

                // A null list is sent as a count of 0, and the reader then leaves
                // CreatedChangetIdsForXlinks at MergeToResult's default.
                if (mergeToResult.CreatedChangetIdsForXlinks == null)
                {
                    writer.WriteInt32(0);
                    return;
                }

                // Each entry is the repository name followed by an Int32 changeset id.
                writer.WriteInt32(mergeToResult.CreatedChangetIdsForXlinks.Count);
                foreach (var createdChangeset in mergeToResult.CreatedChangetIdsForXlinks)
                {
                    writer.WriteString(createdChangeset.RepositoryName);
                    writer.WriteInt32(createdChangeset.ChangesetId);
                }
            }

            public static MergeToResult DeserializeMergeToResult(
                PlasticBinaryReader reader, byte version)
            {
                MergeToResult mergeToResult = new MergeToResult();

                // Virtual ancestors are read only for non-zero versions, mirroring
                // SerializeMergeToResult.
                mergeToResult.MergeResult = DeserializeMergeResult(reader, version != 0);
                mergeToResult.CreatedChangesetId = reader.ReadInt64();

                if (version < 2)
                    return mergeToResult;

                int createdChangesetForXLinksCount = reader.ReadInt32();
                // Returns early on 0, so the list is assigned only when at least one entry was
                // sent.
                if (createdChangesetForXLinksCount == 0)
                    return mergeToResult;

                List<MergeToResult.XlinkChangeset> createdChangesetForXLinks =
                    new List<MergeToResult.XlinkChangeset>(
                        createdChangesetForXLinksCount);

                for (int i = 0; i < createdChangesetForXLinksCount; i++)
                {
                    // Object initializers run in order, so RepositoryName is read before
                    // ChangesetId, as they were written.
                    createdChangesetForXLinks.Add(
                        new MergeToResult.XlinkChangeset()
                        {
                            RepositoryName = reader.ReadString(),
                            ChangesetId = reader.ReadInt32()
                        });
                }

                mergeToResult.CreatedChangetIdsForXlinks = createdChangesetForXLinks;
                return mergeToResult;
            }

            /// <summary>
            /// Layout: ancestor changeset count and ids, a status byte, the conflict tree, then
            /// optionally the virtual ancestors; a null AncestorCsetIds or VirtualAncestors is sent
            /// as count 0.
            /// </summary>
            public static void SerializeMergeResult(
                MergeResult mergeResult, PlasticBinaryWriter writer,
                bool bSerializeVirtualAncestors)
            {
                int lenToSend = 0;

                if (mergeResult.AncestorCsetIds != null)
                    lenToSend = mergeResult.AncestorCsetIds.Length;

                writer.WriteInt32(lenToSend);

                for (int i = 0; i < lenToSend; i++)
                {
                    writer.WriteInt64(mergeResult.AncestorCsetIds[i]);
                }

                // ResultStatus travels as one byte.
                writer.WriteByte((byte)mergeResult.ResultStatus);

                SerializeMergeTreeResult(mergeResult.ResultConflicts, writer);

                // This flag must match the reader's bDeserializeVirtualAncestors; otherwise the
                // count below is either read as the next field or left unread.
                if (!bSerializeVirtualAncestors)
                    return;

                int vAncestorCount = 0;

                if (mergeResult.VirtualAncestors != null)
                    vAncestorCount = mergeResult.VirtualAncestors.Count;

                writer.WriteInt32(vAncestorCount);

                for (int i = 0; i < vAncestorCount; i++)
                {
                    SerializeVirtualAncestor(mergeResult.VirtualAncestors[i], writer);
                }
            }

            /// <summary>
            /// AncestorCsetIds and VirtualAncestors always come back non-null, empty when nothing
            /// was sent, even if they were null on the sender.
            /// </summary>
            public static MergeResult DeserializeMergeResult(
                PlasticBinaryReader reader, bool bDeserializeVirtualAncestors)
            {
                MergeResult mergeResult = new MergeResult();

                int ancestorCsetIdsLen = reader.ReadInt32();

                mergeResult.AncestorCsetIds = new long[ancestorCsetIdsLen];

                for (int i = 0; i < ancestorCsetIdsLen; i++)
                {
                    mergeResult.AncestorCsetIds[i] = reader.ReadInt64();
                }

                mergeResult.ResultStatus = (MergeResultStatus)reader.ReadByte();
                mergeResult.ResultConflicts = DeserializeMergeTreeResult(reader);

                // When virtual ancestors are not expected, no count is read and the list is
                // created empty.
                int vAncestorsLen = bDeserializeVirtualAncestors ? reader.ReadInt32() : 0;

                mergeResult.VirtualAncestors = new List<VirtualAncestor>(vAncestorsLen);

                for (int i = 0; i < vAncestorsLen; i++)
                {
                    mergeResult.VirtualAncestors.Add(DeserializeVirtualAncestor(reader));
                }

                return mergeResult;
            }

            /// <summary>
            /// A false flag stands for a null tree; otherwise every collection follows in a fixed
            /// order that DeserializeMergeTreeResult repeats exactly, so adding or reordering a
            /// field needs the same change on both sides.
            /// </summary>
            static void SerializeMergeTreeResult(
                MergeTreeResult mergeTree, PlasticBinaryWriter writer)
            {
                if (mergeTree == null)
                {
                    writer.WriteBool(false);
                    return;
                }

                writer.WriteBool(true);

                // The collections are serialized without null checks, so each one must be non-null
                // on a non-null tree.
                mergeTree.FileConflicts.Serialize(writer);
                mergeTree.ReadonlyXlinkConflicts.Serialize(writer);
                mergeTree.WritableXlinkConflicts.Serialize(writer);
                mergeTree.FilesModifiedOnSource.Serialize(writer);
                mergeTree.DivergentMoveConflicts.Serialize(writer);
                mergeTree.CyleMoveConflicts.Serialize(writer);
                mergeTree.LoadedTwiceConflicts.Serialize(writer);
                mergeTree.EvilTwins.Serialize(writer);
                mergeTree.AddMoveConflicts.Serialize(writer);
                mergeTree.MoveAddConflicts.Serialize(writer);
                mergeTree.ChangeDeleteConflicts.Serialize(writer);
                mergeTree.MoveDeleteConflicts.Serialize(writer);
                mergeTree.DeleteChangeConflicts.Serialize(writer);
                mergeTree.DeleteMoveConflicts.Serialize(writer);
                mergeTree.MovedEvilTwins.Serialize(writer);
                mergeTree.MoveSourceDeleteConflicts.Serialize(writer);
                mergeTree.DeleteMoveSourceConflicts.Serialize(writer);

                // Difference lists go through SerializedDifferenceList's static helpers rather
                // than a Serialize method of their own.
                SerializedDifferenceList.Serialize(
                    mergeTree.DiscardedMovesWarnings, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.DiscardedDeletesWarnings, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.DiscardedAddsWarnings, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.DiscardedChangedsWarnings, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.AddsToApply, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.MovesToApply, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.DeletesToApply, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.DiscardedFSProtectionsWarnings, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.DestinationMoves, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.SourceMoves, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.FSProtectionsToApply, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.AddDependencies, writer);
                SerializedDifferenceList.Serialize(
                    mergeTree.MoveDependencies, writer);

                // Each warning is written with its own SEID table (see
                // SerializeDeleteDeleteWarning), so the count is followed by self-contained
                // records.
                writer.WriteInt32(mergeTree.DeleteDeleteWarnings.Count);

                for (int i = 0; i < mergeTree.DeleteDeleteWarnings.Count; i++)
                {
                    SerializeDeleteDeleteWarning(
                        (DeleteDeleteWarning)mergeTree.DeleteDeleteWarnings[i], writer);
                }

                writer.WriteInt32(mergeTree.PathInConflicWarnings.Count);

                for (int i = 0; i < mergeTree.PathInConflicWarnings.Count; i++)
                {
                    SerializePathInConflictWarning(
                        (PathInConflictWarning)mergeTree.PathInConflicWarnings[i], writer);
                }
            }

            /// <summary>
            /// A false flag returns null; otherwise the calls below fill the collections a new
            /// MergeTreeResult already holds.
            /// </summary>
            static MergeTreeResult DeserializeMergeTreeResult(PlasticBinaryReader reader)
            {
                if (!reader.ReadBoolean())
                    return null;

                MergeTreeResult mergeTree = new MergeTreeResult();

                mergeTree.FileConflicts.Deserialize(reader);
                mergeTree.ReadonlyXlinkConflicts.Deserialize(reader);
                mergeTree.WritableXlinkConflicts.Deserialize(reader);
                mergeTree.FilesModifiedOnSource.Deserialize(reader);
                mergeTree.DivergentMoveConflicts.Deserialize(reader);
                mergeTree.CyleMoveConflicts.Deserialize(reader);
                mergeTree.LoadedTwiceConflicts.Deserialize(reader);
                mergeTree.EvilTwins.Deserialize(reader);
                mergeTree.AddMoveConflicts.Deserialize(reader);
                mergeTree.MoveAddConflicts.Deserialize(reader);
                mergeTree.ChangeDeleteConflicts.Deserialize(reader);
                mergeTree.MoveDeleteConflicts.Deserialize(reader);
                mergeTree.DeleteChangeConflicts.Deserialize(reader);
                mergeTree.DeleteMoveConflicts.Deserialize(reader);
                mergeTree.MovedEvilTwins.Deserialize(reader);
                mergeTree.MoveSourceDeleteConflicts.Deserialize(reader);
                mergeTree.DeleteMoveSourceConflicts.Deserialize(reader);

                SerializedDifferenceList.Deserialize(
                    mergeTree.DiscardedMovesWarnings, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.DiscardedDeletesWarnings, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.DiscardedAddsWarnings, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.DiscardedChangedsWarnings, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.AddsToApply, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.MovesToApply, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.DeletesToApply, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.DiscardedFSProtectionsWarnings, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.DestinationMoves, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.SourceMoves, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.FSProtectionsToApply, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.AddDependencies, reader);
                SerializedDifferenceList.Deserialize(
                    mergeTree.MoveDependencies, reader);

                // Warnings are appended to the existing lists, so each list grows by exactly the
                // count read.
                int deleteDeleteWarningLen = reader.ReadInt32();

                for (int i = 0; i < deleteDeleteWarningLen; i++)
                {
                    mergeTree.DeleteDeleteWarnings.Add(
                        DeserializeDeleteDeleteWarning(reader));
                }

                int pathInConflictWarningLen = reader.ReadInt32();

                for (int i = 0; i < pathInConflictWarningLen; i++)
                {
                    mergeTree.PathInConflicWarnings.Add(
                        DeserializePathInConflictWarning(reader));
                }

                return mergeTree;
            }

            /// <summary>
            /// Uses a fresh manager and SEID table for each warning, so each record holds the
            /// source and destination deletes followed by only the SEIDs they reference.
            /// </summary>
            static void SerializeDeleteDeleteWarning(
                DeleteDeleteWarning warning, PlasticBinaryWriter writer)
            {
                Hashtable serializedSEIDFinder = new Hashtable();
                SerializedObjectManager manager =
                    new SerializedObjectManager(serializedSEIDFinder, true, true);

                manager.SerializeDifference(warning.SrcDelete, writer);
                manager.SerializeDifference(warning.DstDelete, writer);

                SerializationHelper helper = new SerializationHelper();
                helper.SerializeSEIDHashtable(serializedSEIDFinder, writer);
            }

            /// <summary>
            /// Reads both differences, then the SEID array written after them, and resolves owner
            /// names in both before building the warning; the casts require both differences to be
            /// DiffChanged.
            /// </summary>
            static DeleteDeleteWarning DeserializeDeleteDeleteWarning(PlasticBinaryReader reader)
            {
                SerializedObjectManager manager =
                    new SerializedObjectManager(null, true, true);

                DiffChanged srcDelete = (DiffChanged)manager.DeserializeDifference(reader);
                DiffChanged dstDelete = (DiffChanged)manager.DeserializeDifference(reader);

                SerializationHelper helper = new SerializationHelper();
                SEID[] fullNames = helper.DeserializeSEIDArray(reader);

                // resolve full names
                helper.ResolveSEIDFielsDifference(srcDelete, fullNames);
                helper.ResolveSEIDFielsDifference(dstDelete, fullNames);

                return new DeleteDeleteWarning(srcDelete, dstDelete);
            }

            /// <summary>
            /// Layout: the difference, its own SEID table, then the new name and the apply flag;
            /// unlike the delete-delete record, fields follow the table.
            /// </summary>
            static void SerializePathInConflictWarning(
                PathInConflictWarning warning, PlasticBinaryWriter writer)
            {
                Hashtable serializedSEIDFinder = new Hashtable();

                SerializedObjectManager manager =
                    new SerializedObjectManager(serializedSEIDFinder, true, true);

                manager.SerializeDifference(warning.Diff, writer);

                SerializationHelper helper = new SerializationHelper();
                helper.SerializeSEIDHashtable(serializedSEIDFinder, writer);
                writer.WriteString(warning.NewName);
                writer.WriteBool(warning.IsApplyOperation);
            }

            /// <summary>
            /// Reads in the writer's order: the difference, the SEID array, which is resolved into
            /// the difference at once, the new name and the apply flag.
            /// </summary>
            static PathInConflictWarning DeserializePathInConflictWarning(PlasticBinaryReader reader)
            {
                SerializedObjectManager manager =
                    new SerializedObjectManager(null, true, true);

                Difference diff = (Difference)manager.DeserializeDifference(reader);

                SerializationHelper helper = new SerializationHelper();
                SEID[] fullNames = helper.DeserializeSEIDArray(reader);
                helper.ResolveSEIDFielsDifference(diff, fullNames);

                string newFullName = reader.ReadString();
                bool isApplyOperation = reader.ReadBoolean();

                return new PathInConflictWarning(diff, newFullName, isApplyOperation);
            }

            /// <summary>
            /// Writes four Int64 ids, then an Int32 count and the base changeset ids; Bases must
            /// not be null.
            /// </summary>
            static void SerializeVirtualAncestor(
                VirtualAncestor virtualAncestor, PlasticBinaryWriter writer)
            {
                writer.WriteInt64(virtualAncestor.Id);
                writer.WriteInt64(virtualAncestor.SrcChangeset);
                writer.WriteInt64(virtualAncestor.DstChangeset);
                writer.WriteInt64(virtualAncestor.UsedAncestor);
                writer.WriteInt32(virtualAncestor.Bases.Length);

                for (int i = 0; i < virtualAncestor.Bases.Length; i++)
                {
                    writer.WriteInt64(virtualAncestor.Bases[i]);
                }
            }

            /// <summary>
            /// Bases is always allocated, and is empty when the count is 0.
            /// </summary>
            static VirtualAncestor DeserializeVirtualAncestor(PlasticBinaryReader reader)
            {
                VirtualAncestor virtualAncestor = new VirtualAncestor();

                virtualAncestor.Id = reader.ReadInt64();
                virtualAncestor.SrcChangeset = reader.ReadInt64();
                virtualAncestor.DstChangeset = reader.ReadInt64();
                virtualAncestor.UsedAncestor = reader.ReadInt64();

                int basesLength = reader.ReadInt32();

                virtualAncestor.Bases = new long[basesLength];

                for (int i = 0; i < basesLength; i++)
                {
                    virtualAncestor.Bases[i] = reader.ReadInt64();
                }

                return virtualAncestor;
            }

            /// <summary>
            /// A null CloakedRules is sent as count 0; Options goes out as one byte, so its values
            /// must fit 0 to 255.
            /// </summary>
            internal static void SerializeMergeCloakedInfo(
                MergeCloakedInfo cloakedInfo, PlasticBinaryWriter writer)
            {
                if (cloakedInfo.CloakedRules != null)
                {
                    writer.WriteInt32(cloakedInfo.CloakedRules.Count);

                    foreach (string cloakRule in cloakedInfo.CloakedRules)
                        writer.WriteString(cloakRule);
                }
                else
                    writer.WriteInt32(0);

                writer.WriteByte((byte)cloakedInfo.Options);
                writer.WriteString(cloakedInfo.MountPath);
            }

            /// <summary>
            /// CloakedRules always comes back as a list, empty rather than null when the count was
            /// 0.
            /// </summary>
            internal static MergeCloakedInfo DeserializeMergeCloakedInfo(
                PlasticBinaryReader reader)
            {
                MergeCloakedInfo cloakedInfo = new MergeCloakedInfo();

                int cloakedRulesCount = reader.ReadInt32();

                cloakedInfo.CloakedRules = new List<string>(cloakedRulesCount);

                for (int i = 0; i < cloakedRulesCount; ++i)
                    cloakedInfo.CloakedRules.Add(reader.ReadString());

                cloakedInfo.Options = (CloakedOptions)reader.ReadByte();
                cloakedInfo.MountPath = reader.ReadString();
                return cloakedInfo;
            }
        }

        /// <summary>
        /// Annotate payloads: a graph of AnnotateNode objects in which one ancestor node can be
        /// shared by several nodes.
        /// </summary>
        public static class Annotate
        {
            /// <summary>
            /// Writes the revision table and the node graph with a manager that records SEIDs in
            /// serializedSEID, then appends that SEID table.
            /// </summary>
            public static void SerializeAnnotateNode(
                AnnotateNode annNode, PlasticBinaryWriter writer)
            {
                Hashtable serializedSEID = new Hashtable();
                SerializedObjectManager manager = new SerializedObjectManager(serializedSEID, true, true);
                DoSerializeAnnotateNode(manager, annNode, writer);
                SerializationHelper helper = new SerializationHelper();
                helper.SerializeSEIDHashtable(serializedSEID, writer);
            }

            /// <summary>
            /// Rebuilds the graph, then reads the SEID array and resolves every revision's Owner
            /// against it.
            /// </summary>
            public static AnnotateNode DeserializeAnnotateNode(PlasticBinaryReader reader)
            {
                SerializedObjectManager manager = new SerializedObjectManager(null, true, true);
                AnnotateNode annNode = DoDeserializeAnnotateNode(manager, reader);
                SerializationHelper helper = new SerializationHelper();
                SEID[] fullNames = helper.DeserializeSEIDArray(reader);
                ResolveAnnotateNodeSeid(annNode, fullNames, helper);
                return annNode;
            }

            /// <summary>
            /// Writes the distinct RevisionInfo objects first so the reader can look nodes up by
            /// id, then walks the graph depth-first, writing each unvisited node as its revision
            /// id, an Int16 ancestor count and the ancestors' ids. A node reached again writes
            /// nothing, and DoDeserializeAnnotateNode likewise links the existing node without
            /// reading. Example: A with ancestors B and C, and B with ancestor C, gives A 2 B C,
            /// then B 1 C, then C 0.
            /// </summary>
            static void DoSerializeAnnotateNode(
                SerializedObjectManager manager, AnnotateNode annNode, PlasticBinaryWriter writer)
            {
                // We need to know the entire set of revisions beforehand.
                List<RevisionInfo> allRevs = GetAllRevisions(annNode);
                writer.WriteInt32(allRevs.Count);
                foreach (RevisionInfo revInfo in allRevs)
                {
                    manager.SerializeRevisionInfo(revInfo, writer);
                }

                // Only the keys matter; they mark revision ids whose node has already been
                // written.
                Dictionary<long, RevisionInfo> addedRevs = new Dictionary<long, RevisionInfo>();

                Stack<AnnotateNode> pendingNodesToInspect = new Stack<AnnotateNode>();
                pendingNodesToInspect.Push(annNode);

                while (pendingNodesToInspect.Count > 0)
                {
                    AnnotateNode node = pendingNodesToInspect.Pop();

                    if (addedRevs.ContainsKey(node.RevInfo.Id))
                        continue;

                    addedRevs.Add(node.RevInfo.Id, null);

                    writer.WriteInt64(node.RevInfo.Id);

                    // The count is an Int16, so this format carries at most 32767 ancestors per
                    // node.
                    writer.WriteInt16(node.Ancestors == null ? (short)0 : (short)node.Ancestors.Count);

                    if (node.Ancestors == null)
                        continue;

                    // Ancestors go through a second stack so the first ancestor ends on top of
                    // pendingNodesToInspect and is written next, the same order in which the
                    // reader pops them.
                    Stack<AnnotateNode> reversed = new Stack<AnnotateNode>();
                    foreach (AnnotateNode ancestor in node.Ancestors)
                    {
                        writer.WriteInt64(ancestor.RevInfo.Id);

                        reversed.Push(ancestor);
                    }

                    // We have to rever the nodes
                    while (reversed.Count > 0)
                        pendingNodesToInspect.Push(reversed.Pop());
                }
            }

            /// <summary>
            /// Breadth-first walk that keeps one RevisionInfo per distinct Id, skipping nodes
            /// already seen so shared ancestors are listed once.
            /// </summary>
            static List<RevisionInfo> GetAllRevisions(AnnotateNode node)
            {
                Dictionary<long, RevisionInfo> rebInfos = new Dictionary<long, RevisionInfo>();
                Queue<AnnotateNode> nodes = new Queue<AnnotateNode>();
                nodes.Enqueue(node);

                while (nodes.Count > 0)
                {
                    AnnotateNode annNode = nodes.Dequeue();

                    if (rebInfos.ContainsKey(annNode.RevInfo.Id))
                        continue;

                    rebInfos.Add(annNode.RevInfo.Id, annNode.RevInfo);

                    if (annNode.Ancestors == null)
                        continue;

                    foreach (AnnotateNode ancestor in annNode.Ancestors)
                    {
                        nodes.Enqueue(ancestor);
                    }
                }

                return new List<RevisionInfo>(rebInfos.Values);
            }

            /// <summary>
            /// Mirrors the writer's depth-first walk with a stack of parent and child-id pairs,
            /// where the root's entry has id -1. Each popped pair either links an already built
            /// node, reading nothing, or creates a node, appends it to the parent's Ancestors,
            /// reads its id, count and ancestor ids, and pushes pairs reversed so the first
            /// ancestor is handled next. Because pops follow the writer's order, each Ancestors
            /// list keeps the order that was sent.
            /// </summary>
            static AnnotateNode DoDeserializeAnnotateNode(
                SerializedObjectManager manager, PlasticBinaryReader reader)
            {
                Dictionary<long, RevisionInfo> allRevisions = ReadRevisionInfos(manager, reader);

                // No revisions means no node graph follows in the stream.
                if (allRevisions.Count == 0)
                    return null;

                Stack<DeserializeRecursion> parentsToAddChildren = new Stack<DeserializeRecursion>();

                AnnotateNode ret = new AnnotateNode();
                parentsToAddChildren.Push(new DeserializeRecursion(ret, -1L));

                Dictionary<long, AnnotateNode> addedNodes = new Dictionary<long, AnnotateNode>();

                while (parentsToAddChildren.Count > 0)
                {
                    DeserializeRecursion recursion = parentsToAddChildren.Pop();

                    AnnotateNode curNode;
                    // The root node already exists and is filled in place instead of being
                    // attached to a parent.
                    if (recursion.IsRoot())
                    {
                        curNode = recursion.Parent;
                    }
                    else
                    {
                        // A node already built is shared rather than duplicated; the writer sent
                        // nothing for it, so no bytes are consumed.
                        if (addedNodes.TryGetValue(recursion.ChildRevId,out curNode))
                        {
                            recursion.Parent.Ancestors.Add(curNode);
                            continue;
                        }

                        curNode = new AnnotateNode();
                        recursion.Parent.Ancestors.Add(curNode);
                    }

                    long newNodeId = reader.ReadInt64();

                    // The id must appear in the revision table read earlier; an unknown id makes
                    // the dictionary indexer throw KeyNotFoundException.
                    curNode.RevInfo = allRevisions[newNodeId];

                    int ancestorCount = reader.ReadInt16();
                    // Registered before its ancestors are processed, so any later reference to
                    // this id reuses this node.
                    addedNodes.Add(newNodeId, curNode);
                    // Every built node gets a non-null Ancestors list, which
                    // ResolveAnnotateNodeSeid relies on when it walks the graph.
                    curNode.Ancestors = new List<AnnotateNode>(ancestorCount);

                    Stack<DeserializeRecursion> reversedStack =
                        new Stack<DeserializeRecursion>();

                    for (int i = 0; i < ancestorCount; i++)
                    {
                        long ancestorId = reader.ReadInt64();
                        reversedStack.Push(new DeserializeRecursion(curNode, ancestorId));
                    }

                    while (reversedStack.Count > 0)
                        parentsToAddChildren.Push(reversedStack.Pop());
                }

                return ret;
            }

            /// <summary>
            /// Reads an Int32 count and that many RevisionInfo records keyed by Id; a repeated Id
            /// makes Dictionary.Add throw.
            /// </summary>
            static Dictionary<long, RevisionInfo> ReadRevisionInfos(
                SerializedObjectManager manager, PlasticBinaryReader reader)
            {
                int revCount = reader.ReadInt32();

                Dictionary<long, RevisionInfo> revInfos = new Dictionary<long, RevisionInfo>(revCount);

                for (int i = 0; i < revCount; i++)
                {
                    RevisionInfo info = manager.DeserializeRevisionInfo(reader);
                    revInfos.Add(info.Id, info);
                }

                return revInfos;
            }

            /// <summary>
            /// Breadth-first walk resolving each revision's Owner once per revision Id; nodes with
            /// the same id share the one RevisionInfo taken from ReadRevisionInfos, so resolving it
            /// once is enough.
            /// </summary>
            static void ResolveAnnotateNodeSeid(
                AnnotateNode annNode, SEID[] seids, SerializationHelper helper)
            {
                Queue<AnnotateNode> nodes = new Queue<AnnotateNode>();
                nodes.Enqueue(annNode);
                // Only the keys are used, as a visited set; the -1 values carry nothing.
                Dictionary<long, long> evaluated = new Dictionary<long, long>();

                while (nodes.Count > 0)
                {
                    AnnotateNode node = nodes.Dequeue();

                    if (evaluated.ContainsKey(node.RevInfo.Id))
                        continue;

                    node.RevInfo.Owner = helper.ResolveSEIDField(node.RevInfo.Owner, seids);
                    evaluated.Add(node.RevInfo.Id, -1L);

                    foreach (AnnotateNode ancestor in node.Ancestors)
                    {
                        nodes.Enqueue(ancestor);
                    }
                }
            }

            /// <summary>
            /// Pending work item: attach the node for ChildRevId to Parent.Ancestors; for the root
            /// entry Parent is the node itself and ChildRevId is -1.
            /// </summary>
            class DeserializeRecursion
            {
                internal DeserializeRecursion(AnnotateNode parent, long id)
                {
                    Parent = parent;
                    ChildRevId = id;
                }

                internal bool IsRoot()
                {
                    // True only for the entry pushed for the root, whose id is -1.
                    return ChildRevId == -1L;
                }

                internal AnnotateNode Parent;
                internal long ChildRevId;
            }
        }
    }
}
