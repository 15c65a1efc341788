/*
 * Response and binding messages are moved over the Plastic protocol as binary streams, and each
 * class pairs a Serialize with a Deserialize that reads the same fields in the same order. Every
 * Serialize writes its version byte through MethodVersion first, then the payload. Deserialize
 * reads that byte back into Version before the payload, so the sender's version picks the layout
 * that is read. Most payloads go to the ItemHandlerMessagesSerialization, ObjectSerialization or
 * SerializedObjectManager helpers, or to the payload's own Serialize method. The rest are written
 * inline as an Int32 count followed by the items.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Interfaces;

using Codice.CM.Common.Serialization;
using Codice.CM.Common.Merge;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RevisionInfoArrayResponseMessage : INetworkMessage
    {
        /// <summary>
        /// Layout version that Serialize writes; Deserialize overwrites it with the version that
        /// was received.
        /// </summary>
        public byte Version = 0;
        public RevisionInfoArray RevisionInfos;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            RevisionInfos.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // The array is built empty with a null argument and then filled by its own
            // Deserialize, matching RevisionInfoArray.Serialize on the writing side.
            RevisionInfos = new RevisionInfoArray(null);
            RevisionInfos.Deserialize(reader);
        }
    }

    public class ChildItemArrayResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public ChildItem[] ChildItems;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // RevisionInfos above and ChildItems here are passed straight to their serializers
            // with no null flag, so any null handling is left to those calls.
            PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.SerializeChildItemArray(ChildItems, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ChildItems = PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.DeserializeChildItemArray(reader);
        }
    }

    public class CheckInExceptionArrayResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public Codice.CM.Common.Tree.CheckinException[] CheckInExceptionArray;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            // The leading bool is true when the array is null. This is the reverse of
            // SerializedSelectorContentResponseMessage, where true means a value follows.
            if (CheckInExceptionArray == null)
            {
                writer.WriteBool(true);
                return;
            }
            else
            {
                writer.WriteBool(false);
            }

            // A non-null empty array writes count 0, so the reader rebuilds an empty array rather
            // than null.
            writer.WriteInt32(CheckInExceptionArray.Length);

            for (int i = 0; i < CheckInExceptionArray.Length; i++)
            {
                PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Checkin.SerializeCheckInException(CheckInExceptionArray[i], writer);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // A true flag ends the read and leaves CheckInExceptionArray as it was, which is null
            // on a new instance.
            if (reader.ReadBoolean())
                return;

            int count = reader.ReadInt32();

            List<Codice.CM.Common.Tree.CheckinException> checkInExceptions =
                new List<Codice.CM.Common.Tree.CheckinException>();

            for (int i = 0; i < count; i++)
            {
                checkInExceptions.Add(PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Checkin.DeserializeCheckInException(reader));
            }

            // Each exception is read in the order written, so index i here matches index i on the
            // sending side.
            CheckInExceptionArray = checkInExceptions.ToArray();
        }
    }

    public class CheckInResultResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public CheckInResult CheckInResult;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Checkin.SerializeCheckInResult(CheckInResult, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            CheckInResult = PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Checkin.DeserializeCheckInResult(reader);
        }
    }

    public class HistoryBaseArrayResponseMessage : INetworkMessage
    {
        /// <summary>
        /// Version 1 is the default layout written, and Deserialize accepts 0 or 1 through
        /// DeserializeCheckVersionZeroOrOne.
        /// </summary>
        public byte Version = 1;
        public HistoryBase[] History;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // The version byte is also passed to the history serializer, so the array layout
            // follows the same version as the header.
            PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.History.SerializeHistoryBaseArray(History, writer, Version);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // Reading the version first matters because DeserializeHistoryBaseArray needs it to
            // choose the matching layout.
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);

            History = PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.History.DeserializeHistoryBaseArray(reader, Version);
        }
    }

    public class ItemInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public ItemInfo ItemInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.SerializeSingleItemInfo(ItemInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ItemInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.DeserializeSingleItemInfo(reader);
        }
    }

    public class ChangesetInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public ChangesetInfo CsetInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.SerializeSingleChangesetInfo(CsetInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            CsetInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.DeserializeSingleChangesetInfo(reader);
        }
    }

    public class ChangesetInfoListResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public List<ChangesetInfo> ChangesetsInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // ToArray makes a non-null ChangesetsInfo a precondition; a null list throws
            // NullReferenceException before the payload is written.
            PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.SerializeChangesetInfoArray(ChangesetsInfo.ToArray(), writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // The helper returns an array, which is copied into a new List so callers get a
            // growable list.
            ChangesetsInfo = new List<ChangesetInfo>(PlasticPipe.PlasticProtocol.Messages.Serialization.ObjectSerialization.DeserializeChangesetInfoArray(reader));
        }
    }

    public class MergeResultResponseMessage : INetworkMessage
    {
        /// <summary>
        /// The merge serializer gets only a bool, true for version 1 and false for version 0.
        /// </summary>
        public byte Version = 1;
        public MergeResult MergeResult;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Merge.SerializeMergeResult(MergeResult, writer, Version == 1);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);

            MergeResult = PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Merge.DeserializeMergeResult(reader, Version == 1);
        }
    }

    public class MergeToResultResponseMessage : INetworkMessage
    {
        /// <summary>
        /// Version 2 is the default written, and the full byte is passed to the merge serializer so
        /// each of versions 0 to 2 keeps its own layout.
        /// </summary>
        public byte Version = 2;
        public MergeToResult MergeToResult;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Merge.SerializeMergeToResult(MergeToResult, writer, Version);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // Accepts a version between the bounds 0 and 2, and the value read selects the
            // DeserializeMergeToResult layout.
            Version = MethodVersion.DeserializedCheckVersion(reader, 0, 2);

            MergeToResult = PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Merge.DeserializeMergeToResult(reader, Version);
        }
    }

    public class AnnotateNodeResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public AnnotateNode Node;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Annotate.SerializeAnnotateNode(Node, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            Node = PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Annotate.DeserializeAnnotateNode(reader);
        }
    }

    public class SerializedTreeNodeResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public SerializedTreeNode TreeNode;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            TreeNode.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // The node starts with RepId.Invalid and null, and its own Deserialize fills it from
            // the stream.
            TreeNode = new SerializedTreeNode(RepId.Invalid, null);
            TreeNode.Deserialize(reader);
        }
    }

    public class SerializedSelectorContentResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public SerializedSelectorContent SelectorContent;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // Here true means a value follows; a null SelectorContent writes only the version and
            // this false flag.
            writer.WriteBool(SelectorContent != null);

            if (SelectorContent == null)
                return;

            SelectorContent.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // With a false flag SelectorContent stays null and nothing more is read.
            if (!reader.ReadBoolean())
                return;

            SelectorContent = new SerializedSelectorContent(RepId.Invalid, null);
            SelectorContent.Deserialize(reader);
        }
    }

    public class DiffResultResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public DiffResult DiffResult;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // Serialize changes the caller's DiffResult, replacing a null Diffs with an empty
            // list. The reader then always finds a list, and the caller's object keeps that list
            // afterwards.
            if (DiffResult.Diffs == null)
                DiffResult.Diffs = new List<Difference>();

            PlasticPipe.PlasticProtocol.Messages.Serialization.SerializedDifferenceList.Serialize<Difference>(DiffResult.Diffs, writer);

            // A null MergeChanges is likewise replaced, with an empty SerializedRevisionMerges,
            // because MergeChanges.Serialize is called on it next and a null would throw.
            if (DiffResult.MergeChanges == null)
                DiffResult.MergeChanges = new SerializedRevisionMerges(new RevisionMerge[0]);

            DiffResult.MergeChanges.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // The Diffs list is created before the list deserializer runs because that call fills
            // an existing list rather than returning one.
            DiffResult = new DiffResult();
            DiffResult.Diffs = new List<Difference>();

            PlasticPipe.PlasticProtocol.Messages.Serialization.SerializedDifferenceList.Deserialize<Difference>(DiffResult.Diffs, reader);

            // MergeChanges is built with null and filled by its own Deserialize, mirroring the
            // order written above: differences first, then merges.
            DiffResult.MergeChanges = new SerializedRevisionMerges(null);
            DiffResult.MergeChanges.Deserialize(reader);
        }
    }

    public class MergeLinkListResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public IList<MergeLink> MergeLinks;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // Each link is written as an Int64 pair, source changeset id first and then
            // destination, with no per-item flag. A null link list is not allowed here.
            writer.WriteInt32(MergeLinks.Count);

            for (int i = 0; i < MergeLinks.Count; i++)
            {
                writer.WriteInt64(MergeLinks[i].SrcCsetId);
                writer.WriteInt64(MergeLinks[i].DstCsetId);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int count = reader.ReadInt32();

            List<MergeLink> mergeLinks = new List<MergeLink>();

            for (int i = 0; i < count; i++)
            {
                MergeLink mergeLink = new MergeLink();
                mergeLink.SrcCsetId = reader.ReadInt64();
                mergeLink.DstCsetId = reader.ReadInt64();
                mergeLinks.Add(mergeLink);
            }

            // The field holds an array, which is fixed-size, so calling Add on MergeLinks after
            // deserializing throws NotSupportedException.
            MergeLinks = mergeLinks.ToArray();
        }
    }

    public class GuidArrayResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public Guid[] GUIDs;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // Each Guid is written by SerializedObjectManager.SerializeGUID after the count, and
            // DeserializeGUID reads them back in the same order.
            writer.WriteInt32(GUIDs.Length);

            for (int i = 0; i < GUIDs.Length; i++)
            {
                SerializedObjectManager.SerializeGUID(GUIDs[i], writer);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int count = reader.ReadInt32();

            List<Guid> guids = new List<Guid>();

            for (int i = 0; i < count; i++)
            {
                guids.Add(SerializedObjectManager.DeserializeGUID(reader));
            }

            GUIDs = guids.ToArray();
        }
    }

    public class LockRuleResponseMessage : INetworkMessage
    {
        /// <summary>
        /// Version 2 is the default written. It decides which of the optional fields below are
        /// written around Rules.
        /// </summary>
        public byte Version = 2;
        public LockRule LockRule;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // True marks a null rule, the same convention as the check-in exception array, and
            // only the version and this flag are written.
            writer.WriteBool(LockRule == null);

            if (LockRule == null)
                return;

            // Versions 0 and 1 write an empty string before Rules; the reader skips that string
            // for versions at or below 1.
            if (Version <= 1)
            {
                writer.WriteString(string.Empty);
            }

            writer.WriteString(LockRule.Rules);

            // Only version 0 adds a trailing true after Rules. Version 1 writes the leading empty
            // string without it.
            if (Version == 0)
            {
                writer.WriteBool(true);
            }

            // Excluded branches exist only in the version 2 layout. For example, version 1 with
            // Rules "r" writes false, "", "r" and stops here.
            if (Version != 2)
                return;

            // A null branch list is written as count -1 with no names, and an empty list as 0. For
            // example, version 2 with branches a and b writes false, "r", 2, "a", "b".
            int count = LockRule.ExcludedBranches != null ? LockRule.ExcludedBranches.Count : -1;
            writer.WriteInt32(count);

            if (LockRule.ExcludedBranches == null)
                return;

            foreach (string excludedBranch in LockRule.ExcludedBranches)
                writer.WriteString(excludedBranch);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // Deserialize accepts versions between the bounds 1 and 2, and the value read selects
            // which layout steps below run.
            Version = MethodVersion.DeserializedCheckVersion(reader, 1, 2);

            if (reader.ReadBoolean())
                return;

            // The extra leading string of the version 1 layout is read and discarded so the next
            // read lands on Rules.
            if (Version <= 1)
            {
                reader.ReadString();
            }

            string text = reader.ReadString();

            // Versions before 2 carry no branch list, so the rule is built with null branches.
            if (Version != 2)
            {
                LockRule = new LockRule(text, null);
                return;
            }

            // A count of -1 means the sender's list was null. Any other count, including 0, builds
            // a list of that many names.
            int count = reader.ReadInt32();

            //branches = null
            if (count == -1)
            {
                LockRule = new LockRule(text, null);
                return;
            }

            // Names are read in the order written, so the excluded-branch order is kept.
            List<string> branches = new List<string>();
            for (int i = 0; i < count; i++)
                branches.Add(reader.ReadString());

            LockRule = new LockRule(text, branches);
        }
    }

    public class SerializedRevisionMergesResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public SerializedRevisionMerges RevisionMerges;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            RevisionMerges.Serialize(writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RevisionMerges = new SerializedRevisionMerges(null);
            RevisionMerges.Deserialize(reader);
        }
    }

    public class NewRepositoryIdsResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        /// <summary>
        /// The list is non-generic, and the foreach below casts each element to long. Elements must
        /// therefore be boxed long values; a boxed int throws InvalidCastException when unboxed.
        /// </summary>
        public IList NewRepositoryIds;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteInt32(NewRepositoryIds.Count);

            foreach (long newRepositoryId in NewRepositoryIds)
            {
                writer.WriteInt64(newRepositoryId);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int count = reader.ReadInt32();

            // The reader always fills a List<long>, whatever IList type the sender used.
            NewRepositoryIds = new List<long>();

            for (int i = 0; i < count; i++)
                NewRepositoryIds.Add(reader.ReadInt64());
        }
    }

    /// <summary>
    /// This class, like the two download and upload messages after it, uses the same versioned
    /// header as the responses, followed only by the repository id.
    /// </summary>
    public class ListBindingFilesMessage : INetworkMessage
    {
        public byte Version = 0;
        public RepId RepId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
        }
    }

    public class DownloadBindingsFilesMessage : INetworkMessage
    {
        public byte Version = 0;
        public RepId RepId;
        public List<string> FileNames;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            // File names follow the repository id as a count and then one string each, so
            // FileNames must be non-null before Serialize.
            writer.WriteInt32(FileNames.Count);

            foreach (string fileName in FileNames)
                writer.WriteString(fileName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            int count = reader.ReadInt32();

            FileNames = new List<string>();

            for (int i = 0; i < count; i++)
                FileNames.Add(reader.ReadString());
        }
    }

    public class UploadBindingsFileMessage : INetworkMessage
    {
        public byte Version = 0;
        public RepId RepId;
        public ObjectDataInfoWithSize File;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            PlasticPipe.PlasticProtocol.Messages.Serialization.ItemHandlerMessagesSerialization.Data.
                SerializeSingleBaseObjectDataInfo(File, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            // The helper is given null as its second argument. The explicit cast requires the
            // object it returns to be an ObjectDataInfoWithSize, or null; any other type throws
            // InvalidCastException.
            File = (ObjectDataInfoWithSize)PlasticPipe.PlasticProtocol.Messages.Serialization.
                ItemHandlerMessagesSerialization.Data.DeserializeSingleBaseObjectDataInfo(reader, null);
        }
    }

    public class FileWithSizeListResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public List<FileWithSize> FilesWithSize;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // Each entry is its name followed by its size as an unsigned 64-bit value.
            writer.WriteInt32(FilesWithSize.Count);
            foreach (FileWithSize item in FilesWithSize)
            {
                writer.WriteString(item.Name);
                writer.WriteUInt64(item.Size);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int count = reader.ReadInt32();
            FilesWithSize = new List<FileWithSize>();

            for (int i = 0; i < count; i++)
            {
                // C# evaluates arguments from left to right, so the name is read before the size,
                // matching the write order above.
                FilesWithSize.Add(new FileWithSize(reader.ReadString(), reader.ReadUInt64()));
            }
        }
    }
}
