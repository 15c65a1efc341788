/*
 * Creates workspaces through the server connection's workspace handler: dynamic ones (optionally
 * registered as or mounted from cloud workspaces), temporary ones under the system temp folder,
 * and regular ones bound to a selector. MkDynamicWorkspace validates the name and path, prepares
 * the local directory, and accepts only a branch, changeset or MarkerSpec tree spec that resolves
 * to an existing object. It then registers any new cloud workspace, and runs the before triggers,
 * the creation call, owner assignment and the after triggers, in that order. The nested
 * CloudWorkspace helpers talk to the cloud workspace handler, and ConvertLastGuidByteTo derives
 * related workspace ids by overwriting the last GUID byte.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Utils;
using Codice.Client.Common;
using Codice.CM.Interfaces;
using Codice.CM.Common;
using Codice.Client.BaseCommands.Triggers;
using Codice.LogWrapper;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Holds the workspace creation paths; the constructor only forwards the notifier to the
    /// CmdImpl base.
    /// </summary>
    internal class MkWkCmdImpl : CmdImpl
    {
        public MkWkCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// A name starting with "nwk:" mounts an existing cloud workspace and replaces the caller's
        /// tree spec with that workspace's current changeset. Otherwise bIsCloudWorkspace makes a
        /// new Network-type workspace that is also registered in the cloud, and plain calls make a
        /// Dynamic one.
        /// </summary>
        public WorkspaceInfo MkDynamicWorkspace(
            string wkPath,
            string wkName,
            string initialTreeSpec,
            bool bIsCloudWorkspace,
            bool bSameMachineSupport)
        {
            // Stays false on the mount path, so only a newly created cloud workspace is registered
            // through CloudWorkspace.CreateNew.
            bool bIsCloudCloneOrMount = false;

            WorkspaceInfo workspaceInfo = null;

            if (wkName.StartsWith("nwk:"))
            {
                bIsCloudWorkspace = true;
                workspaceInfo = CloudWorkspace.MountExisting(wkName, wkPath, bSameMachineSupport, out initialTreeSpec);
            }
            else
            {
                WorkspaceInfo.Type wkType = WorkspaceInfo.Type.Dynamic;
                Guid wkGuid = Guid.NewGuid();

                if (bIsCloudWorkspace)
                {
                    bIsCloudCloneOrMount = true;

                    wkType = WorkspaceInfo.Type.Network;

                    // With same-machine support, a new cloud workspace id ends in byte 0x00, while
                    // local mounts of it use 1 to 9 as the last byte (see MountExisting).
                    if (bSameMachineSupport)
                        wkGuid = ConvertLastGuidByteTo(wkGuid, 0x00);
                }

                workspaceInfo = new WorkspaceInfo(wkName, wkPath, wkGuid, wkType);
            }

            // Validates the final name, which on the mount path may be the cloud name with a
            // numeric suffix, not the string passed in.
            CheckArguments(workspaceInfo.Name, workspaceInfo.ClientPath);

            bool bIsNetworkSharePath = PlasticNetworkShare.IsNetworkSharePath(wkPath);

            // Network share paths skip local directory preparation and, later, the Windows path
            // normalization.
            if (!bIsNetworkSharePath)
            {
                DynamicWorkspaceDirectory.CreateParentIfItDoesntExist(wkPath);

                DynamicWorkspaceDirectory.CleanDirectoryIfExistsAndEmpty(wkPath);
            }

            if (PathHelper.IsWindowsRootVolume(workspaceInfo.ClientPath))
                workspaceInfo.ClientPath = FixWindowsRootVolumePath.Fix(
                    PathHelper.GetVolumeId(workspaceInfo.ClientPath));

            SpecGenerator specGen = new SpecGenerator();

            // The as-cast yields null for specs that are not repository object specs, which are
            // reported with the same error as unsupported kinds.
            RepObjectSpec targetSpec = specGen.GetObjectSpec(initialTreeSpec) as RepObjectSpec;

            if (targetSpec == null)
            {
                throw new CmClientException(
                    "MKWORKSPACE_DYNAMIC_INCORRECT_TREESPEC",
                    initialTreeSpec);
            }

            if (!(targetSpec is BranchSpec)
                && !(targetSpec is ChangesetSpec)
                && !(targetSpec is MarkerSpec))
            {
                throw new CmClientException(
                    "MKWORKSPACE_DYNAMIC_INCORRECT_TREESPEC",
                    initialTreeSpec);
            }

            SpecResolver specResolver = new SpecResolver();

            // Resolving confirms the target exists in its repository; the ObjectInfo is also the
            // source of the changeset id for cloud registration.
            ObjectInfo objectInfo = specResolver.GetObjectInfoFromSpec(targetSpec);

            if (objectInfo == null)
            {
                throw new CmClientException(
                    "MKWORKSPACE_DYNAMIC_TREESPEC_NOTFOUND",
                    initialTreeSpec);
            }

            if (PlatformIdentifier.IsWindows() && !bIsNetworkSharePath)
            {
                //NOTE: convert to windows format before creating the workspace (eg. invalid drive c://source C:\)

                workspaceInfo.ClientPath = Path.GetFullPath(workspaceInfo.ClientPath);

                // Lowercases only the first character, so a full path such as "C:\src\wk" becomes
                // "c:\src\wk".
                workspaceInfo.ClientPath =
                    Char.ToLower(workspaceInfo.ClientPath[0]) + workspaceInfo.ClientPath.Substring(1);
            }

            // The cloud record is created before any trigger or local creation runs, so a failure
            // here stops the whole operation.
            if (bIsCloudCloneOrMount)
                CloudWorkspace.CreateNew(workspaceInfo, specResolver.GetRepInfo(targetSpec.repSpec), objectInfo);

            TriggerManager.RunCreateDynamicWorkspaceTriggers(
                EnumTriggerEventType.before,
                workspaceInfo,
                targetSpec,
                initialTreeSpec);

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();

            workspaceInfo = wkHandler.CreateDynamicWorkspace(workspaceInfo, initialTreeSpec);

            // The owner is set on the object returned by the handler, after creation, so the
            // before triggers see no owner.
            workspaceInfo.Owner = UserInfo.Get().GetCurrentSEID();

            TriggerManager.RunCreateDynamicWorkspaceTriggers(
                EnumTriggerEventType.after,
                workspaceInfo,
                targetSpec,
                initialTreeSpec);

            return workspaceInfo;
        }

        /// <summary>
        /// The new GUID serves as both the temp directory name and the workspace id, for example
        /// "&lt;temp path&gt;/&lt;guid&gt;". There are no argument checks or triggers, and the
        /// selector is always applied after creation.
        /// </summary>
        public WorkspaceInfo MkTemporaryWorkspace(string wkName, string selector)
        {
            Guid wkId = Guid.NewGuid();

            string wkPath = Path.Combine(Path.GetTempPath(), wkId.ToString());
            Directory.CreateDirectory(wkPath);

            WorkspaceInfo wkInfo = new WorkspaceInfo(wkName, Platform.GetPath(wkPath), wkId, WorkspaceInfo.Type.Temporary);

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();

            bool changeMovedToCheckedIn;
            wkInfo = wkHandler.CreateWorkspace(wkInfo, false, out changeMovedToCheckedIn);

            ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();
            selectorHandler.SetSelector(wkInfo, selector);

            return wkInfo;
        }

        /// <summary>
        /// A null or empty selector loads the main branch during creation instead of setting a
        /// selector afterwards.
        /// </summary>
        public WorkspaceInfo MkWorkspace(
            string wkPath, string wkName, string selector)
        {
            CheckArguments(wkName, wkPath);

            Directory.CreateDirectory(wkPath);

            WorkspaceInfo wkInfo = new WorkspaceInfo(wkName, Platform.GetPath(wkPath));

            TriggerManager.RunCreateWorkspaceTriggers(
                EnumTriggerEventType.before,
                wkInfo,
                selector);

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            bool bLoadMainBranch = string.IsNullOrEmpty(selector);

            bool bChangeMovedToCheckedIn;
            wkInfo = wkHandler.CreateWorkspace(wkInfo, bLoadMainBranch, out bChangeMovedToCheckedIn);

            // The selector is applied only when one was given and the handler did not report
            // changes moved to checked in.
            if (!bChangeMovedToCheckedIn && !bLoadMainBranch)
            {
                try
                {
                    ISelectorHandler selectorHandler = CmConnection.Get().GetSelectorHandler();
                    selectorHandler.SetSelector(wkInfo, selector);
                }
                catch
                {
                    // On selector failure the freshly created workspace is removed and the
                    // original exception rethrown.
                    TryToDeleteWorkspace(wkInfo, wkHandler);
                    throw;
                }
            }

            wkInfo.Owner = UserInfo.Get().GetCurrentSEID();

            TriggerManager.RunCreateWorkspaceTriggers(
                EnumTriggerEventType.after,
                wkInfo,
                selector);

            return wkInfo;
        }

        /// <summary>
        /// Swallows and logs deletion errors so the caller's rethrow keeps the exception that
        /// caused the cleanup.
        /// </summary>
        void TryToDeleteWorkspace(WorkspaceInfo wkInfo, IWorkspaceHandler wkHandler)
        {
            try
            {
                wkHandler.DeleteWorkspace(wkInfo, false);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("Workspace {0} cannot be deleted. Error: {1}",
                    wkInfo.ClientPath, ex.Message);
            }
        }

        /// <summary>
        /// Checks the name against a field size of 100 and the object naming rules, and the path
        /// against a field size of 1000, using localized field names for the messages.
        /// </summary>
        static void CheckArguments(string wkName, string wkPath)
        {
            ArgumentsCheck.CheckFieldSize(
                wkName, LocalizedField.GetWkNameField(), 100);

            ArgumentsCheck.CheckObjectName(
                wkName, LocalizedField.GetWkNameField());

            ArgumentsCheck.CheckFieldSize(
                wkPath, LocalizedField.GetWkPathField(), 1000);
        }

        /// <summary>
        /// Copies the GUID bytes, sets the last byte to val and rebuilds the GUID, so ids differ
        /// only in that byte; for example i = 3 gives an id ending in 0x03.
        /// </summary>
        static Guid ConvertLastGuidByteTo(Guid id, byte val)
        {
            byte[] idBytes = id.ToByteArray();
            idBytes[idBytes.Length - 1] = val;
            return new Guid(idBytes);
        }

        static class CloudWorkspace
        {
            /// <summary>
            /// Replacing "nwk" with "wk" lets the name parse as a workspace spec, whose
            /// ClientMachine selects the cloud handler used for the lookup.
            /// </summary>
            internal static WorkspaceInfo MountExisting(
                string wkName,
                string wkPath,
                bool bSameMachineSupport,
                out string initialTreeSpec)
            {
                wkName = wkName.Replace("nwk", "wk");

                WorkspaceSpec workspaceSpec = new SpecGenerator().
                    GenWorkspaceSpec(wkName);

                ICloudWorkspaceHandler cloudWkhandler =
                    CmConnection.Get().GetCloudWorkspaceHandler(workspaceSpec.ClientMachine);

                List<CloudWorkspaceInfo> lAllCloudWorkspaces = cloudWkhandler.GetList();

                CloudWorkspaceInfo cwInfo = null;

                // Takes the first cloud workspace whose name matches exactly; no match throws.
                foreach (CloudWorkspaceInfo info in lAllCloudWorkspaces)
                {
                    if (info.Name == workspaceSpec.WorkspaceName)
                    {
                        cwInfo = info;
                        break;
                    }
                }

                if (cwInfo == null)
                    throw new Exception(string.Format(
                        "Can't find cloud workspace named {0} in {1}",
                        workspaceSpec.WorkspaceName,
                        workspaceSpec.ClientMachine));

                RepositoryInfo repInfo = CmConnection.Get().GetRepositoryHandler(
                    workspaceSpec.ClientMachine).GetRepositoryInfo(cwInfo.WorkingRepId);

                // Builds a changeset tree spec from the cloud workspace's working changeset and
                // repository, for example changeset 42 gives "cs:42@" followed by the repository
                // spec.
                initialTreeSpec = string.Format(
                    "cs:{0}@{1}",
                    cwInfo.WorkingCsetId.ToString(),
                    repInfo.GetRepSpec().ToString());

                if (!bSameMachineSupport)
                    return new WorkspaceInfo(
                        cwInfo.Name,
                        wkPath,
                        cwInfo.Id,
                        WorkspaceInfo.Type.Network);

                IWorkspaceHandler wkHandler =
                    CmConnection.Get().GetWorkspaceHandler();

                // Tries the names Name_1 to Name_9 with last id byte 1 to 9, skipping a candidate
                // if either its name or its id is already known locally. If all nine are taken, it
                // falls back to the cloud name and id below.
                for (int i = 1; i <= 9; i++)
                {
                    string candidateName = cwInfo.Name + "_" + i;
                    Guid candidateGuid = ConvertLastGuidByteTo(cwInfo.Id, (byte)i);

                    if (wkHandler.GetWorkspaceInfo(candidateName) != null ||
                        wkHandler.GetWorkspaceInfo(candidateGuid) != null)
                        continue;

                    return new WorkspaceInfo(
                        candidateName,
                        wkPath,
                        candidateGuid,
                        WorkspaceInfo.Type.Network);
                }

                return new WorkspaceInfo(
                    cwInfo.Name,
                    wkPath,
                    cwInfo.Id,
                    WorkspaceInfo.Type.Network);
            }

            /// <summary>
            /// Registers the workspace on the repository's server using its id, name, repository id
            /// and the target's changeset.
            /// </summary>
            internal static void CreateNew(
                WorkspaceInfo wkInfo,
                RepositoryInfo repInfo,
                ObjectInfo targetInfo)
            {
                CloudWorkspaceCreateInfo cwCreateInfo =
                    new CloudWorkspaceCreateInfo(
                        wkInfo.Id,
                        wkInfo.Name,
                        repInfo.Id,
                        GetChangesetIdFromTargetInfo(targetInfo));

                CmConnection.Get().GetCloudWorkspaceHandler(repInfo.Server).Create(cwCreateInfo);
            }

            /// <summary>
            /// A changeset target gives its own id; branch and MarkerInfo targets give their
            /// Changeset value; any other type throws.
            /// </summary>
            static long GetChangesetIdFromTargetInfo(ObjectInfo targetInfo)
            {
                if (targetInfo is ChangesetInfo)
                    return ((ChangesetInfo)targetInfo).ChangesetId;

                if (targetInfo is BranchInfo)
                    return ((BranchInfo)targetInfo).Changeset;

                if (targetInfo is MarkerInfo)
                    return ((MarkerInfo)targetInfo).Changeset;

                throw new NotSupportedException("Not supported workspace target");
            }
        }

        /// <summary>
        /// Logger used by TryToDeleteWorkspace for failed cleanup deletions.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("WorkspaceHandler");
    }
}
