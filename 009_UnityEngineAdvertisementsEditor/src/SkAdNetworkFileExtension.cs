/*
 * Extension strings used to pick a parser; the empty one means no extension.
 */
namespace UnityEngine.Advertisements.Editor {
    public static class SkAdNetworkFileExtension {
        public const string XML = "xml";
        public const string JSON = "json";
        public const string NONE = "";
    }
}
