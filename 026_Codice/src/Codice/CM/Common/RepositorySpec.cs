/*
 * Names a repository by name and server. Equality requires equal names and servers that
 * ServerLocator judges to be the same, and EqualsToRepInfo applies the same rule to a
 * RepositoryInfo, returning false for null.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class RepositorySpec : ObjectSpec
    {
        public string Server;
        public string Name;

        public override bool Equals(object obj)
        {
            // A null obj fails the as-cast below and returns false.
            if (this == obj)
                return true;

            RepositorySpec repSpec = obj as RepositorySpec;

            if (repSpec == null)
                return false;

            return repSpec.Name == Name && IsSameServer(repSpec.Server);
        }

        /// <summary>
        /// Returns null when Name is empty, just the name when Server is empty, and otherwise
        /// name@server, such as "repo@srv".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
                return null;

            if (string.IsNullOrEmpty(Server))
                return Name;

            return Name + "@" + Server;
        }

        public bool EqualsToRepInfo(RepositoryInfo repInfo)
        {
            if (repInfo == null)
                return false;

            return Name == repInfo.Name && IsSameServer(repInfo.Server);
        }

        /// <summary>
        /// Hashes the name only, because Equals may treat different server names as the same
        /// server.
        /// </summary>
        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        private bool IsSameServer(string server)
        {
            return ServerLocator.Get().AreSameServer(Server, server);
        }
    }
}
