/*
 * Sends a list of differences in three parts: a count, each difference written through a
 * SerializedObjectManager that collects SEIDs into a table, and finally that table. Reading
 * mirrors this: it appends the differences to the caller's list, then resolves their SEID fields
 * against the trailing array. Both directions log how many differences they handled and the
 * elapsed milliseconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Merge;
using Codice.LogWrapper;

namespace PlasticPipe.PlasticProtocol.Messages.Serialization
{
    public static class SerializedDifferenceList
    {
        public static void Serialize<T>(
            List<T> differences, PlasticBinaryWriter writer) where T : Difference
        {
            // Null and empty lists both write only a zero count, so a null list reaches the reader
            // as no entries.
            if (differences == null || differences.Count == 0)
            {
                writer.WriteInt32(0);
                return;
            }

            int start = Environment.TickCount;

            writer.WriteInt32(differences.Count);

            Hashtable seidList = new Hashtable();

            SerializedObjectManager manager = new SerializedObjectManager(
                seidList, true, true);

            SerializationHelper helper = new SerializationHelper();

            foreach (T diff in differences)
                manager.SerializeDifference(diff, writer);

            helper.SerializeSEIDHashtable(seidList, writer);

            mLog.InfoFormat("Serialized {0} Differences in {1} ms.",
                differences.Count, Environment.TickCount - start);
        }

        public static void Deserialize<T>(
            List<T> destination, PlasticBinaryReader reader) where T : Difference
        {
            // A null reader leaves destination unchanged.
            if (reader == null)
                return;

            int start = Environment.TickCount;

            int diffCount = reader.ReadInt32();

            // A zero count ends the read with no SEID array after it, which matches the writer's
            // empty case.
            if (diffCount == 0)
                return;

            SerializedObjectManager manager = new SerializedObjectManager(
                null, true, true);

            SerializationHelper helper = new SerializationHelper();

            int i;
            // Entries are appended after whatever destination already holds. The cast to T throws
            // if the stream contains a difference of another type.
            for (i = 0; i < diffCount; i++)
                destination.Add((T)manager.DeserializeDifference(reader));

            SEID[] seidArray = helper.DeserializeSEIDArray(reader);

            // Resolves only the entries added by this call.
            for (i = destination.Count - diffCount; i < destination.Count; i++)
            {
                Difference d = destination[i];

                helper.ResolveSEIDFielsDifference(d, seidArray);
            }

            mLog.InfoFormat("Deserialized {0} Differences in {1} ms.",
                destination.Count, Environment.TickCount - start);
        }

        static readonly ILog mLog = LogManager.GetLogger("Serialization");
    }
}
