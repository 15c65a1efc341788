using Codice.CM.Common;
using Codice.Client.Common.Specs;

namespace Codice.Client.Common
{
    /// <summary>
    /// Revision chosen by path alone.
    /// </summary>
    public class PathOnlyUserRevSpec : PathBasedRevSpec
    {
        // rev:/main@rep:myrep@repserver:localhost:8084
        //
        // "rev:"  -> prefix
        // "/main" -> path, required
        // "@"     -> repSpecPrefix, required
        // "rep:myrep@repserver:localhost:8084"  -> repSpec
    }
}
