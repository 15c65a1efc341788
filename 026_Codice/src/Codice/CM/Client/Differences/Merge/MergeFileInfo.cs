using System.Text;

namespace Codice.CM.Client.Differences.Merge
{
    /// <summary>
    /// One contributor of a merge or side of a diff: the file on disk, the name shown for it,
    /// its encoding and file system protection.
    /// </summary>
    public class MergeFileInfo
    {
        public string FileName;
        public string SymbolicName;
        public Encoding Encoding;
        public int FsProtection;
    }
}
