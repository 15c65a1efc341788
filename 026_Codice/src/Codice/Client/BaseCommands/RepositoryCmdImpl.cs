/*
 * Client-side repository operations. Create and rename check the name locally (at most 100
 * characters plus repository-name rules) before calling the repository handler of the server
 * involved.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class RepositoryCmdImpl : CmdImpl
    {
        public RepositoryCmdImpl(ICmdNotifier notifier) : base(notifier)
        {
        }

        public RepositoryInfo CreateRepository(
            string repositoryServer,
            string repositoryName)
        {
            ArgumentsCheck.CheckFieldSize(
                repositoryName,
                LocalizedField.GetRepNameField(),
                100);

            ArgumentsCheck.CheckRepositoryName(
                repositoryName,
                LocalizedField.GetRepNameField());

            RepositoryInfo repInfo = CmConnection.Get().GetRepositoryHandler(repositoryServer).
                CreateRepository(repositoryName);
            // The returned info is marked with the server the caller named.
            repInfo.SetExplicitServer(repositoryServer);
            return repInfo;
        }

        /// <summary>
        /// Same as CreateRepository, but the server is given the caller's GUID for the new
        /// repository.
        /// </summary>
        public RepositoryInfo CreateRepositoryWithGuid(
            string repositoryServer,
            string repositoryName,
            Guid repGuid)
        {
            ArgumentsCheck.CheckFieldSize(
                repositoryName,
                LocalizedField.GetRepNameField(),
                100);

            ArgumentsCheck.CheckRepositoryName(
                repositoryName,
                LocalizedField.GetRepNameField());

            RepositoryInfo repInfo = CmConnection.Get().GetRepositoryHandler(repositoryServer).
                CreateRepositoryWithGuid(repositoryName, repGuid);
            repInfo.SetExplicitServer(repositoryServer);
            return repInfo;
        }

        public RepositoryInfo RenameRepository(
            RepositoryInfo repository, string newName)
        {
            ArgumentsCheck.CheckFieldSize(
                newName,
                LocalizedField.GetRepNameField(),
                100);

            ArgumentsCheck.CheckRepositoryName(
                newName,
                LocalizedField.GetRepNameField());

            // Invalidation happens before the server rename, so it runs even if the rename then
            // throws.
            RepositorySpecResolverProvider.Invalidate();
            CmConnection.Get().GetRepositoryHandler(repository.Server).RenameRepository(repository.Id, newName);

            // The local name changes only after the server call returns, so on an exception the
            // passed object keeps its old name.
            repository.Name = newName;
            return repository;
        }

        public void AddRepository(string repDbName, string repAlias, string repServer)
        {
            // Aliases starting with __DELETED__ skip the length and name checks. Other aliases are
            // checked with object-name rules, not the repository-name rules used by create and
            // rename.
            if (!repAlias.StartsWith("__DELETED__"))
            {
                ArgumentsCheck.CheckFieldSize(
                    repAlias,
                    LocalizedField.GetRepNameField(),
                    100);

                ArgumentsCheck.CheckObjectName(
                    repAlias,
                    LocalizedField.GetRepNameField());
            }

            CmConnection.Get().GetRepositoryHandler(repServer).AddRepository(
                repDbName, repAlias);
        }
    }
}
