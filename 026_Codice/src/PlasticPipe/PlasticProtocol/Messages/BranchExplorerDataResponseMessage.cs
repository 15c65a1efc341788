/*
 * Converts branch explorer data (branches, changesets, merge links and labels) to and from the
 * binary wire format. Serialize writes a version byte and then the four lists in a fixed order.
 * Each list is an Int32 count followed by the fields of each item. Deserialize reads them back in
 * exactly the same order, so a field added on one side must be added at the same position on the
 * other. Changesets are the one list with extra structure: their SeidData strings are sent once in
 * a shared table, and each changeset carries only an index into it.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;


namespace PlasticPipe.PlasticProtocol.Messages
{
    public class BranchExplorerDataResponseMessage : INetworkMessage
    {
        /// <summary>
        /// Must be non-null, with all four lists non-null, before Serialize, because each list's
        /// Count is read without a check; Deserialize replaces it with a fresh instance.
        /// </summary>
        public BranchExplorerData BranchExplorerData;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // This call order is the wire order, and Deserialize reads branches, changesets, merge
            // links and labels in the same sequence.
            SerializeBranches(writer, BranchExplorerData.Branches);
            SerializeChangesets(writer, BranchExplorerData.Changesets);
            SerializeMergeLinks(writer, BranchExplorerData.MergeLinks);
            SerializeLabels(writer, BranchExplorerData.Labels);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // The version is read first, matching Serialize, before any payload field.
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            BranchExplorerData = new BranchExplorerData();
            BranchExplorerData.Branches = DeserializeBranches(reader);
            BranchExplorerData.Changesets = DeserializeChangesets(reader);
            BranchExplorerData.MergeLinks = DeserializeMergeLinks(reader);
            BranchExplorerData.Labels = DeserializeLabels(reader);
        }

        /// <summary>
        /// Writes the branch count, then seven fields per branch: id, the two GUID halves, full
        /// name, timestamp ticks, parent branch id and head changeset id.
        /// </summary>
        static void SerializeBranches(PlasticBinaryWriter writer, List<BranchExplorerData.Branch> branches)
        {
            writer.WriteInt32(branches.Count);

            foreach (BranchExplorerData.Branch branch in branches)
            {
                writer.WriteInt64(branch.BrId);
                writer.WriteInt64(branch.GuidHigh);
                writer.WriteInt64(branch.GuidLow);
                writer.WriteString(branch.FullName);
                // Only Ticks goes on the wire, so the DateTime Kind is not carried; the reader
                // rebuilds it with Kind Unspecified.
                writer.WriteInt64(branch.TimeStamp.Ticks);
                writer.WriteInt64(branch.ParentBrId);
                writer.WriteInt64(branch.HeadCset);
            }
        }

        static List<BranchExplorerData.Branch> DeserializeBranches(PlasticBinaryReader reader)
        {
            int count = reader.ReadInt32();
            List<BranchExplorerData.Branch> result = new List<BranchExplorerData.Branch>();

            // A count of zero yields an empty list, never null.
            for (int i = 0; i < count; i++)
            {
                BranchExplorerData.Branch branch = new BranchExplorerData.Branch();
                branch.BrId = reader.ReadInt64();
                branch.GuidHigh = reader.ReadInt64();
                branch.GuidLow = reader.ReadInt64();
                branch.FullName = reader.ReadString();
                branch.TimeStamp = new DateTime(reader.ReadInt64());
                branch.ParentBrId = reader.ReadInt64();
                branch.HeadCset = reader.ReadInt64();

                result.Add(branch);
            }

            return result;
        }

        /// <summary>
        /// Writes a table of distinct non-empty SeidData strings and then the changesets, each
        /// ending with the index of its SeidData in that table, so a shared value is sent once
        /// instead of once per changeset.
        /// </summary>
        static void SerializeChangesets(PlasticBinaryWriter writer, List<BranchExplorerData.Changeset> changesets)
        {
            List<String> seidDatas = GetSeidDatas(changesets);

            writer.WriteInt32(seidDatas.Count);
            foreach (String seidData in seidDatas)
            {
                writer.WriteString(seidData);
            }

            writer.WriteInt32(changesets.Count);

            foreach (BranchExplorerData.Changeset changeset in changesets)
            {
                writer.WriteInt64(changeset.CsetId);
                writer.WriteInt64(changeset.ObjectId);
                writer.WriteString(changeset.ReplicationSourceRepServer);
                writer.WriteString(changeset.ReplicationSourceRepName);
                writer.WriteInt64(changeset.GuidHigh);
                writer.WriteInt64(changeset.GuidLow);
                writer.WriteInt64(changeset.TimeStamp.Ticks);
                writer.WriteInt64(changeset.BrId);
                writer.WriteInt64(changeset.ParentCsetId);
                // IndexOf returns -1 for a null or empty SeidData, because GetSeidDatas leaves
                // those out of the table. For SeidData values "a", "b", "a", null, the table is
                // ["a","b"] and the written indices are 0, 1, 0, -1.
                writer.WriteInt32(seidDatas.IndexOf(changeset.SeidData));
            }
        }

        static List<BranchExplorerData.Changeset> DeserializeChangesets(PlasticBinaryReader reader)
        {
            int count = reader.ReadInt32();

            // The whole table must be read before the changesets, because their trailing indices
            // refer into it.
            List<String> seidDatas = new List<String>();
            for (int j = 0; j < count; j++)
            {
                seidDatas.Add(reader.ReadString());
            }

            count = reader.ReadInt32();
            List<BranchExplorerData.Changeset> result = new List<BranchExplorerData.Changeset>();
            for (int j = 0; j < count; j++)
            {
                BranchExplorerData.Changeset changeset = new BranchExplorerData.Changeset();
                changeset.CsetId = reader.ReadInt64();
                changeset.ObjectId = reader.ReadInt64();
                changeset.ReplicationSourceRepServer = reader.ReadString();
                changeset.ReplicationSourceRepName = reader.ReadString();
                changeset.GuidHigh = reader.ReadInt64();
                changeset.GuidLow = reader.ReadInt64();
                changeset.TimeStamp = new DateTime(reader.ReadInt64());
                changeset.BrId = reader.ReadInt64();
                changeset.ParentCsetId = reader.ReadInt64();

                int seidDataIndex = reader.ReadInt32();
                // An index of -1 leaves SeidData as the new Changeset already has it; null and
                // empty values from the writer both arrive this way.
                if (seidDataIndex != -1)
                    changeset.SeidData = seidDatas[seidDataIndex];

                result.Add(changeset);
            }

            return result;
        }

        /// <summary>
        /// Each merge link is written as its own GUID, the source GUID and the destination GUID,
        /// each as two Int64 halves, followed by the name.
        /// </summary>
        static void SerializeMergeLinks(PlasticBinaryWriter writer, List<BranchExplorerData.MergeLink> mergeLinks)
        {
            writer.WriteInt32(mergeLinks.Count);
            foreach (BranchExplorerData.MergeLink mergeLink in mergeLinks)
            {
                writer.WriteInt64(mergeLink.GuidHigh);
                writer.WriteInt64(mergeLink.GuidLow);
                writer.WriteInt64(mergeLink.SourceGuidHigh);
                writer.WriteInt64(mergeLink.SourceGuidLow);
                writer.WriteInt64(mergeLink.DestinationGuidHigh);
                writer.WriteInt64(mergeLink.DestinationGuidLow);
                writer.WriteString(mergeLink.Name);
            }
        }

        static List<BranchExplorerData.MergeLink> DeserializeMergeLinks(PlasticBinaryReader reader)
        {
            int count = reader.ReadInt32();
            List<BranchExplorerData.MergeLink> result = new List<BranchExplorerData.MergeLink>();

            for (int i = 0; i < count; i++)
            {
                BranchExplorerData.MergeLink mergeLink = new BranchExplorerData.MergeLink();
                mergeLink.GuidHigh = reader.ReadInt64();
                mergeLink.GuidLow = reader.ReadInt64();
                mergeLink.SourceGuidHigh = reader.ReadInt64();
                mergeLink.SourceGuidLow = reader.ReadInt64();
                mergeLink.DestinationGuidHigh = reader.ReadInt64();
                mergeLink.DestinationGuidLow = reader.ReadInt64();
                mergeLink.Name = reader.ReadString();

                result.Add(mergeLink);
            }

            return result;
        }

        /// <summary>
        /// Field order on the wire is id, name, branch id, GUID halves, then changeset id.
        /// DeserializeLabels reads the same order, which differs from the Branch layout.
        /// </summary>
        static void SerializeLabels(PlasticBinaryWriter writer, List<BranchExplorerData.Label> labels)
        {
            writer.WriteInt32(labels.Count);
            foreach (BranchExplorerData.Label label in labels)
            {
                writer.WriteInt64(label.LabelId);
                writer.WriteString(label.Name);
                writer.WriteInt64(label.BrId);
                writer.WriteInt64(label.GuidHigh);
                writer.WriteInt64(label.GuidLow);
                writer.WriteInt64(label.CsetId);
            }
        }

        static List<BranchExplorerData.Label> DeserializeLabels(PlasticBinaryReader reader)
        {
            int count = reader.ReadInt32();
            List<BranchExplorerData.Label> result = new List<BranchExplorerData.Label>();

            for (int i = 0; i < count; i++)
            {
                BranchExplorerData.Label label = new BranchExplorerData.Label();
                label.LabelId = reader.ReadInt64();
                label.Name = reader.ReadString();
                label.BrId = reader.ReadInt64();
                label.GuidHigh = reader.ReadInt64();
                label.GuidLow = reader.ReadInt64();
                label.CsetId = reader.ReadInt64();

                result.Add(label);
            }

            return result;
        }

        /// <summary>
        /// Collects distinct non-empty SeidData values in a Dictionary used only as a set, whose
        /// values are always null. SerializeChangesets takes its indices from this same list via
        /// IndexOf, so the table and the indices agree whatever order Keys enumerates in.
        /// </summary>
        static List<String> GetSeidDatas(List<BranchExplorerData.Changeset> changesets)
        {
            Dictionary<String, Object> seidDatas = new Dictionary<string, object>();

            foreach (BranchExplorerData.Changeset changeset in changesets)
            {
                if (String.IsNullOrEmpty(changeset.SeidData))
                    continue;

                if (seidDatas.ContainsKey(changeset.SeidData))
                    continue;

                seidDatas.Add(changeset.SeidData, null);
            }

            return new List<string>(seidDatas.Keys);
        }

        /// <summary>
        /// Written before the payload and reset from the stream on Deserialize.
        /// </summary>
        public byte Version = 0;
    }
}
