// Stand-in for the package manager client. List finds the project's packages, the project being the current
// folder: each folder under Packages/ and Library/PackageCache/ that holds a package.json.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEditor.PackageManager.Requests;

namespace UnityEditor.PackageManager
{
    public static class Client
    {
        public static ListRequest List(bool offlineMode)
        {
            var projectPath = Directory.GetCurrentDirectory();
            return new ListRequest(Task.Run(() => {
                var packages = new List<PackageInfo>();
                foreach (var root in new[] { "Packages", Path.Combine("Library", "PackageCache") }) {
                    var dir = Path.Combine(projectPath, root);
                    if (!Directory.Exists(dir))
                        continue;
                    foreach (var packageDir in Directory.GetDirectories(dir)) {
                        if (File.Exists(Path.Combine(packageDir, "package.json")))
                            packages.Add(new PackageInfo { resolvedPath = Path.GetFullPath(packageDir) });
                    }
                }
                return new PackageCollection(packages);
            }));
        }
    }
}
