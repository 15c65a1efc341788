/*
 * Encodes a lock-listing request whose layout grows with its version. Version 0 carries nothing
 * after the version byte, version 1 adds the repository id, and version 2 adds a one-byte
 * ListLockOptions value. On read, any field a version lacks is filled with a default, so callers
 * always get a RepId and Options.
 */
using System;


using PlasticPipe.PlasticProtocol.Messages;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ListLocksMessage : INetworkMessage
    {
        public byte Version = 2;

        public RepId RepId;
        public ListLockOptions Options;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            if (Version == 0)
                return;

            SerializedObjectManager.SerializeRepId(RepId, writer);

            if (Version == 1)
                return;

            // Options is narrowed to a byte, so its values must fit in 0 to 255 to survive the
            // round trip.
            writer.WriteByte((byte)Options);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            // Called with bounds 0 and 2. A version-0 sender yields RepId.Invalid and OnlyLocked;
            // a version-1 sender keeps its RepId but still yields OnlyLocked.
            Version = MethodVersion.DeserializedCheckVersion(reader, 0, 2);

            if (Version == 0)
            {
                RepId = RepId.Invalid;
                Options = ListLockOptions.OnlyLocked;
                return;
            }

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            if (Version == 1)
            {
                Options = ListLockOptions.OnlyLocked;
                return;
            }

            Options = (ListLockOptions)reader.ReadByte();
        }
    }
}
