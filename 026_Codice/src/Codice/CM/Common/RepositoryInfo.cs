/*
 * Serializable repository descriptor whose identity is its GUID, as Equals and GetHashCode compare
 * nothing else. The public constructors store the server name only when ServerLocator says it
 * isn't the local one, and Server falls back to the locator's default while none is stored.
 * CreateRepositoryInfoFromNetwork, SetExplicitServer and CreateExplicitClone store a name
 * explicitly instead.
 */
using System;

namespace Codice.CM.Common 
{
    [Serializable]
    public class RepositoryInfo: ObjectInfo
    {
        /// <summary>
        /// Unlike the public constructors, keeps server exactly as given, even when it is the
        /// default server.
        /// </summary>
        public static RepositoryInfo CreateRepositoryInfoFromNetwork(
            RepId repId,
            string name,
            string server,
            Guid guid,
            SEID owner)
        {
            RepositoryInfo result = new RepositoryInfo();
            result.Id = repId;
            result.Name = name;
            result.GUID = guid;
            result.mServer = server;
            result.Owner = owner;

            return result;
        }

        /// <summary>
        /// Chains to the full constructor with a null owner.
        /// </summary>
        public RepositoryInfo(
            RepId repId,
            string name,
            string server,
            Guid guid) : this(repId, name, server, guid, null)
        {
        }

        public RepId Id = RepId.Invalid;
        public string Name;
        public Guid GUID;

        public RepositoryInfo(
            RepId repId,
            string name,
            string server,
            Guid guid,
            SEID owner)
        {
            Id = repId;
            Name = name;
            GUID = guid;
            // A name the locator treats as the same server is dropped, so Server later reports
            // whatever default the locator gives.
            if (!ServerLocator.Get().IsSameServer(server))
                mServer = server;
            Owner = owner;
        }

        public string Server
        {
            get
            {
                // A null or empty stored server means the locator's default.
                if (mServer != null && mServer != string.Empty)
                {
                    return mServer;
                }

                return ServerLocator.Get().GetDefaultServer();
            }
        }

        /// <summary>
        /// Fills only an empty stored server: null pins the current default, any other value is
        /// stored, and an already-set server is kept.
        /// </summary>
        public void SetExplicitServer(string serverName)
        {
          if (string.IsNullOrEmpty(mServer))
          {
            if (serverName == null)
            {
              mServer = this.Server;
            }
            else
              mServer = serverName;
          }
        }

        /// <summary>
        /// Returns the stored value, which may be null where Server would give the default.
        /// </summary>
        public string GetInternalServerName()

        {
            return mServer;
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;

            RepositoryInfo aux = obj as RepositoryInfo;

            if (aux == null)
                return false;

            // Name, server and owner play no part in equality.
            return aux.GUID == GUID;
        }

        public override int GetHashCode()
        {
            return GUID.GetHashCode();
        }

        public override string ToString()
        {
            return Name + " (" + this.Server + ")";
        }

        RepositoryInfo()
        {
        }

        public RepositoryInfo CreateExplicitClone()
        {
            RepositoryInfo result = new RepositoryInfo();
            result.Id = Id;
            result.Name = Name;
            // Resolves Server now, so the clone keeps that name even if the locator's default
            // later changes.
            result.mServer = this.Server;
            result.Owner = Owner;
            result.GUID = GUID;

            return result;
        }

        public RepositorySpec GetRepSpec()
        {
            RepositorySpec result = new RepositorySpec();
            result.Name = Name;
            result.Server = this.Server;

            return result;
        }

        public static bool IsDeleted(RepositoryInfo repInfo)
        {
            // Deleted repositories carry the "__DELETED__" prefix; "__DELETED__proj" is deleted
            // and its clean name is "proj".
            return repInfo.Name.StartsWith(InternalNames.DeletedRepositoryMark);
        }

        public static string GetDeletedRepoCleanName(RepositoryInfo repInfo)
        {
            // Cuts the prefix length without checking it, so it expects a name for which IsDeleted
            // is true.
            return repInfo.Name.Substring(InternalNames.DeletedRepositoryMark.Length);
        }

        string mServer;
    }
}
