/*
 * Defines link messages: two requests that look up one link in a repository by numeric id or by
 * name, a request naming only a repository, and two responses carrying a single LinkInfo or an
 * array of them. Every message starts with a version byte written by MethodVersion.Serialize and
 * read back through the version-zero check. Its fields then follow in a fixed order that Serialize
 * and Deserialize must share. The encoding of LinkInfo values, including how an absent value or
 * array is represented, is left to ObjectSerialization.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetLinkInfoMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long LinkId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            // The id follows the repository id directly, with no length or tag, so the reader
            // depends purely on field order.
            writer.WriteInt64(LinkId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            LinkId = reader.ReadInt64();
        }
    }

    public class GetLinkInfoByNameMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public string LinkName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteString(LinkName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
            LinkName = reader.ReadString();
        }
    }

    /// <summary>
    /// Carries nothing but the version and the repository id.
    /// </summary>
    public class GetLinkListMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);
        }
    }

    /// <summary>
    /// Response side: no repository id is written, only the version and the LinkInfo.
    /// </summary>
    public class LinkInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public LinkInfo LinkInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Serialization.ObjectSerialization.SerializeSingleLinkInfo(LinkInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            LinkInfo = Serialization.ObjectSerialization.DeserializeSingleLinkInfo(reader);
        }
    }

    /// <summary>
    /// Array counterpart of LinkInfoResponseMessage; the element count and the entries are handled
    /// entirely by SerializeLinkInfoArray and its matching deserializer.
    /// </summary>
    public class LinkInfoArrayResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public LinkInfo[] LinkInfoArray;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Serialization.ObjectSerialization.SerializeLinkInfoArray(LinkInfoArray, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            LinkInfoArray = Serialization.ObjectSerialization.DeserializeLinkInfoArray(reader);
        }
    }
}
