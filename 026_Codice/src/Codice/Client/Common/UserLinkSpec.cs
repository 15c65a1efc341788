using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class UserLinkSpec : RepObjectSpec
    {
        // example: lnk:parent#42##frm/foo/readme.txt@rep:myrep@repserver:localhost:7095
        //
        // "lnk:"      -> prefix
        // "parent"    -> lnkName, required
        // "#"         -> binarySep, required
        // "42"        -> srcObj (source object id), required
        // "##"        -> binarySep, required
        // "frm/foo/readme.txt"     -> dstObj (destination object serverpath), required
        // "@"         -> repSpecPrefix, required
        // "rep:myrep@repserver:localhost:7095"  -> repSpec

        public string lnkName;
        /// <summary>
        /// Source and destination are full specs resolved through the callback given to
        /// LinkSpecGenerator.
        /// </summary>
        public RepObjectSpec srcObj;
        public RepObjectSpec dstObj;
    }
}
