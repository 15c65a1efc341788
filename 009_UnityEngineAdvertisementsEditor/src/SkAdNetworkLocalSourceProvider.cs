/*
 * Finds files named filename.extension anywhere under the resolved folder of each package the
 * Unity Package Manager lists, and yields one local source per file found. The package list is
 * fetched before any folder is searched.
 */
namespace UnityEngine.Advertisements.Editor {
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEditor.PackageManager;
    using UnityEditor.PackageManager.Requests;

    internal class SkAdNetworkLocalSourceProvider {
        public IEnumerable<SkAdNetworkLocalSource> GetSources(string filename, string extension) {
            var packageList = Client.List(true);
            // Client.List is asynchronous, and this empty loop spins until the request completes,
            // blocking the caller meanwhile.
            while (!packageList.IsCompleted) {
            }

            var extractedPackages = packageList.Result;
            var packagePaths = extractedPackages.Select(packageInfo => packageInfo.resolvedPath);
            foreach (var path in packagePaths) {
                var dirInfo = new DirectoryInfo(path);
                // The search is recursive through every subfolder of the package.
                var foundFiles = dirInfo.EnumerateFiles($"{filename}.{extension}", SearchOption.AllDirectories);
                foreach (var file in foundFiles) {
                    yield return new SkAdNetworkLocalSource{
                        Path = file.FullName
                    };
                }
            }
        }
    }
}
