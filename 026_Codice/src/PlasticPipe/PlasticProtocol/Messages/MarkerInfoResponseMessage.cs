/*
 * Encodes a single MarkerInfo after a version byte, delegating the marker's layout to
 * ObjectSerialization's single-marker helpers. Deserialize rejects any version other than 0 before
 * reading the marker.
 */
using System;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class MarkerInfoResponseMessage : INetworkMessage
    {
        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            Serialization.ObjectSerialization.SerializeSingleMarkerInfo(MarkerInfo, writer);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            MarkerInfo = Serialization.ObjectSerialization.DeserializeSingleMarkerInfo(reader);
        }

        public byte Version = 0;
        public MarkerInfo MarkerInfo;
    }
}
