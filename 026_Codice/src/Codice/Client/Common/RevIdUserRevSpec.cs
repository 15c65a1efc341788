/*
 * Revision spec identified by a numeric revision id; -1 marks an unset id, which
 * RevIdUserRevSpecGenerator rejects.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class RevIdUserRevSpec : BaseRevSpec
    {
        // rev:revid:120380@rep:myrep@repserver:localhost:8084
        //
        // "rev:"    -> prefix
        // "120380"  -> revId
        // "@"       -> repSpecPrefix
        // "rep:myrep@repserver:localhost:8084"  -> repSpec

        public long RevisionId = -1;
    }
}
