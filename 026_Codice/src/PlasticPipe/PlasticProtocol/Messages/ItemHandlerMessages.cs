/*
 * Defines the binary request and response messages used for repository item operations: changeset
 * trees, diffs, changeset moves and deletes, changeset lookups, merge links, lock rules, locks and
 * query results. Every class implements INetworkMessage with a Serialize that first writes its
 * Version byte through MethodVersion and then its fields in a fixed order, and a Deserialize that
 * reads the version back and then the same fields in the same order. Serialize and Deserialize
 * must always change together. Several messages branch on Version to add, drop or replace trailing
 * fields, so the version a sender writes decides the layout the receiver parses.
 */
using System;
using System.Collections.Generic;

using PlasticPipe.PlasticProtocol.Messages.Serialization;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Tree;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Asks for a changeset tree located through a revision spec; after the version, the wire
    /// carries the repository id, the serialized spec and one options byte.
    /// </summary>
    public class GetChangesetTreeForRevisionByRevSpecMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            ItemHandlerMessagesSerialization.SerializeRevSpec(RevSpec, writer);
            // TreeOptions is narrowed to a single byte, so only option values that fit in 0 to 255
            // survive the round trip; the read side casts the byte straight back.
            writer.WriteByte((byte)Options);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The version read from the stream overwrites the field, so the initializer value of 1
            // matters only when this instance is the sender.
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            RevSpec = ItemHandlerMessagesSerialization.DeserializeRevSpec(reader);
            Options = (TreeOptions)reader.ReadByte();
        }

        /// <summary>
        /// Version written by Serialize; a sender that changes it must stay within what the
        /// matching Deserialize check accepts, or the receiver rejects the message.
        /// </summary>
        public byte Version = 1;
        public RepId RepId;
        public RevSpec RevSpec;
        public TreeOptions Options;
    }

    /// <summary>
    /// Same request shape as the plain revision-spec tree message, extended with a path, cloaked
    /// rules, a mount path and cloaked options, written in exactly the order the reader expects.
    /// </summary>
    public class GetChangesetCloakedTreeForRevisionByRevSpecMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            ItemHandlerMessagesSerialization.SerializeRevSpec(RevSpec, writer);
            writer.WriteString(CmPath);
            writer.WriteByte((byte)TreeOptions);
            // The rules list is handed to CloakedRulesSerializer, which owns its on-wire layout;
            // it sits between the tree options byte and the mount path, and moving it would shift
            // every later field.
            CloakedRulesSerializer.SerializeCloakedRules(CloakedRules, writer);
            writer.WriteString(MountPath);
            // CloakedOptions is narrowed to one byte, like TreeOptions above, so only values from
            // 0 to 255 round-trip.
            writer.WriteByte((byte)CloakedOptions);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            RevSpec = ItemHandlerMessagesSerialization.DeserializeRevSpec(reader);
            CmPath = reader.ReadString();
            TreeOptions = (TreeOptions)reader.ReadByte();
            CloakedRules = CloakedRulesSerializer.DeserializeCloakedRules(reader);
            MountPath = reader.ReadString();
            CloakedOptions = (CloakedOptions)reader.ReadByte();
        }

        public byte Version = 1;
        public RepId RepId;
        public RevSpec RevSpec;
        public string CmPath;
        public TreeOptions TreeOptions;
        public List<string> CloakedRules;
        public string MountPath;
        public CloakedOptions CloakedOptions;
    }

    /// <summary>
    /// Requests a partial tree for one changeset, identified by repository id and a 64-bit
    /// changeset id.
    /// </summary>
    public class GetPartialChangesetTreeMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(CsetId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            CsetId = reader.ReadInt64();
        }

        public byte Version = 0;
        public RepId RepId;
        public long CsetId;
    }

    /// <summary>
    /// Carries a repository id and a 32-bit Size; Size is written as a signed Int32, so a caller
    /// has to keep it within that range.
    /// </summary>
    public class GetNewRepositoryIdsMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt32(Size);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            Size = reader.ReadInt32();
        }

        public byte Version = 0;
        public RepId RepId;
        public int Size;
    }

    /// <summary>
    /// Diff request between two changesets; the source id is written before the destination id and
    /// read in the same order, so swapping only one side would silently invert the diff.
    /// </summary>
    public class DiffMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(SrcCsetId);
            writer.WriteInt64(DstCsetId);
            // DiffModifiers is narrowed to one byte on the wire.
            writer.WriteByte((byte)Flags);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            SrcCsetId = reader.ReadInt64();
            DstCsetId = reader.ReadInt64();
            Flags = (DiffModifiers)reader.ReadByte();
        }

        public byte Version = 0;
        public RepId RepId;
        public long SrcCsetId;
        public long DstCsetId;
        public DiffModifiers Flags;
    }

    /// <summary>
    /// Diff request that can also carry local changed trees for either side, plus cloaked
    /// information from version 1 onward; each optional part is preceded by a presence bool so the
    /// reader knows whether to parse it.
    /// </summary>
    public class DiffWithChangesMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(SrcCsetId);
            writer.WriteInt64(DstCsetId);
            writer.WriteByte((byte)Flags);

            // A tree is sent only when both the node and its Data are non-null. For example, a
            // SrcChangedTree whose Data is null writes false, and the receiver leaves
            // SrcChangedTree null.
            bool hasChangesToApply = SrcChangedTree != null &&
                                     SrcChangedTree.Data != null;
            writer.WriteBool(hasChangesToApply);
            if (hasChangesToApply)
                SrcChangedTree.Serialize(writer);

            // The same flag variable is reused for the destination tree, which follows the source
            // tree and uses the same null rule.
            hasChangesToApply = DstChangedTree != null &&
                                DstChangedTree.Data != null;
            writer.WriteBool(hasChangesToApply);
            if (hasChangesToApply)
                DstChangedTree.Serialize(writer);

            // A version 0 message ends after the two trees; Deserialize stops at the same point
            // for version 0, which keeps both sides aligned with older peers.
            if (Version == 0)
                return;

            // With version 1 and no CloakedInfo, the stream ends with a single false bool; with
            // CloakedInfo set, a true bool is followed by the merge cloaked info block.
            bool hasCloakedInfo = CloakedInfo != null;
            writer.WriteBool(hasCloakedInfo);

            if (!hasCloakedInfo)
                return;

            ItemHandlerMessagesSerialization.Merge.SerializeMergeCloakedInfo(
                CloakedInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // Accepts version zero or one; the value read here drives the version branch further
            // down, so it must be assigned before any field is read.
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            SrcCsetId = reader.ReadInt64();
            DstCsetId = reader.ReadInt64();
            Flags = (DiffModifiers)reader.ReadByte();

            if (reader.ReadBoolean())
            {
                // The node is created with RepId.Invalid, null and false, and its own Deserialize
                // then reads its content from the stream; SrcChangedTree is assigned only after
                // that read succeeds.
                SerializedTreeChangedNode serializedTree =
                    new SerializedTreeChangedNode(
                        RepId.Invalid, null, false);

                serializedTree.Deserialize(reader);

                SrcChangedTree = serializedTree;
            }

            if (reader.ReadBoolean())
            {
                SerializedTreeChangedNode serializedTree =
                    new SerializedTreeChangedNode(
                        RepId.Invalid, null, false);

                serializedTree.Deserialize(reader);

                DstChangedTree = serializedTree;
            }

            // Mirrors the writer: a version 0 stream has no cloaked section, so CloakedInfo keeps
            // its default of null.
            if (Version == 0)
                return;

            bool hasCloakedInfo = reader.ReadBoolean();

            if (!hasCloakedInfo)
                return;

            CloakedInfo = ItemHandlerMessagesSerialization.Merge.DeserializeMergeCloakedInfo(
                reader);

        }

        /// <summary>
        /// Defaults to version 1, so new senders always emit the cloaked info presence flag.
        /// </summary>
        public byte Version = 1;

        public RepId RepId;

        public long SrcCsetId;
        public long DstCsetId;

        public SerializedTreeChangedNode SrcChangedTree;
        public SerializedTreeChangedNode DstChangedTree;

        public DiffModifiers Flags;

        public MergeCloakedInfo CloakedInfo;
    }



    /// <summary>
    /// Diff request narrowed to a subtree: the path string sits between the two changeset ids and
    /// the modifiers byte.
    /// </summary>
    public class SubTreeDiffMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(SrcCsetId);
            writer.WriteInt64(DstCsetId);

            writer.WriteString(CmPath);
            writer.WriteByte((byte)Flags);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // Only the version-one check is applied here, while Version defaults to 1 on the
            // sending side.
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            SrcCsetId = reader.ReadInt64();
            DstCsetId = reader.ReadInt64();

            CmPath = reader.ReadString();
            Flags = (DiffModifiers)reader.ReadByte();
        }

        public byte Version = 1;
        public RepId RepId;

        public long SrcCsetId;
        public long DstCsetId;

        public string CmPath;

        public DiffModifiers Flags;
    }




    /// <summary>
    /// Requests moving a changeset to a branch; the changeset id comes before the branch id on the
    /// wire.
    /// </summary>
    public class MoveChangesetMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(ChangesetId);
            writer.WriteInt64(BranchId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            ChangesetId = reader.ReadInt64();
            BranchId = reader.ReadInt64();
        }

        public byte Version = 0;

        public RepId RepId;
        public long ChangesetId;
        public long BranchId;
    }

    /// <summary>
    /// Requests deleting one changeset, identified by repository id and 64-bit changeset id.
    /// </summary>
    public class DeleteChangesetMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(ChangesetId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            ChangesetId = reader.ReadInt64();
        }

        public byte Version = 0;

        public RepId RepId;
        public long ChangesetId;
    }

    /// <summary>
    /// Carries a repository id and a time as an unsigned 64-bit tick count.
    /// </summary>
    public class ResetRepositoryDateIfEmptyMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteUInt64(UtcTimeTicks);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            UtcTimeTicks = reader.ReadUInt64();
        }

        public byte Version = 0;
        public RepId RepId;
        public ulong UtcTimeTicks;
    }

    /// <summary>
    /// Looks up changesets by GUID; the list goes on the wire as an Int32 count followed by each
    /// GUID in list order.
    /// </summary>
    public class GetChangesetsInfoByGuidMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // GUIDS must be non-null before Serialize because its Count is read directly; an empty
            // list writes a count of 0 and reads back as an empty list.
            writer.WriteInt32(GUIDS.Count);

            for (int i = 0; i < GUIDS.Count; i++)
            {
                SerializedObjectManager.SerializeGUID(GUIDS[i], writer);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            int numGUIDS = reader.ReadInt32();

            // Deserialize always builds a fresh List<Guid>, whatever IList the sender used, and
            // fills it in stream order.
            GUIDS = new List<Guid>();

            for (int i = 0; i < numGUIDS; i++)
            {
                GUIDS.Add(SerializedObjectManager.DeserializeGUID(reader));
            }
        }

        public byte Version = 0;
        public RepId RepId;
        public IList<Guid> GUIDS;
    }

    /// <summary>
    /// Looks up changesets by number, using the same count-then-items layout with Int64 items.
    /// </summary>
    public class GetChangesetsInfoByCsetNumberMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // CsetNumbers must be set before sending; a count of 0 writes no items, and the
            // receiver gets an empty list.
            writer.WriteInt32(CsetNumbers.Count);
            for (int i = 0; i < CsetNumbers.Count; i++)
                writer.WriteInt64(CsetNumbers[i]);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            int numChangesets = reader.ReadInt32();

            CsetNumbers = new List<long>();

            for (int i = 0; i < numChangesets; i++)
                CsetNumbers.Add(reader.ReadInt64());
        }

        public byte Version = 0;
        public RepId RepId;
        public List<long> CsetNumbers;
    }

    /// <summary>
    /// Identifies a branch by repository id and 64-bit branch id.
    /// </summary>
    public class GetNotMergedHeadsOnBranchMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(BranchId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            BranchId = reader.ReadInt64();
        }

        public byte Version = 0;
        public RepId RepId;
        public long BranchId;
    }

    /// <summary>
    /// Sends two lists of changeset ids back to back, each with its own Int32 count. For example,
    /// BaseCsets {5, 7} and Heads {9} produce 2, 5, 7, 1, 9.
    /// </summary>
    public class GetUnlinkedFromBaseChangesetMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt32(BaseCsets.Count);

            for (int i = 0; i < BaseCsets.Count; i++)
            {
                writer.WriteInt64(BaseCsets[i]);
            }

            writer.WriteInt32(Heads.Count);

            for (int i = 0; i < Heads.Count; i++)
            {
                writer.WriteInt64(Heads[i]);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // The base list must be read in full before the head count, because the second count
            // starts right after the last base entry.
            int numBaseCsets = reader.ReadInt32();

            BaseCsets = new List<long>();

            for (int i = 0; i < numBaseCsets; i++)
            {
                BaseCsets.Add(reader.ReadInt64());
            }

            int numHeads = reader.ReadInt32();

            Heads = new List<long>();

            for (int i = 0; i < numHeads; i++)
            {
                Heads.Add(reader.ReadInt64());
            }
        }

        public byte Version = 0;
        public RepId RepId;
        public IList<long> BaseCsets;
        public IList<long> Heads;
    }

    /// <summary>
    /// Carries a repository id and a starting time as an unsigned 64-bit tick count.
    /// </summary>
    public class GetMergeLinksMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteUInt64(FromUtcTicks);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            
            FromUtcTicks = reader.ReadUInt64();
        }

        public byte Version = 0;
        public RepId RepId;
        public ulong FromUtcTicks;
    }

    /// <summary>
    /// This message has no separate repository id; the merge source comes first and is followed by
    /// the item id.
    /// </summary>
    public class GetChangesetTreeForVirtualRevisionMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // The version is passed to the merge source serializer, so that block's layout can
            // follow the message version; the reader passes the version it read to the matching
            // call.
            ItemHandlerMessagesSerialization.Merge.SerializeMergeSource(
                MergeSource, writer, Version);

            writer.WriteInt64(ItemId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            MergeSource = ItemHandlerMessagesSerialization.Merge.DeserializeMergeSource(
                reader, Version);

            ItemId = reader.ReadInt64();
        }

        public byte Version = 0;
        public MergeSource MergeSource;
        public long ItemId;
    }

    /// <summary>
    /// Sends a repository id followed by a LongArray of object ids, which writes its own layout.
    /// </summary>
    public class GetObjectGuidsMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            ObjIds.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // The LongArray is created with null and then filled by its own Deserialize from the
            // stream.
            ObjIds = new LongArray(null);
            ObjIds.Deserialize(reader);
        }

        public byte Version = 0;
        public RepId RepId;
        public LongArray ObjIds;
    }

    /// <summary>
    /// Identifies the repository by name string rather than by RepId; the body is the same for
    /// every version.
    /// </summary>
    public class GetLockRuleMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            writer.WriteString(RepName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The reader is given the bounds 0 and 2 for the version, while the sender writes 2 by
            // default.
            Version = MethodVersion.DeserializedCheckVersion(
                reader, 0, 2);

            RepName = reader.ReadString();
        }

        public byte Version = 2;
        public string RepName;
    }

    /// <summary>
    /// Sends a lock rule for a repository along with a DryRun flag; the rule string is written
    /// before the flag and read in the same order.
    /// </summary>
    public class AddLockRuleMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteString(NewRule);
            writer.WriteBool(DryRun);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            NewRule = reader.ReadString();
            DryRun = reader.ReadBoolean();
        }

        public byte Version = 0;
        public RepId RepId;
        public string NewRule;
        public bool DryRun;
    }

    /// <summary>
    /// Older lock request using a LockRepSource; it is marked obsolete in favor of
    /// LockExtendedItemsMessage.
    /// </summary>
    [Obsolete("LockItems call is deprected. Please use LockExtendedItems instead.")]
    public class LockItemsMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            ItemHandlerMessagesSerialization.Lock.SerializeLockRepSource(
                LockSource, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionOne(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            LockSource = ItemHandlerMessagesSerialization.Lock.
                DeserializeLockRepSource(reader);
        }

        public byte Version = 1;

        public RepId RepId;
        public LockRepSource LockSource;
    }

    /// <summary>
    /// Lock request whose source layout depends on the version, with a trailing options byte
    /// present only from version 3.
    /// </summary>
    public class LockExtendedItemsMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The version is passed to the extended source serializer so its layout follows the
            // message version; Deserialize passes the version it read.
            ItemHandlerMessagesSerialization.Lock.SerializeExtendedLockRepSource(
                LockSource, Version, writer);

            // Versions below 3 end after the lock source. For example, a version 2 sender writes
            // no options byte, and the receiver leaves Options at its default.
            if (Version < 3)
                return;

            writer.WriteByte((byte)Options);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The reader is given the bounds 1 and 3 for the version; the value read decides
            // whether the options byte is read.
            Version = MethodVersion.DeserializedCheckVersion(reader, 1, 3);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            LockSource = ItemHandlerMessagesSerialization.Lock.
                DeserializeExtendedLockRepSource(
                    reader, Version);

            if (Version < 3)
                return;

            Options = (LockOptions)reader.ReadByte();
        }

        public byte Version = 3;

        public RepId RepId;
        public ExtendedLockRepSource LockSource;
        public LockOptions Options;
    }

    /// <summary>
    /// Edits existing locks; version 1 and version 2 differ in both the second field and the
    /// trailing lock type.
    /// </summary>
    public class EditLockedItemsMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            // At version 1 an empty string takes the slot that later versions use for the branch
            // id; any Version other than 1 writes BranchId as Int64.
            if (Version == 1)
                writer.WriteString(string.Empty);
            else
                writer.WriteInt64(BranchId);

            ItemHandlerMessagesSerialization.Lock.SerializeLockRepItemArray(
                LockItems, writer);

            if (Version == 1)
                return;

            writer.WriteByte((byte)EditLockType);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializedCheckVersion(reader, 1, 2);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // The version 1 string is read and discarded only to advance the stream, so BranchId
            // keeps its default of -1.
            if (Version == 1)
                reader.ReadString();
            else
                BranchId = reader.ReadInt64();

            LockItems = ItemHandlerMessagesSerialization.Lock.
                DeserializeLockRepItemArray(reader);

            // Version 1 streams have no lock type byte, so UnlockLegacy is assigned; from version
            // 2 the byte is read and cast.
            if (Version == 1)
                EditLockType = EditLockType.UnlockLegacy;
            else
                EditLockType = (EditLockType)reader.ReadByte();
        }

        public byte Version = 2;

        /// <summary>
        /// Defaults to -1, which is the value a receiver ends up with for any version 1 message.
        /// </summary>
        public long BranchId = -1;
        public RepId RepId;
        public LockRepItem[] LockItems;

        public EditLockType EditLockType;
    }

    /// <summary>
    /// Asks for merges of one object; the id is followed by two one-byte enum values, object type
    /// and merge change type.
    /// </summary>
    public class GetRevisionMergesMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(ObjId);

            writer.WriteByte((byte)ObjectType);

            writer.WriteByte((byte)MergeChangeType);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            ObjId = reader.ReadInt64();

            ObjectType = (ObjectType)reader.ReadByte();

            MergeChangeType = (MergeChangeType)reader.ReadByte();
        }

        public byte Version = 0;

        public RepId RepId;

        public long ObjId;

        public ObjectType ObjectType;

        public MergeChangeType MergeChangeType;
    }

    /// <summary>
    /// Response carrying a single query result; QueryResultType is passed to the serializer to
    /// choose how the object is written.
    /// </summary>
    public class QueryResultResponseMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            QuerySerialization.SerializeQueryResult(
                QueryResult, writer, QueryResultType);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // Only the result is read back; QueryResultType is not set here and keeps its default
            // after Deserialize.
            QueryResult = QuerySerialization.DeserializeQueryResult(reader);
        }

        public byte Version = 0;

        public object QueryResult;
        public EnumQueryObjectType QueryResultType;
    }

    /// <summary>
    /// Response wrapping a System.Data.DataSet, whose full layout is delegated to
    /// DataSetSerializer.
    /// </summary>
    public class ExecuteQueryResultResponseMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            DataSetSerializer.SerializeDataSet(QueryResult, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            QueryResult = DataSetSerializer.DeserializeDataSet(reader);
        }

        public byte Version = 0;

        public System.Data.DataSet QueryResult;
    }

    /// <summary>
    /// Response carrying several query results as an Int32 count followed by each result in order.
    /// </summary>
    public class QueryResultArrayResponseMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteInt32(QueryResults.Length);

            // QueryResultTypes is indexed in parallel with QueryResults, so it needs at least as
            // many entries as there are results.
            for (int i = 0; i < QueryResults.Length; i++)
            {
                QuerySerialization.SerializeQueryResult(
                    QueryResults[i], writer, QueryResultTypes[i]);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int numQueryResults = reader.ReadInt32();

            // Results are collected into a list and converted to an array; a count of 0 gives an
            // empty array, and QueryResultTypes is not filled on the receiving side.
            List<object> queryResults = new List<object>();

            for (int i = 0; i < numQueryResults; i++)
            {
                queryResults.Add(
                    QuerySerialization.DeserializeQueryResult(reader));
            }

            QueryResults = queryResults.ToArray();
        }

        public byte Version = 0;

        public object[] QueryResults;
        public EnumQueryObjectType[] QueryResultTypes;
    }

    /// <summary>
    /// Response carrying one RevisionInfo, written and read through ObjectSerialization after the
    /// version byte.
    /// </summary>
    public class RevisionInfoResponseMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            ObjectSerialization.SerializeSingleRevisionInfo(
                RevisionInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RevisionInfo = ObjectSerialization.DeserializeSingleRevisionInfo(
                reader);
        }

        public byte Version = 0;
        public RevisionInfo RevisionInfo;
    }
}
