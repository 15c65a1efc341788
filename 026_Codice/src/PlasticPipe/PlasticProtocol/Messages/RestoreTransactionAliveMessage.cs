/*
 * Carries a version byte and an optional Int32 TimeOut, with -1 as the value when none was sent.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Version 1 appends a 32-bit timeout, which Serialize writes unless Version is 0; Version
    /// defaults to 1.
    /// </summary>
    public class RestoreTransactionAliveMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            if (Version != 0)
                writer.WriteInt32(TimeOut);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZeroOrOne(reader);

            // Reset before the version test so that version 0 input, which has no timeout field,
            // leaves TimeOut at -1 rather than at a previous value.
            TimeOut = -1;

            if (Version == 1)
            {
                TimeOut = reader.ReadInt32();
            }
        }

        public byte Version = 1;
        public int TimeOut = -1;
    }
}
