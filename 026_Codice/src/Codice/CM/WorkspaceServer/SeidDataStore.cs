/*
 * Writes a list of SEIDs as an Int16 count followed by each entry's data string and group flag;
 * ReadSeids reads them back in the same order. The list order is preserved, so positions written
 * elsewhere against the written list still point to the same entries after reading.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace Codice.CM.WorkspaceServer
{
    public static class SeidDataStore
    {
        public static void WriteSeids(
            PlasticBinaryWriter writer,
            List<SEID> seids)
        {
            // The count is cast to short, the same width ReadSeids reads back.
            writer.WriteInt16((short)seids.Count);

            foreach (SEID seid in seids)
            {
                writer.WriteString(seid.Data);
                writer.WriteBool(seid.IsGroup);
            }
        }

        public static List<SEID> ReadSeids(
            PlasticBinaryReader reader)
        {
            short sidsNum = reader.ReadInt16();
            List<SEID> result = new List<SEID>((int)sidsNum);

            for (short ii = 0; ii < sidsNum; ii++)
            {
                string data = reader.ReadString();
                bool isGroup = reader.ReadBoolean();

                result.Add(new SEID(data, isGroup));
            }

            return result;
        }
    }
}
