using Codice.CM.Common;

namespace Codice.Client.Common
{
    /// <summary>
    /// srcObj and dstObj stay at -1 until they are parsed.
    /// </summary>
    public class LinkSpec : RepObjectSpec
    {
        // example: lnk:parent#23##37@rep:myrep@repserver:localhost:7095
        //
        // "lnk:"      -> prefix
        // "parent"    -> lnkName, required
        // "#"         -> binarySep, required
        // "23"        -> srcObj (source object id), required
        // "##"        -> binarySep, required
        // "37"        -> dstObj (destination object id), required
        // "@"         -> repSpecPrefix, required
        // "rep:myrep@repserver:localhost:7095"  -> repSpec

        public string lnkName;
        public long srcObj = -1;
        public long dstObj = -1;
    }
}
