/*
 * Writes a collection of 64-bit values as an Int32 count followed by each value in enumeration
 * order. It is used for the watched directory references in a journal entries request.
 */
using System.Collections.Generic;
using System.IO;

namespace Codice.Client.ChangeTrackerService.Serialization
{
    public static class ULongHasSetWriter
    {
        public static void Write(ICollection<ulong> hash, BinaryWriter writer)
        {
            writer.Write(hash.Count);

            foreach (ulong item in hash)
                writer.Write(item);
        }
    }
}
