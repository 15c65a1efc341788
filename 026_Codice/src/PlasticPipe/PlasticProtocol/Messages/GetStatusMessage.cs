/*
 * Encodes a GUID and, for version 1, a 16-bit request source. Version defaults to 1 for new
 * messages, while Deserialize accepts 0 or 1.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetStatusMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeGUID(Guid, writer);
            // The source is written and read back only for version 1.
            if (Version == 1)
                writer.WriteInt16((short)Source);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);
            Guid = SerializedObjectManager.DeserializeGUID(reader);

            if (Version == 1)
            {
                Source = (ReplicationStatus.RequestSource)reader.ReadInt16();
                return;
            }

            // Version 0 data carries no source, so it is inferred. The default is Client, and it
            // becomes Server only when the current call context is initialized with an
            // organization and its machine name begins with "Server:".
            Source = ReplicationStatus.RequestSource.Client;
            if (CmCallContext.Current.IsInitializedWithOrganization())
            {
                if (CmCallContext.Current.GetMachineName().StartsWith("Server:"))
                    Source = ReplicationStatus.RequestSource.Server;
            }
        }

        public byte Version = 1;
        public Guid Guid;
        public ReplicationStatus.RequestSource Source;
    }
}
