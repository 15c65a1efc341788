using Codice.CM.Common;
using Codice.Client.Common.Specs;

namespace Codice.Client.Common
{
    /// <summary>
    /// Revision chosen by a path plus a branch, label or changeset qualifier.
    /// </summary>
    public class PathUserRevSpec : PathBasedRevSpec
    {
        // rev:/main#cs:120380@rep:myrep@repserver:localhost:8084
        //
        // "rev:"   -> prefix
        // "/main"  -> path, required
        // "#"      -> binarySep
        // "cs:"    -> notNumberSpecPrefix
        // "120380" -> csNumber
        // "@"                                   -> repSpecPrefix
        // "rep:myrep@repserver:localhost:8084"  -> repSpec

        public string lbName;
        public string brName;
        public string csNumber;
    }
}
