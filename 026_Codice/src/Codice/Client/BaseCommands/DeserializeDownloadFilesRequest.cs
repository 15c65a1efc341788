/*
 * Reads a download-files request in the layout SerializeDownloadFilesRequest writes: a version
 * byte, a UInt32 path count, then that many strings, returned in stream order.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common.Serialization;

namespace Codice.Client.BaseCommands
{
    public static class DeserializeDownloadFilesRequest
    {
        public static List<string> Deserialize(Stream stream)
        {
            PlasticBinaryReader reader = new PlasticBinaryReader(stream);

            try
            {
                byte version = reader.ReadByte();

                // A version other than the writer's current one yields an empty list rather than
                // an error, and nothing past that byte is read.
                if (version != SerializeDownloadFilesRequest.CURRENT_VERSION)
                    return new List<string>();

                uint paths_count = reader.ReadUInt32();
                List<string> paths = new List<string>();

                for (uint i = 0; i < paths_count; i++)
                    paths.Add(reader.ReadString());

                return paths;
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
