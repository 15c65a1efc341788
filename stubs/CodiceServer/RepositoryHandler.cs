// Stand-in for the version-control server's repository handler: creates, finds, lists, renames, deletes and adds
// back the repositories of the store, answers the server's working mode and connection check and ends transactions (a commit keeps what the transaction changed, a
// rollback undoes it); the other calls are not served.
// It checks the database of the server and of a repository of its store: the stand-in keeps none, so with no errors.
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Interfaces;

namespace CodiceServer
{
    class RepositoryHandler : IRepositoryHandler
    {
        internal RepositoryHandler(Store store)
        {
            mStore = store;
        }

        public bool CheckRepositoryExists(string repositoryName)
        {
            lock (mStore)
                return mStore.Find(repositoryName) != null;
        }

        public RepositoryInfo CreateRepository(string repositoryName)
        {
            return CreateRepositoryWithGuid(repositoryName, Guid.NewGuid());
        }

        public RepositoryInfo CreateRepositoryWithGuid(string repositoryName, Guid repGuid)
        {
            lock (mStore)
            {
                if (CheckRepositoryExists(repositoryName))
                    throw new CmException("REP_ALREADY_EXISTS", repositoryName);

                RepositoryInfo result = RepositoryInfo.CreateRepositoryInfoFromNetwork(
                    new RepId((uint)(mStore.Repositories.Count + mStore.Deleted.Count) + 1), repositoryName, null, repGuid,
                    Repository.Caller());

                mStore.Repositories.Add(new Repository(result));
                return result;
            }
        }

        public RepositoryInfo[] GetRepositoryList()
        {
            lock (mStore)
                return mStore.Repositories.ConvertAll(rep => rep.Info).ToArray();
        }

        public RepositoryInfo GetRepositoryInfo(string name)
        {
            lock (mStore)
            {
                Repository repository = mStore.Find(name);
                if (repository == null)
                    throw new CmException("REP_NOT_FOUND", name);

                return repository.Info;
            }
        }

        public SEIDWorkingMode GetWorkingMode()
        {
            return SEIDWorkingMode.UPWorkingMode;
        }

        public void RepCommitTransaction(Guid trId)
        {
            lock (mStore)
                mStore.Undo.Remove(trId);
        }

        public void RepRollbackTransaction(Guid trId)
        {
            lock (mStore)
            {
                List<Action> undos;
                if (!mStore.Undo.TryGetValue(trId, out undos))
                    return;

                mStore.Undo.Remove(trId);
                undos.ForEach(undo => undo());
            }
        }

        public RepositoryInfo GetRepositoryInfo(RepId repId)
        {
            lock (mStore)
                return mStore.Get(repId).Info;
        }

        public RepositoryInfo GetRepositoryInfo(Guid guid) { throw new NotSupportedException(); }
        public bool CheckConnection()
        {
            return true;
        }

        public bool CheckConnection(string repName) { throw new NotSupportedException(); }
        // Brings back a deleted repository, whose database keeps the name it had, under the name given.
        public void AddRepository(string repositoryDb, string repositoryName)
        {
            lock (mStore)
            {
                Repository repository = mStore.Deleted.Find(rep => rep.Info.Name == repositoryDb);
                if (repository == null)
                    throw new CmException("REP_NOT_FOUND", repositoryDb);
                if (CheckRepositoryExists(repositoryName))
                    throw new CmException("REP_ALREADY_EXISTS", repositoryName);

                mStore.Deleted.Remove(repository);
                repository.Info.Name = repositoryName;
                mStore.Repositories.Add(repository);
            }
        }

        // The repository leaves the list; its database stays, to be added back.
        public void DeleteRepository(RepId repId)
        {
            lock (mStore)
            {
                Repository repository = mStore.Get(repId);
                mStore.Repositories.Remove(repository);
                mStore.Deleted.Add(repository);
            }
        }

        public void RenameRepository(RepId repId, string newName)
        {
            lock (mStore)
            {
                if (CheckRepositoryExists(newName))
                    throw new CmException("REP_ALREADY_EXISTS", newName);

                mStore.Get(repId).Info.Name = newName;
            }
        }

        public RepositoryServerInfo GetRepositoryServerInfo() { throw new NotSupportedException(); }

        // The stand-in keeps no database: no errors, for the repositories of its store.
        public IList CheckRepositoryServerDB()
        {
            return new ArrayList();
        }

        public IList CheckRepositoryDB(RepId repId)
        {
            lock (mStore)
                mStore.Get(repId);

            return new ArrayList();
        }

        readonly Store mStore;
    }
}
