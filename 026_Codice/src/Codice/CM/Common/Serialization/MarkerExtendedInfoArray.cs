/*
 * Writes and reads a list of marker entries using the array format of the generic base class,
 * which supplies the element count, the owner table and the timing log. Each element is the marker
 * fields written by the serializer, then the branch name, then the 64-bit branch id.
 * Deserialization must read them in exactly that order.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common.Serialization;

namespace Codice.CM.Common.Serialization
{
    [Serializable]
    public class MarkerExtendedInfoArray : RepObjectInfoArray<MarkerExtendedInfo>
    {
        protected MarkerExtendedInfoArray(
            SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }

        public MarkerExtendedInfoArray(IList data) : base(data)
        {
        }

        protected override void SerializeRepObjectInfoElement(
            PlasticBinaryWriter bw,
            SerializedObjectManager serializator,
            MarkerExtendedInfo markerExtendedInfo)
        {
            if (markerExtendedInfo == null)
                return;

            serializator.SerializeMarkerInfo(markerExtendedInfo, bw);
            // A null branch name is stored as an empty string, so it reads back as empty rather
            // than null.
            bw.WriteString(markerExtendedInfo.BranchName ?? String.Empty);
            bw.WriteInt64(markerExtendedInfo.BranchId);
        }

        protected override MarkerExtendedInfo DeserializeRepObjectInfoElement(
            PlasticBinaryReader br,
            SerializedObjectManager serializator)
        {
            MarkerExtendedInfo markerExtendedInfo = new MarkerExtendedInfo();

            serializator.DeserializeMarkerInfoFields(markerExtendedInfo, br);
            markerExtendedInfo.BranchName = br.ReadString();
            markerExtendedInfo.BranchId = br.ReadInt64();

            return markerExtendedInfo;
        }

        protected override string Name { get { return "MarkerExtendedInfoArray"; } }
    }
}
