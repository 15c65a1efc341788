/*
 * A source backed by a local file, opened read-only at its path; a missing file throws.
 */
namespace UnityEngine.Advertisements.Editor {
    using System.IO;

    internal class SkAdNetworkLocalSource : ISkAdNetworkSource {
        public string Path { get; internal set; }

        public Stream Open() {
            return new FileStream(this.Path, FileMode.Open, FileAccess.Read);
        }
    }
}
