/*
 * Defines the wire messages for attribute requests and their replies: adding values of one
 * attribute to several objects, removing an attribute from an object, looking an attribute up by
 * id or name, fetching realizations for a set of objects, and listing an attribute's values. Each
 * class writes its fields in Serialize and reads them back in Deserialize in exactly the same
 * order, so the two methods of a class must change together. Every message starts with a version
 * byte from MethodVersion.Serialize; all of these write 0 and read it through
 * DeserializeCheckVersionZero. Collections go on the wire as an Int32 count followed by that many
 * items.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticPipe.PlasticProtocol.Messages.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Layout is version, repository id, attribute id, id count and ids, then value count and
    /// values.
    /// </summary>
    public class AddAttributesToObjectsMessage : INetworkMessage
    {
        public byte Version = 0;
        public RepId RepId;
        public long AttributeId;
        public LongArray ObjectIds;
        public string[] AttributeValues;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(AttributeId);

            // Serialize reads Length on both ObjectIds and AttributeValues, so both must be set
            // first. The two counts are written separately and nothing here requires them to
            // match; 3 ids with 1 value is written as 3, three Int64s, 1, one string.
            writer.WriteInt32(ObjectIds.Length);
            foreach(long itemId in ObjectIds.Data)
            {
                writer.WriteInt64(itemId);
            }

            writer.WriteInt32(AttributeValues.Length);
            foreach(string attributeValue in AttributeValues)
            {
                writer.WriteString(attributeValue);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            AttributeId = reader.ReadInt64();

            // Items are gathered into a List and copied to an array because LongArray and
            // AttributeValues both hold arrays; a count of 0 gives empty arrays, not null.
            int objectIdsCount = reader.ReadInt32();
            List<long> objectIds = new List<long>();
            for(int i = 0; i < objectIdsCount; i++)
            {
                objectIds.Add(reader.ReadInt64());
            }
            ObjectIds = new LongArray(objectIds.ToArray());

            int attributeValuesCount = reader.ReadInt32();
            List<string> attributeValues = new List<string>();
            for(int i = 0; i < attributeValuesCount; i++)
            {
                attributeValues.Add(reader.ReadString());
            }
            AttributeValues = attributeValues.ToArray();
        }
    }

    /// <summary>
    /// The object id is written before the attribute id; both are Int64, so a swapped read would go
    /// unnoticed.
    /// </summary>
    public class DeleteAttributeFromObjectMessage : INetworkMessage
    {     
        public byte Version = 0;

        public RepId RepId;
        public long ObjectId;
        public long AttributeId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(ObjectId);
            writer.WriteInt64(AttributeId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            ObjectId = reader.ReadInt64();
            AttributeId = reader.ReadInt64();
        }
    }

    /// <summary>
    /// Shares its layout with GetAttributeInfoByNameMessage up to the repository id; only the key
    /// after it differs, an Int64 id here and a string name there.
    /// </summary>
    public class GetAttributeInfoMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long AttributeId;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteInt64(AttributeId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            AttributeId = reader.ReadInt64();
        }
    }

    public class GetAttributeInfoByNameMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public string AttributeName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteString(AttributeName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            AttributeName = reader.ReadString();
        }
    }

    public class GetAttributeRealizationForObjectsMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        /// <summary>
        /// Non-generic list: Serialize unboxes each element as long, so an element boxed as an int
        /// or any other type throws InvalidCastException; Deserialize replaces it with a
        /// List&lt;long&gt;.
        /// </summary>
        public System.Collections.IList ObjectIds;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);

            // The count comes from the list, so an empty list writes just 0 and no ids; a null
            // list throws after the repository id is already written.
            writer.WriteInt32(ObjectIds.Count);
            foreach(long itemId in ObjectIds)
                writer.WriteInt64(itemId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);

            int idsCount = reader.ReadInt32();

            ObjectIds = new List<long>();
            for(int i = 0; i < idsCount; i++)
                ObjectIds.Add(reader.ReadInt64());
        }
    }

    /// <summary>
    /// Same as GetAttributeRealizationForObjectsMessage except the attribute name sits between the
    /// repository id and the id count, and the typed IList&lt;long&gt; needs no unboxing.
    /// </summary>
    public class GetAttributeRealizationForObjectsByAttNameMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public string Attribute;
        public IList<long> ObjectIds;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteString(Attribute);
            writer.WriteInt32(ObjectIds.Count);
            foreach(long itemId in ObjectIds)
                writer.WriteInt64(itemId);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            Attribute = reader.ReadString();

            int idsCount = reader.ReadInt32();

            ObjectIds = new List<long>();
            for(int i = 0; i < idsCount; i++)
                ObjectIds.Add(reader.ReadInt64());
        }
    }

    public class GetValuesForAttributeMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public string AttributeName;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            SerializedObjectManager.SerializeRepId(RepId, writer);
            writer.WriteString(AttributeName);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            RepId = SerializedObjectManager.DeserializeRepId(reader);
            AttributeName = reader.ReadString();
        }
    }

    /// <summary>
    /// After the version byte the whole AttributeInfo goes through ObjectSerialization, so its
    /// field layout is defined there.
    /// </summary>
    public class AttributeInfoResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public AttributeInfo AttributeInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);
            ObjectSerialization.SerializeSingleAttributeInfo(AttributeInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);
            AttributeInfo = ObjectSerialization.DeserializeSingleAttributeInfo(reader);
        }
    }

    public class AttributeRealizationInfoListResponseMessage : INetworkMessage
    {
        public byte Version = 0;

        public List<AttributeRealizationInfo> AttrRealizationList;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // The list is copied into an array of the same size because
            // SerializeAttributeRealizationInfoArray takes an array; AttrRealizationList must be
            // non-null here.
            AttributeRealizationInfo[] attRealArray = new AttributeRealizationInfo[AttrRealizationList.Count];
            AttrRealizationList.CopyTo(attRealArray);

            ObjectSerialization.SerializeAttributeRealizationInfoArray(attRealArray, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            // The returned array is wrapped in a new List so the field has the same type callers
            // set before serializing.
            AttrRealizationList = new List<AttributeRealizationInfo>(
                ObjectSerialization.DeserializeAttributeRealizationInfoArray(reader));
        }
    }

    public class ValuesForAttributeResponseMessage : INetworkMessage
    {
        public byte Version = 0;
        
        /// <summary>
        /// Serialize casts each element to string; Deserialize stores a string[], which implements
        /// IList but has a fixed size, so Add or Remove on it throws NotSupportedException.
        /// </summary>
        public System.Collections.IList AttributeValues;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // For the values a and b the stream after the version holds 2, then a, then b.
            writer.WriteInt32(AttributeValues.Count);
            foreach(string attrValue in AttributeValues)
            {
                writer.WriteString(attrValue);
            }
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            int count = reader.ReadInt32();
            List<string> attributeValues = new List<string>();
            for(int i = 0; i < count; i++)
            {
                attributeValues.Add(reader.ReadString());
            }
            AttributeValues = attributeValues.ToArray();
        }
    }
}
