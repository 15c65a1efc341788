/*
 * Sends the parameters for a cloaked changeset-tree request: repository id, changeset number,
 * path, tree options, a list of cloaked rules, a mount path and cloaked options. Both enums travel
 * as single bytes and the rule list goes through CloakedRulesSerializer. Everything is written in
 * one fixed order that Deserialize mirrors field for field.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class GetChangesetCloakedTreeMessage : INetworkMessage
    {
        public byte Version = 0;

        public RepId RepId;
        public long CsetNumber;
        public string CmPath;
        public TreeOptions TreeOptions;
        public List<string> CloakedRules;
        public string MountPath;
        public CloakedOptions CloakedOptions;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            SerializedObjectManager.SerializeRepId(RepId, writer);

            writer.WriteInt64(CsetNumber);
            writer.WriteString(CmPath);
            // Only one byte of TreeOptions is written, so its values have to fit in a byte to
            // survive the round trip.
            writer.WriteByte((byte)TreeOptions);
            // The rule list sits between the options byte and the mount path, so its serializer
            // must consume exactly what it wrote for the fields after it to line up.
            CloakedRulesSerializer.SerializeCloakedRules(CloakedRules, writer);
            writer.WriteString(MountPath);
            writer.WriteByte((byte)CloakedOptions);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            RepId = SerializedObjectManager.DeserializeRepId(reader);

            CsetNumber = reader.ReadInt64();
            CmPath = reader.ReadString();
            // The byte is cast back without checking that it names a defined TreeOptions member.
            TreeOptions = (TreeOptions)reader.ReadByte();
            CloakedRules = CloakedRulesSerializer.DeserializeCloakedRules(reader);
            MountPath = reader.ReadString();
            CloakedOptions = (CloakedOptions)reader.ReadByte();
        }
    }
}
