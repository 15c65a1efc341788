/*
 * Returns a server's instance id, which is optional: a boolean presence flag precedes the GUID.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ServerInstanceIdResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        public object InstanceId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            writer.WriteBool(InstanceId != null);
            if (InstanceId != null)
            {
                // InstanceId is typed object but must hold a boxed Guid here, or the cast throws
                // InvalidCastException.
                SerializedObjectManager.SerializeGUID((Guid)InstanceId, writer);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // When the flag is false, InstanceId keeps whatever value it had before Deserialize
            // ran.
            if (reader.ReadBoolean())
            {
                InstanceId = SerializedObjectManager.DeserializeGUID(reader);
            }
        }
    }
}
