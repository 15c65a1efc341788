using System;
using System.Collections;
using System.Collections.Generic;
using Codice.CM.Common;

namespace Codice.CM.Interfaces
{
	/// <summary>
	/// Provides the methods to handle repositories.
	/// </summary>
	public interface IRepositoryHandler
	{
		/// <summary>
		/// Checks if a repository already exists in the server.
		/// </summary>
		/// <param name="repositoryName">
		/// String containing repository name.
		/// </param>
		bool CheckRepositoryExists(string repositoryName);

		/// <summary>
		/// Creates a repository in the server.
		/// </summary>
		/// <param name="repositoryName">
		/// String containing repository name.
		/// </param>
		RepositoryInfo CreateRepository(string repositoryName);

		/// <summary>
		/// Creates a repository in the server with a given guid instead of creating
		/// a new one.
		/// </summary>
		/// <param name="repositoryName">
		/// String containing repository name.
		/// </param>
		/// <param name="repGuid">
		/// Guid for the repository.
		/// </param>
		RepositoryInfo CreateRepositoryWithGuid(string repositoryName, Guid repGuid);

		/// <summary>
		/// Adds a repository to be available in the server. This method is useful
		/// when you have a <i>.bkp</i> file of a repository.
		/// </summary>
		/// <remarks>
		/// Use this method only if you are sure the parameters are correct.
		/// </remarks>
		/// <param name="repositoryDb">
		/// Full path of the database file of the repository.
		/// </param>
		/// <param name="repositoryName"> Name of the repository (without spaces).</param>
		void AddRepository(string repositoryDb, string repositoryName);

		/// <summary>
		/// Deletes a repository in the server.
		/// </summary>
		/// <param name="repId">The <see cref="RepId"/> of the repository to be deleted.</param>
		void DeleteRepository(RepId repId);

		/// <summary>
		/// Renames a repository in the server.
		/// </summary>
		/// <param name="repId">The <see cref="RepId"/> of the repository to be renamed.</param>
		/// <param name="newName">New name of the repository.</param>
		void RenameRepository(RepId repId, string newName);

		/// <summary>
		/// Gets an array of RepositoryInfo with all available repositories in the server.
		/// </summary>
		RepositoryInfo[] GetRepositoryList();

		/// <summary>
		/// Gets the RepositoryInfo of the given repository.
		/// </summary>
		/// <param name="repId">The <see cref="RepId"/> of the repository we need info about.</param>
		RepositoryInfo GetRepositoryInfo(RepId repId);

		/// <summary>
		/// Gets the RepositoryInfo of the given repository.
		/// </summary>
		/// <param name="name">A string describing the repository we need info about.</param>
		RepositoryInfo GetRepositoryInfo(string name);

		/// <summary>
		/// Looks the repository up by Guid, as an alternative to RepId or name.
		/// </summary>
		RepositoryInfo GetRepositoryInfo(Guid guid);

		/// <summary>
		/// Commits a repository transaction. Sets the changes in the transaction permanently
		/// to the repository and closes the transaction.
		/// </summary>
		/// <param name="trId"><see cref="Guid"/> of the transaction.</param>
		void RepCommitTransaction(Guid trId);

		/// <summary>
		/// Rollbacks a repository transaction by discarding the changes in the
		/// transaction and closes it.
		/// </summary>
		/// <param name="trId"><see cref="Guid"/> of the transaction.</param>
		void RepRollbackTransaction(Guid trId);

		/// <summary>
		/// Returns information about the repository server.
		/// </summary>
		RepositoryServerInfo GetRepositoryServerInfo();
		/// <summary>
		/// Checks the repository server database; the results are returned as an untyped list.
		/// </summary>
		IList CheckRepositoryServerDB();
		/// <summary>
		/// Checks the database of a single repository.
		/// </summary>
		IList CheckRepositoryDB(RepId repId);
		/// <summary>
		/// Returns whether the server can be reached.
		/// </summary>
		bool CheckConnection();

		/// <summary>
		/// Returns the SEID working mode of the server.
		/// </summary>
		SEIDWorkingMode GetWorkingMode();

		/// <summary>
		/// Overload that checks the connection for one repository, by name.
		/// </summary>
		bool CheckConnection(string repName);
	}
}
