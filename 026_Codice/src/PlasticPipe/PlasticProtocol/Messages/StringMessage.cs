/*
 * Provides two string messages: one holding a single string that may be null, and one holding an
 * array of strings preceded by its count.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class StringMessage : INetworkMessage
    {
        public byte Version = 0;

        public string Str;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // A leading true means a string follows; for null only false is written, and
            // Deserialize then leaves Str unassigned.
            writer.WriteBool(Str != null);
            if (Str != null)
            {
                writer.WriteString(Str);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            bool notNull = reader.ReadBoolean();
            if (notNull)
            {
                Str = reader.ReadString();
            }
        }
    }

    public class StringArrayResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public string[] Response;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // Response must be non-null because its Length is read; for three strings the stream
            // after the version holds 3 and then the three strings in order.
            writer.WriteInt32(Response.Length);
            for (int i = 0; i < Response.Length; i++)
            {
                writer.WriteString(Response[i]);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int arrayLength = reader.ReadInt32();
            List<string> response = new List<string>();
            for (int i = 0; i < arrayLength; i++)
            {
                response.Add(reader.ReadString());
            }
            Response = response.ToArray();
        }
    }

}
