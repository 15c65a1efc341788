using Codice.CM.Common;

using Codice.Client.Common.Specs;

namespace Codice.Client.Common
{
    /// <summary>
    /// Names a repository server as host:port.
    /// </summary>
    public class RepositoryServerSpec : ObjectSpec
    {
        public string Server;

        //example: repserver:myserver:8084
        //
        // "repserver:"   -> prefix
        // "myserver:8084"  -> server
    }
}
