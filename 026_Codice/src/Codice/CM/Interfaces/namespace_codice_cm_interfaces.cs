/*
 * Declares handler contracts for forwarding to other servers and replication transfers, server
 * info and licensing, attributes, branches, cloud workspaces and a data cache. Repository-scoped
 * calls take a RepId first, replication calls take a transaction Guid, and cloud workspace calls
 * take a workspace Guid. The interfaces hold no state.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Purge;
using Codice.CM.Common.Replication;

namespace Codice.CM.Interfaces
{
    //
    // Interface Definitions
    //

    public interface IForwardHandler
    {
        void ContactServer(string server);
        void SetServerEncryption(string server, EnumCompressionType encryption, string password);
        void InstallServerCertificate(PlasticCertInfo cert, bool addToStore);

        /// <summary>
        /// Commit and rollback take the same kind of transaction Guid as the data, status, cancel
        /// and finish calls below, and return a bool.
        /// </summary>
        bool TryRepCommitTransaction(Guid trId);
        bool TryRepRollbackTransaction(Guid trId);

        ChangesetInfo TryGetChangesetInfo(RepId repId, long csNumber);

        bool TryExecuteAfterTrigger(Guid trId);

        bool TryImportPackage(RepId dstRepId, EnumReplicationSEIDTranslationMode translationMode, SEIDTranslationTable translationTable, long timespan);

        //------- Big Package Transfers -------//
        byte[] TryGetBigPackage(Guid tr, long offset, int size);
        /// <summary>
        /// Offsets are long, so a package can go past the int range while each chunk is an
        /// int-sized array; TryGetBigPackage just above reads with the same transaction, offset and
        /// size.
        /// </summary>
        bool TrySendBigPackage(Guid tr, long offset, byte[] data);
        //------ Big Package Transfers ends -------//

        bool TryReplicationSetObjectData(Guid tr, RepId repId, DataPacket data, bool bCheckDataExists);

        /// <summary>
        /// RequestSource is a type nested in ReplicationStatus, and the status is looked up by
        /// transaction Guid.
        /// </summary>
        ReplicationStatus TryGetStatus(Guid tr, ReplicationStatus.RequestSource source);

        bool TryCancel(Guid tr);
        bool TryFinish(Guid tr);
    }

    public interface IInfoHandler
    {
        object GetServerInstanceId();

        long GetUtcTimestamp();

        DataPacket NetworkBenchmarkDownload(int packetSizeInMBytes);

        void NetworkBenchmarkUpload(DataPacket dataPacket);

        LicenseData GetLicenseData();
        void UpdateLicense(byte[] licenseData);

        void ConnectToPlasticTube();
        string GetTubeUser();
        void DisconnectFromPlasticTube();
        PlasticTubeConfiguration GetTubeConfiguration();
        bool IsConnectedToPlasticTube();

        /// <summary>
        /// Same signatures as in IForwardHandler, so a class implementing both interfaces can
        /// satisfy SetServerEncryption and InstallServerCertificate with one public method each.
        /// </summary>
        void SetServerEncryption(string server, EnumCompressionType encryption, string password);
        void SetTubeConfiguration(PlasticTubeConfiguration conf);
        void InstallServerCertificate(PlasticCertInfo cert, bool addToStore);

        string ExecuteAdminCommand(string command);

        WebadminAddress GetWebadminPortAndProtocol();
    }

    public interface IAttributeHandler
    {
        AttributeInfo CreateAttribute(RepId repId, AttributeInfo attrInfo);
        void DeleteAttribute(RepId repId, long attributeId);

        void RenameAttribute(RepId repId, long attributeId, string newName);

        void AddAttributesToObjects(RepId repId, long attributeId, LongArray objectIds, string[] attributeValues);
        void DeleteAttributeFromObject(RepId repId, long objectId, long attributeId);

        AttributeInfo GetAttributeInfo(RepId repId, long attributeId);
        AttributeInfo GetAttributeInfoByName(RepId repId, string attributeName);
        IList GetAttributeRealizationForObjects(RepId repId, IList objIds);

        /// <summary>
        /// Overload of the non-generic form above: it adds an attribute name and uses typed lists,
        /// so a call passing a string selects this one.
        /// </summary>
        IList<AttributeRealizationInfo> GetAttributeRealizationForObjects(
            RepId repId, string attribute, IList<long> objIds);

        IList GetValuesForAttribute(RepId repId, string attributeName);    
    }

    public interface IBranchHandler
    {
        BranchInfo CreateBranch(BranchInfo info);
        BranchInfo CreateBranch(BranchInfo info, ulong utcTimeTicks);

        bool CheckBranchExists(BranchInfo info);
        void DeleteBranch(RepId repId, long branchId);
        void RenameBranch(RepId repId, long branchId, string newName);

        /// <summary>
        /// Branches can be looked up by Guid, by numeric id, by a list of ids or by name.
        /// </summary>
        BranchInfo GetBranchInfo(RepId repId, Guid brGuid);
        BranchInfo GetBranchInfo(RepId repId, long branchId);
        List<BranchInfo> GetBranchInfos(RepId repId, List<long> branchIds);
        BranchInfo GetBranchInfoByName(RepId repId, string brName);

        BranchInfo[] GetBranchList(RepId repId);
        MergeLink[] GetBranchHistory(RepId repId, long branchId);

        BranchInfo GetMainBranch(RepId repId);

        void UpdateBranchHead(RepId repId, long branchId, long changesetId);

        bool IsBranchEmpty(RepId repId, long branchId);
    }

    /// <summary>
    /// Cloud workspaces are addressed by a Guid rather than a RepId, and mounts by a second Guid
    /// within that workspace.
    /// </summary>
    public interface ICloudWorkspaceHandler
    {
        void Create(CloudWorkspaceCreateInfo info);

        List<CloudWorkspaceInfo> GetList();

        CloudWorkspaceConfig GetConfig(Guid nwkId);
        void SetConfig(Guid nwkId, CloudWorkspaceConfig config);

        void Delete(Guid nwkId);

        void AddMount(Guid nwkId, CloudWorkspaceMountInfo mount);
        void DeleteMount(Guid nwkId, Guid mountId);
    }

    public interface ICacheHandler
    {
        /// <summary>
        /// Unlike the handlers above, it takes a RepositoryInfo instead of a RepId; types is an
        /// EnumDataType array, while revIds and segments use the LongArray and ULongArray
        /// containers.
        /// </summary>
        DataPacket GetObjectsData(
            RepositoryInfo repInfo, LongArray revIds,
            EnumDataType[] types, ULongArray segments);
      }
}
