// Stand-in for the compiler's debug symbol cache: it only keeps the folders where symbols are looked for.
using System.Collections.Generic;

namespace Burst.Compiler.IL.DebugInfo
{
    public sealed class PortablePdbCache
    {
        public PortablePdbCache(IEnumerable<string> searchPaths)
        {
            SearchPaths = new List<string>(searchPaths ?? new string[0]);
        }

        public List<string> SearchPaths { get; }
    }
}
