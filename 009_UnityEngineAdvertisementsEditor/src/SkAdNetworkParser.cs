/*
 * Maps an extension string to a new parser for it, and lists the JSON and XML parsers in that
 * order.
 */
namespace UnityEngine.Advertisements.Editor {
    using System.Collections;
    using System.Collections.Generic;

    internal static class SkAdNetworkParser {
        public static ISkAdNetworkParser GetParser(
            string parserType) {

            switch (parserType) {
            case SkAdNetworkFileExtension.JSON:
                return new SkAdNetworkJsonParser();

            case SkAdNetworkFileExtension.XML:
                return new SkAdNetworkXmlParser();

            // Any other string, including the empty extension, gives null, so callers must check
            // the result.
            default:
                return null;
            }
        }

        /// <summary>
        /// Each enumeration creates fresh parser instances.
        /// </summary>
        public static IEnumerable<ISkAdNetworkParser> GetAllParsers() {
            yield return GetParser(SkAdNetworkFileExtension.JSON);
            yield return GetParser(SkAdNetworkFileExtension.XML);
        }
    }
}
