/*
 * Carries a purge registration: a repository id and an optional list of per-extension purge
 * requests, each with an extension and a cutoff date. Serialize writes the version byte, the RepId
 * and then the request list, and Deserialize reads them back in that order.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Purge;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RegisterPurgeRequestMessage : INetworkMessage 
    {
        public RepId RepId;
        public List<PurgeFileTypeRequest> FileTypes;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            SerializePurgeFileTypeRequest(FileTypes, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            FileTypes = DeserializePurgeFileTypeRequest(reader);
        }

        static void SerializePurgeFileTypeRequest(
            List<PurgeFileTypeRequest> fileTypes,
            PlasticBinaryWriter writer)
        {
            // -1 stands for a null list, so the reader returns null rather than an empty list.
            if (fileTypes == null)
            {
                writer.WriteInt32(-1);
                return;
            }

            writer.WriteInt32(fileTypes.Count);

            foreach (PurgeFileTypeRequest fileTypeOption in fileTypes)
            {
                writer.WriteString(fileTypeOption.Extension);
                // Only ticks are sent, and the reader marks the rebuilt date as Utc regardless of
                // the Kind it had here.
                writer.WriteInt64(fileTypeOption.BeforeDateUtc.Ticks);
            }
        }

        static List<PurgeFileTypeRequest> DeserializePurgeFileTypeRequest(PlasticBinaryReader reader)
        {
            int count = reader.ReadInt32();

            if (count == -1)
                return null;

            List<PurgeFileTypeRequest> requests = new List<PurgeFileTypeRequest>();

            for (int i = 0; i < count; i ++)
            {
                // C# evaluates arguments left to right, so the extension string is read before the
                // ticks, matching the writer's order.
                requests.Add(new PurgeFileTypeRequest(reader.ReadString(),
                    new System.DateTime(reader.ReadInt64(), System.DateTimeKind.Utc)));
            }

            return requests;
        }

        public byte Version = 0;
    }
}
