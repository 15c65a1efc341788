/*
 * Converts repository metadata objects to and from a binary stream. Each Serialize method is
 * paired with a Deserialize method that must read the same fields in the same order. Single-object
 * methods write the shared RepObjectInfo header first, then the type-specific fields. A null
 * object is written as the UnknownObjectId marker alone, so the reader can stop early. Array
 * methods write a count, then each element through a SerializedObjectManager that shares a
 * hashtable, then that hashtable as an SEID table; readers load the elements, read the SEID array,
 * and rewrite each Owner with ResolveSEIDField.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages.Serialization
{
    /// <summary>
    /// The class has no state besides the constant. Every call builds its own manager, hashtable
    /// and helper, so calls share nothing.
    /// </summary>
    public static class ObjectSerialization
    {
        /// <summary>
        /// Written in place of an Id to mark a null object. Readers compare the first Int64 with it
        /// and return null without reading further, so a real object's Id must never equal this
        /// value or its remaining fields would stay unread in the stream.
        /// </summary>
        const long UnknownObjectId = -5;

        /// <summary>
        /// Writes the server name followed by the owner SEID, the order
        /// DeserializeRepositoryServerInfo reads them back in.
        /// </summary>
        public static void SerializeRepositoryServerInfo(
            RepositoryServerInfo repServerInfo,
            Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            writer.WriteString(repServerInfo.ServerName);
            SerializedSecurityObjectManager.SerializeSEID(repServerInfo.Owner, writer);
        }

        public static RepositoryServerInfo DeserializeRepositoryServerInfo(
            Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            // Object initializer members are evaluated in the order written, so ServerName is read
            // before Owner, matching the writer.
            return new RepositoryServerInfo
            {
                ServerName = reader.ReadString(),
                Owner = SerializedSecurityObjectManager.DeserializeSEID(reader),
            };
        }

        /// <summary>
        /// Field order is owner SEID, repository id, name, server name, GUID.
        /// DeserializeRepositoryInfo reads exactly this sequence.
        /// </summary>
        public static void SerializeRepositoryInfo(
            RepositoryInfo repInfo,
            PlasticBinaryWriter writer)
        {
            SerializedSecurityObjectManager.SerializeSEID(repInfo.Owner, writer);
            SerializedObjectManager.SerializeRepId(repInfo.Id, writer);
            writer.WriteString(repInfo.Name);

            // A null internal server name is written as an empty string, so the reader always gets
            // a string back; after a round trip, null becomes "".
            string serverName = repInfo.GetInternalServerName();
            serverName = serverName == null ? string.Empty : serverName;
            writer.WriteString(serverName);

            SerializedObjectManager.SerializeGUID(repInfo.GUID, writer);
        }

        public static RepositoryInfo DeserializeRepositoryInfo(
            PlasticBinaryReader reader)
        {
            SEID ownerSeid = SerializedSecurityObjectManager.DeserializeSEID(reader);
            RepId repId = SerializedObjectManager.DeserializeRepId(reader);
            string name = reader.ReadString();
            string server = reader.ReadString();
            Guid repGuid = SerializedObjectManager.DeserializeGUID(reader);

            // Values are read into locals first because the stream order (owner, id, name, server,
            // GUID) differs from the factory's argument order, which takes the owner last.
            return RepositoryInfo.CreateRepositoryInfoFromNetwork(
                repId, name, server, repGuid, ownerSeid);
        }

        /// <summary>
        /// Layout is an Int32 count, then each link through the manager, then the SEID table built
        /// from sameList. Null or empty input writes only a zero count and no table, which
        /// DeserializeLinkInfoArray matches by returning as soon as it reads zero.
        /// </summary>
        public static void SerializeLinkInfoArray(
            LinkInfo[] lnkInfos,
            PlasticBinaryWriter writer)
        {
            Hashtable sameList = new Hashtable();

            // The manager is given sameList, so the table written at the end belongs to exactly
            // these elements.
            SerializedObjectManager manager =
                new SerializedObjectManager(sameList, true, true);

            if (lnkInfos == null || lnkInfos.Length == 0)
            {
                writer.WriteInt32(0);
                return;
            }
            writer.WriteInt32(lnkInfos.Length);
            for (int i = 0; i < lnkInfos.Length; i++)
                manager.SerializeLinkInfo(lnkInfos[i], writer);

            // The table comes after all elements, so the reader can only resolve owners once every
            // element has been read.
            SerializationHelper helper = new SerializationHelper();
            helper.SerializeSEIDHashtable(sameList, writer);
        }

        /// <summary>
        /// A zero count yields an empty array with nothing more consumed. Otherwise it reads the
        /// elements, then one SEID array, then resolves the Owner of each non-null element. For
        /// example, a count of 2 means two DeserializeLinkInfo calls followed by a single SEID
        /// array.
        /// </summary>
        public static LinkInfo[] DeserializeLinkInfoArray(
            PlasticBinaryReader reader)
        {
            int nLinkInfos = reader.ReadInt32();

            if (nLinkInfos == 0)
                return new LinkInfo[0];

            // Runs after the zero test, so a negative count throws before any element is read.
            CheckCount(nLinkInfos);

            SerializedObjectManager manager = new SerializedObjectManager(
                new Hashtable(), true, true);

            List<LinkInfo> readInfos = new List<LinkInfo>();
            // The "as" cast gives null for a null result or another type; such entries stay in the
            // array and are skipped when owners are resolved.
            for (int i = 0; i < nLinkInfos; i++)
                readInfos.Add(manager.DeserializeLinkInfo(reader) as LinkInfo);

            LinkInfo[] lnkInfos = readInfos.ToArray();

            SerializationHelper helper = new SerializationHelper();
            SEID[] idList = helper.DeserializeSEIDArray(reader);

            for (int i = 0; i < nLinkInfos; i++)
            {
                // Null entries remain null in the result; skipping them avoids dereferencing them
                // during owner resolution.
                if (lnkInfos[i] == null)
                    continue;
                lnkInfos[i].Owner = helper.ResolveSEIDField(
                    lnkInfos[i].Owner, idList);
            }
            return lnkInfos;
        }

        /// <summary>
        /// bSerializeGuid is written once, after the count, so the reader knows whether each
        /// non-null branch is followed by its GUID.
        /// </summary>
        public static void SerializeBranchInfoArray(
            BranchInfo[] branchInfos,
            PlasticBinaryWriter writer,
            bool bSerializeGuid)
        {
            Hashtable sameList = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(sameList, true, true);

            // Null and empty input both write only a zero count. No flag or table follows, and the
            // reader stops there.
            if (branchInfos == null)
            {
                writer.WriteInt32(0);
                return;
            }

            int ninfos = branchInfos.Length;

            if (ninfos == 0)
            {
                writer.WriteInt32(0);
                return;
            }

            writer.WriteInt32(ninfos);
            // The flag is written only when there is at least one element;
            // DeserializeBranchInfoArray reads it only after a nonzero count.
            writer.WriteBool(bSerializeGuid);

            for (int i = 0; i < ninfos; i++)
            {
                manager.SerializeBranchInfo(branchInfos[i], writer);

                if (!bSerializeGuid)
                    continue;

                // A null branch gets no GUID, and the reader skips the GUID read when its element
                // comes back null, keeping both sides aligned. For example, [b1, null, b2] with
                // the flag set gives: b1, b1's GUID, the null entry, b2, b2's GUID.
                if (branchInfos[i] == null)
                    continue;

                SerializedObjectManager.SerializeGUID(
                    branchInfos[i].GUID, writer);
            }

            SerializationHelper helper = new SerializationHelper();
            helper.SerializeSEIDHashtable(sameList, writer);
        }

        /// <summary>
        /// Mirrors SerializeBranchInfoArray: count, flag, elements with optional GUIDs, then the
        /// SEID array used to resolve owners.
        /// </summary>
        public static BranchInfo[] DeserializeBranchInfoArray(
            PlasticBinaryReader reader)
        {
            int nBranchInfos = reader.ReadInt32();

            if (nBranchInfos == 0)
                return new BranchInfo[0];

            CheckCount(nBranchInfos);

            // The flag must be read here, before any element, because the writer placed it right
            // after the count.
            bool bGuid = reader.ReadBoolean();

            List<BranchInfo> readInfos = new List<BranchInfo>();
            SerializedObjectManager manager = new SerializedObjectManager(
                new Hashtable(), true, true);

            SerializationHelper helper = new SerializationHelper();

            for (int i = 0; i < nBranchInfos; i++)
            {
                BranchInfo info = manager.DeserializeBranchInfo(reader) as BranchInfo;
                readInfos.Add(info);

                if (!bGuid)
                    continue;

                // Must match the writer's null check exactly, or a GUID would be read from the
                // next element's bytes.
                if (info == null)
                    continue;

                info.GUID =
                    SerializedObjectManager.DeserializeGUID(reader);
            }

            BranchInfo[] branchInfos = readInfos.ToArray();

            // The SEID array sits after all elements and their GUIDs, so it can only be read once
            // the loop has finished.
            SEID[] idList = helper.DeserializeSEIDArray(reader);

            foreach (BranchInfo branchInfo in branchInfos)
            {
                if (branchInfo == null)
                    continue;
                branchInfo.Owner = helper.ResolveSEIDField(
                    branchInfo.Owner, idList);
            }
            return branchInfos;
        }

        /// <summary>
        /// Each element goes through the private SerializeAttributeRealizationInfo, which writes
        /// both the realization and its SourceObject through the same manager, so both owners share
        /// one SEID table.
        /// </summary>
        public static void SerializeAttributeRealizationInfoArray(
            AttributeRealizationInfo[] attInfos,
            PlasticBinaryWriter writer)
        {
            // Null or empty input writes only the zero count; no table follows.
            if (attInfos == null || attInfos.Length == 0)
            {
                writer.WriteInt32(0);
                return;
            }

            writer.WriteInt32(attInfos.Length);

            // The manager and its table are created only once there are elements; the table is
            // written after the loop.
            Hashtable openSameList = new Hashtable();
            SerializedObjectManager openManager =
                new SerializedObjectManager(openSameList, true, true);

            SerializationHelper helper = new SerializationHelper();

            foreach (AttributeRealizationInfo attInfo in attInfos)
                SerializeAttributeRealizationInfo(openManager, attInfo, writer);

            helper.SerializeSEIDHashtable(openSameList, writer);
        }

        /// <summary>
        /// Reads the count, the elements and then the SEID array. It resolves both the
        /// realization's Owner and its SourceObject's Owner against that one array.
        /// </summary>
        public static AttributeRealizationInfo[] DeserializeAttributeRealizationInfoArray(
            PlasticBinaryReader reader)
        {
            int num = reader.ReadInt32();
            if (num == 0)
                return new AttributeRealizationInfo[0];

            CheckCount(num);

            List<AttributeRealizationInfo> readInfos = new List<AttributeRealizationInfo>();

            SerializedObjectManager openManager = new SerializedObjectManager(
                new Hashtable(), true, true);

            SerializationHelper helper = new SerializationHelper();

            for (int i = 0; i < num; i++)
            {
                readInfos.Add(DeserializeAttributeRealizationInfo(openManager, reader));
            }

            AttributeRealizationInfo[] attInfos = readInfos.ToArray();

            SEID[] idList = helper.DeserializeSEIDArray(reader);

            foreach (AttributeRealizationInfo attInfo in attInfos)
            {
                if (attInfo == null)
                    continue;
                attInfo.Owner = helper.ResolveSEIDField(
                    attInfo.Owner, idList);
                // SourceObject exists on every non-null element because
                // DeserializeAttributeRealizationInfo creates it right after reading the header.
                attInfo.SourceObject.Owner = helper.ResolveSEIDField(
                    attInfo.SourceObject.Owner, idList);
            }
            return attInfos;
        }

        /// <summary>
        /// Writes the count, then each source. No SEID table follows, since
        /// SerializeReplicationSourceInfo writes no owner.
        /// </summary>
        public static void SerializeReplicationSourceInfoArray(
            ReplicationSourceInfo[] repSrcInfos,
            PlasticBinaryWriter writer)
        {
            writer.WriteInt32(repSrcInfos.Length);

            for (int i = 0; i < repSrcInfos.Length; i++)
            {
                SerializeReplicationSourceInfo(repSrcInfos[i], writer);
            }
        }

        /// <summary>
        /// A zero count gives an empty array through an empty loop, and a negative count throws.
        /// Null sources come back as null entries.
        /// </summary>
        public static ReplicationSourceInfo[] DeserializeReplicationSourceInfoArray(
            PlasticBinaryReader reader)
        {
            int num = reader.ReadInt32();

            CheckCount(num);

            List<ReplicationSourceInfo> repSrcInfos =
                new List<ReplicationSourceInfo>();

            for (int i = 0; i < num; i++)
            {
                repSrcInfos.Add(DeserializeReplicationSourceInfo(reader));
            }

            return repSrcInfos.ToArray();
        }

        /// <summary>
        /// Writes the count, each changeset through the manager, and then the SEID table. The table
        /// is written even when the count is zero.
        /// </summary>
        public static void SerializeChangesetInfoArray(
            ChangesetInfo[] csetInfos,
            PlasticBinaryWriter writer)
        {
            Hashtable sameList = new Hashtable();

            SerializedObjectManager manager =
                new SerializedObjectManager(sameList, true, true);

            writer.WriteInt32(csetInfos.Length);

            for (int i = 0; i < csetInfos.Length; i++)
                manager.SerializeChangesetInfo(csetInfos[i], writer);

            SerializationHelper helper = new SerializationHelper();
            helper.SerializeSEIDHashtable(sameList, writer);
        }

        /// <summary>
        /// A zero count skips the loop but still reads the SEID array, matching the writer, which
        /// always writes the table. The link and branch readers, by contrast, stop at zero.
        /// </summary>
        public static ChangesetInfo[] DeserializeChangesetInfoArray(
            PlasticBinaryReader reader)
        {
            int nCsetsInfos = reader.ReadInt32();

            CheckCount(nCsetsInfos);

            // The reading manager gets null instead of a table; owners are resolved afterwards
            // from the SEID array read below.
            SerializedObjectManager manager = new SerializedObjectManager(
                null, true, true);

            List<ChangesetInfo> readInfos = new List<ChangesetInfo>();
            for (int i = 0; i < nCsetsInfos; i++)
                readInfos.Add(manager.DeserializeChangesetInfo(reader) as ChangesetInfo);

            ChangesetInfo[] csetInfos = readInfos.ToArray();

            SerializationHelper helper = new SerializationHelper();
            SEID[] idList = helper.DeserializeSEIDArray(reader);

            for (int i = 0; i < nCsetsInfos; i++)
            {
                if (csetInfos[i] == null)
                    continue;
                csetInfos[i].Owner = helper.ResolveSEIDField(
                    csetInfos[i].Owner, idList);
            }
            return csetInfos;
        }

        /// <summary>
        /// The header is written first. For a null revision, only the marker is written and the
        /// method returns before the type fields: branch id, changeset, hash, item id, parent id,
        /// size and type.
        /// </summary>
        public static void SerializeSingleRevisionInfo(
            RevisionInfo revInfo, PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfoFields(revInfo, writer);

            if (revInfo == null)
                return;

            writer.WriteInt64(revInfo.BranchId);
            writer.WriteInt64(revInfo.Changeset);

            // A null hash is written as "", so the reader gets an empty string rather than null.
            if (revInfo.Hash == null)
                writer.WriteString(string.Empty);
            else
                writer.WriteString(revInfo.Hash);

            writer.WriteInt64(revInfo.ItemId);
            writer.WriteInt64(revInfo.ParentId);
            writer.WriteInt64(revInfo.Size);
            // Type is narrowed to Int16 and cast back on read, so its enum values must fit in 16
            // bits to survive a round trip.
            writer.WriteInt16((Int16)revInfo.Type);
        }

        /// <summary>
        /// Returns null when the header Id is the marker. In that case only the Id was consumed,
        /// which is all the writer wrote for a null revision.
        /// </summary>
        public static RevisionInfo DeserializeSingleRevisionInfo(
            PlasticBinaryReader reader)
        {
            RevisionInfo revInfo = new RevisionInfo();

            DeserializeRepObjectInfoFields(revInfo, reader);

            if (revInfo.Id == UnknownObjectId)
                return null;

            revInfo.BranchId = reader.ReadInt64();
            revInfo.Changeset = reader.ReadInt64();
            revInfo.Hash = reader.ReadString();
            revInfo.ItemId = reader.ReadInt64();
            revInfo.ParentId = reader.ReadInt64();
            revInfo.Size = reader.ReadInt64();
            revInfo.Type = (EnumRevisionType)reader.ReadInt16();

            return revInfo;
        }

        /// <summary>
        /// The header shared by every Single method is: Id, RepId, Comment, GUID, timestamp ticks,
        /// owner SEID. A null object writes only the marker.
        /// </summary>
        public static void SerializeRepObjectInfoFields(
            RepObjectInfo repObjInfo, PlasticBinaryWriter writer)
        {
            if (repObjInfo == null)
            {
                writer.WriteInt64(UnknownObjectId);
                return;
            }

            writer.WriteInt64(repObjInfo.Id);

            SerializedObjectManager.SerializeRepId(repObjInfo.RepId, writer);

            // A null comment becomes "", so deserialized objects always carry a non-null Comment.
            if (repObjInfo.Comment == null)
                writer.WriteString(string.Empty);
            else
                writer.WriteString(repObjInfo.Comment);

            SerializedObjectManager.SerializeGUID(repObjInfo.GUID, writer);

            // Only the raw Ticks are written; the DateTime Kind is not stored.
            writer.WriteInt64(repObjInfo.UtcTimeStamp.Ticks);

            // The owner SEID is written inline here, unlike the array methods, which defer owners
            // to a shared table.
            SerializedSecurityObjectManager.SerializeSEID(repObjInfo.Owner, writer);
        }

        /// <summary>
        /// The caller supplies the instance. Id is set first so the caller can test it against
        /// UnknownObjectId; when it is the marker, every other field keeps its constructor default.
        /// </summary>
        public static void DeserializeRepObjectInfoFields(
            RepObjectInfo repObjInfo, PlasticBinaryReader reader)
        {
            repObjInfo.Id = reader.ReadInt64();

            if (repObjInfo.Id == UnknownObjectId)
                return;

            repObjInfo.RepId = SerializedObjectManager.DeserializeRepId(reader);
            repObjInfo.Comment = reader.ReadString();
            repObjInfo.GUID = SerializedObjectManager.DeserializeGUID(reader);
            // new DateTime(ticks) yields DateTimeKind.Unspecified, even though the value was taken
            // from a UTC property.
            repObjInfo.UtcTimeStamp = new DateTime(reader.ReadInt64());
            repObjInfo.Owner = SerializedSecurityObjectManager.DeserializeSEID(reader);
        }

        /// <summary>
        /// After the header come branch id, root revision id, changeset id, parent id and the
        /// completeness flag.
        /// </summary>
        public static void SerializeSingleChangesetInfo(
            ChangesetInfo csetInfo, PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfoFields(csetInfo, writer);

            if (csetInfo == null)
                return;

            writer.WriteInt64(csetInfo.BranchId);
            writer.WriteInt64(csetInfo.RootRevId);
            writer.WriteInt64(csetInfo.ChangesetId);
            writer.WriteInt64(csetInfo.ParentId);
            writer.WriteBool(csetInfo.bIsComplete);
        }

        /// <summary>
        /// Returns null for the marker; otherwise it reads the five changeset fields in the
        /// writer's order.
        /// </summary>
        public static ChangesetInfo DeserializeSingleChangesetInfo(PlasticBinaryReader reader)
        {
            ChangesetInfo csetInfo = new ChangesetInfo();

            DeserializeRepObjectInfoFields(csetInfo, reader);

            if (csetInfo.Id == UnknownObjectId)
                return null;

            csetInfo.BranchId = reader.ReadInt64();
            csetInfo.RootRevId = reader.ReadInt64();
            csetInfo.ChangesetId = reader.ReadInt64();
            csetInfo.ParentId = reader.ReadInt64();
            csetInfo.bIsComplete = reader.ReadBoolean();

            return csetInfo;
        }

        /// <summary>
        /// After the header come name, parent branch and changeset, read back in that order by
        /// DeserializeSingleBranchInfo.
        /// </summary>
        public static void SerializeSingleBranchInfo(
            BranchInfo branchInfo, PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfoFields(branchInfo, writer);

            if (branchInfo == null)
                return;

            writer.WriteString(branchInfo.Name);
            writer.WriteInt64(branchInfo.ParentBranch);
            writer.WriteInt64(branchInfo.Changeset);
        }

        /// <summary>
        /// Returns null for the marker; otherwise it reads name, parent branch and changeset.
        /// </summary>
        public static BranchInfo DeserializeSingleBranchInfo(PlasticBinaryReader reader)
        {
            BranchInfo branchInfo = new BranchInfo();

            DeserializeRepObjectInfoFields(branchInfo, reader);

            if (branchInfo.Id == UnknownObjectId)
                return null;

            branchInfo.Name = reader.ReadString();
            branchInfo.ParentBranch = reader.ReadInt64();
            branchInfo.Changeset = reader.ReadInt64();

            return branchInfo;
        }

        /// <summary>
        /// A link adds only its name after the header.
        /// </summary>
        public static void SerializeSingleLinkInfo(
            LinkInfo lnkInfo, PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfoFields(lnkInfo, writer);

            if (lnkInfo == null)
                return;

            writer.WriteString(lnkInfo.Name);
        }

        public static LinkInfo DeserializeSingleLinkInfo(PlasticBinaryReader reader)
        {
            LinkInfo lnkInfo = new LinkInfo();

            DeserializeRepObjectInfoFields(lnkInfo, reader);

            if (lnkInfo.Id == UnknownObjectId)
                return null;

            lnkInfo.Name = reader.ReadString();

            return lnkInfo;
        }

        /// <summary>
        /// An item adds its name, with null written as "", and its type narrowed to Int16.
        /// </summary>
        public static void SerializeSingleItemInfo(
            ItemInfo itemInfo, PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfoFields(itemInfo, writer);

            if (itemInfo == null)
                return;

            if (itemInfo.Name == null)
                writer.WriteString(string.Empty);
            else
                writer.WriteString(itemInfo.Name);

            // The narrowing means EnumItemType values must fit in 16 bits to round-trip.
            writer.WriteInt16((Int16)itemInfo.Type);
        }

        public static ItemInfo DeserializeSingleItemInfo(PlasticBinaryReader reader)
        {
            ItemInfo itemInfo = new ItemInfo();

            DeserializeRepObjectInfoFields(itemInfo, reader);

            if (itemInfo.Id == UnknownObjectId)
                return null;

            itemInfo.Name = reader.ReadString();
            itemInfo.Type = (EnumItemType)reader.ReadInt16();

            return itemInfo;
        }

        /// <summary>
        /// A marker writes the changeset before the name, the reverse of the branch layout;
        /// DeserializeSingleMarkerInfo follows this order.
        /// </summary>
        public static void SerializeSingleMarkerInfo(
            MarkerInfo mkInfo, PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfoFields(mkInfo, writer);

            if (mkInfo == null)
                return;

            writer.WriteInt64(mkInfo.Changeset);
            writer.WriteString(mkInfo.Name);
        }

        public static MarkerInfo DeserializeSingleMarkerInfo(PlasticBinaryReader reader)
        {
            MarkerInfo mkInfo = new MarkerInfo();

            DeserializeRepObjectInfoFields(mkInfo, reader);

            if (mkInfo.Id == UnknownObjectId)
                return null;

            mkInfo.Changeset = reader.ReadInt64();
            mkInfo.Name = reader.ReadString();

            return mkInfo;
        }

        /// <summary>
        /// An attribute adds only its name after the header.
        /// </summary>
        public static void SerializeSingleAttributeInfo(
            AttributeInfo attInfo, PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfoFields(attInfo, writer);

            if (attInfo == null)
                return;

            writer.WriteString(attInfo.Name);
        }

        public static AttributeInfo DeserializeSingleAttributeInfo(PlasticBinaryReader reader)
        {
            AttributeInfo attInfo = new AttributeInfo();

            DeserializeRepObjectInfoFields(attInfo, reader);

            if (attInfo.Id == UnknownObjectId)
                return null;

            attInfo.Name = reader.ReadString();

            return attInfo;
        }

        /// <summary>
        /// After the header come title, assignee SEID inline, FIdAssignee, status as Int32, target
        /// id, target type as Int32, modified ticks and mDateClosed.
        /// </summary>
        public static void SerializeSingleReviewInfo(
            ReviewInfo rvwInfo, PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfoFields(rvwInfo, writer);

            if (rvwInfo == null)
                return;

            writer.WriteString(rvwInfo.Title);
            SerializedSecurityObjectManager.SerializeSEID(rvwInfo.Assignee, writer);
            writer.WriteInt64(rvwInfo.FIdAssignee);
            writer.WriteInt32(rvwInfo.StatusId);
            writer.WriteInt64(rvwInfo.TargetId);
            writer.WriteInt32((int)rvwInfo.TargetType);
            // The modified time is stored as ticks and rebuilt by the reader with Unspecified
            // kind.
            writer.WriteInt64(rvwInfo.UtcModifiedTimeStamp.Ticks);
            // mDateClosed is written as a raw UInt64, not as DateTime ticks, and is read back with
            // ReadUInt64.
            writer.WriteUInt64(rvwInfo.mDateClosed);
        }

        /// <summary>
        /// Returns null for the marker; otherwise it reads the eight review fields in the writer's
        /// order.
        /// </summary>
        public static ReviewInfo DeserializeSingleReviewInfo(PlasticBinaryReader reader)
        {
            ReviewInfo rvwInfo = new ReviewInfo();

            DeserializeRepObjectInfoFields(rvwInfo, reader);

            if (rvwInfo.Id == UnknownObjectId)
                return null;

            rvwInfo.Title = reader.ReadString();
            rvwInfo.Assignee = SerializedSecurityObjectManager.DeserializeSEID(reader);
            rvwInfo.FIdAssignee = reader.ReadInt64();
            rvwInfo.StatusId = reader.ReadInt32();
            rvwInfo.TargetId = reader.ReadInt64();
            rvwInfo.TargetType = (ObjectType)reader.ReadInt32();
            rvwInfo.UtcModifiedTimeStamp = new DateTime(reader.ReadInt64());
            rvwInfo.mDateClosed = reader.ReadUInt64();

            return rvwInfo;
        }

        /// <summary>
        /// A review comment adds review id, revision id and location spec after the header.
        /// </summary>
        public static void SerializeSingleReviewCommentInfo(
            ReviewCommentInfo commentInfo, PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfoFields(commentInfo, writer);

            if (commentInfo == null)
                return;

            writer.WriteInt64(commentInfo.ReviewId);
            writer.WriteInt64(commentInfo.RevisionId);
            writer.WriteString(commentInfo.LocationSpec);
        }

        public static ReviewCommentInfo DeserializeSingleReviewCommentInfo(PlasticBinaryReader reader)
        {
            ReviewCommentInfo commentInfo = new ReviewCommentInfo();

            DeserializeRepObjectInfoFields(commentInfo, reader);

            if (commentInfo.Id == UnknownObjectId)
                return null;

            commentInfo.ReviewId = reader.ReadInt64();
            commentInfo.RevisionId = reader.ReadInt64();
            commentInfo.LocationSpec = reader.ReadString();

            return commentInfo;
        }

        /// <summary>
        /// After the header come path, tag (null or empty written as ""), then the BrIds count and
        /// each id as Int64. For example, BrIds {3, 7} is written as Int32 2, then 3, then 7.
        /// </summary>
        public static void SerializeSingleSecuredPathInfo(
            SecuredPathInfo pathInfo, PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfoFields(pathInfo, writer);

            if (pathInfo == null)
                return;

            writer.WriteString(pathInfo.Path);

            if (string.IsNullOrEmpty(pathInfo.Tag))
                writer.WriteString(string.Empty);
            else
                writer.WriteString(pathInfo.Tag);


            // BrIds is dereferenced without a check, so it must be non-null for a non-null path.
            writer.WriteInt32(pathInfo.BrIds.Length);
            for (int i = 0; i < pathInfo.BrIds.Length; i++)
            {
                writer.WriteInt64(pathInfo.BrIds[i]);
            }
        }

        /// <summary>
        /// Returns null for the marker. Otherwise it reads path, tag, a checked count and that many
        /// Int64 branch ids.
        /// </summary>
        public static SecuredPathInfo DeserializeSingleSecuredPathInfo(PlasticBinaryReader reader)
        {
            SecuredPathInfo pathInfo = new SecuredPathInfo();

            DeserializeRepObjectInfoFields(pathInfo, reader);

            if (pathInfo.Id == UnknownObjectId)
                return null;

            pathInfo.Path = reader.ReadString();
            pathInfo.Tag = reader.ReadString();

            // A negative length throws in CheckCount; a zero length gives an empty BrIds array.
            int lenBrIds = reader.ReadInt32();
            CheckCount(lenBrIds);

            List<long> brIds = new List<long>();

            for (int i = 0; i < lenBrIds; i++)
            {
                brIds.Add(reader.ReadInt64());
            }

            pathInfo.BrIds = brIds.ToArray();

            return pathInfo;
        }

        /// <summary>
        /// Replication sources use no RepObjectInfo header. They write their own Id, server,
        /// repository name and GUID, and write only the marker when null.
        /// </summary>
        internal static void SerializeReplicationSourceInfo(
            ReplicationSourceInfo repSrcInfo, PlasticBinaryWriter writer)
        {
            if (repSrcInfo == null)
            {
                writer.WriteInt64(UnknownObjectId);
                return;
            }

            writer.WriteInt64(repSrcInfo.Id);
            writer.WriteString(repSrcInfo.Server);
            writer.WriteString(repSrcInfo.RepositoryName);
            SerializedObjectManager.SerializeGUID(repSrcInfo.GUID, writer);
        }

        /// <summary>
        /// Reads the Id first, and when it equals the marker returns null without reading further.
        /// </summary>
        internal static ReplicationSourceInfo DeserializeReplicationSourceInfo(PlasticBinaryReader reader)
        {
            long id = reader.ReadInt64();

            if (id == UnknownObjectId)
                return null;

            // Initializer order keeps Server, RepositoryName and GUID read in the same order the
            // writer used.
            return new ReplicationSourceInfo
            {
                Id = id,
                Server = reader.ReadString(),
                RepositoryName = reader.ReadString(),
                GUID = SerializedObjectManager.DeserializeGUID(reader)
            };
        }

        /// <summary>
        /// Uses the manager's SerializeRepObjectInfo rather than SerializeRepObjectInfoFields, so
        /// the header goes through the shared manager. After it come IdAttribute, the SourceObject
        /// header, the attribute name and the value.
        /// </summary>
        static void SerializeAttributeRealizationInfo(
            SerializedObjectManager manager,
            AttributeRealizationInfo attReInfo,
            PlasticBinaryWriter writer)
        {
            manager.SerializeRepObjectInfo(attReInfo, writer);
            // For a null realization, only the manager's header output is written.
            if (attReInfo == null)
                return;
            writer.WriteInt64(attReInfo.IdAttribute);
            manager.SerializeRepObjectInfo(attReInfo.SourceObject, writer);
            writer.WriteString(attReInfo.AttributeName);
            writer.WriteString(attReInfo.Value);
        }

        static AttributeRealizationInfo DeserializeAttributeRealizationInfo(
            SerializedObjectManager manager,
            PlasticBinaryReader reader)
        {
            AttributeRealizationInfo attReInfo = new AttributeRealizationInfo();

            // Returns null when the header's Id equals UnknownObjectId, reading nothing further
            // for this element.
            manager.DeserializeRepObjectInfo(attReInfo, reader);

            if (attReInfo.Id == UnknownObjectId)
                return null;

            attReInfo.IdAttribute = reader.ReadInt64();

            // SourceObject is created as a plain RepObjectInfo before its header is read, so the
            // array reader can later resolve its owner.
            attReInfo.SourceObject = new RepObjectInfo();
            manager.DeserializeRepObjectInfo(attReInfo.SourceObject, reader);

            attReInfo.AttributeName = reader.ReadString();

            attReInfo.Value = reader.ReadString();

            return attReInfo;
        }

        /// <summary>
        /// Rejects only negative counts; zero and any positive value pass, with no upper bound. For
        /// example, -3 throws with the message "Invalid element count: -3".
        /// </summary>
        static void CheckCount(int count)
        {
            if (count < 0)
                throw new InvalidDataException("Invalid element count: " + count);
        }
    }
}
