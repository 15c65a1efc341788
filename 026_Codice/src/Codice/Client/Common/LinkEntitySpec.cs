using Codice.CM.Common;

namespace Codice.Client.Common
{
    /// <summary>
    /// Names a link entity in a repository.
    /// </summary>
    public class LinkEntitySpec : RepObjectSpec
    {
        // example: lnk:#12@rep:myrep@repserver:localhost:7095
        //
        // "lnk:"  -> prefix
        // "#12"   -> lnkId, required
        // "@"     -> repSpecPrefix, required
        // "rep:myrep@repserver:localhost:7095"  -> repSpec

        public string lnkName;
    }
}
