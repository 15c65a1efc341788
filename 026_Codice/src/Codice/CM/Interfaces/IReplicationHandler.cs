using System;
using System.Collections;
using System.Collections.Generic;
using Codice.CM.Common;

using Codice.CM.Common.Replication;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Serialization.Replication;

namespace Codice.CM.Interfaces
{
	/// <summary>
	/// Provides the methods to handle a repository Replication.
	/// </summary>
	public interface IReplicationHandler
	{
		/// <summary>
		/// Builds the package of data to transfer from the Repository.
		/// Includes all changesets and related data .
		/// </summary>
		/// <param name="repInfo">The RepositoryInfo of the Repository from which the data will be transfered.</param>
		/// <param name="branch">The id Branch from which the data will be transfered.</param>
		/// <param name="replicationParameters">Some parameters for the replication.</param>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the branch with the specified id was not found in the source repository.
		/// </exception>
		Guid StartGetPackage(RepositoryInfo repInfo, Guid branch, ReplicationParameters replicationParameters);

		/// <summary>
		/// Starts a transaction to import a package of data
		/// </summary>
		/// <param name="repId">The repository Id where the data will be imported to</param>
		Guid StartImportPackage(RepId repId);

		/// <summary>
		/// Imports the package of data to the specified Repository.
		/// </summary>
		/// <param name="dstRepId">The Repository to which the data will be imported to.</param>
		/// <param name="translationMode">Translation mode used when importing data.</param>
		/// <param name="translationTable">Translation map used when importing data.</param>
		/// <param name="timespan">Just to have the time spent to import the package. Not used to do the replication.</param>
		/// <exception cref="IncompleteReplicationException">
		/// Exception thrown when trying to import the replication package
		/// from <see cref="StartGetPackage(RepositoryInfo, Guid, ReplicationParameters)"/>,
		/// <see cref="GetPackage(Guid, int, int)"/> 
		/// <see cref="GetBigPackage(Guid, long, int)"/>
		/// and their push counterparts without performing all the steps from the <see cref="ReplicationManager"/>
		/// </exception>
		void ImportPackage(RepId dstRepId, EnumReplicationSEIDTranslationMode translationMode,
			SEIDTranslationTable translationTable, long timespan);

		/// <summary>
		/// Starts the server-side processing of a replication. A MD of the Replication settings 
		/// used in the ReplicationManager calculation will be sent and the server
		/// will process the replication returning a transaction number to be used
		/// to synchronize the replication. See <see cref="EnumReplicationFlags"/>.
		/// This method starts a transaction.
		/// </summary>
		/// <param name="srcRepInfo">Source RepositoryInfo</param>
		/// <param name="srcBranchInfo">Source Branch Info</param>
		/// <param name="dstRepId">DestinationRepId</param>
		/// <param name="srcAuth">User Authentication against the Source Repository.</param>
		/// <param name="bFetchAcLs">if true, ACLs also will be fetch, otherwise will not be fetched.
		/// At this moment, ACLs are the Security information for every Versioned Object.
		/// </param>
		/// <param name="translationMode">Translation mode used when importing the SourceRepository.</param>
		/// <param name="translationTable">Translation map used when importing the SourceRepository.</param>
		Guid StartFetch(
			RepositoryInfo srcRepInfo, BranchInfo srcBranchInfo, RepId dstRepId,
			SerializedCredentials srcAuth, bool bFetchAcLs,
			EnumReplicationSEIDTranslationMode translationMode,
			SEIDTranslationTable translationTable);

		/// <summary>
		/// Same than previous one but with parameters
		/// </summary>
		Guid StartFetch(
			RepositoryInfo srcRepInfo, BranchInfo srcBranchInfo, RepId dstRepId,
			SerializedCredentials srcAuth, FetchOptions options,
			EnumReplicationSEIDTranslationMode translationMode,
			SEIDTranslationTable translationTable);

		/// <summary>
		/// Counterpart of StartFetch that sends data to the destination repository; bCheckConflicts
		/// turns conflict checking on or off before pushing.
		/// </summary>
		Guid StartPush(RepId srcRepId, BranchInfo srcBranchInfo,
			RepositoryInfo dstRepInfo, SerializedCredentials dstAuth,
			bool bFetchAcLs, bool bCheckConflicts,
			EnumReplicationSEIDTranslationMode translationMode,
			SEIDTranslationTable translationTable);

		/// <summary>
		/// Gets pending changesets in <paramref name="srcRepId"/> branch <paramref name="srcBranch"/>.
		/// A changeset is considered as pending if it exists in the source branch AND have not been
		/// replicated in destination repository, that is, they are not in the destination branch or
		/// in any other one.
		/// </summary>
		/// <param name="srcRepId">
		/// <see cref="RepId" /> of the source repository.
		/// </param>
		/// <param name="srcBranch">
		/// Source branch to look for last changeset in the destination branch.
		/// </param>
		/// <param name="dstRepInfo">Destination repository info.</param>
		/// <returns>
		/// <see cref="PendingChangesets" /> object with the list and all the changesets specifically
		/// associated with each object.
		/// </returns>
		PendingChangesets GetPendingChangesets(RepId srcRepId, Guid srcBranch,
				RepositoryInfo dstRepInfo, SerializedCredentials dstAuth
			);

		/// <summary>
		/// Gets part of the replication package built in the server.
		/// </summary>
		/// <param name="offset">Offset to start reading part of the package.</param>
		/// <param name="size">Size of the package to get. Offset + size should be less or equal to the Size of the package built.</param>
		byte[] GetPackage(Guid tr, int offset, int size);

		/// <summary>
		/// Gets part of the replication package built in the server.
		/// <paramref name="size"/> parameter should not exceed <see cref="FileHelper.PacketEmergencySize"/>.
		/// </summary>
		/// <param name="tr">Transaction to get the package from.</param>
		/// <param name="offset">Offset to start reading part of the package.</param>
		/// <param name="size">Size of the package to get. Offset + size should be less or equal to the Size of the package built.</param>
		byte[] GetBigPackage(Guid tr, long offset, int size);

		/// <summary>
		/// Sends part of the replication package built in the server.
		/// </summary>
		/// <param name="offset">Offset to start reading part of the package.</param>
		/// <param name="data">Part of the package to send to the server.</param>
		void SendPackage(Guid tr, int offset, byte[] data);

		/// <summary>
		/// Sends part of the replication package built in the server.
		/// <paramref name="data"/>.Length shouldn't exceed <see cref="FileHelper.PacketEmergencySize"/>.
		/// </summary>
		/// <param name="offset">Offset to start reading part of the package.</param>
		/// <param name="data">Part of the package to send to the server.</param>
		void SendBigPackage(Guid tr, long offset, byte[] data);

		/// <summary>
		/// Gets the current status of the replication being done on the server.
		/// Including bytes sent and received, total package size or state.
		/// </summary>
		/// <param name="tr">Transaction id.</param>
		/// <param name="source">
		/// To retrieve additional information used to calculate replication percentage.
		/// Source should always be Pull when a push operation is happening and vice versa.
		/// </param>
		ReplicationStatus GetStatus(Guid tr, ReplicationStatus.RequestSource source);

		/// <summary>
		/// Cancels the replication being done or, if there is no replication,
		/// a transaction associated with the specified Guid. The object associated with 
		/// the transaction (package or replication) will be disposed.
		/// </summary>
		void Cancel(Guid tr);

		/// <summary>
		/// Finishes a replication being done on the server. Basically
		/// finishes a replication and commits the transaction.
		/// </summary>
		void Finish(Guid tr);

		/// <summary>
		/// Stores data within the replication transaction; bCheckDataExists decides whether
		/// existing data is checked for first.
		/// </summary>
		void ReplicationSetObjectData(Guid tr, RepId repId, DataPacket data, bool bCheckDataExists);

		/// <summary>
		/// Maps an object id to its Guid in the given repository.
		/// </summary>
		Guid GetObjectGuid(RepId repId, long objId);

		/// <summary>
		/// Maps a Guid to the object id it has in the given repository.
		/// </summary>
		long GetObjectId(RepId repId, Guid objGuid);

		/// <summary>
		/// Same lookup as GetObjectIdsFromGuids, but with the Guids in serialized form.
		/// </summary>
		List<long> GetObjectIdsFromSerializedGuids(RepId repId, SerializedGuids guids);

		/// <summary>
		/// Gets the ids contained in the repository of a given collection of guids.
		/// </summary>
		/// <param name="repId">
		/// <see cref="RepId" />of the repository.
		/// </param>
		/// <param name="guids">
		/// A collection of unique guids.
		/// </param>
		/// <returns>
		/// A collection of integers containing the identifiers of the guids found on the repository.
		/// </returns>
		/// <remarks>
		/// The method won't throw if any guid doesn't exist in the repository. The result
		/// list will have less items in that case.
		/// </remarks>
		List<long> GetObjectIdsFromGuids(RepId repId, List<Guid> guids);

		/// <summary>
		/// Gets the changesets located in a branch that contains information that hasn't been modified locally.
		/// </summary>
		/// <param name="repId">
		/// <see cref="RepId" /> of the repository the branch belongs to
		/// </param>
		/// <param name="brId">GUID of the desired branch</param>
		/// <returns>List of changesets</returns>
		ReplicatedBranchChangesets GetChangesetsOnBranch(RepId repId, Guid brId);

		/// <summary>
		/// Gets a <see cref="Codice.CM.Common.Replication.ReplicatedChangesetInfo"/> for a changeset and
		/// information about which objects are available in the replication source repository.
		/// </summary>
		/// <param name="repId">repId.</param>
		/// <param name="csId">Changeset of which to obtain info.</param>
		ReplicatedChangesetInfo ResolveChangeset(RepId repId, Guid csId);

		/// <summary>
		/// Same as GetReplicationSourcesForObjects, taking the ids as a LongArray.
		/// </summary>
		IList GetReplicationSourcesForObjectsLongArray(RepId repId, LongArray objIds);

		/// <summary>
		/// Returns the replication sources of the given objects; the list is not typed.
		/// </summary>
		IList GetReplicationSourcesForObjects(RepId repId, IList objIds);

		/// <summary>
		/// Returns the file revisions pushed in the given transaction; the list is not typed.
		/// </summary>
		IList GetPushedFileRevisions(Guid tr);

		/// <summary>
		/// Keeps the transaction alive by restarting the timeout. The method also returns the default session timeout
		/// which is to be used to internally restart the transaction.
		/// </summary>
		/// <returns>The original timeout for transactions.</returns>
		int KeepTransactionAlive();

		/// <summary>
		/// Restarts the transaction timeout to the original value.
		/// </summary>
		void RestoreTransactionAlive(int originalTrTimeOut);

		/// <summary>
		/// Returns the heads of the branches selected by the filter.
		/// </summary>
		SerializedBranchesHeads GetBranchesHeads(RepId repId, BranchesFilter filter);

		/// <summary>
		/// Returns the Guids from csGuids that already exist in the repository, so missing
		/// changesets are those not returned.
		/// </summary>
		SerializedGuids GetExistingCsets(RepId repId, SerializedGuids csGuids);

		/// <summary>
		/// Returns the candidate branches, skipping the given excluded replication source.
		/// </summary>
		SerializedBranchesCandidates GetBranchesCandidates(RepId repId, SerializedGuids branches, Guid excludedReplicationSource);

		/// <summary>
		/// Narrows the candidate branches down against the repository.
		/// </summary>
		SerializedBranchesCandidates FilterBranchesCandidates(RepId repId, SerializedBranchesCandidates branchesCandidates);

		/// <summary>
		/// Request/response exchange used during synchronization.
		/// </summary>
		SerializedSyncNewObjectsInfoResponse GetNewObjectsInfo(RepId repId, SerializedSyncNewObjectsInfoRequest request);

		/// <summary>
		/// Compares the repository with a remote one, filtered by branch; remoteAuth is used on the
		/// remote server.
		/// </summary>
		SerializedReplicationSyncStatus GetReplicationSyncStatus(RepositoryInfo repInfo,
			RepositoryInfo remoteRepInfo, Credentials remoteAuth, BranchesFilter filter);

		/// <summary>
		/// Returns the files pushed in the given transaction.
		/// </summary>
		PushedFileList GetPushedFiles(Guid trId);

		/// <summary>
		/// Contacts the named server.
		/// </summary>
		void ContactServer(string server);
	}
}
