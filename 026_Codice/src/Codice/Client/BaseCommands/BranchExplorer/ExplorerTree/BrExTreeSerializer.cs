/*
 * Writes a BrExTree to a binary stream and reads it back in a fixed order: repository info, links,
 * Guid-keyed changesets, Guid-keyed branches, then labels. Deserialize reads the sections in the
 * same order and resolves references along the way. Changesets get a Guid index of the links,
 * branches reuse the changeset instances already read, and labels refer to both. The links' own
 * changeset references are filled in last, because changesets come after links in the stream. Each
 * collection is written by the nested Serializer and read by the nested Deserializer as an Int32
 * count followed by its entries.
 */
using System;
using System.Collections.Generic;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerData;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
namespace Codice.Client.BaseCommands.BranchExplorer.ExplorerTree
{
    public class BrExTreeSerializer
    {
        /// <summary>
        /// The order of these five writes must match the reads in Deserialize; if one changes, the
        /// other must change with it.
        /// </summary>
        public void Serialize(BrExTree brExTree, PlasticBinaryWriter bw)
        {
            if (brExTree == null)
            {
                // A null tree raises an exception instead of writing nothing, because Deserialize
                // reads no marker for an absent tree.
                throw new NotImplementedException(
                    "Serializing a null BrEx is not allowed");
            }

            SortedList<Guid, BrExBranch> indexedBranches;
            Dictionary<Guid, BrExChangeset> indexedChangesets;
            // The tree supplies Guid-keyed indexes. The Guid keys are written out so that the
            // objects read back can be matched to one another.
            brExTree.ObtainIndexesForSerialization(out indexedBranches, out indexedChangesets);

            SerializedObjectManager.SerializeClientSideRepositoryInfo(brExTree.GetMainRepInfo(), bw);
            Serializer.SerializeLinks(brExTree.GetLinks(), bw);
            Serializer.SerializeIndexedChangesets(indexedChangesets, bw);
            Serializer.SerializeIndexedBranches(indexedBranches, bw);
            Serializer.SerializeLabels(brExTree.GetLabels(), bw);
        }

        /// <summary>
        /// Returns null only for a null reader; otherwise it consumes the sections in the order
        /// Serialize wrote them.
        /// </summary>
        public BrExTree Deserialize(PlasticBinaryReader br)
        {
            if (br == null)
                return null;

            var repInfo = SerializedObjectManager.DeserializeClientSideRepositoryInfo(br);
            List<SerializedBrExLink> serializedLinks = Deserializer.DeserializeLinks(br);
            // Links are indexed by Guid so that changesets and branches can resolve link
            // references while they are being read.
            Indexed<SerializedBrExLink> indexedLinks = GetIndexedLinks(serializedLinks);

            //Deserialize all links first to be used as a reference field in changesets
            Dictionary<Guid, BrExChangeset> indexedChangesets = Deserializer.DeserializeIndexedChangesets(br, indexedLinks);

            List<BrExChangeset> changesets = new List<BrExChangeset>(indexedChangesets.Values);

            // The sorted list is a separate copy in date order for the builder, while the
            // dictionary keeps lookup by Guid.
            changesets.Sort(new BrExChangesetDateComparer());

            //Deserialize branches: each branch will hold changesets that have already been deserialized, so we will not create more instances of a given changeset
            SortedList<Guid, BrExBranch> indexedBranches = Deserializer.DeserializeIndexedBranches(
                br,
                Indexed<BrExChangeset>.FromDictionary(indexedChangesets), indexedLinks);

            //Deserialize the labels: this will be done after having deserialized the branch hierarchy to be able to reference
            //the parent branch
            List<BrExLabel> labels = Deserializer.DeserializeLabels(
                br,
                Indexed<BrExBranch>.FromSortedList(indexedBranches),
                Indexed<BrExChangeset>.FromDictionary(indexedChangesets));

            //The links are deserialized before the changesets, so their references
            //to the changesets are not available yet. Once we have all the links and the changesets deserialized
            //we can fill the references here.
            UpdateReferencesToLinks(serializedLinks, indexedChangesets);

            // The builder gets both the Guid-indexed collections and the date-sorted changesets,
            // plus the links as their base type.
            return BrExTreeBuilder.BuildFromSerializedData(
                repInfo, indexedBranches, indexedChangesets, changesets, labels, Cast(serializedLinks));
        }

        /// <summary>
        /// Builds a List&lt;BrExLink&gt; holding the same link instances, because a
        /// List&lt;SerializedBrExLink&gt; cannot be passed where a List&lt;BrExLink&gt; is
        /// expected.
        /// </summary>
        static List<BrExLink> Cast(List<SerializedBrExLink> list)
        {
            List<BrExLink> links = new List<BrExLink>();
            foreach (SerializedBrExLink serializedLink in list)
            {
                links.Add(serializedLink);
            }
            return links;
        }

        /// <summary>
        /// If two links share a Guid, the later one replaces the earlier in the index, while the
        /// list still holds both.
        /// </summary>
        static Indexed<SerializedBrExLink> GetIndexedLinks(List<SerializedBrExLink> links)
        {
            var indexedLinks = new Dictionary<Guid, SerializedBrExLink>();
            foreach (SerializedBrExLink link in links)
                indexedLinks[link.Guid] = link;
            return Indexed<SerializedBrExLink>.FromDictionary(indexedLinks);
        }

        /// <summary>
        /// TryGetValue leaves a changeset null when its Guid is not in the index, so FillReferences
        /// can receive a null source, a null destination or null interval ends.
        /// </summary>
        static void UpdateReferencesToLinks(
            List<SerializedBrExLink> links,
            Dictionary<Guid, BrExChangeset> indexedChangesets)
        {
            foreach(SerializedBrExLink link in links)
            {
                BrExChangeset source;
                indexedChangesets.TryGetValue(link.SourceChangesetGuid, out source);

                BrExChangeset destination;
                indexedChangesets.TryGetValue(link.DestinationChangesetGuid, out destination);

                BrExChangesetInterval mergeInterval = null;
                // A merge interval is created only when the link carries a serialized one;
                // otherwise null is passed.
                if(link.SerializedMergeInterval != null)
                {
                    mergeInterval = new BrExChangesetInterval();
                    // The initial and final changesets are written straight into the interval's
                    // fields through out, and an unknown Guid leaves that field null.
                    indexedChangesets.TryGetValue(link.SerializedMergeInterval.InitialChangesetGuid, out mergeInterval.InitialChangeset);
                    indexedChangesets.TryGetValue(link.SerializedMergeInterval.FinalChangesetGuid, out mergeInterval.FinalChangeset);
                }

                BrExLink.LinkSerializationBuilder.FillReferences(link, source, destination, mergeInterval);
            }
        }

        static class Deserializer
        {
            internal static List<SerializedBrExLink> DeserializeLinks(PlasticBinaryReader br)
            {
                List<SerializedBrExLink> links = new List<SerializedBrExLink>();
                // The count comes first; zero or a negative count gives an empty list.
                int linksCount = br.ReadInt32();
                for (int i = 0; i < linksCount; i++)
                {
                    links.Add(BrExSerialization.Deserializer.DeserializeBrExLink(br));
                }
                return links;
            }

            internal static Dictionary<Guid, BrExChangeset> DeserializeIndexedChangesets(PlasticBinaryReader br, Indexed<SerializedBrExLink> indexedLinks)
            {
                int indexedChangesetsCount = br.ReadInt32();
                // Dictionary.Add throws if a Guid appears twice in the stream, and a negative
                // count throws when the capacity is set.
                var indexedChangesets = new Dictionary<Guid, BrExChangeset>(indexedChangesetsCount);

                for (int i = 0; i < indexedChangesetsCount; i++)
                {
                    Guid indexKey = SerializedObjectManager.DeserializeGUID(br);
                    // Each changeset receives the link index so it can resolve its links by Guid.
                    BrExChangeset value = BrExSerialization.Deserializer.DeserializeBrExChangeset(br, indexedLinks);
                    indexedChangesets.Add(indexKey, value);
                }

                return indexedChangesets;
            }

            internal static SortedList<Guid, BrExBranch> DeserializeIndexedBranches(
                PlasticBinaryReader br,
                Indexed<BrExChangeset> indexedChangesets,
                Indexed<SerializedBrExLink> indexedLinks)
            {
                int indexedBranchesCount = br.ReadInt32();
                // SortedList keeps branches in Guid order; Add throws on a duplicate Guid.
                var indexedBranches = new SortedList<Guid, BrExBranch>(indexedBranchesCount);

                for (int i = 0; i < indexedBranchesCount; i++)
                {
                    Guid indexKey = SerializedObjectManager.DeserializeGUID(br);
                    // Branches look up changesets in the index rather than reading them again, so
                    // each changeset exists as a single instance.
                    BrExBranch value = BrExSerialization.Deserializer.DeserializeBrExBranch(br, indexedChangesets, indexedLinks);
                    indexedBranches.Add(indexKey, value);
                }

                return indexedBranches;
            }

            internal static List<BrExLabel> DeserializeLabels(
                PlasticBinaryReader br,
                Indexed<BrExBranch> indexedBranches,
                Indexed<BrExChangeset> indexedChangesets)
            {
                int labelsCount = br.ReadInt32();
                var labels = new List<BrExLabel>(labelsCount);

                for (int i = 0; i < labelsCount; i++)
                {
                    // Labels are read last because they refer to branches and changesets that must
                    // already be indexed.
                    labels.Add(BrExSerialization.Deserializer.DeserializeBrExLabel(
                        br, indexedBranches, indexedChangesets));
                }

                return labels;
            }
        }

        static class Serializer
        {
            internal static void SerializeIndexedBranches(
                SortedList<Guid, BrExBranch> indexedBranches,
                PlasticBinaryWriter bw)
            {
                // SortedList enumerates in key order, so branches are written sorted by Guid.
                bw.WriteInt32(indexedBranches.Count);
                foreach (KeyValuePair<Guid, BrExBranch> brExBranch in indexedBranches)
                {
                    SerializedObjectManager.SerializeGUID(brExBranch.Key, bw);
                    BrExSerialization.Serializer.SerializeBrExBranch(brExBranch.Value, bw);
                }
            }
            internal static void SerializeIndexedChangesets(Dictionary<Guid, BrExChangeset> indexedChangesets, PlasticBinaryWriter bw)
            {
                bw.WriteInt32(indexedChangesets.Count);
                // Dictionary enumeration order is unspecified, but the reader keys each entry by
                // its Guid, so the order does not matter.
                foreach (KeyValuePair<Guid, BrExChangeset> brExChangeset in indexedChangesets)
                {
                    SerializedObjectManager.SerializeGUID(brExChangeset.Key, bw);
                    BrExSerialization.Serializer.SerializeBrExChangeset(brExChangeset.Value, bw);
                }
            }
            internal static void SerializeLabels(List<BrExLabel> labels, PlasticBinaryWriter bw)
            {
                // Labels are written without a Guid key, and the reader collects them by position
                // into a list.
                bw.WriteInt32(labels.Count);
                foreach (BrExLabel label in labels)
                {
                    BrExSerialization.Serializer.SerializeBrExLabel(label, bw);
                }
            }
            internal static void SerializeLinks(List<BrExLink> links, PlasticBinaryWriter bw)
            {
                // Links are also written by position; the reader builds its Guid index from each
                // link's own Guid.
                bw.WriteInt32(links.Count);
                foreach (BrExLink link in links)
                {
                    BrExSerialization.Serializer.SerializeBrExLink(link, bw);
                }
            }
        }
    }
}
