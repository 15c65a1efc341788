/*
 * Writes the branch explorer's changesets, branches, labels and links to a binary stream and reads
 * them back, one object per call. Each Deserializer method must read exactly what its matching
 * Serializer method wrote, in the same order. Changesets must be read before branches and labels,
 * since those look their changesets up by Guid in indexes built from what was read earlier. Links
 * come back as SerializedBrExLink holding only Guids, to be turned into references later.
 */
using System;

using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerData
{
    /// <summary>
    /// Writes and reads one explorer object at a time. References to other objects are written as
    /// their Guid (Guid.Empty for none) and read back through the indexes already built.
    /// </summary>
    public static class BrExSerialization
    {
        public static class Serializer
        {
            public static void SerializeBrExChangeset(BrExChangeset changeset, PlasticBinaryWriter bw)
            {
                // The field order here (id, Guid, ticks, relevance) is the order
                // DeserializeBrExChangeset reads, and changing one side without the other misreads
                // every later field.
                bw.WriteInt64(changeset.Id);
                SerializedObjectManager.SerializeGUID(changeset.Guid, bw);
                // Only the ticks are written, so the DateTime read back has Kind Unspecified
                // whatever Kind it had here.
                bw.WriteInt64(changeset.TimeStamp.Ticks);
                bw.WriteBool(changeset.IsRelevant);
            }

            public static void SerializeBrExBranch(BrExBranch branch, PlasticBinaryWriter bw)
            {
                SerializedObjectManager.SerializeGUID(branch.Guid, bw);
                // A null name is written as an empty string, so it reads back as empty rather than
                // null.
                bw.WriteString(branch.Name ?? string.Empty);
                // The count comes first, then one Guid per changeset in the branch's list order;
                // the reader relies on the count to know how many Guids follow.
                bw.WriteInt32(branch.Changesets.Count);
                foreach (BrExChangeset changeset in branch.Changesets)
                    SerializedObjectManager.SerializeGUID(changeset.Guid, bw);
            }

            public static void SerializeBrExLabel(BrExLabel label, PlasticBinaryWriter bw)
            {
                SerializedObjectManager.SerializeGUID(label.Guid, bw);
                bw.WriteString(label.Name ?? string.Empty);
                SerializedObjectManager.SerializeGUID(
                    label.Branch != null ? label.Branch.Guid : Guid.Empty, bw);
                SerializedObjectManager.SerializeGUID(GetGuid(label.Changeset), bw);
            }

            public static void SerializeBrExLink(BrExLink link, PlasticBinaryWriter bw)
            {
                SerializedObjectManager.SerializeGUID(link.Guid, bw);
                SerializedObjectManager.SerializeGUID(GetGuid(link.SourceChangeset), bw);
                SerializedObjectManager.SerializeGUID(GetGuid(link.DestinationChangeset), bw);
                // The flag tells the reader whether two interval Guids follow; without an
                // interval, nothing more is written for the link.
                bw.WriteBool(link.MergeInterval != null);
                if (link.MergeInterval == null)
                    return;
                SerializedObjectManager.SerializeGUID(GetGuid(link.MergeInterval.InitialChangeset), bw);
                SerializedObjectManager.SerializeGUID(GetGuid(link.MergeInterval.FinalChangeset), bw);
            }

            static Guid GetGuid(BrExChangeset changeset)
            {
                return changeset != null ? changeset.Guid : Guid.Empty;
            }
        }

        public static class Deserializer
        {
            public static BrExChangeset DeserializeBrExChangeset(
                PlasticBinaryReader br, Indexed<SerializedBrExLink> indexedLinks)
            {
                long id = br.ReadInt64();
                Guid guid = SerializedObjectManager.DeserializeGUID(br);
                BrExChangeset result = new BrExChangeset(id, guid, new DateTime(br.ReadInt64()));
                result.IsRelevant = br.ReadBoolean();
                return result;
            }

            public static BrExBranch DeserializeBrExBranch(
                PlasticBinaryReader br,
                Indexed<BrExChangeset> indexedChangesets,
                Indexed<SerializedBrExLink> indexedLinks)
            {
                BrExBranch result = new BrExBranch();
                result.Guid = SerializedObjectManager.DeserializeGUID(br);
                result.Name = br.ReadString();
                int count = br.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    // A Guid not in the index gives null and is skipped, so the branch can come
                    // back with fewer changesets than the count.
                    BrExChangeset changeset = indexedChangesets.Get(
                        SerializedObjectManager.DeserializeGUID(br));
                    if (changeset != null)
                        result.Changesets.Add(changeset);
                }
                return result;
            }

            public static BrExLabel DeserializeBrExLabel(
                PlasticBinaryReader br,
                Indexed<BrExBranch> indexedBranches,
                Indexed<BrExChangeset> indexedChangesets)
            {
                BrExLabel result = new BrExLabel();
                result.Guid = SerializedObjectManager.DeserializeGUID(br);
                result.Name = br.ReadString();
                // References that don't resolve stay null here instead of failing.
                result.Branch = indexedBranches.Get(SerializedObjectManager.DeserializeGUID(br));
                result.Changeset = indexedChangesets.Get(SerializedObjectManager.DeserializeGUID(br));
                return result;
            }

            public static SerializedBrExLink DeserializeBrExLink(PlasticBinaryReader br)
            {
                SerializedBrExLink result = new SerializedBrExLink();
                result.Guid = SerializedObjectManager.DeserializeGUID(br);
                result.SourceChangesetGuid = SerializedObjectManager.DeserializeGUID(br);
                result.DestinationChangesetGuid = SerializedObjectManager.DeserializeGUID(br);
                // This mirrors the flag written in SerializeBrExLink: false means the link has no
                // interval and SerializedMergeInterval stays null.
                if (!br.ReadBoolean())
                    return result;
                result.SerializedMergeInterval = new SerializedBrExChangesetInterval();
                result.SerializedMergeInterval.InitialChangesetGuid = SerializedObjectManager.DeserializeGUID(br);
                result.SerializedMergeInterval.FinalChangesetGuid = SerializedObjectManager.DeserializeGUID(br);
                return result;
            }
        }
    }
}
