/*
 * A source has a path and opens a stream of its content.
 */
namespace UnityEngine.Advertisements.Editor {
    using System.IO;

    internal interface ISkAdNetworkSource {
        string Path { get; }
        Stream Open();
    }
}
