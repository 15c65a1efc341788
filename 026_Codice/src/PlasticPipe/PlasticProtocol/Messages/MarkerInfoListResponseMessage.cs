/*
 * Carries an array of MarkerInfo objects, encoded as an Int32 count, then each marker in turn,
 * then a single SEID table shared by all markers. On reading, every marker is decoded first, then
 * the SEID array, and each marker's Owner is resolved against that array, so the order of these
 * sections must not change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;

using PlasticPipe;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class MarkerInfoListResponseMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializeMarkerInfoArray(MarkerInfoList, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            MarkerInfoList = DeserializeMarkerInfoArray(reader);
        }

        public static void SerializeMarkerInfoArray(MarkerInfo[] mkInfos, PlasticBinaryWriter writer)
        {
            // Null and empty arrays both write only a zero count with no SEID table, and both read
            // back as an empty array.
            if (mkInfos == null || mkInfos.Length == 0)
            {
                writer.WriteInt32(0);
                return;
            }

            writer.WriteInt32(mkInfos.Length);

            // The table is passed to the object manager before any marker is written and
            // serialized only after the last one. Whatever the manager records in it during marker
            // serialization therefore goes out as one block.
            Hashtable seidTable = new Hashtable();

            SerializedObjectManager objectManager = new SerializedObjectManager(seidTable, true, true);

            foreach (MarkerInfo mkInfo in mkInfos)
                objectManager.SerializeMarkerInfo(mkInfo, writer);

            var helper = new SerializationHelper();
            helper.SerializeSEIDHashtable(seidTable, writer);
        }

        public static MarkerInfo[] DeserializeMarkerInfoArray(PlasticBinaryReader reader)
        {
            int length = reader.ReadInt32();

            if (length < 0)
                throw new InvalidDataException(
                    string.Format("Invalid marker list length {0}.", length));

            if (length == 0)
                return new MarkerInfo[0];

            List<MarkerInfo> readInfos = new List<MarkerInfo>();

            SerializedObjectManager objectManager =
                new SerializedObjectManager(new Hashtable(), true, true);

            for (int i = 0; i < length; i++)
            {
                // The as cast yields null for a decoded object that is not a MarkerInfo; such null
                // entries stay in the array and are skipped when owners are resolved.
                readInfos.Add(objectManager.DeserializeMarkerInfo(reader) as MarkerInfo);
            }

            MarkerInfo[] mkInfos = readInfos.ToArray();

            var helper = new SerializationHelper();
            SEID[] seids = helper.DeserializeSEIDArray(reader);
            foreach (MarkerInfo mkInfo in mkInfos)
            {
                if (mkInfo == null)
                    continue;

                mkInfo.Owner = helper.ResolveSEIDField(mkInfo.Owner, seids);
            }

            return mkInfos;
        }

        public byte Version = 0;
        public MarkerInfo[] MarkerInfoList;
    }
}
