/*
 * Sends three object descriptors, the target, a source and a destination, one after another after
 * a version header. All three share one type and one helper, so only their position tells them
 * apart on the wire.
 */
namespace PlasticPipe.PlasticProtocol.Messages
{
    public class ReplaceInheritanceMessage : INetworkMessage
    {
        public Codice.CM.Common.ObjectInfo ObjInfo;
        public Codice.CM.Common.ObjectInfo SrcObjInfo;
        public Codice.CM.Common.ObjectInfo DstObjInfo;

        /// <summary>
        /// The write order ObjInfo, SrcObjInfo, DstObjInfo is the sequence Deserialize relies on.
        /// </summary>
        public void Serialize(Codice.CM.Common.Serialization.PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
               SerializeObjectInfo(ObjInfo, writer);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
                SerializeObjectInfo(SrcObjInfo, writer);

            PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
                SerializeObjectInfo(DstObjInfo, writer);
        }

        /// <summary>
        /// Reads the descriptors back as target, source, destination. Swapping any two assignments
        /// would still compile and run, but would silently exchange those objects' roles.
        /// </summary>
        public void Deserialize(Codice.CM.Common.Serialization.PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            ObjInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
              DeserializeObjectInfo(reader);

            SrcObjInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
              DeserializeObjectInfo(reader);

            DstObjInfo = PlasticPipe.PlasticProtocol.Messages.Serialization.SecurityHandlerMessagesSerialization.
              DeserializeObjectInfo(reader);
        }

        public byte Version = 0;
    }
}
