// Stand-in for the version-control server's repository handler: keeps the repositories in memory and answers the
// calls that 026's client makes to create, find and list them and to learn the server's working mode; the other
// calls are not served.
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class RepositoryHandler : IRepositoryHandler
    {
        public bool CheckRepositoryExists(string repositoryName)
        {
            return GetRepositoryInfo(repositoryName) != null;
        }

        public RepositoryInfo CreateRepository(string repositoryName)
        {
            return CreateRepositoryWithGuid(repositoryName, Guid.NewGuid());
        }

        public RepositoryInfo CreateRepositoryWithGuid(string repositoryName, Guid repGuid)
        {
            lock (mRepositories)
            {
                if (CheckRepositoryExists(repositoryName))
                    throw new CmException("REPOSITORY_ALREADY_EXISTS", repositoryName);

                SEID caller = CmCallContext.Current.GetCredentials().User;
                RepositoryInfo result = RepositoryInfo.CreateRepositoryInfoFromNetwork(
                    new RepId((uint)mRepositories.Count + 1), repositoryName, null, repGuid,
                    new SEID(caller.Data, false));

                mRepositories.Add(result);
                return result;
            }
        }

        public RepositoryInfo[] GetRepositoryList()
        {
            lock (mRepositories)
                return mRepositories.ToArray();
        }

        public RepositoryInfo GetRepositoryInfo(string name)
        {
            lock (mRepositories)
                return mRepositories.Find(rep => rep.Name == name);
        }

        public SEIDWorkingMode GetWorkingMode()
        {
            return SEIDWorkingMode.UPWorkingMode;
        }

        public RepositoryInfo GetRepositoryInfo(RepId repId) { throw new NotSupportedException(); }
        public RepositoryInfo GetRepositoryInfo(Guid guid) { throw new NotSupportedException(); }
        public bool CheckConnection() { throw new NotSupportedException(); }
        public bool CheckConnection(string repName) { throw new NotSupportedException(); }
        public void AddRepository(string repositoryDb, string repositoryName) { throw new NotSupportedException(); }
        public void DeleteRepository(RepId repId) { throw new NotSupportedException(); }
        public void RenameRepository(RepId repId, string newName) { throw new NotSupportedException(); }
        public void RepCommitTransaction(Guid trId) { throw new NotSupportedException(); }
        public void RepRollbackTransaction(Guid trId) { throw new NotSupportedException(); }
        public RepositoryServerInfo GetRepositoryServerInfo() { throw new NotSupportedException(); }
        public IList CheckRepositoryServerDB() { throw new NotSupportedException(); }
        public IList CheckRepositoryDB(RepId repId) { throw new NotSupportedException(); }

        readonly List<RepositoryInfo> mRepositories = new List<RepositoryInfo>();
    }
}
