// Stand-in for the path type of the editor's toolchain packages: a file system path joined part by part.
using System.IO;
using System.Linq;

namespace UnityEditor.Il2Cpp
{
    public class ToolchainPath
    {
        readonly string mPath;

        public ToolchainPath(string path) { mPath = path; }

        public ToolchainPath Combine(params string[] parts) => new ToolchainPath(parts.Aggregate(mPath, Path.Combine));

        public override string ToString() => mPath;
    }
}
