/*
 * Writes a path list in the layout DeserializeDownloadFilesRequest reads: the version byte, the
 * path count as UInt32, then each path in list order. The writer is closed even if a write throws.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands
{
    public static class SerializeDownloadFilesRequest
    {
        /// <summary>
        /// The reader checks this value, and on any other value it returns an empty list.
        /// </summary>
        internal const byte CURRENT_VERSION = 1;

        public static void Serialize(Stream stream, List<string> paths)
        {
            PlasticBinaryWriter writer = new PlasticBinaryWriter(stream);

            try
            {
                writer.WriteByte(CURRENT_VERSION);
                writer.WriteUInt32((uint)paths.Count);

                foreach (string path in paths)
                    writer.WriteString(path);
            }
            finally
            {
                writer.Close();
            }
        }
    }
}
