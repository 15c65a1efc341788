using Codice.CM.Common;

namespace Codice.Client.Common
{
    /// <summary>
    /// Names a shelve by number in a repository.
    /// </summary>
    public class ShelveSpec : RepObjectSpec
    {
        // sh:120380@rep:myrep@repserver:localhost:8084
        //
        // "sh:"            -> prefix
        // "120380"         -> shNumber, required
        // "@"              -> repSpecPrefix, required
        // "rep:myrep@repserver:localhost:8084"  -> repSpec

        public long shNumber;
    }
}
