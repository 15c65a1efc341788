/*
 * Writes replication and repository messages to a PlasticBinaryWriter and reads them back from a
 * PlasticBinaryReader, with each Serialize method paired to a Deserialize method that must read
 * the same fields, widths and order. Null values are encoded with sentinels in place of data: a
 * count of -1 for arrays, and in the status serializer a -5 marker versus a -7 "present" marker.
 * Changeset and repository owners go through a SEID table. The writer fills a cache, appends the
 * cache as a table after the main data, and the reader resolves owners from that table once it has
 * been read. Any change to one side's field order must be mirrored on the other or every later
 * read shifts.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Replication;
using Codice.LogWrapper;

namespace PlasticPipe.PlasticProtocol.Messages.Serialization
{
    /// <summary>
    /// A ReplicatedBranchChangesets is written as three parts in fixed order: the changesets on the
    /// branch, the merge links, then the parent changeset. Deserialize reads them back in that same
    /// order.
    /// </summary>
    public class ReplicatedBranchChangesetsSerializer
    {
        /// <summary>
        /// Written in place of the length when an array is null, so null and empty arrays
        /// round-trip differently: a null array reads back as null, and an empty array writes 0 and
        /// reads back as an empty array. The status serializer reuses it for string arrays.
        /// </summary>
        internal const int COUNT_FOR_NULL_LIST = -1;

        public static void Serialize(
            PlasticBinaryWriter writer,
            ReplicatedBranchChangesets replBrCsets)
        {
            SerializeReplicatedChangesetInfoArray(writer, replBrCsets.ChangesetsOnBranch);

            SerializeMergeLinkArray(writer, replBrCsets.MergeLinks);

            // ParentChangeset may be null. ReplicatedChangesetInfoSerializer then writes only what
            // SerializeChangesetInfo emits for null, and its Deserialize returns null without
            // reading further.
            ReplicatedChangesetInfoSerializer.Serialize(writer, replBrCsets.ParentChangeset);
        }

        public static ReplicatedBranchChangesets Deserialize(PlasticBinaryReader reader)
        {
            return new ReplicatedBranchChangesets
            {
                ChangesetsOnBranch = DeserializeReplicatedChangesetInfoArray(reader),
                MergeLinks = DeserializeMergeLinkArray(reader),
                ParentChangeset = ReplicatedChangesetInfoSerializer.Deserialize(reader)
            };
        }

        static void SerializeReplicatedChangesetInfoArray(
            PlasticBinaryWriter writer,
            ReplicatedChangesetInfo[] data)
        {
            if (data == null)
            {
                writer.WriteInt32(COUNT_FOR_NULL_LIST);
                return;
            }

            writer.WriteInt32(data.Length);
            foreach (ReplicatedChangesetInfo r in data)
                 ReplicatedChangesetInfoSerializer.Serialize(writer, r);
        }

        static ReplicatedChangesetInfo[] DeserializeReplicatedChangesetInfoArray(
            PlasticBinaryReader reader)
        {
            // Only exactly -1 means null. Any other negative length skips the loop and yields an
            // empty array.
            int length = reader.ReadInt32();
            if (length == COUNT_FOR_NULL_LIST)
                return null;

            List<ReplicatedChangesetInfo> repChangesetInfos =
                new List<ReplicatedChangesetInfo>();

            for (int i = 0; i < length; i++)
            {
                repChangesetInfos.Add(ReplicatedChangesetInfoSerializer.Deserialize(reader));
            }

            return repChangesetInfos.ToArray();
        }

        static void SerializeMergeLinkArray(
            PlasticBinaryWriter writer,
            MergeLink[] data)
        {
            if (data == null)
            {
                writer.WriteInt32(COUNT_FOR_NULL_LIST);
                return;
            }

            writer.WriteInt32(data.Length);
            foreach (MergeLink u in data)
                SerializeMergeLink(writer, u);
        }

        static MergeLink[] DeserializeMergeLinkArray(
            PlasticBinaryReader reader)
        {
            int length = reader.ReadInt32();
            if (length == COUNT_FOR_NULL_LIST)
                return null;

            List<MergeLink> mLinks = new List<MergeLink>();
            for (int i = 0; i < length; i++)
            {
                mLinks.Add(DeserializeMergeLink(reader));
            }
            return mLinks.ToArray();
        }

        /// <summary>
        /// Each link is two Int64 values, source changeset id first, then destination. For example,
        /// two links are written as a count of 2 followed by four Int64 values.
        /// </summary>
        static void SerializeMergeLink(
            PlasticBinaryWriter writer,
            MergeLink mergeLink)
        {
            writer.WriteInt64(mergeLink.SrcCsetId);
            writer.WriteInt64(mergeLink.DstCsetId);
        }

        static MergeLink DeserializeMergeLink(
            PlasticBinaryReader reader)
        {
            return new MergeLink
            {
                SrcCsetId = reader.ReadInt64(),
                DstCsetId = reader.ReadInt64()
            };
        }
    }

    /// <summary>
    /// A changeset is written as three parts: the ChangesetInfo body via SerializedObjectManager,
    /// then the parent GUID, then a SEID table built from the cache filled while writing the body.
    /// </summary>
    public class ReplicatedChangesetInfoSerializer
    {
        public static void Serialize(
            PlasticBinaryWriter writer,
            ReplicatedChangesetInfo replCsetInfo)
        {
            // The cache is created per call, so every changeset carries its own SEID table, even
            // when it is written as part of an array.
            Hashtable seidCache = new Hashtable();

            SerializedObjectManager serializer =
                new SerializedObjectManager(seidCache, true, true);

            serializer.SerializeChangesetInfo(replCsetInfo, writer);
            // For a null changeset nothing follows the body. This matches Deserialize, which
            // returns before reading a GUID or a SEID table.
            if (replCsetInfo == null)
                return;

            SerializedObjectManager.SerializeGUID(replCsetInfo.ParentGUID, writer);

            SerializationHelper seidHelper = new SerializationHelper();
            seidHelper.SerializeSEIDHashtable(seidCache, writer);
        }

        public static ReplicatedChangesetInfo Deserialize(PlasticBinaryReader reader)
        {
            // No cache is given when reading, because owners are resolved afterwards from the SEID
            // table that follows the GUID.
            SerializedObjectManager deserializer =
                new SerializedObjectManager(null, true, true);

            ChangesetInfo changesetInfo =
                deserializer.DeserializeChangesetInfo(reader) as ChangesetInfo;

            // The cast also yields null if the deserialized object is not a ChangesetInfo, and no
            // further bytes are read in that case.
            if (changesetInfo == null)
                return null;

            // The body comes back as a plain ChangesetInfo, so each field is copied into the
            // replicated type by hand. A field added to ChangesetInfo's wire form is lost here
            // unless it is also copied.
            ReplicatedChangesetInfo result = new ReplicatedChangesetInfo();
            result.Comment = changesetInfo.Comment;
            result.Id = changesetInfo.Id;
            result.Owner = changesetInfo.Owner;
            result.RepId = changesetInfo.RepId;
            result.UtcTimeStamp = changesetInfo.UtcTimeStamp;
            result.GUID = changesetInfo.GUID;
            result.ChangesetId = changesetInfo.ChangesetId;
            result.BranchId = changesetInfo.BranchId;
            result.RootRevId = changesetInfo.RootRevId;
            result.ParentId = changesetInfo.ParentId;
            result.bIsComplete = changesetInfo.bIsComplete;
            // The parent GUID is read after the body, matching its write position before the SEID
            // table.
            result.ParentGUID = SerializedObjectManager.DeserializeGUID(reader);

            SerializationHelper seidHelper = new SerializationHelper();
            SEID[] seids = seidHelper.DeserializeSEIDArray(reader);
            // The Owner read with the body is only a reference, and it is replaced here by the
            // SEID resolved from the table just read.
            result.Owner = seidHelper.ResolveSEIDField(result.Owner, seids);
            return result;
        }
    }

    public static class ReplicationHandlerMessagesSerialization
    {
        public static class ReplicationStatusSerializer
        {
            /// <summary>
            /// NULL is written as an Int16 in the status slot, and widened to Int64 as the marker
            /// for nested values. NOT_NULL is written only as an Int64 marker.
            /// </summary>
            const short NULL = -5;
            const long NOT_NULL = -7;

            public static void SerializeReplicationStatus(
                ReplicationStatus replicationStatus,
                PlasticBinaryWriter writer)
            {
                if (replicationStatus == null)
                {
                    writer.WriteInt16(NULL);
                    return;
                }

                // The status shares its Int16 slot with the null marker, so the first Int16 read
                // decides whether anything else follows.
                writer.WriteInt16((short)replicationStatus.Status);
                writer.WriteInt64(replicationStatus.Progress);

                // The exception and the data info each start with their own Int64 marker, so
                // either can be null independently.
                SerializeException(replicationStatus.ErrorException, writer);
                SerializeReplicatedDataInfo(replicationStatus.Info, writer);
            }

            public static ReplicationStatus DeserializeReplicationStatus(PlasticBinaryReader reader)
            {
                Int16 status = reader.ReadInt16();

                if (status == NULL)
                    return null;

                // Object initializers run in textual order, so Progress, the exception and the
                // data info are read in exactly the order they were written.
                return new ReplicationStatus
                {
                    Status = (EnumReplicationStatus)status,
                    Progress = reader.ReadInt64(),
                    ErrorException = DeserializeException(reader),
                    Info = DeserializeReplicatedDataInfo(reader)
                };
            }

            static void SerializeException(Exception exception, PlasticBinaryWriter writer)
            {
                if (exception == null)
                {
                    writer.WriteInt64(NULL);
                    return;
                }

                writer.WriteInt64(NOT_NULL);

                ExceptionSerialization.SerializeException(exception, writer);
            }

            static Exception DeserializeException(PlasticBinaryReader reader)
            {
                // Any marker other than -5 is treated as "present".
                if (reader.ReadInt64() == NULL)
                    return null;

                // A failure while reading the exception is logged, and the status is still built
                // with a null ErrorException.
                try
                {
                    return ExceptionSerialization.DeserializeException(reader);
                }
                catch(Exception ex)
                {
                    ILog log = LogManager.GetLogger("ReplicationHandlerMessagesSerialization");

                    log.ErrorFormat("Error deserializing Exception. {0}", ex.Message);
                    log.Debug(ex.StackTrace);
                    return null;
                }
            }

            static void SerializeReplicatedDataInfo(
                ReplicatedDataInfo replicatedDataInfo,
                PlasticBinaryWriter writer)
            {
                if (replicatedDataInfo == null)
                {
                    writer.WriteInt64(NULL);
                    return;
                }

                // After the marker come fourteen Int64 counters in fixed order, then the branch
                // array, then the messages.
                writer.WriteInt64(NOT_NULL);

                writer.WriteInt64(replicatedDataInfo.CreatedRevs);
                writer.WriteInt64(replicatedDataInfo.CreatedLinkReals);
                writer.WriteInt64(replicatedDataInfo.CreatedMoveReals);
                writer.WriteInt64(replicatedDataInfo.CreatedLinks);
                writer.WriteInt64(replicatedDataInfo.CreatedRevisionMerges);
                writer.WriteInt64(replicatedDataInfo.CreatedItems);
                writer.WriteInt64(replicatedDataInfo.CreatedLabels);
                writer.WriteInt64(replicatedDataInfo.CreatedLabelReals);
                writer.WriteInt64(replicatedDataInfo.CreatedChangesets);
                writer.WriteInt64(replicatedDataInfo.CreatedAttributes);
                writer.WriteInt64(replicatedDataInfo.CreatedAttributeReals);
                writer.WriteInt64(replicatedDataInfo.CreatedReviewComments);
                writer.WriteInt64(replicatedDataInfo.CreatedReviews);
                writer.WriteInt64(replicatedDataInfo.CreatedACLs);

                // CreatedBranches is a non-generic list, so it is converted to a typed array
                // first.
                ObjectSerialization.SerializeBranchInfoArray(
                    GetBranchInfoArray(replicatedDataInfo.CreatedBranches), writer, false);

                SerializeMessages(replicatedDataInfo.Messages, writer);
            }

            static ReplicatedDataInfo DeserializeReplicatedDataInfo(PlasticBinaryReader reader)
            {
                if (reader.ReadInt64() == NULL)
                    return null;

                // The initializer order mirrors the writer exactly: the fourteen counters, then
                // the branches, then the messages.
                return new ReplicatedDataInfo
                {
                    CreatedRevs = reader.ReadInt64(),
                    CreatedLinkReals = reader.ReadInt64(),
                    CreatedMoveReals = reader.ReadInt64(),
                    CreatedLinks = reader.ReadInt64(),
                    CreatedRevisionMerges = reader.ReadInt64(),
                    CreatedItems = reader.ReadInt64(),
                    CreatedLabels = reader.ReadInt64(),
                    CreatedLabelReals = reader.ReadInt64(),
                    CreatedChangesets = reader.ReadInt64(),
                    CreatedAttributes = reader.ReadInt64(),
                    CreatedAttributeReals = reader.ReadInt64(),
                    CreatedReviewComments = reader.ReadInt64(),
                    CreatedReviews = reader.ReadInt64(),
                    CreatedACLs = reader.ReadInt64(),
                    CreatedBranches = new List<BranchInfo>(ObjectSerialization.DeserializeBranchInfoArray(reader)),
                    Messages = DeserializeMessages(reader)
                };
            }

            /// <summary>
            /// Copies the non-generic list into a typed array, so every element must be a
            /// BranchInfo. A null list stays null.
            /// </summary>
            static BranchInfo[] GetBranchInfoArray(IList branchInfos)
            {
                if (branchInfos == null)
                    return null;

                var result = new BranchInfo[branchInfos.Count];
                branchInfos.CopyTo(result, 0);
                return result;
            }

            static void SerializeMessages(IList messages, PlasticBinaryWriter writer)
            {
                // A null list is written as count 0, so it reads back as an empty list rather than
                // null.
                if (messages == null)
                {
                    writer.WriteInt32(0);
                    return;
                }

                writer.WriteInt32(messages.Count);

                // The foreach casts each element to PlasticMessage.
                foreach (PlasticMessage message in messages)
                    SerializePlasticMessage(message, writer);
            }

            static List<PlasticMessage> DeserializeMessages(PlasticBinaryReader reader)
            {
                int length = reader.ReadInt32();

                if (length < 0)
                    return null;

                List<PlasticMessage> result = new List<PlasticMessage>();
                for (int i = 0; i < length; i++)
                    result.Add(DeserializePlasticMessage(reader));

                return result;
            }

            /// <summary>
            /// Each message has its own Int64 marker, so null entries inside the list keep their
            /// position.
            /// </summary>
            static void SerializePlasticMessage(PlasticMessage message, PlasticBinaryWriter writer)
            {
                if (message == null)
                {
                    writer.WriteInt64(NULL);
                    return;
                }

                writer.WriteInt64(NOT_NULL);

                // The key is written before the arguments, and DeserializePlasticMessage reads
                // them in that order to rebuild the message.
                writer.WriteString(message.GetKey());

                SerializeStringArray(message.GetMsgArgs(), writer);
            }

            static PlasticMessage DeserializePlasticMessage(PlasticBinaryReader reader)
            {
                if (reader.ReadInt64() == NULL)
                    return null;

                string key = reader.ReadString();
                string[] msgArgs = DeserializeStringArray(reader);
                return new PlasticMessage(key, msgArgs);
            }

            static void SerializeStringArray(string[] strings, PlasticBinaryWriter writer)
            {
                if (strings == null)
                {
                    // The -1 sentinel is shared with ReplicatedBranchChangesetsSerializer.
                    // DeserializeStringArray treats any negative count as null.
                    writer.WriteInt32(ReplicatedBranchChangesetsSerializer.COUNT_FOR_NULL_LIST);
                    return;
                }

                writer.WriteInt32(strings.Length);

                foreach (string s in strings)
                    writer.WriteString(s);
            }

            static string[] DeserializeStringArray(PlasticBinaryReader reader)
            {
                int length = reader.ReadInt32();

                // A negative count yields null, so a null argument array round-trips as null,
                // unlike the message list.
                if (length < 0)
                    return null;

                List<string> result = new List<string>();

                for (int i = 0; i < length; i++)
                    result.Add(reader.ReadString());

                return result.ToArray();
            }
        }

        /// <summary>
        /// Pending changesets are two changeset arrays, incoming first and then outgoing, both
        /// handled by ObjectSerialization.
        /// </summary>
        public class PendingChangesetsSerializer
        {
            public static void Serialize(
                PendingChangesets pendingCsets,
                PlasticBinaryWriter writer)
            {
                ObjectSerialization.SerializeChangesetInfoArray(
                    pendingCsets.Incoming, writer);

                ObjectSerialization.SerializeChangesetInfoArray(
                    pendingCsets.Outgoing, writer);
            }

            public static PendingChangesets Deserialize(
                PlasticBinaryReader reader)
            {
                // The initializer reads Incoming before Outgoing, matching the write order.
                return new PendingChangesets
                {
                    Incoming = ObjectSerialization.DeserializeChangesetInfoArray(reader),
                    Outgoing = ObjectSerialization.DeserializeChangesetInfoArray(reader)
                };
            }
        }
    }

    public class ReplicationParametersSerializer
    {
        /// <summary>
        /// Parameters are written as three Int64 changeset ids (base, start, end), then a count and
        /// the missing changeset ids, then the FetchAcls and CreatePackage flags.
        /// </summary>
        public static void SerializeReplicationParameters(
            ReplicationParameters parameters,
            PlasticBinaryWriter writer)
        {
            writer.WriteInt64(parameters.BaseChangeset);
            writer.WriteInt64(parameters.StartChangeset);
            writer.WriteInt64(parameters.EndChangeset);

            // A null MissingCs is written as count 0, so the reader always returns an array. For
            // example, {12, 15} is written as 2, 12, 15, while null reads back as an empty array.
            if (parameters.MissingCs == null)
            {
                writer.WriteInt32(0);
            }
            else
            {
                writer.WriteInt32(parameters.MissingCs.Length);
                for (int i = 0; i < parameters.MissingCs.Length; i++)
                {
                    writer.WriteInt64(parameters.MissingCs[i]);
                }
            }

            writer.WriteBool(parameters.FetchAcls);

            writer.WriteBool(parameters.CreatePackage);
        }

        public static ReplicationParameters DeserializeReplicationParameters(
            PlasticBinaryReader reader)
        {
            ReplicationParameters parameters = new ReplicationParameters();

            parameters.BaseChangeset = reader.ReadInt64();
            parameters.StartChangeset = reader.ReadInt64();
            parameters.EndChangeset = reader.ReadInt64();

            // The count has no null sentinel here; a zero or negative count skips the loop and
            // gives an empty array.
            int count = reader.ReadInt32();
            List<long> missingCs = new List<long>();
            for (int i = 0; i < count; i++)
            {
                missingCs.Add(reader.ReadInt64());
            }
            parameters.MissingCs = missingCs.ToArray();

            // The two flags must be read in the same order they were written: FetchAcls, then
            // CreatePackage.
            parameters.FetchAcls = reader.ReadBoolean();
            
            parameters.CreatePackage = reader.ReadBoolean();

            return parameters;
        }
    }

    public static class RepositoryHandlerMessagesSerialization
    {
        /// <summary>
        /// Each repository is written as id, name, server name, GUID and an Int16 owner reference,
        /// and one SEID table follows all entries. An empty array writes only the count 0, with no
        /// table.
        /// </summary>
        public static void SerializeRepositoryInfoArray(RepositoryInfo[] repInfos, PlasticBinaryWriter writer)
        {
            if (repInfos.Length == 0)
            {
                writer.WriteInt32(0);
                return;
            }

            writer.WriteInt32(repInfos.Length);

            // One cache is shared by all entries, so a single SEID table written at the end serves
            // every owner.
            Hashtable seidCache = new Hashtable();

            foreach (RepositoryInfo repInfo in repInfos)
            {
                SerializedObjectManager.SerializeRepId(repInfo.Id, writer);
                writer.WriteString(repInfo.Name);

                // A null internal server name is written as an empty string, so it reads back as
                // "" rather than null.
                string internalServerName = repInfo.GetInternalServerName();
                if (internalServerName == null)
                    writer.WriteString(string.Empty);
                else
                    writer.WriteString(internalServerName);

                SerializedObjectManager.SerializeGUID(repInfo.GUID, writer);
                // The owner is written as an Int16 taken from the cache instead of the full SEID,
                // and the cache itself follows all entries.
                writer.WriteInt16(SerializationHelper.GetObjectIdFromCache(repInfo.Owner, seidCache));
            }

            SerializationHelper seidHelper = new SerializationHelper();
            seidHelper.SerializeSEIDHashtable(seidCache, writer);
        }

        public static RepositoryInfo[] DeserializeRepositoryInfoArray(PlasticBinaryReader reader)
        {
            // A null reader yields an empty array without reading anything.
            if(reader == null)
            {
                return new RepositoryInfo[0];
            }

            int repInfoArrayLength = reader.ReadInt32();

            // This matches the writer's early return on an empty array: no SEID table follows, so
            // nothing more is read.
            if (repInfoArrayLength == 0)
            {
                return new RepositoryInfo[0];
            }

            List<RepositoryInfo> repInfoList = new List<RepositoryInfo>();

            for (int i = 0; i < repInfoArrayLength; i++)
            {
                RepId repId = SerializedObjectManager.DeserializeRepId(reader);
                string repName = reader.ReadString();
                string repServer = reader.ReadString();
                Guid guid = SerializedObjectManager.DeserializeGUID(reader);
                // Placeholder owner holding the numeric reference as a string. It can only be
                // resolved once the SEID table after all entries has been read.
                SEID owner = new SEID(reader.ReadInt16().ToString(), false);

                repInfoList.Add(new RepositoryInfo(repId, repName, repServer, guid, owner));
            }

            RepositoryInfo[] result = repInfoList.ToArray();

            SerializationHelper seidHelper = new SerializationHelper();
            // The table comes after every entry, which is why owners are fixed up in a second pass
            // over the finished array.
            SEID[] seids = seidHelper.DeserializeSEIDArray(reader);

            foreach (RepositoryInfo repInfo in result)
            {
                if (repInfo == null)
                    continue;

                repInfo.Owner = seidHelper.ResolveSEIDField(repInfo.Owner, seids);
            }

            return result;
        }
    }
}
