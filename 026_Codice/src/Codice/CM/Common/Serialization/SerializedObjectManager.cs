/*
 * Converts repository metadata objects, xlinks, diffs and merge conflicts to and from a binary
 * stream through PlasticBinaryWriter and PlasticBinaryReader. Every type handled here that derives
 * from RepObjectInfo begins with the same prefix, written by SerializeRepObjectInfo. Each
 * Deserialize method reads fields back in exactly the order its Serialize partner wrote them,
 * because the stream carries no field tags. A missing object is encoded either as a reserved
 * sentinel (an Id of -5, the null-object GUID, a rule count of -1) or by a presence flag written
 * before it, and readers return null when they see one. An instance holds a SEID cache and two
 * flags fixed at construction; these decide whether owners travel as short cache indexes and
 * whether repository ids are included, so the writer and the reader must be built with matching
 * settings.
 */
using System;
using System.Collections;

using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;

namespace Codice.CM.Common.Serialization
{
    /// <summary>
    /// Instance methods depend on mSeidCache, mbSerializeRepId and mbSerializeSeid. Static methods
    /// write layouts that do not vary with those settings, so they can be called without an
    /// instance.
    /// </summary>
    public class SerializedObjectManager
    {
        /// <summary>
        /// seidCache may be null. In that case owners and review assignees are not written as cache
        /// indexes, and GetSeidIndex returns -1. Both flags are stored as given and replace the
        /// field initializers.
        /// </summary>
        public SerializedObjectManager(
            Hashtable seidCache,
            bool bSerializeRepId,
            bool bSerializeSeid)
        {
            mSeidCache = seidCache;
            mbSerializeRepId = bSerializeRepId;
            mbSerializeSeid = bSerializeSeid;
        }

        /// <summary>
        /// Reports the flag that DeserializeRepObjectInfo and DeserializeReviewInfo check to decide
        /// whether a short owner or assignee index follows in the stream.
        /// </summary>
        public bool HasToSerializeSeid()
        {
            return mbSerializeSeid;
        }

        /// <summary>
        /// Returns -1 when no cache was supplied, without calling SerializationHelper. Otherwise
        /// the index comes from the same cache lookup that is used when writing owners and
        /// assignees.
        /// </summary>
        public short GetSeidIndex(SEID seid)
        {
            if (mSeidCache == null)
                return -1;

            return SerializationHelper.GetObjectIdFromCache(
                seid, mSeidCache);
        }

        /// <summary>
        /// Uses the object's own UtcTimeStamp through GetTimeStamp; call the three-argument
        /// overload to write a different time.
        /// </summary>
        public void SerializeRepObjectInfo(
            RepObjectInfo repObjInfo,
            PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfo(
                repObjInfo,
                GetTimeStamp(repObjInfo),
                writer);
        }

        /// <summary>
        /// Layout: Int64 Id, comment string, an optional Int16 owner index, an optional RepId, then
        /// the timestamp ticks. Every typed Serialize method below calls this first, so these
        /// fields open every record of those types.
        /// </summary>
        public void SerializeRepObjectInfo(
            RepObjectInfo repObjInfo,
            DateTime timestamp,
            PlasticBinaryWriter writer)
        {
            // A null object is written as the Id sentinel alone, and readers stop after that
            // Int64. Typed callers return early on null for the same reason, so nothing follows
            // the sentinel.
            if (repObjInfo == null)
            {
                writer.WriteInt64(ID_FOR_NULL_OBJECT);
                return;
            }

            writer.WriteInt64(repObjInfo.Id);
            // A null comment is written as an empty string, so it reads back as empty rather than
            // null.
            if (repObjInfo.Comment == null)
                writer.WriteString(string.Empty);
            else
                writer.WriteString(repObjInfo.Comment);

            // The owner index is present only when a cache was supplied. DeserializeRepObjectInfo
            // decides by mbSerializeSeid instead. A stream written with a cache must therefore be
            // read by a manager whose seid flag is set, and one written without a cache by a
            // manager whose flag is clear.
            if (mSeidCache != null)
                writer.WriteInt16(
                    SerializationHelper.GetObjectIdFromCache(repObjInfo.Owner, mSeidCache));

            // Both sides decide on the RepId by the same flag, so the writer and the reader must
            // be constructed with equal mbSerializeRepId values.
            if (mbSerializeRepId)
                SerializeRepId(repObjInfo.RepId, writer);

            //.net ticks are int64 internally, converting it to uint is safe for a time to come
            writer.WriteUInt64((UInt64)timestamp.Ticks);
        }

        /// <summary>
        /// Fills an instance supplied by the caller. This lets each typed deserializer pass its own
        /// subclass object and then keep reading subtype fields from the same stream position.
        /// </summary>
        public void DeserializeRepObjectInfo(
            RepObjectInfo repObjInfo,
            PlasticBinaryReader reader)
        {
            repObjInfo.Id = reader.ReadInt64();

            // On the sentinel the remaining fields keep their defaults, and each caller checks Id
            // itself to return null. Because -5 is reserved, an object whose real Id is -5 reads
            // back as a null object.
            if (repObjInfo.Id == ID_FOR_NULL_OBJECT)
                return;

            repObjInfo.Comment = reader.ReadString();
            // The owner is rebuilt from the decimal text of the cache index, not from the original
            // identifier; for example, index 3 becomes new SEID("3", false).
            if (mbSerializeSeid)
                repObjInfo.Owner = new SEID(reader.ReadInt16().ToString(), false);

            // Without the flag no RepId is in the stream, so RepId.Invalid is assigned instead of
            // reading the two UInt32 values.
            if (mbSerializeRepId)
                repObjInfo.RepId = DeserializeRepId(reader);
            else
                repObjInfo.RepId = RepId.Invalid;

            //.net ticks are int64 internally
            Int64 readTicks = reader.ReadInt64();
            // The ticks are passed to DateTime without a Kind, so the value comes back with
            // DateTimeKind.Unspecified even though it is stored into UtcTimeStamp.
            repObjInfo.UtcTimeStamp = new DateTime(readTicks);
        }

        /// <summary>
        /// Assigns the five RepObjectInfo fields from the source to the target. A null source
        /// leaves the target untouched.
        /// </summary>
        public static void CopyRepObject(
            RepObjectInfo repObjInfo,
            RepObjectInfo target)
        {
            if (repObjInfo == null)
                return;

            target.Comment = repObjInfo.Comment;
            target.Id = repObjInfo.Id;
            target.Owner = repObjInfo.Owner;
            target.RepId = repObjInfo.RepId;
            target.UtcTimeStamp = repObjInfo.UtcTimeStamp;
        }

        /// <summary>
        /// Writes Id, then ModuleId, as two UInt32 values with no null marker; DeserializeRepId
        /// reads them in that order.
        /// </summary>
        public static void SerializeRepId(
            RepId repId,
            PlasticBinaryWriter writer)
        {
            writer.WriteUInt32(repId.Id);
            writer.WriteUInt32(repId.ModuleId);
        }

        public static RepId DeserializeRepId(
            PlasticBinaryReader reader)
        {
            // C# evaluates arguments left to right, so the first UInt32 read, the one written from
            // Id, becomes the first constructor argument.
            return new RepId(reader.ReadUInt32(), reader.ReadUInt32());
        }

        public void SerializeRevisionInfo(
            RevisionInfo revInfo,
            PlasticBinaryWriter writer)
        {
            // Same as the timestamped overload, using the revision's own UtcTimeStamp.
            SerializeRevisionInfo(revInfo, GetTimeStamp(revInfo), writer);
        }

        /// <summary>
        /// Returning DateTime.MinValue for null only gives the overloads a value to pass;
        /// SerializeRepObjectInfo writes no timestamp for a null object.
        /// </summary>
        DateTime GetTimeStamp(RepObjectInfo repObjInfo)
        {
            if (repObjInfo == null)
                return DateTime.MinValue;

            return repObjInfo.UtcTimeStamp;
        }

        public void SerializeRevisionInfo(
            RevisionInfo revInfo,
            DateTime timestamp,
            PlasticBinaryWriter writer)
        {
            // The shared prefix is written first, including the null sentinel. Returning
            // afterwards on null therefore leaves exactly one Int64 for a missing revision.
            SerializeRepObjectInfo(revInfo, timestamp, writer);
            if (revInfo == null)
                return;

            writer.WriteInt64(revInfo.BranchId);
            writer.WriteInt64(revInfo.Changeset);
            // A null hash is written as empty text, so DeserializeRevisionInfo yields an empty
            // Hash rather than null.
            if (revInfo.Hash == null)
            {
                writer.WriteString(string.Empty);
            }
            else
            {
                writer.WriteString(revInfo.Hash);
            }
            writer.WriteInt64(revInfo.ItemId);
            writer.WriteInt64(revInfo.ParentId);
            writer.WriteInt64(revInfo.Size);
            // Type travels as Int16, so only EnumRevisionType values within that range survive
            // this cast and the matching cast on read.
            writer.WriteInt16((Int16)revInfo.Type);
        }

        public RevisionInfo DeserializeRevisionInfo(
            PlasticBinaryReader reader)
        {
            // A fresh RevisionInfo receives the shared prefix. On the null sentinel it is
            // discarded and null is returned, so callers such as DeserializeDiffChanged get null
            // for a revision that was written as null.
            RevisionInfo revInfo = new RevisionInfo();
            DeserializeRepObjectInfo(revInfo, reader);

            if (revInfo.Id == ID_FOR_NULL_OBJECT)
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
        /// The client-side layout writes the owner as a full SEID through
        /// SerializedSecurityObjectManager rather than as a cache index, and it does not depend on
        /// the instance settings. Order: owner, RepId, name, server, GUID.
        /// </summary>
        public static void SerializeClientSideRepositoryInfo(
            RepositoryInfo repInfo,
            PlasticBinaryWriter writer)
        {
            SerializedSecurityObjectManager.SerializeSEID(repInfo.Owner, writer);
            SerializeRepId(repInfo.Id, writer);
            writer.WriteString(repInfo.Name);

            string server = repInfo.Server;

            writer.WriteString(server);
            SerializeGUID(repInfo.GUID, writer);
        }

        /// <summary>
        /// Reads the fields in the same order as SerializeClientSideRepositoryInfo, then builds the
        /// result through the network factory method instead of setting properties.
        /// </summary>
        public static RepositoryInfo DeserializeClientSideRepositoryInfo(
            PlasticBinaryReader reader)
        {
            SEID owner = SerializedSecurityObjectManager.DeserializeSEID(reader);
            RepId repId = DeserializeRepId(reader);
            string name = reader.ReadString();
            string server = reader.ReadString();
            Guid guid = DeserializeGUID(reader);

            return RepositoryInfo.CreateRepositoryInfoFromNetwork(
                repId, name, server, guid, owner);
        }

        /// <summary>
        /// Only the name and the server are carried; DeserializeRepSpec creates a new
        /// RepositorySpec with just those two properties set.
        /// </summary>
        public static void SerializeRepSpec(
            RepositorySpec repSpec,
            PlasticBinaryWriter writer)
        {
            writer.WriteString(repSpec.Name);
            writer.WriteString(repSpec.Server);
        }

        public static RepositorySpec DeserializeRepSpec(
            PlasticBinaryReader reader)
        {
            RepositorySpec result = new RepositorySpec();
            result.Name = reader.ReadString();
            result.Server = reader.ReadString();
            return result;
        }

        /// <summary>
        /// After the shared prefix come the GUID, branch id, root revision id, changeset id, parent
        /// id and the completeness flag, in that order.
        /// </summary>
        public void SerializeChangesetInfo(
            ChangesetInfo csetinfo,
            PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfo(csetinfo, GetTimeStamp(csetinfo), writer);
            if (csetinfo == null)
                return;

            SerializeGUID(csetinfo.GUID, writer);
            writer.WriteInt64(csetinfo.BranchId);
            writer.WriteInt64(csetinfo.RootRevId);
            writer.WriteInt64(csetinfo.ChangesetId);
            writer.WriteInt64(csetinfo.ParentId);
            writer.WriteBool(csetinfo.bIsComplete);
        }

        /// <summary>
        /// Returns the ChangesetInfo typed as object, or null when the stream holds the null
        /// sentinel.
        /// </summary>
        public object DeserializeChangesetInfo(
            PlasticBinaryReader reader)
        {
            ChangesetInfo csetinfo = new ChangesetInfo();
            DeserializeRepObjectInfo(csetinfo, reader);

            if (csetinfo.Id == ID_FOR_NULL_OBJECT)
                return null;

            csetinfo.GUID = DeserializeGUID(reader);
            csetinfo.BranchId = reader.ReadInt64();
            csetinfo.RootRevId = reader.ReadInt64();
            csetinfo.ChangesetId = reader.ReadInt64();
            csetinfo.ParentId = reader.ReadInt64();
            csetinfo.bIsComplete = reader.ReadBoolean();

            return csetinfo;
        }

        /// <summary>
        /// Reads a whole changeset record into a temporary instance, then copies its fields onto
        /// chinfo. On the null sentinel chinfo is left exactly as passed in, so chinfo alone does
        /// not show that the record was null.
        /// </summary>
        public void DeserializeChangesetInfo(
            ChangesetInfo chinfo,
            PlasticBinaryReader reader)
        {
            ChangesetInfo info = (ChangesetInfo)DeserializeChangesetInfo(reader);
            if (info == null)
                return;

            chinfo.BranchId = info.BranchId;
            chinfo.ChangesetId = info.ChangesetId;
            chinfo.ParentId = info.ParentId;
            chinfo.Comment = info.Comment;
            chinfo.Id = info.Id;
            chinfo.ParentId = info.ParentId;
            chinfo.Owner = info.Owner;
            chinfo.RepId = info.RepId;
            chinfo.UtcTimeStamp = info.UtcTimeStamp;
            chinfo.GUID = info.GUID;
            chinfo.bIsComplete = info.bIsComplete;
            chinfo.RootRevId = info.RootRevId;
        }

        /// <summary>
        /// After the shared prefix come the name, the parent branch id and the changeset, in that
        /// order.
        /// </summary>
        public void SerializeBranchInfo(
            BranchInfo brInfo,
            PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfo(brInfo, GetTimeStamp(brInfo), writer);
            if (brInfo == null)
                return;

            writer.WriteString(brInfo.Name);
            writer.WriteInt64(brInfo.ParentBranch);
            writer.WriteInt64(brInfo.Changeset);
        }

        public object DeserializeBranchInfo(
            PlasticBinaryReader reader)
        {
            BranchInfo branchInfo = new BranchInfo();
            DeserializeRepObjectInfo(branchInfo, reader);

            if (branchInfo.Id == ID_FOR_NULL_OBJECT)
                return null;

            branchInfo.Name = reader.ReadString();
            branchInfo.ParentBranch = reader.ReadInt64();
            branchInfo.Changeset = reader.ReadInt64();

            return branchInfo;
        }

        /// <summary>
        /// Link records add only a name after the shared prefix.
        /// </summary>
        public void SerializeLinkInfo(
            LinkInfo lnkInfo,
            PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfo(lnkInfo, GetTimeStamp(lnkInfo), writer);
            if (lnkInfo == null)
                return;

            writer.WriteString(lnkInfo.Name);
        }

        public object DeserializeLinkInfo(PlasticBinaryReader reader)
        {
            LinkInfo linkInfo = new LinkInfo();
            DeserializeRepObjectInfo(linkInfo, reader);
            if (linkInfo.Id == ID_FOR_NULL_OBJECT)
                return null;

            linkInfo.Name = reader.ReadString();

            return linkInfo;
        }

        /// <summary>
        /// A null item name is written as empty text. The item type follows as Int16.
        /// </summary>
        public void SerializeItemInfo(
            ItemInfo itemInfo,
            PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfo(itemInfo, GetTimeStamp(itemInfo), writer);
            if (itemInfo == null)
                return;

            if (itemInfo.Name == null)
                writer.WriteString(string.Empty);
            else
                writer.WriteString(itemInfo.Name);

            writer.WriteInt16((Int16)itemInfo.Type);
        }

        public object DeserializeItemInfo(PlasticBinaryReader reader)
        {
            ItemInfo itemInfo = new ItemInfo();
            DeserializeRepObjectInfo(itemInfo, reader);

            if (itemInfo.Id == ID_FOR_NULL_OBJECT)
                return null;

            itemInfo.Name = reader.ReadString();
            itemInfo.Type = (EnumItemType)reader.ReadInt16();

            return itemInfo;
        }

        /// <summary>
        /// The marker layout puts the changeset before the name, the reverse of the branch layout;
        /// DeserializeMarkerInfo must keep this order.
        /// </summary>
        public void SerializeMarkerInfo(
            MarkerInfo mkInfo,
            PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfo(mkInfo, GetTimeStamp(mkInfo), writer);
            if (mkInfo == null)
                return;

            writer.WriteInt64(mkInfo.Changeset);
            writer.WriteString(mkInfo.Name);
        }

        public object DeserializeMarkerInfo(
            PlasticBinaryReader reader)
        {
            MarkerInfo mkInfo = new MarkerInfo();
            DeserializeRepObjectInfo(mkInfo, reader);
            if (mkInfo.Id == ID_FOR_NULL_OBJECT)
                return null;

            mkInfo.Changeset = reader.ReadInt64();
            mkInfo.Name = reader.ReadString();
            return mkInfo;
        }

        /// <summary>
        /// Follows the same pattern as DeserializeChangesetInfo with a target: on the null sentinel
        /// markerInfo stays unchanged. GUID is not part of the marker layout, so the value copied
        /// for it is whatever a new MarkerInfo holds.
        /// </summary>
        public void DeserializeMarkerInfoFields(
            MarkerInfo markerInfo,
            PlasticBinaryReader reader)
        {
            MarkerInfo mkInfo = (MarkerInfo)DeserializeMarkerInfo(reader);
            if (mkInfo == null)
                return;

            markerInfo.Changeset = mkInfo.Changeset;
            markerInfo.Comment = mkInfo.Comment;
            markerInfo.GUID = mkInfo.GUID;
            markerInfo.Id = mkInfo.Id;
            markerInfo.Name = mkInfo.Name;
            markerInfo.Owner = mkInfo.Owner;
            markerInfo.RepId = mkInfo.RepId;
            markerInfo.UtcTimeStamp = mkInfo.UtcTimeStamp;
        }

        /// <summary>
        /// Xlink children reuse the FileRevisionId slot: the reserved value -123 is written there,
        /// and the xlink record follows in place of the name and directory flag. Both kinds end
        /// with the directory revision id and the file-system protection.
        /// </summary>
        public static void SerializeChildItem(
            ChildItem childInfo,
            PlasticBinaryWriter writer)
        {
            bool bIsXlink = ChildXlink.IsChildXlinkInfo(childInfo);

            Int64 serId = bIsXlink ? CHILD_XLINK_ID : childInfo.FileRevisionId;
            writer.WriteInt64(serId);

            if (bIsXlink)
            {
                SerializeXlink(ChildXlink.GetXlink(childInfo), writer);
            }
            else
            {
                writer.WriteString(childInfo.Name);
                writer.WriteBool(childInfo.IsDirectory);
            }

            writer.WriteInt64(childInfo.DirectoryRevisionId);
            writer.WriteInt32(childInfo.ItemFSProtection);
        }

        /// <summary>
        /// A leading Int64 equal to -123 selects the xlink branch; any other value is the file
        /// revision id of a plain child. A plain child whose FileRevisionId is -123 would therefore
        /// be read as an xlink.
        /// </summary>
        public static object DeserializeChildItem(
             PlasticBinaryReader reader)
        {
            ChildItem childIteminfo;

            Int64 fileRevId = reader.ReadInt64();
            if (fileRevId == CHILD_XLINK_ID)
            {
                Xlink xlink = DeserializeXlink(reader);
                childIteminfo = new ChildXlink(xlink, -1, -1);
            }
            else
            {
                childIteminfo = new ChildItem();
                childIteminfo.FileRevisionId = fileRevId;
                childIteminfo.Name = reader.ReadString();
                childIteminfo.IsDirectory = reader.ReadBoolean();
            }

            // These two fields are read for both kinds, after the kind-specific part, matching
            // SerializeChildItem.
            childIteminfo.DirectoryRevisionId = reader.ReadInt64();
            childIteminfo.ItemFSProtection = reader.ReadInt32();
            return childIteminfo;
        }

        /// <summary>
        /// Attribute records add only a name after the shared prefix.
        /// </summary>
        public void SerializeAttributeInfo(
            AttributeInfo attInfo,
            PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfo(attInfo, GetTimeStamp(attInfo), writer);
            if (attInfo == null)
                return;

            writer.WriteString(attInfo.Name);
        }

        public object DeserializeAttributeInfo(
            PlasticBinaryReader reader)
        {
            AttributeInfo attInfo = new AttributeInfo();

            DeserializeRepObjectInfo(attInfo, reader);
            if (attInfo.Id == ID_FOR_NULL_OBJECT)
                return null;

            attInfo.Name = reader.ReadString();
            return attInfo;
        }

        /// <summary>
        /// After the shared prefix come the title, assignee, status, target id and target type, the
        /// modified-time ticks, and the closed date.
        /// </summary>
        public void SerializeReviewInfo(
            ReviewInfo rvwInfo,
            PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfo(rvwInfo, GetTimeStamp(rvwInfo), writer);
            if (rvwInfo == null)
                return;

            writer.WriteString(rvwInfo.Title);
            // With a cache, the assignee is an Int16 index; without one, it is the Int64
            // FIdAssignee. DeserializeReviewInfo chooses by mbSerializeSeid, so the same pairing
            // rule applies as for the owner in SerializeRepObjectInfo.
            if (mSeidCache != null)
            {
                writer.WriteInt16(SerializationHelper.GetObjectIdFromCache(
                    rvwInfo.Assignee, mSeidCache));
            }
            else
            {
                writer.WriteInt64(rvwInfo.FIdAssignee);
            }

            writer.WriteInt32(rvwInfo.StatusId);
            writer.WriteInt64(rvwInfo.TargetId);
            writer.WriteInt16((Int16)rvwInfo.TargetType);
            // The modified time goes out as ticks. The closed date is already a raw UInt64 and is
            // written unchanged.
            writer.WriteUInt64(
                (UInt64)rvwInfo.UtcModifiedTimeStamp.Ticks);
            writer.WriteUInt64(rvwInfo.mDateClosed);
        }

        public object DeserializeReviewInfo(PlasticBinaryReader reader)
        {
            ReviewInfo rvwInfo = new ReviewInfo();
            DeserializeRepObjectInfo(rvwInfo, reader);
            if (rvwInfo.Id == ID_FOR_NULL_OBJECT)
                return null;

            rvwInfo.Title = reader.ReadString();
            if (mbSerializeSeid)
            {
                rvwInfo.Assignee = new SEID(reader.ReadInt16().ToString(), false);
            }
            else
            {
                rvwInfo.FIdAssignee = reader.ReadInt64();
            }

            rvwInfo.StatusId = reader.ReadInt32();
            rvwInfo.TargetId = reader.ReadInt64();
            rvwInfo.TargetType = (ObjectType)reader.ReadInt16();
            // The ticks are read back as Int64 and rebuilt with new DateTime, so a negative or
            // out-of-range tick count throws ArgumentOutOfRangeException.
            rvwInfo.UtcModifiedTimeStamp = new DateTime(reader.ReadInt64());
            rvwInfo.mDateClosed = (UInt64)reader.ReadInt64();

            return rvwInfo;
        }

        /// <summary>
        /// ReviewId, RevisionId and the location text follow the shared prefix.
        /// </summary>
        public void SerializeReviewCommentInfo(
            ReviewCommentInfo commentInfo,
            PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfo(
                commentInfo, GetTimeStamp(commentInfo), writer);
            if (commentInfo == null)
                return;

            writer.WriteInt64(commentInfo.ReviewId);
            writer.WriteInt64(commentInfo.RevisionId);
            writer.WriteString(commentInfo.LocationSpec);
        }

        public object DeserializeReviewCommentInfo(PlasticBinaryReader reader)
        {
            ReviewCommentInfo commentInfo = new ReviewCommentInfo();
            DeserializeRepObjectInfo(commentInfo, reader);
            if (commentInfo.Id == ID_FOR_NULL_OBJECT)
                return null;

            commentInfo.ReviewId = reader.ReadInt64();
            commentInfo.RevisionId = reader.ReadInt64();
            commentInfo.LocationSpec = reader.ReadString();

            return commentInfo;
        }

        /// <summary>
        /// Extends the review-comment layout. The GUID comes first, then the same three fields,
        /// then the comment type as one byte, then ParentCommentId, ChangesetId and
        /// AppliedInChangesetId.
        /// </summary>
        public void SerializeCodeReviewCommentInfo(
            CodeReviewCommentInfo commentInfo,
            PlasticBinaryWriter writer)
        {
            SerializeRepObjectInfo(
                commentInfo, GetTimeStamp(commentInfo), writer);
            if (commentInfo == null)
                return;

            SerializeGUID(commentInfo.GUID, writer);

            writer.WriteInt64(commentInfo.ReviewId);
            writer.WriteInt64(commentInfo.RevisionId);
            writer.WriteString(commentInfo.LocationSpec);
            // Type is narrowed to a byte, so only CodeReviewCommentType values from 0 to 255
            // round-trip.
            writer.WriteByte((byte)commentInfo.Type);
            writer.WriteInt64(commentInfo.ParentCommentId);
            writer.WriteInt64(commentInfo.ChangesetId);
            writer.WriteInt64(commentInfo.AppliedInChangesetId);
        }

        public object DeserializeCodeReviewCommentInfo(PlasticBinaryReader reader)
        {
            var commentInfo = new CodeReviewCommentInfo();
            DeserializeRepObjectInfo(commentInfo, reader);
            if (commentInfo.Id == ID_FOR_NULL_OBJECT)
                return null;

            commentInfo.GUID = DeserializeGUID(reader);
            commentInfo.ReviewId = reader.ReadInt64();
            commentInfo.RevisionId = reader.ReadInt64();
            commentInfo.LocationSpec = reader.ReadString();
            commentInfo.Type = (CodeReviewCommentType)reader.ReadByte();
            commentInfo.ParentCommentId = reader.ReadInt64();
            commentInfo.ChangesetId = reader.ReadInt64();
            commentInfo.AppliedInChangesetId = reader.ReadInt64();
            return commentInfo;
        }

        /// <summary>
        /// A null xlink is written as the null-object GUID alone, and DeserializeXlink stops after
        /// reading it. A non-null xlink is written as: GUID, writable flag, root, name, changeset
        /// GUID, RepSpec, two relative flags, expansion rules.
        /// </summary>
        public static void SerializeXlink(
            Xlink xlink, PlasticBinaryWriter writer)
        {
            if (xlink == null)
            {
                SerializeGUID(GUID_FOR_NULL_OBJECT, writer);
                return;
            }

            SerializeGUID(xlink.GUID, writer);
            writer.WriteBool(xlink.Writable);
            writer.WriteString(xlink.Root);
            writer.WriteString(xlink.Name);
            SerializeGUID(xlink.ChangesetGuid, writer);
            SerializeRepSpec(xlink.RepSpec, writer);
            writer.WriteBool(xlink.RelativeRepository);
            writer.WriteBool(xlink.RelativeServer);
            SerializeExpansionRules(xlink.ExpansionRules, writer);
        }

        /// <summary>
        /// The count prefix tells a null list (-1) apart from an empty one (0). Each rule is two
        /// GUIDs and a user-defined flag. The count is narrowed to Int16, so lists of up to 32767
        /// rules round-trip.
        /// </summary>
        static void SerializeExpansionRules(
            System.Collections.Generic.IList<ExpansionRule> expansionRules,
            PlasticBinaryWriter writer)
        {
            if (expansionRules == null)
            {
                writer.WriteInt16(-1);
                return;
            }

            writer.WriteInt16((Int16)expansionRules.Count);
            foreach (ExpansionRule expansionRule in expansionRules)
            {
                SerializeGUID(expansionRule.Branch, writer);
                SerializeGUID(expansionRule.TargetBranch, writer);
                writer.WriteBool(expansionRule.bIsUserDefined);
            }
        }

        /// <summary>
        /// An xlink whose own GUID equals the null-object GUID reads back as null, so that value
        /// cannot identify a real xlink here.
        /// </summary>
        public static Xlink DeserializeXlink(
            PlasticBinaryReader reader)
        {
            Guid xlinkGuid = DeserializeGUID(reader);
            if (xlinkGuid == GUID_FOR_NULL_OBJECT)
                return null;

            // Object initializer assignments run in the order written, which keeps the reads in
            // the same sequence in which SerializeXlink wrote the fields.
            return new Xlink()
            {
                GUID = xlinkGuid,
                Writable = reader.ReadBoolean(),
                Root = reader.ReadString(),
                Name = reader.ReadString(),
                ChangesetGuid = DeserializeGUID(reader),
                RepSpec = DeserializeRepSpec(reader),
                RelativeRepository = reader.ReadBoolean(),
                RelativeServer = reader.ReadBoolean(),
                ExpansionRules = DeserializeExpansionRules(reader)
            };
        }

        /// <summary>
        /// Any negative count yields null, not only -1. A count of 0 yields an empty list.
        /// </summary>
        static System.Collections.Generic.IList<ExpansionRule> DeserializeExpansionRules(PlasticBinaryReader reader)
        {
            Int16 numberOfRule = reader.ReadInt16();
            if (numberOfRule < 0)
                return null;

            System.Collections.Generic.IList<ExpansionRule> results = new System.Collections.Generic.List<ExpansionRule>(numberOfRule);
            for (int i = 0; i < numberOfRule; i++)
            {
                ExpansionRule expansionRule = new ExpansionRule();
                expansionRule.Branch = DeserializeGUID(reader);
                expansionRule.TargetBranch = DeserializeGUID(reader);
                expansionRule.bIsUserDefined = reader.ReadBoolean();
                results.Add(expansionRule);
            }
            return results;
        }

        /// <summary>
        /// Guid.ToByteArray always returns 16 bytes, which is why DeserializeGUID reads a fixed 16.
        /// </summary>
        public static void SerializeGUID(Guid guid, PlasticBinaryWriter writer)
        {
            writer.WriteBytes(guid.ToByteArray());
        }

        public static Guid DeserializeGUID(PlasticBinaryReader reader)
        {
            byte[] guidInBytes = reader.ReadBytes(16);
            return new Guid(guidInBytes);
        }

        /// <summary>
        /// A null diff writes nothing, not even a status byte, so a missing diff cannot be detected
        /// from the stream. SerializeMergeConflictBase and SerializeRenameResolutionConflict write
        /// a bool before the optional diffs they handle. Otherwise one status byte is written, then
        /// a layout chosen by the concrete type.
        /// </summary>
        public void SerializeDifference(Difference diff, PlasticBinaryWriter writer)
        {
            if (diff == null)
                return;

            writer.WriteByte(GetStatusToSerialize(diff));

            // DiffMoved is tested before DiffXlinkChanged. Anything else is cast to DiffChanged,
            // which throws InvalidCastException for other Difference types.
            if (diff is DiffMoved)
            {
                SerializeDiffMoved((DiffMoved)diff, writer);
                return;
            }
            else if (diff is DiffXlinkChanged)
            {
                SerializeDiffXlinkChanged((DiffXlinkChanged)diff, writer);
                return;
            }

            SerializeDiffChanged((DiffChanged)diff, writer);
        }

        /// <summary>
        /// Changed layout: current revision, its protection, path, parent item id, base revision,
        /// base protection. Either revision may be null, in which case it is just the sentinel
        /// Int64.
        /// </summary>
        void SerializeDiffChanged(DiffChanged diff, PlasticBinaryWriter writer)
        {
            SerializeRevisionInfo(diff.RevInfo, writer);
            writer.WriteInt32(diff.ItemFSProtection);
            writer.WriteString(diff.Path);
            writer.WriteInt64(diff.ParentItemId);
            SerializeRevisionInfo(diff.Base, writer);
            writer.WriteInt32(diff.BaseItemFSProtection);
        }

        /// <summary>
        /// The moved layout writes both revisions first, then a single protection value for the
        /// move, then the source and destination paths and parent ids.
        /// </summary>
        void SerializeDiffMoved(DiffMoved diff, PlasticBinaryWriter writer)
        {
            SerializeRevisionInfo(diff.SrcRevInfo, writer);
            SerializeRevisionInfo(diff.DstRevInfo, writer);

            writer.WriteInt32(diff.ItemFSProtection);
            writer.WriteString(diff.SrcPath);
            writer.WriteInt64(diff.SrcParentItemId);
            writer.WriteString(diff.DstPath);
            writer.WriteInt64(diff.DstParentItemId);
        }

        /// <summary>
        /// Mirrors the changed layout field for field, with xlink records in place of the two
        /// revisions.
        /// </summary>
        void SerializeDiffXlinkChanged(
            DiffXlinkChanged diff, PlasticBinaryWriter writer)
        {
            SerializeXlink(diff.Xlink, writer);

            writer.WriteInt32(diff.ItemFSProtection);
            writer.WriteString(diff.Path);
            writer.WriteInt64(diff.ParentItemId);
            SerializeXlink(diff.BaseXlink, writer);
            writer.WriteInt32(diff.BaseItemFSProtection);
        }

        /// <summary>
        /// Regular diffs write their DiffNodeStatus value as a byte. Xlink diffs are remapped into
        /// the range 201 to 203, so the reader can recognise them from the byte alone; for example,
        /// an xlink marked Changed is written as 203. Any other status on an xlink throws
        /// NotImplementedException, and because this runs before WriteByte, nothing is written for
        /// that diff.
        /// </summary>
        byte GetStatusToSerialize(Difference diff)
        {
            byte bStatus;

            if (!(diff is DiffXlinkChanged))
            {
                bStatus = (byte)diff.Status;
                return bStatus;
            }

            switch (diff.Status)
            {
                case Difference.DiffNodeStatus.Added:
                    return (byte)DiffSerializedNodeStatus.AddedXlink;

                case Difference.DiffNodeStatus.Deleted:
                    return (byte)DiffSerializedNodeStatus.DeletedXlink;

                case Difference.DiffNodeStatus.Changed:
                    return (byte)DiffSerializedNodeStatus.ChangedXlink;

                default:
                    throw new NotImplementedException(string.Format(
                        "The status {0} is not supported for xlinks",
                        diff.Status.ToString()));
            }
        }

        /// <summary>
        /// Any exception while reading or decoding the status byte makes the method return null.
        /// Exceptions from the reads that follow are not caught here.
        /// </summary>
        public object DeserializeDifference(PlasticBinaryReader reader)
        {
            bool bXlink;
            Difference.DiffNodeStatus nodeStatus;
            try
            {
                nodeStatus = GetSerializedStatus(reader.ReadByte(), out bXlink);
            }
            catch // not a valid diff ... should discover and trow an exception on de cm client layer
            {
                return null;
            }

            // A Moved status can only come from a byte that is a defined DiffNodeStatus, so bXlink
            // is false there. The other statuses pick the xlink layout or the changed layout by
            // the flag.
            if (nodeStatus == Difference.DiffNodeStatus.Moved)
                return DeserializeDiffMoved(reader);

            if (bXlink)
                return DeserializeDiffXlinkChanged(reader, nodeStatus);

            return DeserializeDiffChanged(reader, nodeStatus);
        }

        object DeserializeDiffChanged(
            PlasticBinaryReader reader, Difference.DiffNodeStatus status)
        {
            RevisionInfo revInfo = DeserializeRevisionInfo(reader);
            int itemFSProtection = reader.ReadInt32();
            string path = reader.ReadString();
            Int64 parentItemId = reader.ReadInt64();
            RevisionInfo baseRevInfo = DeserializeRevisionInfo(reader);
            int baseItemFSProtection = reader.ReadInt32();

            return new DiffChanged(
                revInfo, itemFSProtection, path, parentItemId, status,
                baseRevInfo, baseItemFSProtection);
        }

        object DeserializeDiffXlinkChanged(
            PlasticBinaryReader reader, Difference.DiffNodeStatus status)
        {
            Xlink xlink = DeserializeXlink(reader);
            int itemFSProtection = reader.ReadInt32();
            string path = reader.ReadString();
            Int64 parentItemId = reader.ReadInt64();
            Xlink baseXlink = DeserializeXlink(reader);
            int baseItemFSProtection = reader.ReadInt32();

            return new DiffXlinkChanged(
                xlink, itemFSProtection, path, parentItemId, status,
                baseXlink, baseItemFSProtection);
        }

        object DeserializeDiffMoved(PlasticBinaryReader reader)
        {
            RevisionInfo srcRevInfo = DeserializeRevisionInfo(reader);
            RevisionInfo dstRevInfo = DeserializeRevisionInfo(reader);

            int itemFSProtection = reader.ReadInt32();
            string srcPath = reader.ReadString();
            Int64 srcParentItemId = reader.ReadInt64();
            string dstPath = reader.ReadString();
            Int64 dstParentItemId = reader.ReadInt64();

            return new DiffMoved(
                srcRevInfo, dstRevInfo,
                itemFSProtection,
                srcPath, srcParentItemId,
                dstPath, dstParentItemId);
        }

        /// <summary>
        /// A byte that names a defined DiffNodeStatus is returned as is, with bXlink false.
        /// Otherwise it is read as an xlink code: 201 gives Added, 202 Deleted and 203 Changed,
        /// each with bXlink true. Any other byte throws, which DeserializeDifference turns into a
        /// null result.
        /// </summary>
        Difference.DiffNodeStatus GetSerializedStatus(byte bstatus, out bool bXlink)
        {
            bool bIsDefined = Enum.IsDefined(typeof(Difference.DiffNodeStatus), bstatus);

            if (bIsDefined)
            {
                bXlink = false;
                return (Difference.DiffNodeStatus)bstatus;
            }

            DiffSerializedNodeStatus serStatus = (DiffSerializedNodeStatus)bstatus;
            bXlink = true;

            switch (serStatus)
            {
                case DiffSerializedNodeStatus.ChangedXlink:
                    return Difference.DiffNodeStatus.Changed;

                case DiffSerializedNodeStatus.AddedXlink:
                    return Difference.DiffNodeStatus.Added;

                case DiffSerializedNodeStatus.DeletedXlink:
                    return Difference.DiffNodeStatus.Deleted;

                default:
                    throw new NotImplementedException(string.Format(
                        "The status {0} is not supported for xlinks",
                        serStatus.ToString()));
            }
        }

        /// <summary>
        /// Layout: a type byte from MergeConflictBuilder, then the source diff, a presence flag and
        /// the destination diff, then the fields of the concrete type. A null conflict writes
        /// nothing. An unsupported type throws CmException before the type byte is written.
        /// </summary>
        public void SerializeMergeConflict(
            MergeConflict conflict, PlasticBinaryWriter writer)
        {
            if (conflict == null)
                return;

            writer.WriteByte(MergeConflictBuilder.GetTypeToSerialize(conflict));
            // IntermediateFileConflict is passed where a FileConflict is expected, and
            // RenameResolutionConflict where a DirectoryConflict is. Each subtype is therefore
            // tested before its base; reversing the order would route it to the base method and
            // drop its extra fields.
            if (conflict is IntermediateFileConflict)
            {
                SerializeIntermediateFileConflict(
                    (IntermediateFileConflict)conflict, writer);
            }
            else if (conflict is FileConflict)
            {
                SerializeFileConflict((FileConflict)conflict, writer);

            }
            else if (conflict is RenameResolutionConflict)
            {
                SerializeRenameResolutionConflict(
                    (RenameResolutionConflict)conflict, writer);
            }
            else
            {
                // Every remaining type is cast to DirectoryConflict.
                SerializeDirectoryConflict((DirectoryConflict)conflict, writer);
            }
        }

        /// <summary>
        /// Writes the whole FileConflict part, then an optional result revision behind a presence
        /// flag.
        /// </summary>
        void SerializeIntermediateFileConflict(
            IntermediateFileConflict conflict, PlasticBinaryWriter writer)
        {
            SerializeFileConflict(conflict, writer);
            bool bHasResultRevInfo = conflict.ResultRevision != null;
            writer.WriteBool(bHasResultRevInfo);
            if (!bHasResultRevInfo)
                return;

            SerializeRevisionInfo(conflict.ResultRevision, writer);
        }

        /// <summary>
        /// The composed conflict is written recursively, with its own type byte and diffs, behind a
        /// presence flag. DeserializeFileConflict requires it to come back as a FileConflict.
        /// </summary>
        void SerializeFileConflict(FileConflict conflict, PlasticBinaryWriter writer)
        {
            SerializeMergeConflictBase(conflict, writer);
            bool bHasComposed = conflict.Composed != null;
            writer.WriteBool(bHasComposed);
            if (!bHasComposed)
                return;

            SerializeMergeConflict(conflict.Composed, writer);
        }

        /// <summary>
        /// Writes the directory part first, then the optional destination rename as a Difference
        /// behind a flag; the reader casts it back to DiffMoved.
        /// </summary>
        void SerializeRenameResolutionConflict(
            RenameResolutionConflict conflict, PlasticBinaryWriter writer)
        {
            SerializeDirectoryConflict(conflict, writer);
            bool bHasDestinationRenameToApply =
                conflict.DestinationRenameToApply != null;
            writer.WriteBool(bHasDestinationRenameToApply);
            if (!bHasDestinationRenameToApply)
                return;

            SerializeDifference(conflict.DestinationRenameToApply, writer);
        }

        /// <summary>
        /// Only whether OpToApply and OpToUndo exist is written, not their contents; on read they
        /// are restored as SrcDiff and DstDiff respectively. The resolved state follows as a third
        /// flag.
        /// </summary>
        void SerializeDirectoryConflict(
            DirectoryConflict conflict, PlasticBinaryWriter writer)
        {
            bool bHasOpToApply = conflict.OpToApply != null;
            bool bHasOpToUndo = conflict.OpToUndo != null;

            SerializeMergeConflictBase(conflict, writer);
            writer.WriteBool(bHasOpToApply);
            writer.WriteBool(bHasOpToUndo);
            writer.WriteBool(conflict.IsResolved());
        }

        /// <summary>
        /// The source diff is written directly, with no presence flag; only the destination diff is
        /// optional.
        /// </summary>
        void SerializeMergeConflictBase(
            MergeConflict conflict, PlasticBinaryWriter writer)
        {
            SerializeDifference(conflict.SrcDiff, writer);

            bool bHasDstDiff = conflict.DstDiff != null;
            writer.WriteBool(bHasDstDiff);
            if (!bHasDstDiff)
                return;

            SerializeDifference(conflict.DstDiff, writer);
        }

        /// <summary>
        /// Reads the type byte and both diffs before building the conflict, because
        /// MergeConflictBuilder takes the diffs as constructor arguments. If the byte names no
        /// known type, or a diff has the wrong concrete type for that conflict, the builder throws
        /// and the method returns null.
        /// </summary>
        public MergeConflict DeserializeMergeConflict(
            PlasticBinaryReader reader)
        {
            byte mergeType = reader.ReadByte();

            Difference srcDiff = (Difference)DeserializeDifference(reader);

            Difference dstDiff = null;
            bool bHasDstDiff = reader.ReadBoolean();
            if (bHasDstDiff)
                dstDiff = (Difference)DeserializeDifference(reader);

            MergeConflict conflict;

            try
            {
                conflict = MergeConflictBuilder.
                    GetMergeConflictFromSerializedType(mergeType, srcDiff, dstDiff);
            }
            catch// not a valid MergeConflict ... should discover and thow an exception on de cm client layer
            {
                return null;
            }

            // Subtype checks run in the same order as in SerializeMergeConflict, subclass before
            // base, so each reader consumes exactly the fields its writer produced.
            if (conflict is IntermediateFileConflict)
            {
                DeserializeIntermediateFileConflict(
                    (IntermediateFileConflict)conflict, reader);
                return conflict;
            }

            if (conflict is FileConflict)
            {
                DeserializeFileConflict((FileConflict)conflict, reader);
                return conflict;
            }

            if (conflict is RenameResolutionConflict)
            {
                DeserializeRenameResolutionConflict(
                    (RenameResolutionConflict)conflict, reader);
                return conflict;
            }

            DeserializeDirectoryConflict((DirectoryConflict)conflict, reader);
            return conflict;
        }

        /// <summary>
        /// SetResultRevision receives null if the stored revision was the null sentinel.
        /// </summary>
        void DeserializeIntermediateFileConflict(
            IntermediateFileConflict conflict, PlasticBinaryReader reader)
        {
            DeserializeFileConflict(conflict, reader);
            bool bHasResultRevInfo = reader.ReadBoolean();
            if (!bHasResultRevInfo)
                return;

            conflict.SetResultRevision(DeserializeRevisionInfo(reader));
        }

        void DeserializeFileConflict(
            FileConflict conflict, PlasticBinaryReader reader)
        {
            bool bHasComposed = reader.ReadBoolean();

            if (!bHasComposed)
                return;

            // The recursive call reads a complete nested conflict, including its type byte. A null
            // result from an unknown type byte also fails the FileConflict check below and throws
            // CmException.
            MergeConflict composed = DeserializeMergeConflict(reader);

            if (!(composed is FileConflict))
            {
                throw new CmException(string.Format(
                    "The merge conflict composed type {0} is not supported.",
                    conflict.GetType()));
            }

            conflict.SetComposedConflict((FileConflict)composed);
        }

        void DeserializeRenameResolutionConflict(
            RenameResolutionConflict conflict, PlasticBinaryReader reader)
        {
            DeserializeDirectoryConflict(conflict, reader);
            bool bHasDestinationRenameToApply = reader.ReadBoolean();
            if (!bHasDestinationRenameToApply)
                return;

            conflict.DestinationRenameToApply =
                (DiffMoved)DeserializeDifference(reader);
        }

        /// <summary>
        /// Example: flags true, false, true set OpToApply to SrcDiff, leave OpToUndo unchanged, and
        /// call SetIsResolved(true).
        /// </summary>
        void DeserializeDirectoryConflict(
            DirectoryConflict conflict, PlasticBinaryReader reader)
        {
            bool bHasOpToApply = reader.ReadBoolean();
            if (bHasOpToApply)
                conflict.OpToApply = conflict.SrcDiff;

            bool bHasOpToUndo = reader.ReadBoolean();
            if (bHasOpToUndo)
                conflict.OpToUndo = conflict.DstDiff;

            conflict.SetIsResolved(reader.ReadBoolean());
        }

        /// <summary>
        /// Maps concrete conflict classes to single-byte codes from 201 to 212 and back; both
        /// methods must cover the same classes.
        /// </summary>
        static class MergeConflictBuilder
        {
            /// <summary>
            /// IntermediateFileConflict is tested before FileConflict because it is also a
            /// FileConflict. The remaining checks run in the listed order and the first match wins;
            /// an unlisted class throws CmException.
            /// </summary>
            internal static byte GetTypeToSerialize(MergeConflict conflict)
            {
                if (conflict is IntermediateFileConflict)
                    return (byte)MergeConflictSerializedType.IntermediateFileConflict;

                if (conflict is FileConflict)
                    return (byte)MergeConflictSerializedType.FileConflict;

                if (conflict is EvilTwinConflict)
                    return (byte)MergeConflictSerializedType.EvilTwinConflict;

                if (conflict is AddMoveConflict)
                    return (byte)MergeConflictSerializedType.AddMoveConflict;

                if (conflict is WritableXlinkConflict)
                    return (byte)MergeConflictSerializedType.WritableXlinkConflict;

                if (conflict is ReadonlyXlinkConflict)
                    return (byte)MergeConflictSerializedType.ReadonlyXlinkConflict;

                if (conflict is DivergentMoveConflict)
                    return (byte)MergeConflictSerializedType.DivergentMoveConflict;

                if (conflict is CycleMoveConflict)
                    return (byte)MergeConflictSerializedType.CycleMoveConflict;

                if (conflict is ChangeDeleteConflict)
                    return (byte)MergeConflictSerializedType.ChangeDeleteConflict;

                if (conflict is LoadedTwiceConflict)
                    return (byte)MergeConflictSerializedType.LoadedTwiceConflict;

                if (conflict is MoveSourceDeleteConflict)
                    return (byte)MergeConflictSerializedType.MoveSourceDeleteConflict;

                if (conflict is MoveDeleteConflict)
                    return (byte)MergeConflictSerializedType.MoveDeleteConflict;

                throw new CmException(string.Format(
                    "The merge conflict type {0} is not supported for serialization",
                    conflict.GetType()));
            }

            /// <summary>
            /// Each case casts the diffs to the concrete Difference type its conflict constructor
            /// takes. A mismatched diff throws InvalidCastException, and an unknown byte throws
            /// CmException.
            /// </summary>
            internal static MergeConflict GetMergeConflictFromSerializedType(
                byte bType, Difference srcDiff, Difference dstDiff)
            {
                switch ((MergeConflictSerializedType)bType)
                {
                    case MergeConflictSerializedType.IntermediateFileConflict:
                        return new IntermediateFileConflict(
                            (DiffChanged)srcDiff, (DiffChanged)dstDiff);

                    case MergeConflictSerializedType.FileConflict:
                        return new FileConflict(
                            (DiffChanged)srcDiff, (DiffChanged)dstDiff);

                    case MergeConflictSerializedType.EvilTwinConflict:
                        return new EvilTwinConflict(srcDiff, dstDiff);

                    case MergeConflictSerializedType.AddMoveConflict:
                        return new AddMoveConflict(srcDiff, dstDiff);

                    case MergeConflictSerializedType.WritableXlinkConflict:
                        return new WritableXlinkConflict(
                            (DiffXlinkChanged)srcDiff, (DiffXlinkChanged)dstDiff);

                    case MergeConflictSerializedType.ReadonlyXlinkConflict:
                        return new ReadonlyXlinkConflict(
                            (DiffXlinkChanged)srcDiff, (DiffXlinkChanged)dstDiff);

                    case MergeConflictSerializedType.DivergentMoveConflict:
                        return new DivergentMoveConflict(
                            (DiffMoved)srcDiff, (DiffMoved)dstDiff);

                    case MergeConflictSerializedType.CycleMoveConflict:
                        return new CycleMoveConflict(
                            (DiffMoved)srcDiff, (DiffMoved)dstDiff);

                    case MergeConflictSerializedType.ChangeDeleteConflict:
                        return new ChangeDeleteConflict(
                            (DiffChanged)srcDiff, (DiffChanged)dstDiff);

                    case MergeConflictSerializedType.LoadedTwiceConflict:
                        return new LoadedTwiceConflict(
                            (DiffChanged)srcDiff, (DiffChanged)dstDiff);

                    case MergeConflictSerializedType.MoveSourceDeleteConflict:
                        return new MoveSourceDeleteConflict(srcDiff, dstDiff);

                    case MergeConflictSerializedType.MoveDeleteConflict:
                        return new MoveDeleteConflict(srcDiff, dstDiff);

                    default:
                        throw new CmException(string.Format(
                            "The merge conflict type {0} is not supported for serialization",
                            bType.ToString()));
                }
            }

            /// <summary>
            /// Codes start at 201 and increase by one, so FileConflict is 202 and
            /// MoveDeleteConflict is 212. Inserting a member shifts every later code and changes
            /// the stream format.
            /// </summary>
            enum MergeConflictSerializedType : byte
            {
                IntermediateFileConflict = 201,
                FileConflict,
                EvilTwinConflict,
                AddMoveConflict,
                WritableXlinkConflict,
                ReadonlyXlinkConflict,
                DivergentMoveConflict,
                CycleMoveConflict,
                ChangeDeleteConflict,
                LoadedTwiceConflict,
                MoveSourceDeleteConflict,
                MoveDeleteConflict
            }
        }

        /// <summary>
        /// AddedXlink is 201, DeletedXlink 202 and ChangedXlink 203. They share the status byte
        /// with plain DiffNodeStatus values, and GetSerializedStatus tells them apart only by
        /// whether the byte is a defined DiffNodeStatus.
        /// </summary>
        enum DiffSerializedNodeStatus : byte
        {
            AddedXlink = 201,
            DeletedXlink,
            ChangedXlink
        }

        /// <summary>
        /// The GUID written in place of a null xlink, which DeserializeXlink recognises.
        /// </summary>
        internal static Guid GUID_FOR_NULL_OBJECT = Guid.Empty;

        /// <summary>
        /// The Id written in place of a null RepObjectInfo subtype; each typed deserializer returns
        /// null when it reads this value.
        /// </summary>
        public const long ID_FOR_NULL_OBJECT = -5;
        public const long ID_FOR_NONNULL_OBJECT = -7;
        /// <summary>
        /// Marker in the FileRevisionId slot of a child record, meaning an xlink record follows.
        /// </summary>
        const long CHILD_XLINK_ID = -123;
        /// <summary>
        /// Optional SEID-to-index cache. When it is null, no owner or assignee index is written.
        /// </summary>
        Hashtable mSeidCache;
        bool mbSerializeRepId = true;
        bool mbSerializeSeid = true;
    }
}
