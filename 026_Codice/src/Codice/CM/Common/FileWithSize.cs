/*
 * Immutable pair of a file name and its unsigned byte size.
 */
namespace Codice.CM.Common
{
    public class FileWithSize
    {
        public readonly string Name;
        public readonly ulong Size;

        public FileWithSize(string name, ulong size)
        {
            Name = name;
            Size = size;
        }
    }
}
