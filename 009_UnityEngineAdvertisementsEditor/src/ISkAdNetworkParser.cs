/*
 * Parsers name their file extension and read a source into unique ids.
 */
namespace UnityEngine.Advertisements.Editor {
    using System.Collections.Generic;

    internal interface ISkAdNetworkParser {
        string GetExtension();
        HashSet<string> ParseSource(ISkAdNetworkSource source);
    }
}
