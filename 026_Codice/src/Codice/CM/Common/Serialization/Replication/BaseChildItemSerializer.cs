/*
 * Consumes one serialized child entry from a stream without keeping its values. A leading status
 * byte holds flags that decide which fields follow, and the protected helpers each test one of
 * those flags.
 */
using System;

namespace Codice.CM.Common.Serialization.Replication
{
    public class BaseChildItemSerializer
    {
        public class ChildNameRevId
        {
            public string Name;
            /// <summary>
            /// Starts at -1 when no revision id is assigned.
            /// </summary>
            public long RevId = -1;
        }

        [Flags]
        protected enum ChidrenSerializeStatus : byte
        {
            None = 0x00,
            NoFsProtection = 0x01,
            IsDirectory = 0x02,
            Xlinked = 0x4,
        }

        /// <summary>
        /// Example: status 0x02 has NoFsProtection clear, so an Int32 is read, then the Int64
        /// revision id and the name string. Status 0x05 skips the Int32 and reads only the xlink
        /// data.
        /// </summary>
        public void ReadChild(PlasticBinaryReader reader)
        {
            ChidrenSerializeStatus serStatus =
                (ChidrenSerializeStatus)reader.ReadByte();

            if (HasFSProtection(serStatus))
                reader.ReadInt32();  //OS-level access rights

            if (IsXlinked(serStatus))
            {
                ChildItemXlinkSerializer.DeserializeXlink(reader);
                return;
            }

            reader.ReadInt64(); // revId
            reader.ReadString(); //Child.Name
        }
        protected bool IsDirectory(ChidrenSerializeStatus serStatus)
        {
            return DoCheckEnabledFlag(serStatus, ChidrenSerializeStatus.IsDirectory);
        }

        protected bool HasFSProtection(ChidrenSerializeStatus serStatus)
        {
            // The flag marks absence, so protection data is present when the bit is clear.
            return !DoCheckEnabledFlag(
                    serStatus, ChidrenSerializeStatus.NoFsProtection);
        }

        protected bool IsXlinked(ChidrenSerializeStatus serStatus)
        {
            return DoCheckEnabledFlag(serStatus, ChidrenSerializeStatus.Xlinked);
        }

        protected bool DoCheckEnabledFlag(
            ChidrenSerializeStatus serStatus, ChidrenSerializeStatus flag)
        {
            return (byte)((byte)serStatus & (byte)flag) == (byte)flag;
        }
    }
}
