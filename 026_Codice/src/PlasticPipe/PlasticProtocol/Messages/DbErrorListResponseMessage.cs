/*
 * Network response carrying a list of error strings, encoded as the version byte, an Int32 count
 * and then each string in turn.
 */
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class DbErrorListResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public IList ErrorList;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // ErrorList must be non-null here. The foreach casts every element to string, so a
            // non-string element throws InvalidCastException.
            writer.WriteInt32(ErrorList.Count);
            foreach (string error in ErrorList)
                writer.WriteString(error);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int count = reader.ReadInt32();
            ErrorList = new List<string>();

            // A count of 0 leaves ErrorList as an empty list rather than null, and a negative
            // count does the same because the loop never runs. For example, a count of 2 reads two
            // strings.
            if (count == 0)
                return;

            for (int i = 0; i < count; i++)
                ErrorList.Add(reader.ReadString());
        }
    }
}
