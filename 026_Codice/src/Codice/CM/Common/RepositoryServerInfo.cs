/*
 * Serializable server record whose equality needs both ServerLocator to treat the two names as the
 * same server and the base ObjectInfo equality to hold.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class RepositoryServerInfo : ObjectInfo
    {
        public string ServerName;

        public override bool Equals(object obj) 
        {
            if (!(obj is RepositoryServerInfo))
            {
                return false;
            }

            RepositoryServerInfo tmp = obj as RepositoryServerInfo;

            if (!ServerLocator.Get().AreSameServer(
                this.ServerName,
                tmp.ServerName))
            {
                return false;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode() 
        {
            // Hash from the base alone, which agrees with Equals since equal objects are always
            // base-equal.
            return base.GetHashCode();
        }
    }
}
