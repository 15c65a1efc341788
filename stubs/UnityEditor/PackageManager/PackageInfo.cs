// Stand-in for the package manager's description of one package: the folder it resolves to.
namespace UnityEditor.PackageManager
{
    public class PackageInfo
    {
        public string resolvedPath { get; internal set; }
    }
}
