/*
 * Saves merge results and solved-conflict lists to a file and loads them back, including the
 * client-only data carried by ClientWritableXlinkConflict. The main object is written first with
 * BinaryFormatter. Next come the client writable xlink conflicts found at the top level, each with
 * its resolved conflicts, merge source and merge result, and then the nested ones level by level,
 * breadth-first, with each level prefixed by its count. Deserialize reads in the same order and
 * puts the client objects it reads in place of the plain WritableXlinkConflict entries in the
 * restored lists, so the writer and the reader must walk the lists identically. The shared helpers
 * at the bottom decide which lists are walked.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;

using Codice.Client.Commands.Merge;

namespace Codice.Client.BaseCommands
{
    internal static class SerializeWithClientWritableXlinks
    {
        internal static class Serialize
        {
            /// <summary>
            /// The file is created or truncated, so any earlier content is lost.
            /// </summary>
            internal static void ForMergeResult(string resultFile, MergeResult mergeResult)
            {
                using (Stream s = File.Open(
                    resultFile, FileMode.Create, FileAccess.Write))
                {
                    BinaryFormatter bFormatter = new BinaryFormatter();

                    bFormatter.Serialize(s, mergeResult);

                    // With no writable xlink conflicts only the formatter payload is written,
                    // which matches the early return in Deserialize.ForMergeResult.
                    if (!HasWritableXlinkConflictsInMergeResult(mergeResult))
                        return;
            
                    SerializeClientWritableXLinks(
                        s, bFormatter, mergeResult.ResultConflicts.WritableXlinkConflicts);
                }
            }

            /// <summary>
            /// Unlike ForMergeResult, the client xlink section is always attempted, and
            /// SerializeClientWritableXLinks returns at once for a null or empty list.
            /// </summary>
            internal static void ForSolvedConflicts(string resultFile, IList solvedConflicts)
            {
                using (Stream s = File.Open(
                    resultFile, FileMode.Create, FileAccess.Write))
                {
                    BinaryFormatter bFormatter = new BinaryFormatter();

                    bFormatter.Serialize(s, solvedConflicts);

                    SerializeClientWritableXLinks(
                        s, bFormatter, solvedConflicts);
                }
            }

            /// <summary>
            /// Top-level entries carry no count, because the reader finds them by their position in
            /// the list it has just deserialized. All top-level entries are written first, then a
            /// separate breadth-first walk for each one writes its nested levels.
            /// </summary>
            static void SerializeClientWritableXLinks(
                Stream stream, BinaryFormatter bFormatter, IList originalConflicts)
            {
                if (originalConflicts == null || originalConflicts.Count == 0)
                    return;

                // One SerializedObjectManager with its Hashtable is used for every conflict in the
                // file, and the reader builds an identical one.
                Hashtable bridgeTable = new Hashtable();
                SerializedObjectManager serializator = new SerializedObjectManager(
                    bridgeTable, true, true);

                // Unicode encoding must match the PlasticBinaryReader built in
                // DeserializeClientWritableXLinks.
                PlasticBinaryWriter writer = new PlasticBinaryWriter(stream, Encoding.Unicode);

                List<ClientWritableXlinkConflict> topLevelClientWritableConflicts =
                    new List<ClientWritableXlinkConflict>();

                // Top-level entries are written in list order, which is the order in which the
                // reader puts them back by index.
                for (int i = 0; i < originalConflicts.Count; ++i)
                {
                    if (!(originalConflicts[i] is ClientWritableXlinkConflict))
                        continue;

                    ClientWritableXlinkConflict clientWritableConflict =
                        (ClientWritableXlinkConflict)originalConflicts[i];

                    SerializeClientWritableXLink(
                        clientWritableConflict, stream, bFormatter, serializator, writer);

                    topLevelClientWritableConflicts.Add(clientWritableConflict);
                }

                // Each top-level conflict gets its own queue, so its whole subtree is written
                // before the next conflict's subtree starts.
                foreach (ClientWritableXlinkConflict topLevelConflict in topLevelClientWritableConflicts)
                {
                    Queue<List<IList>> conflictListsToTraverse =
                        new Queue<List<IList>>();

                    QueueListsWhereInnerClientWritablesMayExist(topLevelConflict, conflictListsToTraverse);

                    SerializeClientWritableXLinkSubTree(conflictListsToTraverse,
                        stream, bFormatter, serializator, writer);
                }
            }

            /// <summary>
            /// Each dequeued item is the group of lists that belongs to one conflict. The client
            /// conflicts found in that group form one level, written as a count followed by the
            /// entries. Example: a group whose lists hold A, and A plus B, writes 2, then A, then
            /// B, because the duplicate A is dropped.
            /// </summary>
            static void SerializeClientWritableXLinkSubTree(
                Queue<List<IList>> conflictListsToTraverse,
                Stream stream, BinaryFormatter bFormatter,
                SerializedObjectManager serializator, PlasticBinaryWriter writer)
            {
                while (conflictListsToTraverse.Count > 0)
                {
                    List<IList> currentChildLists = conflictListsToTraverse.Dequeue();

                    List<ClientWritableXlinkConflict> currentLevelClientWritableConflicts =
                        new List<ClientWritableXlinkConflict>();

                    // collect all ClientWritableXlinkConflicts in currentChildLists
                    // queue any inner ClientWritableXlinkConflicts list for later traversal
                    foreach (IList childList in currentChildLists)
                    {
                        // Items are cast to MergeConflict here, so every entry in these lists must
                        // be a MergeConflict.
                        foreach (CM.Common.Merge.MergeConflict conflict in childList)
                        {
                            if (!(conflict is ClientWritableXlinkConflict))
                                continue;

                            ClientWritableXlinkConflict clientWritableConflict =
                                (ClientWritableXlinkConflict)conflict;

                            // A conflict that appears twice by Equals is written once, but its
                            // inner lists are queued for every occurrence, and the reader also
                            // queues once per matching occurrence.
                            if (!currentLevelClientWritableConflicts.Contains(clientWritableConflict))
                                currentLevelClientWritableConflicts.Add(clientWritableConflict);

                            QueueListsWhereInnerClientWritablesMayExist(clientWritableConflict,
                                conflictListsToTraverse);
                        }
                    }

                    // write number of conflicts in currentLevelClientWritableConflicts
                    writer.WriteInt32(currentLevelClientWritableConflicts.Count);

                    // write all conflicts in currentLevelClientWritableConflicts
                    foreach (ClientWritableXlinkConflict currentLevelClientWritableConflict in
                            currentLevelClientWritableConflicts)
                    {
                        ClientWritableXlinkConflict clientWritableConflict =
                            currentLevelClientWritableConflict;
                        SerializeClientWritableXLink(
                            clientWritableConflict, stream, bFormatter, serializator, writer);
                    }
                }
            }

            /// <summary>
            /// The fields are written in this order: conflict, resolved conflicts, merge source,
            /// merge result. DeserializeClientWritableXLink must read them in the same order. The
            /// first two go through the PlasticBinaryWriter and the last two through
            /// BinaryFormatter on the same stream.
            /// </summary>
            static void SerializeClientWritableXLink(
                ClientWritableXlinkConflict clientWritableXlinkConflict,
                Stream stream, BinaryFormatter bFormatter,
                SerializedObjectManager serializator, PlasticBinaryWriter writer)
            {
                serializator.SerializeMergeConflict(clientWritableXlinkConflict, writer);

                clientWritableXlinkConflict.ResolvedConflicts.Serialize(writer);

                bFormatter.Serialize(stream, clientWritableXlinkConflict.XlinkMergeSource);

                bFormatter.Serialize(stream, clientWritableXlinkConflict.XlinkMergeResult);
            }
        }

        internal static class Deserialize
        {
            /// <summary>
            /// An empty file gives a null result instead of an error.
            /// </summary>
            internal static MergeResult ForMergeResult(string resultFile)
            {
                MergeResult mergeResult = null;

                using (Stream inputStream = File.Open(
                    resultFile, FileMode.Open, FileAccess.Read))
                {
                    if (inputStream.Length == 0)
                        return mergeResult;

                    BinaryFormatter binaryFormatter = new BinaryFormatter();

                    // The MergeResult comes first in the stream, so it must be read before any
                    // client xlink data.
                    mergeResult = (MergeResult)binaryFormatter.Deserialize(inputStream);

                    if (!HasWritableXlinkConflictsInMergeResult(mergeResult))
                        return mergeResult;

                    DeserializeClientWritableXLinks(
                        inputStream, binaryFormatter, mergeResult.ResultConflicts.WritableXlinkConflicts);
                }

                return mergeResult;
            }

            internal static IList ForSolvedConflicts(string resultFile)
            {
                IList solvedConflicts;

                using (Stream inputStream = File.Open(
                    resultFile, FileMode.Open, FileAccess.Read))
                {
                    // An empty file gives an empty list here, whereas ForMergeResult returns null.
                    if (inputStream.Length == 0)
                        return new ArrayList(0);

                    BinaryFormatter binaryFormatter = new BinaryFormatter();

                    // The call below replaces list entries in place, so the returned list holds
                    // the client objects.
                    solvedConflicts = (IList)binaryFormatter.Deserialize(inputStream);

                    DeserializeClientWritableXLinks(
                        inputStream, binaryFormatter, solvedConflicts);
                }

                return solvedConflicts;
            }

            /// <summary>
            /// Each WritableXlinkConflict in the restored list is replaced, at its own index, by
            /// the next client conflict read from the stream, matching the entries the writer
            /// emitted in list order.
            /// </summary>
            static void DeserializeClientWritableXLinks(
                Stream stream, BinaryFormatter bFormatter, IList originalConflictsToRestore)
            {
                if (originalConflictsToRestore == null || originalConflictsToRestore.Count == 0)
                    return;

                Hashtable bridgeTable = new Hashtable();
                SerializedObjectManager serializator = new SerializedObjectManager(
                    bridgeTable, true, true);

                PlasticBinaryReader reader = new PlasticBinaryReader(stream, Encoding.Unicode);

                List<ClientWritableXlinkConflict> topLevelClientWritableConflicts =
                    new List<ClientWritableXlinkConflict>();

                for (int i = 0; i < originalConflictsToRestore.Count; ++i)
                {
                    if(!(originalConflictsToRestore[i] is WritableXlinkConflict))
                        continue;

                    ClientWritableXlinkConflict clientWritableConflict =
                        DeserializeClientWritableXLink(stream, bFormatter, serializator, reader);

                    originalConflictsToRestore[i] = clientWritableConflict;

                    topLevelClientWritableConflicts.Add(clientWritableConflict);
                }

                // Subtrees are read in the same order as the top-level conflicts, which mirrors
                // the writer.
                foreach(ClientWritableXlinkConflict topLevelConflict in topLevelClientWritableConflicts)
                {
                    Queue<List<IList>> conflictListsToTraverse =
                        new Queue<List<IList>>();

                    QueueListsWhereInnerClientWritablesMayExist(topLevelConflict, conflictListsToTraverse);

                    DeserializeClientWritableXLinkSubTree(conflictListsToTraverse,
                        stream, bFormatter, serializator, reader);
                }
            }

            /// <summary>
            /// For each queued group, reads the level count and that many conflicts. It then
            /// replaces each WritableXlinkConflict in the group's lists with the read object that
            /// Equals it, and queues that object's own lists for the next level.
            /// </summary>
            static void DeserializeClientWritableXLinkSubTree(
                Queue<List<IList>> conflictListsToTraverse,
                Stream stream, BinaryFormatter bFormatter,
                SerializedObjectManager serializator, PlasticBinaryReader reader)
            {
                while (conflictListsToTraverse.Count > 0)
                {
                    ClientWritableXlinkConflict currentClientWritableConflict;
                    List<IList> currentChildLists = conflictListsToTraverse.Dequeue();

                    List<ClientWritableXlinkConflict> currentLevelClientWritableConflicts;

                    // read number of conflicts in currentLevelClientWritableConflicts and init list
                    int numClientWritableConflictsInCurrentLevel =
                        reader.ReadInt32();
                    currentLevelClientWritableConflicts =
                        new List<ClientWritableXlinkConflict>(numClientWritableConflictsInCurrentLevel);

                    // read all conflicts in currentLevelClientWritableConflicts
                    for (int i = 0; i <
                        numClientWritableConflictsInCurrentLevel; ++i)
                    {
                        currentClientWritableConflict =
                            DeserializeClientWritableXLink(stream, bFormatter, serializator, reader);

                        currentLevelClientWritableConflicts.Add(currentClientWritableConflict);
                    }

                    // for each WritableXlinkConflict in currentChildLists get the corresponding
                    // deserialized clientWritableConflict and update in its lists
                    // also, queue inner WritableXlinkConflicts so we iterate on those lists
                    // and update deserialized pointers
                    foreach (IList childList in currentChildLists)
                    {
                        for (int i = 0; i < childList.Count; ++i)
                        {
                            if (!(childList[i] is WritableXlinkConflict))
                                continue;

                            WritableXlinkConflict originalWritableXlinkConflict =
                                childList[i] as WritableXlinkConflict;

                            // The entry is first converted to a client conflict so it can be
                            // compared with the read ones. If none of them match, the converted
                            // copy stays in the list.
                            ClientWritableXlinkConflict clientWritableXlinkConflict =
                                ClientWritableXlinkConflict.ConvertCommonToClient(originalWritableXlinkConflict);

                            childList[i] = clientWritableXlinkConflict;

                            // Every read conflict is checked, so an entry equal to several of them
                            // ends up holding the last match, and lists are queued for each match.
                            for (int j = 0; j < currentLevelClientWritableConflicts.Count; ++j)
                            {
                                ClientWritableXlinkConflict clientWritableConflict = currentLevelClientWritableConflicts[j];

                                if (!clientWritableXlinkConflict.Equals(clientWritableConflict))
                                    continue;

                                childList[i] = clientWritableConflict;
                                QueueListsWhereInnerClientWritablesMayExist(
                                    clientWritableConflict, conflictListsToTraverse);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Reads the four parts in the order SerializeClientWritableXLink wrote them,
            /// converting the deserialized conflict to its client form before filling in the rest.
            /// </summary>
            static ClientWritableXlinkConflict DeserializeClientWritableXLink(
                Stream stream, BinaryFormatter bFormatter,
                SerializedObjectManager serializator, PlasticBinaryReader reader)
            {
                ClientWritableXlinkConflict clientWritableXlinkConflict =
                    ClientWritableXlinkConflict.ConvertCommonToClient((WritableXlinkConflict)
                        (serializator.DeserializeMergeConflict(reader)));

                clientWritableXlinkConflict.ResolvedConflicts.Deserialize(reader);

                clientWritableXlinkConflict.XlinkMergeSource =
                    (MergeSource)bFormatter.Deserialize(stream);

                clientWritableXlinkConflict.XlinkMergeResult =
                    (MergeResult)bFormatter.Deserialize(stream);

                return clientWritableXlinkConflict;
            }
        }

        /// <summary>
        /// True only when the result, its conflict set and its writable xlink list are all non-null
        /// and the list has entries.
        /// </summary>
        static bool HasWritableXlinkConflictsInMergeResult(MergeResult mergeResult)
        {
            return mergeResult != null &&
                   mergeResult.ResultConflicts != null &&
                   mergeResult.ResultConflicts.WritableXlinkConflicts != null &&
                   mergeResult.ResultConflicts.WritableXlinkConflicts.Count != 0;
        }

        /// <summary>
        /// Queues, as one group, the lists that can hold nested client conflicts: always the
        /// resolved conflicts, plus the xlink merge result's writable xlink conflicts when that
        /// list is present and non-empty.
        /// </summary>
        static void QueueListsWhereInnerClientWritablesMayExist(
            ClientWritableXlinkConflict clientWritableConflict,
            Queue<List<IList>> conflictListsToTraverse)
        {
            List<IList> currentChildLists = new List<IList>();

            currentChildLists.Add(clientWritableConflict.ResolvedConflicts);

            if (HasWritableXlinkConflictsInMergeResult(
                    clientWritableConflict.XlinkMergeResult))
            {
                currentChildLists.Add(
                    clientWritableConflict.XlinkMergeResult.ResultConflicts.WritableXlinkConflicts);
            }

            conflictListsToTraverse.Enqueue(currentChildLists);
        }
    }
}
