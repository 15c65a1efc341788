// Stand-in for the package manager's list of a project's packages.
using System.Collections;
using System.Collections.Generic;

namespace UnityEditor.PackageManager
{
    public class PackageCollection : IEnumerable<PackageInfo>
    {
        private readonly List<PackageInfo> m_Packages;

        internal PackageCollection(List<PackageInfo> packages)
        {
            m_Packages = packages;
        }

        public IEnumerator<PackageInfo> GetEnumerator()
        {
            return m_Packages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
