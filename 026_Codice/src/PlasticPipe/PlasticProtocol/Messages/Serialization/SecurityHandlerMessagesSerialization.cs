/*
 * Writes and reads security data over the binary protocol: lists of secured paths, ACLs with their
 * entries and nested inheritance, and the polymorphic objects an ACL names as its creator. The
 * stream carries no field names, so every Deserialize method must read fields in exactly the order
 * its Serialize counterpart writes them. Secured-path lists go through a SerializedObjectManager
 * that gathers owner SEIDs into a table written after all items. On reading, each owner is
 * resolved against that trailing array only once every item has been read. Polymorphic objects are
 * prefixed with a one-byte type tag, which DeserializeObjectInfo switches on to choose the reader.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages.Serialization
{

    public static class SecurityHandlerMessagesSerialization
    {
        /// <summary>
        /// An id equal to -5, read back from an object's header, means the object was null; the
        /// per-type readers return null as soon as they see it.
        /// </summary>
        const long NULL_OBJECT_ID = -5;

        /// <summary>
        /// One-byte tags that SerializeObjectInfo writes before each object and
        /// DeserializeObjectInfo matches. Both ends must agree on every value, so changing or
        /// reusing a tag breaks the wire format; 255 marks a null object.
        /// </summary>
        const byte NULL_OBJECT = 255;
        const byte REP_OBJECT = 0;
        const byte BRANCH = 1;
        const byte ITEM = 2;
        const byte REVISION = 3;
        const byte MARKER = 8;
        const byte LINK = 9;
        const byte LINK_REALIZATION = 10;
        const byte ATTRIBUTE = 11;
        const byte ATTRIBUTE_REALIZATION = 14;
        const byte CHANGESET = 15;
        const byte MOVE_REALIZATION = 16;
        const byte REPOSITORY = 17;
        const byte REVIEW = 18;
        const byte REVIEW_COMMENT = 19;
        const byte SECURED_PATH_INFO = 20;

        /// <summary>
        /// The layout is an element count, then each path info, then the SEID table. The table goes
        /// last because it is only complete after every item's owner has gone through the manager.
        /// </summary>
        public static void SerializeSecuredPathInfoList(
            IList<SecuredPathInfo> pathInfos,
            PlasticBinaryWriter writer)
        {
            Hashtable SEIDList = new Hashtable();

            // The manager is given SEIDList so that owner SEIDs met while writing items are
            // collected there instead of being written inline.
            SerializedObjectManager manager = new SerializedObjectManager(
                SEIDList, true, true);

            writer.WriteInt32(pathInfos.Count);

            for (int i = 0; i < pathInfos.Count; i++)
                SerializeSecuredPathInfo(manager, pathInfos[i], writer);

            SerializationHelper helper = new SerializationHelper();
            helper.SerializeSEIDHashtable(SEIDList, writer);
        }

        public static IList<SecuredPathInfo> DeserializeSecuredPathInfoList(
            PlasticBinaryReader reader)
        {
            // No SEID table is passed when reading; the owner keys arrive in the array that
            // follows the items.
            SerializedObjectManager manager = new SerializedObjectManager(null, true, true);

            int nElems = reader.ReadInt32();

            List<SecuredPathInfo> pathInfos = new List<SecuredPathInfo>();
            for (int i = 0; i < nElems; i++)
            {
                pathInfos.Add(DeserializeSecuredPathInfo(manager, reader));
            }

            SerializationHelper helper = new SerializationHelper();
            // This must come after the item loop, because the writer emitted the SEID table after
            // all items.
            SEID[] ownerKeys = helper.DeserializeSEIDArray(reader);

            // A null item stays null at its own index and is skipped, so list positions are
            // preserved in the round trip.
            for (int i = 0; i < nElems; i++)
            {
                if (pathInfos[i] == null)
                    continue;

                // Replaces the owner value read with the item by the matching SEID from the
                // trailing array.
                pathInfos[i].Owner = helper.ResolveSEIDField(
                    pathInfos[i].Owner, ownerKeys);
            }

            return pathInfos;
        }

        internal static void SerializeSecuredPathInfo(
    SerializedObjectManager manager,
    SecuredPathInfo pathInfo,
            PlasticBinaryWriter writer)
        {
            // The shared header is written before the null check. For a null object nothing else
            // follows, which matches the reader: it stops after the header when the decoded id
            // equals NULL_OBJECT_ID.
            manager.SerializeRepObjectInfo(pathInfo, writer);

            if (pathInfo == null)
                return;

            writer.WriteString(pathInfo.Path);
            // A null or empty tag is written as an empty string, so a null Tag comes back as
            // empty.
            if (String.IsNullOrEmpty(pathInfo.Tag))
                writer.WriteString(String.Empty);
            else
                writer.WriteString(pathInfo.Tag);

            // Branch ids are length-prefixed: a 32-bit count followed by one 64-bit id per branch.
            // BrIds must not be null, since its Length is read here.
            writer.WriteInt32(pathInfo.BrIds.Length);
            for (int i = 0; i < pathInfo.BrIds.Length; i++)
            {
                writer.WriteInt64(pathInfo.BrIds[i]);
            }
        }

        internal static SecuredPathInfo DeserializeSecuredPathInfo(
            SerializedObjectManager manager,
            PlasticBinaryReader reader)
        {
            SecuredPathInfo pathInfo = new SecuredPathInfo();

            manager.DeserializeRepObjectInfo(pathInfo, reader);

            // Returning here reads nothing beyond the header, mirroring the early return in
            // SerializeSecuredPathInfo.
            if (pathInfo.Id == NULL_OBJECT_ID)
                return null;

            pathInfo.Path = reader.ReadString();
            pathInfo.Tag = reader.ReadString();

            int brIdsCount = reader.ReadInt32();
            // The array is sized from the count in the stream, so a count of 0 gives an empty
            // array, not null.
            pathInfo.BrIds = new long[brIdsCount];
            for (int i = 0; i < brIdsCount; i++)
            {
                pathInfo.BrIds[i] = reader.ReadInt64();
            }

            return pathInfo;
        }

        /// <summary>
        /// Writes an ACL recursively in this order: id, creator object with its type tag, entries,
        /// an optional inheritance list of complete AclInfo records in this same layout, then the
        /// creator flag. Entries must not be null, because its Length is read.
        /// </summary>
        public static void SerializeAclInfo(AclInfo aclInfo, PlasticBinaryWriter writer)
        {
            writer.WriteInt64(aclInfo.AclId);

            SerializeObjectInfo(aclInfo.CreatorObject, writer);

            // serialize entries

            writer.WriteInt32(aclInfo.Entries.Length);

            for (int i = 0; i < aclInfo.Entries.Length; i++)
            {
                SerializeAclEntry(aclInfo.Entries[i], writer);
            }

            // serialize ir

            writer.WriteBool(aclInfo.Inheritance == null);

            // The flag written just above is true only when Inheritance is null, in which case no
            // count follows. An empty array writes false and a count of 0, so it round-trips as
            // empty, not null.
            if (aclInfo.Inheritance != null)
            {
                // serialize inheritance
                writer.WriteInt32(aclInfo.Inheritance.Length);

                for (int i = 0; i < aclInfo.Inheritance.Length; i++)
                {
                    // Each inherited ACL recurses through this same method, so the stream nests
                    // exactly as deep as the inheritance chain.
                    SerializeAclInfo(aclInfo.Inheritance[i], writer);
                }
            }

            // serialize bSecuredObjectIsCreator

            writer.WriteBool(aclInfo.bSecuredObjectIsCreator);
        }

        /// <summary>
        /// Reads fields in the order SerializeAclInfo writes them; the creator comes back through
        /// DeserializeObjectInfo with its concrete type.
        /// </summary>
        public static AclInfo DeserializeAclInfo(PlasticBinaryReader reader)
        {
            AclInfo res = new AclInfo();

            res.AclId = reader.ReadInt64();

            res.CreatorObject = DeserializeObjectInfo(reader);

            //desr entries

            int cnt = reader.ReadInt32();

            // The entry array is sized from the count just read, so a count of 0 gives an empty
            // array.
            res.Entries = new AclEntry[cnt];

            for (int i = 0; i < cnt; i++)
            {
                res.Entries[i] = DeserializeAclEntry(reader);
            }

            // deser inheritance

            bool bNullInh = reader.ReadBoolean();

            // bNullInh mirrors the writer's flag: when it is true, Inheritance was null and is
            // left null here.
            if (!bNullInh)
            {
                cnt = reader.ReadInt32();

                res.Inheritance = new AclInfo[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    // Recurses for each inherited ACL, consuming that ACL's whole subtree before
                    // moving to the next one.
                    res.Inheritance[i] = DeserializeAclInfo(reader);
                }
            }

            // This is read last because the writer emits the flag after the entire inheritance
            // subtree.
            res.bSecuredObjectIsCreator = reader.ReadBoolean();

            return res;
        }

        /// <summary>
        /// An entry is its SEID followed by four permission masks as 32-bit integers, in the order
        /// Granted, Denied, OverrideGranted, OverrideDenied.
        /// </summary>
        public static void SerializeAclEntry(AclEntry aclEntry, PlasticBinaryWriter writer)
        {
            SerializedSecurityObjectManager.SerializeSEID(aclEntry.Seid, writer);

            writer.WriteInt32((int)aclEntry.Perm.Granted);
            writer.WriteInt32((int)aclEntry.Perm.Denied);
            writer.WriteInt32((int)aclEntry.Perm.OverrideGranted);
            writer.WriteInt32((int)aclEntry.Perm.OverrideDenied);
        }

        public static AclEntry DeserializeAclEntry(PlasticBinaryReader reader)
        {
            // Object initializer members run in textual order, so the SEID is read before the four
            // masks, matching the writer. The nested Perm initializer sets members on the Perm the
            // new AclEntry already holds; it does not assign a new instance.
            return new AclEntry() {
                Seid = SerializedSecurityObjectManager.DeserializeSEID(reader),
                Perm =
                    {
                        Granted = (Permissions)reader.ReadInt32(),
                        Denied = (Permissions)reader.ReadInt32(),
                        OverrideGranted = (Permissions)reader.ReadInt32(),
                        OverrideDenied = (Permissions)reader.ReadInt32(),
                    }
            };
        }

        /// <summary>
        /// Picks the tag by testing the runtime type in a fixed order, and the first matching test
        /// wins. A type derived from one tested earlier would therefore be written with the earlier
        /// type's tag and layout. RepObjectInfo is tested after the specific repository object
        /// types, and TriggerInfo after that. Any type not listed throws NotImplementedException.
        /// </summary>
        public static void SerializeObjectInfo(ObjectInfo objInfo, PlasticBinaryWriter writer)
        {
            if (objInfo == null)
            {
                writer.WriteByte(NULL_OBJECT);
                return;
            }

            if (objInfo is RepositoryServerInfo)
            {
                // 0xFE and 0xFD are written as literals, not named constants;
                // DeserializeObjectInfo matches the same literals.
                writer.WriteByte((0xFE));
                ObjectSerialization.SerializeRepositoryServerInfo(
                    objInfo as RepositoryServerInfo,
                    writer);
                return;
            }

            if (objInfo is RepositoryInfo)
            {
                writer.WriteByte(REPOSITORY);
                ObjectSerialization.SerializeRepositoryInfo(
                    objInfo as RepositoryInfo,
                    writer);
                return;
            }

            if (objInfo is BranchInfo)
            {
                writer.WriteByte(BRANCH);

                ObjectSerialization.SerializeSingleBranchInfo(
                    objInfo as BranchInfo,
                    writer);
                return;
            }

            if (objInfo is ItemInfo)
            {
                writer.WriteByte(ITEM);
                ObjectSerialization.SerializeSingleItemInfo(
                    objInfo as ItemInfo,
                    writer);
                return;
            }

            if (objInfo is RevisionInfo)
            {
                writer.WriteByte(REVISION);

                ObjectSerialization.SerializeSingleRevisionInfo(
                    objInfo as RevisionInfo,
                    writer);
                return;
            }

            if (objInfo is MarkerInfo)
            {
                writer.WriteByte(MARKER);
                ObjectSerialization.SerializeSingleMarkerInfo(
                    objInfo as MarkerInfo,
                    writer);
                return;
            }

            if (objInfo is LinkInfo)
            {
                writer.WriteByte(LINK);

                ObjectSerialization.SerializeSingleLinkInfo(
                    objInfo as LinkInfo,
                    writer);
                return;
            }

            if (objInfo is LinkRealizationInfo)
            {
                writer.WriteByte(LINK_REALIZATION);
                // Link, attribute and move realizations use the private serializers in this class;
                // the other types go to ObjectSerialization.
                SerializeSingleLinkRealizationInfo(
                    objInfo as LinkRealizationInfo,
                    writer);
                return;
            }

            if (objInfo is AttributeInfo)
            {
                writer.WriteByte(ATTRIBUTE);

                ObjectSerialization.SerializeSingleAttributeInfo(
                    objInfo as AttributeInfo,
                    writer);
                return;
            }

            if (objInfo is AttributeRealizationInfo)
            {
                writer.WriteByte(ATTRIBUTE_REALIZATION);

                SerializeSingleAttributeRealizationInfo(
                    objInfo as AttributeRealizationInfo,
                    writer);
                return;
            }

            if (objInfo is ChangesetInfo)
            {
                writer.WriteByte(CHANGESET);

                ObjectSerialization.SerializeSingleChangesetInfo(
                    objInfo as ChangesetInfo,
                    writer);

                return;
            }

            if (objInfo is MoveRealizationInfo)
            {
                writer.WriteByte(MOVE_REALIZATION);

                SerializeSingleMoveRealizationInfo(
                    objInfo as MoveRealizationInfo,
                    writer);
                return;
            }

            if (objInfo is ReviewInfo)
            {
                writer.WriteByte(REVIEW);

                ObjectSerialization.SerializeSingleReviewInfo(
                    objInfo as ReviewInfo,
                    writer);
                return;
            }

            if (objInfo is ReviewCommentInfo)
            {
                writer.WriteByte(REVIEW_COMMENT);

                ObjectSerialization.SerializeSingleReviewCommentInfo(
                    objInfo as ReviewCommentInfo,
                    writer);
                return;
            }

            if (objInfo is SecuredPathInfo)
            {
                writer.WriteByte(SECURED_PATH_INFO);

                ObjectSerialization.SerializeSingleSecuredPathInfo(
                    objInfo as SecuredPathInfo,
                    writer);
                return;
            }

            if (objInfo is RepObjectInfo)
            {
                writer.WriteByte(REP_OBJECT);

                ObjectSerialization.SerializeRepObjectInfoFields(
                    objInfo as RepObjectInfo,
                    writer);
                return;
            }

            if (objInfo is TriggerInfo)
            {
                writer.WriteByte((0xFD));
                // Passing false sends the trigger type unconverted, and DeserializeObjectInfo
                // reads it back with the same false.
                TriggerHandlerMessagesSerialization.SerializeTriggerInfo(
                    objInfo as TriggerInfo,
                    writer,
                    false);
                return;
            }

            throw new NotImplementedException(string.Format("Can't serialize object {0}", objInfo.GetType().ToString()));
        }

        /// <summary>
        /// The reader must be positioned on a tag written by SerializeObjectInfo. An unknown tag
        /// throws NotImplementedException after the tag byte has already been consumed.
        /// </summary>
        public static ObjectInfo DeserializeObjectInfo(PlasticBinaryReader reader)
        {
            // The tag is a single byte, so NULL_OBJECT (255) and the two literal tags share the
            // same range as the named constants.
            byte objectType = reader.ReadByte();

            switch (objectType)
            {
                case NULL_OBJECT:
                    return null;
                case 0xFE:
                    return ObjectSerialization.DeserializeRepositoryServerInfo(reader);
                case REPOSITORY:
                    return ObjectSerialization.DeserializeRepositoryInfo(reader);
                // A plain RepObjectInfo is built and only the common fields are read, since this
                // tag means no subtype data follows.
                case REP_OBJECT:
                    {
                        RepObjectInfo res = new RepObjectInfo();

                        ObjectSerialization.DeserializeRepObjectInfoFields(res, reader);

                        return res;
                    }

                case BRANCH:
                    return ObjectSerialization.DeserializeSingleBranchInfo(reader);
                case ITEM:
                    return ObjectSerialization.DeserializeSingleItemInfo(reader);
                case REVISION:
                    return ObjectSerialization.DeserializeSingleRevisionInfo(reader);
                case MARKER:
                    return ObjectSerialization.DeserializeSingleMarkerInfo(reader);
                case LINK:
                    return ObjectSerialization.DeserializeSingleLinkInfo(reader);
                case LINK_REALIZATION:
                    return DeserializeSingleLinkRealizationInfo(reader);
                case ATTRIBUTE:
                    return ObjectSerialization.DeserializeSingleAttributeInfo(reader);
                case ATTRIBUTE_REALIZATION:
                    return DeserializeSingleAttributeRealizationInfo(reader);
                case CHANGESET:
                    return ObjectSerialization.DeserializeSingleChangesetInfo(reader);
                case MOVE_REALIZATION:
                    return DeserializeSingleMoveRealizationInfo(reader);
                case REVIEW:
                    return ObjectSerialization.DeserializeSingleReviewInfo(reader);
                case REVIEW_COMMENT:
                    return ObjectSerialization.DeserializeSingleReviewCommentInfo(reader);
                case SECURED_PATH_INFO:
                    return ObjectSerialization.DeserializeSingleSecuredPathInfo(reader);
                case 0xFD:
                    return TriggerHandlerMessagesSerialization.DeserializeTriggerInfo(reader, false);
            }

            throw new NotImplementedException(string.Format(
                "Can't deserialize object of type {0}", objectType));
        }

        /// <summary>
        /// The layout is common fields, attribute id, the source object's common fields (with no
        /// type tag), name and value. Because the source carries no tag, the reader always rebuilds
        /// it as a plain RepObjectInfo.
        /// </summary>
        private static void SerializeSingleAttributeRealizationInfo(
            AttributeRealizationInfo attReInfo,
            PlasticBinaryWriter writer)
        {
            ObjectSerialization.SerializeRepObjectInfoFields(attReInfo, writer);

            if (attReInfo == null)
                return;

            writer.WriteInt64(attReInfo.IdAttribute);

            ObjectSerialization.SerializeRepObjectInfoFields(attReInfo.SourceObject, writer);

            writer.WriteString(attReInfo.AttributeName);

            writer.WriteString(attReInfo.Value);
        }

        private static AttributeRealizationInfo DeserializeSingleAttributeRealizationInfo(
            PlasticBinaryReader reader)
        {
            AttributeRealizationInfo attRealInfo = new AttributeRealizationInfo();
            ObjectSerialization.DeserializeRepObjectInfoFields(attRealInfo, reader);

            if (attRealInfo.Id == NULL_OBJECT_ID)
                return null;

            attRealInfo.IdAttribute = reader.ReadInt64();

            // The source object was sent without a type tag, so a new RepObjectInfo is created to
            // receive its fields.
            attRealInfo.SourceObject = new RepObjectInfo();

            ObjectSerialization.DeserializeRepObjectInfoFields(
                attRealInfo.SourceObject, reader);

            attRealInfo.AttributeName = reader.ReadString();

            attRealInfo.Value = reader.ReadString();
            return attRealInfo;
        }


        /// <summary>
        /// Unlike attribute realizations, both ends of a link go through SerializeObjectInfo with a
        /// type tag. They keep their concrete type and may be null.
        /// </summary>
        private static void SerializeSingleLinkRealizationInfo(
            LinkRealizationInfo lnkInfo,
            PlasticBinaryWriter writer)
        {
            ObjectSerialization.SerializeRepObjectInfoFields(lnkInfo, writer);

            if (lnkInfo == null)
                return;

            writer.WriteInt64(lnkInfo.IdLink);

            // A null or empty link name is written as an empty string.
            if (string.IsNullOrEmpty(lnkInfo.LinkName))
                writer.WriteString(string.Empty);
            else
                writer.WriteString(lnkInfo.LinkName);

            SerializeObjectInfo(lnkInfo.SourceObject, writer);

            SerializeObjectInfo(lnkInfo.DestinationObject, writer);
        }

        private static LinkRealizationInfo DeserializeSingleLinkRealizationInfo(
            PlasticBinaryReader reader)
        {
            LinkRealizationInfo lnkInfo = new LinkRealizationInfo();
            ObjectSerialization.DeserializeRepObjectInfoFields(lnkInfo, reader);

            if (lnkInfo.Id == NULL_OBJECT_ID)
                return null;

            lnkInfo.IdLink = reader.ReadInt64();
            lnkInfo.LinkName = reader.ReadString();

            // The casts require each end to have been written as RepObjectInfo or a subtype; any
            // other tagged object throws InvalidCastException here. A null tag yields null, which
            // the cast passes through.
            lnkInfo.SourceObject = (RepObjectInfo)DeserializeObjectInfo(reader);
            lnkInfo.DestinationObject = (RepObjectInfo)DeserializeObjectInfo(reader);
            return lnkInfo;
        }

        /// <summary>
        /// Both directory revisions are written with the revision serializer directly, without a
        /// type tag, and each is followed by its path string.
        /// </summary>
        private static void SerializeSingleMoveRealizationInfo(
            MoveRealizationInfo mvInfo,
            PlasticBinaryWriter writer)
        {
            ObjectSerialization.SerializeRepObjectInfoFields(mvInfo, writer);

            if (mvInfo == null)
                return;

            writer.WriteInt64(mvInfo.ItemId);

            ObjectSerialization.SerializeSingleRevisionInfo(mvInfo.SrcDirRev, writer);
            writer.WriteString(mvInfo.SrcCmPath);
            ObjectSerialization.SerializeSingleRevisionInfo(mvInfo.DstDirRev, writer);
            writer.WriteString(mvInfo.DstCmPath);
        }

        private static MoveRealizationInfo DeserializeSingleMoveRealizationInfo(
            PlasticBinaryReader reader)
        {
            MoveRealizationInfo mvInfo = new MoveRealizationInfo();

            ObjectSerialization.DeserializeRepObjectInfoFields(mvInfo, reader);

            if (mvInfo.Id == NULL_OBJECT_ID)
                return null;

            mvInfo.ItemId = reader.ReadInt64();

            mvInfo.SrcDirRev = ObjectSerialization.DeserializeSingleRevisionInfo(reader);

            mvInfo.SrcCmPath = reader.ReadString();

            mvInfo.DstDirRev = ObjectSerialization.DeserializeSingleRevisionInfo(reader);

            mvInfo.DstCmPath = reader.ReadString();
            return mvInfo;
        }
    }
}
