using System;

namespace Codice.CM.Common
{
    /// <summary> 
    /// Information for creating a new cloud workspace.
    /// </summary>
    public class CloudWorkspaceCreateInfo
    {
        /// <summary>
        /// Unique identifier for the cloud workspace
        /// </summary>
        public readonly Guid Id;

        /// <summary>
        /// Display name for the cloud workspace
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Repository associated with the working branch
        /// </summary>
        public readonly RepId WorkingRepId;

        /// <summary>
        /// The changeset number for the working branch
        /// </summary>
        public readonly long WorkingCsetId;

        /// <summary>
        /// Plain holder. Arguments are stored as given, with no checks.
        /// </summary>
        public CloudWorkspaceCreateInfo(Guid id, string name, RepId workingRepId, long workingCsetId)
        {
            Id = id;
            Name = name;
            WorkingRepId = workingRepId;
            WorkingCsetId = workingCsetId;
        }
    }

    /// <summary> 
    /// Information for indicating that a mount-point has started using a cloud workspace.
    /// </summary>
    public class CloudWorkspaceMountInfo
    {
        /// <summary>
        /// Unique identifier for the mount
        /// </summary>
        public readonly Guid MountId;

        /// <summary>
        /// User that the mount is for
        /// </summary>
        public readonly SEID Who;

        /// <summary>
        /// Path to the local mount-point
        /// </summary>
        public readonly string Path;

        /// <summary>
        /// Free-form machine-specific information
        /// </summary>
        public readonly string MachineInfo;

        /// <summary>
        /// Database id of who must be the db id of the 'Who' field
        /// </summary>
        public long FIdWho = Constants.NullId;

        /// <summary>
        /// FIdWho is not set here and stays Constants.NullId until resolved.
        /// </summary>
        public CloudWorkspaceMountInfo(Guid mountId, SEID who, string path, string machineInfo)
        {
            MountId = mountId;
            Who = who;
            Path = path;
            MachineInfo = machineInfo;
        }
    }

    /// <summary> 
    /// Cloud workspace information.
    /// </summary>
    public class CloudWorkspaceInfo
    {
        /// <summary>
        /// Unique identifier for the cloud workspace
        /// </summary>
        public readonly Guid Id;

        /// <summary>
        /// Display name for the cloud workspace
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Owner of the cloud workspace
        /// </summary>
        public readonly SEID Owner;

        /// <summary>
        /// Repository associated with the working and autosave branches
        /// </summary>
        public readonly RepId WorkingRepId;

        /// <summary>
        /// The changeset number for the working branch
        /// </summary>
        public readonly long WorkingCsetId;

        /// <summary>
        /// Database id of the branch associated with auto-save
        /// </summary>
        public readonly long AutoSaveBrId;

        /// <summary>
        /// Changeset number associated with auto-save
        /// </summary>
        public readonly long AutoSaveCsetId;

        /// <summary>
        /// Database id of who - must be the db id of the 'Owner' field
        /// </summary>
        public long FIdOwner = Constants.NullId;

        /// <summary>
        /// Database id of ACL associated with this object
        /// </summary>
        public long FIdAcl = Constants.NullId;

        /// <summary>
        /// The constructor does not set FIdOwner or FIdAcl, so both start as Constants.NullId.
        /// </summary>
        public CloudWorkspaceInfo(Guid id, string name, RepId repId, long workingCsetId, long autoSaveCsetId, SEID owner, long autoSaveBrId)
        {
            Id = id;
            Name = name;
            WorkingRepId = repId;
            WorkingCsetId = workingCsetId;
            AutoSaveCsetId = autoSaveCsetId;
            Owner = owner;
            AutoSaveBrId = autoSaveBrId;
        }
    }

    /// <summary> 
    /// Information for the repository configuration of a cloud workspace.
    /// </summary>
    public class CloudWorkspaceConfig
    {
        /// <summary>
        /// Unique identifier for the cloud workspace
        /// </summary>
        public readonly Guid Id;

        /// <summary>
        /// Repository associated with the working and autosave branches
        /// </summary>
        public readonly RepId WorkingRepId;

        /// <summary>
        /// The changeset number for the working branch
        /// </summary>
        public readonly long WorkingCsetId;

        /// <summary>
        /// Changeset number associated with auto-save
        /// </summary>
        public readonly long AutoSaveCsetId;

        /// <summary>
        /// Database id of the branch associated with auto-save
        /// </summary>
        public readonly long AutoSaveBrId;

        /// <summary>
        /// Repository settings of a cloud workspace, without owner or name.
        /// </summary>
        public CloudWorkspaceConfig(Guid id, RepId repId, long workingCsetId, long autoSaveCsetId, long autoSaveBrId)
        {
            Id = id;
            WorkingRepId = repId;
            WorkingCsetId = workingCsetId;
            AutoSaveCsetId = autoSaveCsetId;
            AutoSaveBrId = autoSaveBrId;
        }
    }
}
