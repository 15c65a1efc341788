using System;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class SecuredPathSpec : RepObjectSpec
    {
        // example: path:/main/Security@rep:Plugin@repserver:localhost:8084
        //
        // "path:"       -> prefix
        // "/main/Security -> path, required
        // "@"           -> repSpecPrefix, required
        // "rep:Plugin@repserver:localhost:8084  -> repSpec

        public string path;
        public string tag;
        /// <summary>
        /// Empty unless filled elsewhere.
        /// </summary>
        public Int64[] branches = new Int64[0];
    }
}
