using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class TriggerSpec : ObjectSpec
    {
        public string Server;
        public TriggerInfo trgInfo;

        //example:
        //      trg:ContentExtender#0@server:localhost:9095
        //
        // "trg:"   -> prefix
        // "ContentExtender#0"       -> Trigger type # Position
        // "@server:localhost:9095"  -> Server
    }
}
