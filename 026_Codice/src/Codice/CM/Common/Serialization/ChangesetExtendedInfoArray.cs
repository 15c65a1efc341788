/*
 * Writes and reads a list of changeset entries that also carry a branch name, using the array
 * format of the generic base class. The base writes the element count, the owner table and the
 * timing log line. These two overrides handle a single element: the changeset fields go out first
 * and the branch name second, and reading takes them back in that same order.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace Codice.CM.Common.Serialization
{
    [Serializable]
    public class ChangesetExtendedInfoArray : RepObjectInfoArray<ChangesetExtendedInfo>
    {
        public ChangesetExtendedInfoArray(IList data) : base(data)
        {
        }

        protected ChangesetExtendedInfoArray(
            SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }

        protected override void SerializeRepObjectInfoElement(
            PlasticBinaryWriter bw,
            SerializedObjectManager serializator,
            ChangesetExtendedInfo csetExtendedInfo)
        {
            if (csetExtendedInfo == null)
                return;

            serializator.SerializeChangesetInfo(csetExtendedInfo, bw);
            // A null branch name goes out as an empty string, so after a round trip it comes back
            // empty rather than null.
            bw.WriteString(csetExtendedInfo.BranchName ?? string.Empty);
        }

        protected override ChangesetExtendedInfo DeserializeRepObjectInfoElement(
            PlasticBinaryReader br,
            SerializedObjectManager serializator)
        {
            ChangesetExtendedInfo csetExtendedInfo = new ChangesetExtendedInfo();

            serializator.DeserializeChangesetInfo(csetExtendedInfo, br);
            csetExtendedInfo.BranchName = br.ReadString();

            return csetExtendedInfo;
        }

        protected override string Name { get { return "ChangesetExtendedInfoArray"; } }
    }
}
