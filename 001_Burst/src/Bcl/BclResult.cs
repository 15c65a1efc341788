using System.Collections.Generic;

namespace Burst.Bcl
{
    /// <summary>
    /// The libraries of one compile and link, and how many threads did the work.
    /// </summary>
    public class BclResult
    {
        public BclResult(int usedThreads)
        {
            UsedThreads = usedThreads;
            LibraryResults = new List<BclLibraryResult>();
        }

        public int UsedThreads { get; }

        public List<BclLibraryResult> LibraryResults { get; }
    }
}
