using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace Codice.Client.ChangeTrackerService.Serialization
{
    public static class ExceptionReader
    {
        public static Exception Read(BinaryReader reader)
        {
            StreamingContext context = new StreamingContext(StreamingContextStates.Remoting, null);
            BinaryFormatter formatter = new BinaryFormatter(null, context);
            formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;

            // The payload is an Int32 byte count followed by that many formatter bytes.
            int byteCount = reader.ReadInt32();

            byte[] bytes = new byte[byteCount];
            int totalBytesRead = 0;
            // Read may return fewer bytes than asked, so loop until full; a zero read means the
            // stream ended early.
            while (totalBytesRead < byteCount)
            {
                int bytesRead = reader.Read(bytes, totalBytesRead, byteCount - totalBytesRead);
                if (bytesRead == 0)
                    throw new EndOfStreamException();
                totalBytesRead += bytesRead;
            }

            using (MemoryStream mem = new MemoryStream(bytes))
            {
                return (Exception)formatter.Deserialize(mem);
            }
        }
    }
}
