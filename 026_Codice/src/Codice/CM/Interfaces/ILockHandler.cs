using System.Collections.Generic;
using Codice.CM.Common;

namespace Codice.CM.Interfaces
{
	/// <summary>
	/// Provides the methods to handle locks.
	/// </summary>
	public interface ILockHandler
	{
		/// <summary>
		/// Deletes a list of Locks. If the lock is marked in any changeset as current lock it will be unlocked.
		/// </summary>
		/// <param name="locks">
		/// An array of <see cref="LockItem"/> objects.
		/// </param>
		void UnLock(LockItem[] locks);

		/// <summary>
		/// Lists locks across all repositories, as opposed to ListLocks, which takes a single
		/// repository.
		/// </summary>
		List<LockInfo> ListAllLocks(ListLockOptions options);

		/// <summary>
		/// Gets the complete list of existing locks on a repository.
		/// </summary>
		/// <param name="repId">
		/// <see cref="RepId"/> of the repository the lock list belongs to.
		/// </param>
		/// <param name="options">LockOptions.</param>
		List<LockInfo> ListLocks(RepId repId, ListLockOptions options);
	}
}
