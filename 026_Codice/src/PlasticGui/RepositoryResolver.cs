using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui
{
    public static class RepositoryResolver
    {
        /// <summary>
        /// Resolves the RepositorySpec returning a repository info or null if it does not 
        /// resolve in a valid repository.
        /// </summary>
        /// <param name="repSpec">the RepositorySpec to resolve</param>
        /// <returns>the repository info or null</returns>
        public static RepositoryInfo GetRepInfo(RepositorySpec repSpec)
        {
            // One SpecResolver is shared by every call. The as cast also yields null when the spec
            // resolves to a non-repository object.
            return mSpecResolver.GetObjectInfoFromSpec(repSpec) as RepositoryInfo;
        }

        static SpecResolver mSpecResolver = new SpecResolver();
    }
}
