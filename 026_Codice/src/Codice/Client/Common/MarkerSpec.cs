using Codice.CM.Common;

namespace Codice.Client.Common
{
    /// <summary>
    /// Names a label, written with the "lb:" prefix.
    /// </summary>
    public class MarkerSpec : RepObjectSpec
    {
        // example: lb:BL001@rep:Plugin@repserver:localhost:8084
        //
        // "lb:"        -> prefix
        // "BL001"      -> markerName, required
        // "@"          -> repSpecPrefix, required
        // "rep:Plugin@repserver:localhost:8084  -> repSpec

        public string markerName;
    }
}
