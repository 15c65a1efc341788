/*
 * Sends one object descriptor and a Copy flag after a version header. The descriptor is written by
 * the security serialization helper.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class RemoveInheritanceMessage : INetworkMessage
    {
        public Codice.CM.Common.ObjectInfo ObjInfo;
        public bool Copy;

        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
               SerializeObjectInfo(ObjInfo, writer);

            writer.WriteBool(Copy);
        }

        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ObjInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
              DeserializeObjectInfo(reader);

            // The flag is read last, after the descriptor helper has consumed its bytes. If that
            // helper's layout changed on one side only, this bool would come from the wrong
            // position.
            Copy = reader.ReadBoolean();
        }

        public byte Version = 0;
    }
}
