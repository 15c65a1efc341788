/*
 * Declares the contract through which GUI code reaches workspace, repository, branch, label, diff,
 * merge, security, review, lock and configuration operations. Workspaces are passed as
 * WorkspaceInfo or as a path, and repositories as RepositorySpec, RepositoryInfo or a server name
 * with ids. The interface has no state or bodies, so callers depend only on these signatures. Many
 * operations come as overloads that differ only in how their target is identified, and several
 * return extra results through out parameters next to the return value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Text;

using Codice.LogWrapper;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.Utils;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Replication;
using Codice.CM.Interfaces;

using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Replication;
using static PlasticPipe.PlasticProtocol.Messages.MethodVersion;

using PlasticGui.WorkspaceWindow.History;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.BaseCommands.BranchExplorer;

using Codice.Client.Common.Threading;
using System.Linq;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.BaseCommands.Acl;

using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;

namespace PlasticGui
{
    /// <summary>
    /// The operations the GUI asks of the client: each member is implemented by PlasticAPI.
    /// </summary>
    public interface IPlasticAPI
    {
        /// <summary>
        /// Returns a server's working mode as an SEIDWorkingMode, which is the same type
        /// CheckCredentials takes as its mode argument.
        /// </summary>
        SEIDWorkingMode GetWorkingMode(string server);

        /// <summary>
        /// The return type is void, so the signature gives no success flag for the credential
        /// check.
        /// </summary>
        void CheckCredentials(string server, SEIDWorkingMode mode, string user, string password);

        /// <summary>
        /// Looks up a workspace by a filesystem path, while the next member looks one up by Guid.
        /// </summary>
        WorkspaceInfo GetWorkspaceFromPath(string wkPath);

        WorkspaceInfo GetWorkspaceFromId(Guid wkId);

        /// <summary>
        /// The workspace list comes in two shapes: GUI entries in a List here, or WorkspaceInfo
        /// objects in an array from the next member.
        /// </summary>
        List<WorkspaceGuiEntry> GetAllWorkspaces();

        WorkspaceInfo[] GetAllWorkspacesArray();

        WebadminAddress GetServerWebPortAndProtocol(string server);

        /// <summary>
        /// GetAllRepositories has three overloads: one with a server, one that adds a
        /// ServerProfile, and one with only the flag. Each returns a non-generic IList, so callers
        /// cast its items.
        /// </summary>
        IList GetAllRepositories(string server, bool bFilterDeleted);

        IList GetAllRepositories(string server, bool bFilterDeleted, ServerProfile profile);

        /// <summary>
        /// Takes the same parameters as the first GetAllRepositories overload and returns the same
        /// non-generic IList.
        /// </summary>
        IList DoGetAllRepositories(string server, bool bFilterDeleted);

        string GetUserName(string server, SEID seid);

        /// <summary>
        /// Users, groups and security members are each queried with a server and a filter string,
        /// and each query returns a SecurityMember array.
        /// </summary>
        SecurityMember[] GetUsers(string server, string serverSideFilter);

        SecurityMember[] GetGroups(string server, string serverSideFilter);

        SecurityMember[] GetSecurityMembers(string server, string serverSideFilter);

        /// <summary>
        /// Resolves one member by name; GetSeidFromName below instead returns only the SEID and
        /// takes an isGroup flag.
        /// </summary>
        SecurityMember GetSecurityMemberFromName(string server, string name);

        SEID GetSeidFromName(string server, string name, bool isGroup);

        /// <summary>
        /// Takes a Guid state value along with the server and returns the sign-in data as an
        /// OidcSignInInfo.
        /// </summary>
        OidcSignInInfo GetOidcSignInUrl(string server, Guid state);

        IList GetAllRepositories(bool bFilterDeleted);

        /// <summary>
        /// Derives the repository spec that the other overloads use from a workspace.
        /// </summary>
        RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo);

        bool CheckServerConnection(string repServer);

        bool CheckRepositoryExists(string repServer, string repName);

        /// <summary>
        /// Takes a server and a name and returns the created RepositoryInfo; rename returns a new
        /// RepositoryInfo while undelete and remove return nothing.
        /// </summary>
        RepositoryInfo CreateRepository(string repServer, string repName);

        void UndeleteRepository(RepositoryInfo repInfo);

        RepositoryInfo RenameRepository(RepositoryInfo repInfo, string newName);

        void RemoveRepository(RepositoryInfo repInfo);

        /// <summary>
        /// Regular and dynamic workspaces are created from a path, a name and a repository name,
        /// while a temporary workspace is created from a RepositorySpec alone.
        /// </summary>
        WorkspaceInfo CreateWorkspace(string wkPath, string wkName, string repName);

        WorkspaceInfo CreateDynamicWorkspace(string wkPath, string wkName, string repName);

        WorkspaceInfo CreateTemporaryWorkspace(RepositorySpec repSpec);

        /// <summary>
        /// Rename returns a WorkspaceInfo, so callers should use the returned object after the
        /// call.
        /// </summary>
        WorkspaceInfo RenameWorkspace(WorkspaceInfo wkInfo, string newName);

        void RemoveWorkspace(WorkspaceInfo wkInfo);

        /// <summary>
        /// FindQuery is overloaded on what the query runs against: a workspace, a RepositoryInfo or
        /// a RepositorySpec.
        /// </summary>
        QueryResult FindQuery(WorkspaceInfo wkInfo, string query);

        QueryResult FindQuery(RepositoryInfo repInfo, string query);

        QueryResult FindQuery(RepositorySpec repSpec, string query);

        /// <summary>
        /// Takes both a repository spec and a workspace along with the condition text and object
        /// type. The result is a HashSet, so it cannot contain the same Guid twice.
        /// </summary>
        HashSet<Guid> FindGuids(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            string condition,
            ObjectType objectType);

        /// <summary>
        /// Takes an array of selector entries and returns a string.
        /// </summary>
        string SwitchWorkspaceSelector(WorkspaceInfo wkInfo, SwitchToSelectorEntry[] entries);

        void SetSelector(WorkspaceInfo wkInfo, string selector, SetSelectorFlags flags);

        bool IsFsReaderWatchLimitReached(WorkspaceInfo wkInfo);

        /// <summary>
        /// This GetChanges overload limits the status to the given base paths and returns a list of
        /// changes. The next overload covers the workspace with move-matching options and returns a
        /// WorkspaceStatusResult.
        /// </summary>
        IList<Codice.Client.BaseCommands.ChangeInfo> GetChanges(
            WorkspaceInfo wkInfo,
            List<string> basePaths,
            WorkspaceStatusOptions options);

        WorkspaceStatusResult GetChanges(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions);

        /// <summary>
        /// Takes a single path and a double tolerance and returns a list of changes.
        /// </summary>
        List<Codice.Client.BaseCommands.ChangeInfo> SearchMatches(
            WorkspaceInfo wkInfo,
            string path,
            double allowedChangesPerUnit);

        bool IsIncomingChangesInProgress(WorkspaceInfo wkInfo);

        /// <summary>
        /// Takes no arguments and returns a fresh ICheckinOperation object.
        /// </summary>
        ICheckinOperation CreateCheckInOperation();

        /// <summary>
        /// Besides the WkAddResult, Add hands back a non-generic list of checkouts through an out
        /// parameter.
        /// </summary>
        WkAddResult Add(string[] paths, AddOptions options, out IList checkouts);

        /// <summary>
        /// Checkout has two overloads, one without modifiers and one with CheckoutModifiers.
        /// </summary>
        void Checkout(string[] paths);

        void Checkout(string[] paths, CheckoutModifiers options);

        CheckinResult ShelveChanges(string[] paths, string comment);

        void UndoShelvedChanges(WorkspaceInfo wkInfo, string[] paths);

        /// <summary>
        /// UndoCheckout has three overloads. The first takes a notifier, the second adds
        /// UndoCheckoutModifiers, and the third takes paths as an IList with skipped locks and two
        /// flags.
        /// </summary>
        void UndoCheckout(WorkspaceInfo wkInfo, string[] paths, ICmdNotifier notifier);

        void UndoCheckout(
            WorkspaceInfo wkInfo,
            string[] paths,
            ICmdNotifier notifier,
            UndoCheckoutModifiers flags);

        /// <summary>
        /// Takes the changes to apply together with a mode and a ChangeTypes mask that selects
        /// which kinds of change are applied.
        /// </summary>
        LocalChangesApplierResult ApplyLocalChanges(
            WorkspaceInfo wkInfo,
            List<Codice.Client.BaseCommands.ChangeInfo> changes,
            LocalChangesApplierMode applierMode,
            ChangeTypes typesToApply);

        /// <summary>
        /// Takes a path and a revision type and returns an EnumRevisionType.
        /// </summary>
        EnumRevisionType ChangeRevisionType(string path, EnumRevisionType type);

        /// <summary>
        /// Takes a shelve changeset, a merge tool launcher and a progress object, and reports
        /// problems as a list of ErrorMessage values.
        /// </summary>
        List<ErrorMessage> ApplyPartialShelveset(
            WorkspaceInfo wkInfo,
            ChangesetInfo shelveInfo,
            IToolLauncher xMergeLauncher,
            UpdateProgress updateProgress);

        void UndoCheckout(
            WorkspaceInfo wkInfo,
            IList<string> paths,
            IList<string> skippedLocks,
            bool bKeepLocalChanges,
            bool bHandleDeletedChangeset);

        /// <summary>
        /// Takes a list of paths and returns a list of path strings.
        /// </summary>
        List<string> UndoUnchanged(WorkspaceInfo wkInfo, List<string> paths);

        /// <summary>
        /// One overload builds the tree from a workspace and a path, and the other builds a node
        /// from a path alone.
        /// </summary>
        WorkspaceTreeNode GetWorkspaceTree(WorkspaceInfo wkInfo, string path);

        WorkspaceTreeNode GetWorkspaceTreeNode(string path);

        /// <summary>
        /// Identifies the object by server, RepId, object id and type, and filters the merges by
        /// MergeChangeType.
        /// </summary>
        IList<RevisionMerge> GetRevisionMerges(
            string serverName,
            RepId repId,
            long objId,
            ObjectType type,
            MergeChangeType changeType);

        /// <summary>
        /// DeleteLabel returns nothing, while DeleteChangeset below returns a bool.
        /// </summary>
        void DeleteLabel(RepositorySpec repSpec, MarkerInfo labelInfo);

        void MoveChangeset(RepositorySpec repSpec, ChangesetInfo csetInfo, BranchInfo brInfo);

        bool DeleteChangeset(RepositorySpec repSpec, ChangesetInfo changesetInfo);

        /// <summary>
        /// Takes both a workspace and a repository spec and returns a MarkerInfo for the renamed
        /// label.
        /// </summary>
        MarkerInfo RenameLabel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            MarkerInfo labelInfo,
            string newName);

        /// <summary>
        /// Returns a bool and also fills bReplaced through an out parameter.
        /// </summary>
        bool IsCopied(string path, out bool bReplaced);

        bool CheckLabelExists(RepositorySpec repSpec, MarkerInfo mkInfo);

        /// <summary>
        /// Creates a label at the changeset given as a long id; the xlink variant below takes a
        /// list of xlinks and returns a non-generic IList.
        /// </summary>
        MarkerInfo MkLabel(
            RepositorySpec repSpec,
            string labelName,
            long changeset,
            string comment);

        IList MkLabelInAllXlinkedRepositories(
            IList<ClientXlink> targetXlinks,
            string labelName,
            string comment);

        /// <summary>
        /// Takes a workspace, a repository spec and a label and returns nothing.
        /// </summary>
        void ApplyLabelToWorkspace(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            MarkerInfo labelInfo);

        BranchInfo GetMainBranch(RepositorySpec repSpec);

        void DeleteBranch(WorkspaceInfo wkInfo, RepositorySpec repSpec, BranchInfo branchInfo);

        bool WorkspaceHasChanges(WorkspaceInfo wkInfo);

        /// <summary>
        /// GetChangesetInfoFromId has three overloads that take a WorkspaceInfo, a RepositorySpec
        /// or a RepositoryInfo together with a long id.
        /// </summary>
        ChangesetInfo GetChangesetInfoFromId(WorkspaceInfo wkInfo, long csId);

        long GetLoadedChangeset(WorkspaceInfo wkInfo);

        BranchInfo RenameBranch(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchInfo branchInfo,
            string newName);

        /// <summary>
        /// GetBranchInfo has three overloads: a full name string with a spec, a Guid with a spec,
        /// or a long id with a RepositoryInfo.
        /// </summary>
        BranchInfo GetBranchInfo(RepositorySpec repSpec, string fullBranchName);

        /// <summary>
        /// GetBranchInfos fetches several branches at once from a list of ids, with either a spec
        /// or an info.
        /// </summary>
        List<BranchInfo> GetBranchInfos(RepositorySpec repSpec, List<long> branchIds);

        List<BranchInfo> GetBranchInfos(RepositoryInfo repInfo, List<long> branchIds);

        ChangesetInfo GetChangesetInfoFromId(RepositorySpec repSpec, long csId);

        ChangesetInfo GetChangesetInfoFromId(RepositoryInfo repInfo, long csId);

        BranchInfo GetBranchInfo(RepositorySpec repSpec, Guid brGuid);

        BranchInfo GetBranchInfo(RepositoryInfo repInfo, long brId);

        /// <summary>
        /// Markers are looked up by long id or by name.
        /// </summary>
        MarkerInfo GetMarkerInfo(RepositorySpec repSpec, long markerId);

        MarkerInfo GetMarkerInfoByName(RepositorySpec repSpec, string markerName);

        ChangesetInfo GetChangesetInfo(RepositorySpec repSpec, Guid csetGuid);

        /// <summary>
        /// Takes any RepObjectInfo, so one call covers every object type that derives from it.
        /// </summary>
        void UpdateObjectComment(
            RepositorySpec repSpec,
            RepObjectInfo repObject,
            string newComment);

        IList<ReplicationSourceInfo> GetReplicationSources(
            RepositorySpec repSpec,
            RepObjectInfo repObject);

        /// <summary>
        /// Compares a source and a destination repository under a BranchesFilter.
        /// </summary>
        Codice.CM.Common.Serialization.Replication.SerializedReplicationSyncStatus GetReplicationSyncStatus(
            RepositoryInfo sourceRepository,
            RepositoryInfo destinationRepository,
            BranchesFilter filter);

        /// <summary>
        /// Runs a DirectReplicationOperation with the given BranchReplicationData and returns
        /// nothing.
        /// </summary>
        void RunReplica(
            Codice.Client.BaseCommands.Replication.DirectReplicationOperation operation,
            BranchReplicationData replicationData);

        Guid GetObjectGuid(RepositorySpec repSpec, long objectId);

        /// <summary>
        /// Takes the parent changeset as a long id, the same way MkLabel does.
        /// </summary>
        BranchInfo MkBranch(
            RepositorySpec repSpec,
            string fullBranchName,
            long changeset,
            string comment);

        bool CheckBranchExists(RepositorySpec repSpec, BranchInfo brInfo);

        bool IsBranchEmpty(RepositorySpec repSpec, long branchId);

        /// <summary>
        /// Takes the branch and the changeset both as long ids.
        /// </summary>
        void UpdateBranchHead(RepositorySpec repSpec, long branchId, long changesetId);

        /// <summary>
        /// CreateChildBranch has two overloads: one with a workspace and a title, one with a spec,
        /// a name and a comment. The FromChangeset variants add a changeset id, with or without a
        /// comment.
        /// </summary>
        BranchInfo CreateChildBranch(WorkspaceInfo wkInfo, BranchInfo branchInfo, string title);

        BranchInfo CreateChildBranch(
            RepositorySpec repSpec,
            BranchInfo parentBranchInfo,
            string name,
            string comment);

        BranchInfo CreateChildBranchFromChangeset(
            RepositorySpec repSpec,
            BranchInfo parentBranchInfo,
            long changeset,
            string name);

        BranchInfo CreateChildBranchFromChangeset(
            RepositorySpec repSpec,
            BranchInfo parentBranchInfo,
            long changeset,
            string name,
            string comment);

        /// <summary>
        /// Takes the extension object along with the task ids and an assignee.
        /// </summary>
        void MarkTaskAsOpen(
            Codice.Client.IssueTracker.IPlasticIssueTrackerExtension extension,
            List<string> taskIds,
            string assignee);

        List<Codice.Client.IssueTracker.PlasticTask> LoadTasks(
            Codice.Client.IssueTracker.IPlasticIssueTrackerExtension extension,
            List<string> taskIds);

        /// <summary>
        /// GetIssueTracker has two overloads, one resolved from a repository spec and one from a
        /// workspace path, and each also takes the global config.
        /// </summary>
        IIssueTrackerExtension GetIssueTracker(IGlobalConfig globalConfig, RepositorySpec mRepSpec);

        IIssueTrackerExtension GetIssueTracker(IGlobalConfig globalConfig, string wkPath);

        Codice.Client.IssueTracker.IPlasticIssueTrackerExtensionFactory GetExtensionFactoryFromConfigLoader(
            Codice.Client.BaseCommands.IssueTracker.ExtensionConfigurationLoader configLoader,
            string wkPath);

        /// <summary>
        /// Loads the configuration for all repositories of a server or for a single repository,
        /// chosen by issue-tracker name.
        /// </summary>
        Codice.Client.IssueTracker.IssueTrackerConfiguration GetAllReposIssueTrackerConfig(
            IGlobalConfig globalConfig,
            string serverName,
            string issueTrackerName);

        Codice.Client.IssueTracker.IssueTrackerConfiguration GetSingleRepoIssueTrackerConfig(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            string issueTrackerName);

        /// <summary>
        /// Update works on a path, while UpdateToLatest works on a workspace; both take the same
        /// flags, merge controller and notifier.
        /// </summary>
        IUpdateResult Update(
            string path,
            UpdateFlags flags,
            IRunMergeDuringUpdate mergeController,
            ICmdNotifier notifier);

        IUpdateResult UpdateToLatest(
            WorkspaceInfo wkInfo,
            UpdateFlags flags,
            IRunMergeDuringUpdate mergeController,
            ICmdNotifier notifier);

        /// <summary>
        /// Takes a MergeSource and a MergeResult and returns nothing.
        /// </summary>
        void PerformUpdateMerge(
            WorkspaceInfo wkInfo,
            MergeSource source,
            MergeResult result,
            ICmdNotifier notifier);

        /// <summary>
        /// Takes the directories and files as separate non-generic lists and returns a non-generic
        /// IList.
        /// </summary>
        IList SelectiveUpdate(WorkspaceInfo wkInfo, UpdateFlags flags, IList dirs, IList files);

        /// <summary>
        /// Takes a list of paths and returns a list of ErrorMessage values.
        /// </summary>
        List<ErrorMessage> PartialUpdate(WorkspaceInfo wkInfo, List<string> paths);

        /// <summary>
        /// The three SwitchTo overloads share the same questioners, shelve operations and notifier
        /// and differ in their target: a branch, a changeset on a branch, or a label.
        /// </summary>
        IUpdateResult SwitchToBranch(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchInfo brInfo,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            ICmdNotifier notifier);

        IUpdateResult SwitchToChangeset(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchInfo brInfo,
            ChangesetInfo csInfo,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            ICmdNotifier notifier);

        IUpdateResult SwitchToLabel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            MarkerInfo labelInfo,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            ICmdNotifier notifier);

        /// <summary>
        /// This SwitchToBranch overload takes only a workspace and a branch and returns nothing,
        /// unlike the one above that returns an IUpdateResult.
        /// </summary>
        void SwitchToBranch(WorkspaceInfo wkInfo, BranchInfo branchInfo);

        void UpdateCheckoutBranch(WorkspaceInfo wkInfo, BranchInfo branchInfo);

        long GetCurrentChangesetOnWorkspace(WorkspaceInfo wkInfo);

        /// <summary>
        /// Pending merge links come as a list per mount point, while in-progress links come as a
        /// single link per mount point.
        /// </summary>
        IDictionary<MountPoint, IList<PendingMergeLink>> GetPendingMergeLinks(WorkspaceInfo wkInfo);

        IDictionary<MountPoint, PendingMergeLink> GetInProgressMergeLinks(WorkspaceInfo wkInfo);

        bool HasWorkspaceMergeChanges(WorkspaceInfo wkInfo);

        /// <summary>
        /// GetDiffInfo has six overloads: one revision spec, two revision specs, a change with or
        /// without its moved counterpart, a mount with a Difference, or two RevisionInfo objects.
        /// </summary>
        DiffInfo GetDiffInfo(
            string revSpec,
            string symbolicName,
            string defaultPath,
            string fileExtension,
            WorkspaceInfo currrentWk);

        DiffInfo GetDiffInfo(
            string revspec1,
            string revspec2,
            string symbolicName1,
            string symbolicName2,
            string defaultPath1,
            string defaultPath2,
            string fileExtension,
            WorkspaceInfo currrentWk);

        DiffInfo GetDiffInfo(
            WorkspaceInfo wkInfo,
            Codice.Client.BaseCommands.ChangeInfo changeInfo);

        DiffInfo GetDiffInfo(
            WorkspaceInfo wkInfo,
            Codice.Client.BaseCommands.ChangeInfo changeInfo,
            Codice.Client.BaseCommands.ChangeInfo changedForMoved);

        DiffInfo GetDiffInfo(WorkspaceInfo wkInfo, MountPoint mount, Difference diff);

        DiffInfo GetDiffInfo(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RevisionInfo leftRev,
            RevisionInfo rightRev,
            string leftDefaultPath,
            string rightDefaultPath);

        /// <summary>
        /// Takes an existing DiffInfo and a diff tool launcher and returns nothing.
        /// </summary>
        void LaunchDifferences(DiffInfo diffInfo, IToolLauncher xDiffLauncher);

        /// <summary>
        /// Builds a DiffInfo from a single revision spec, symbolic name, path and file extension.
        /// </summary>
        DiffInfo BuildDiffInfoForDiffWithPrevious(
            string revspec2,
            string symbolicName2,
            string defaultPath2,
            string fileExt,
            WorkspaceInfo currrentWk);

        List<ClientDiff> GetBranchDifferences(RepositorySpec repSpec, BranchInfo brInfo);

        /// <summary>
        /// Takes an explicit base changeset id, unlike GetBranchDifferences above.
        /// </summary>
        List<ClientDiff> GetBranchDifferencesWithoutMergeTracking(
            RepositorySpec repSpec,
            BranchInfo brInfo,
            long baseCsetId);

        /// <summary>
        /// Returns a bool and passes the ancestor id through an out parameter, so callers should
        /// read commonAncestorId only after checking the result.
        /// </summary>
        bool GetParentBranchCommonAncestorId(
            RepositoryInfo repInfo,
            BranchInfo brInfo,
            out long commonAncestorId);

        long GetParentChangesetIdForBranch(RepositoryInfo repInfo, BranchInfo brInfo);

        /// <summary>
        /// GetChangesetDifferences works on one changeset from a spec or a mount, and
        /// GetChangesetsDifferences works on two changesets given as infos or as long ids.
        /// </summary>
        List<ClientDiff> GetChangesetDifferences(RepositorySpec repSpec, ChangesetInfo csetInfo);

        List<ClientDiff> GetChangesetDifferences(MountPointWithPath mount, ChangesetInfo csetInfo);

        List<ClientDiff> GetChangesetsDifferences(
            RepositorySpec repSpec,
            ChangesetInfo sourceCsetInfo,
            ChangesetInfo destinationCsetInfo);

        List<ClientDiff> GetChangesetsDifferences(
            RepositoryInfo repInfo,
            long sourceCsetId,
            long destinationCsetId);

        /// <summary>
        /// Working branch and checkout branch are separate queries on the same workspace.
        /// </summary>
        BranchInfo GetWorkingBranch(WorkspaceInfo wkInfo);

        BranchInfo GetCheckoutBranch(WorkspaceInfo wkInfo);

        /// <summary>
        /// Takes a local revision and both a local and a remote spec.
        /// </summary>
        RevisionInfo GetRemoteRevInfo(
            RepositorySpec localRepSpec,
            RepositorySpec remoteRepSpec,
            RevisionInfo localRevInfo);

        long GetWorkingChangeset(RepositorySpec repSpec, WorkspaceInfo wkInfo);

        SelectorInformation GetSelectorUserInformation(WorkspaceInfo wkInfo);

        /// <summary>
        /// Takes a repository spec, a RemovedRealizationInfo and a restore path.
        /// </summary>
        void UndeleteRevision(
            RepositorySpec repSpec,
            RemovedRealizationInfo removed,
            string restorePath);

        /// <summary>
        /// Takes a ClientDiffInfo and a restore path.
        /// </summary>
        void UndeleteClientDiff(ClientDiffInfo diff, string restorePath);

        RevisionInfo GetRevisionInfo(RepositorySpec repSpec, long revisionId);

        ObjectInfo GetObjectInfoFromSpec(ObjectSpec objectSpec);

        /// <summary>
        /// Move and DeleteControlled take plain paths and modifier flags with no workspace
        /// argument.
        /// </summary>
        void Move(string source, string destination, MoveModifiers options);

        void DeleteControlled(string path, DeleteModifiers options);

        bool IsOnChangedTree(WorkspaceInfo wkInfo, string path);

        string GetXlinkTypeString(Xlink xlink);

        List<ClientXlink> GetXLinksInChangesetTree(RepositorySpec repSpec, long changesetId);

        List<WorkspaceXlink> GetWorkspaceXLinks(WorkspaceInfo wkInfo);

        /// <summary>
        /// GetHistory takes a spec and returns RepObjectInfo items, while GetRevisionHistory takes
        /// a RepositoryInfo and returns an ItemHistory.
        /// </summary>
        List<RepObjectInfo> GetHistory(RepositorySpec repSpec, long itemId);

        ItemHistory GetRevisionHistory(RepositoryInfo repInfo, long itemId);

        /// <summary>
        /// Takes a workspace, a spec, a HistoryRevision and a path.
        /// </summary>
        void RevertToThisRevision(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            HistoryRevision revision,
            string path);

        /// <summary>
        /// Takes a ClientDiffInfo, a workspace tree node and a workspace path.
        /// </summary>
        void RevertToClientDiffRevisions(
            WorkspaceInfo wkInfo,
            ClientDiffInfo clientDiff,
            WorkspaceTreeNode wkNode,
            string workspacePath);

        IItemHandler GetItemHandler(string server);

        RepositoryInfo GetRootRepositoryInfo(string clientPath);

        /// <summary>
        /// GetRevisionDataToFile has two overloads, taking a HistoryRevision or a RevisionInfo, and
        /// each writes to the given temporary file path.
        /// </summary>
        void GetRevisionDataToFile(
            RepositorySpec repSpec,
            HistoryRevision revision,
            string tmpFile);

        void GetRevisionDataToFile(RepositorySpec repSpec, RevisionInfo revInfo, string tmpFile);

        /// <summary>
        /// Replication logs are read for one branch or for a whole repository.
        /// </summary>
        ReplicationLogEntryInfo[] GetSortedReplicationLogsFromBranch(
            RepositorySpec repSpec,
            BranchInfo branchInfo);

        ReplicationLogEntryInfo[] GetSortedReplicationLogsFromRepository(RepositorySpec repSpec);

        /// <summary>
        /// Takes no arguments and returns a generator object.
        /// </summary>
        Codice.Client.Common.Xlinks.HumanReadableXlinkDataGenerator GetHumanReadableXlinkDataGenerator(
            );

        /// <summary>
        /// RepositoryInfo is resolved from a spec, from a workspace's target, or from a server and
        /// a name.
        /// </summary>
        RepositoryInfo GetRepositoryInfo(RepositorySpec repSpec);

        RepositoryInfo GetTargetRepInfo(WorkspaceInfo wkInfo);

        RepositoryInfo GetRepositoryInfo(string server, string repName);

        /// <summary>
        /// These members return bool preference values, and SetReadonlyFilesPreference writes one.
        /// </summary>
        bool IsStackTraceEnabled();

        bool IsReadOnlyFilesPreferenceEnabled();

        void SetReadonlyFilesPreference(bool value);

        /// <summary>
        /// Takes a DiffViewEntry with both a workspace and a current workspace.
        /// </summary>
        DiffInfo GetAddedDiffInfo(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            DiffViewEntry entry,
            WorkspaceInfo currrentWk);

        ChildItem[] GetRevisionChildren(RepositorySpec repSpec, RevisionInfo revInfo);

        Codice.Client.Commands.Tree.TreeChangedNode GetChangedNodeForPath(
            WorkspaceInfo wkInfo,
            string path);

        /// <summary>
        /// These two members take a Difference and return either a bool or another Difference.
        /// </summary>
        bool IsMovedChangedDifference(Difference diff);

        Difference GetChangedForMovedDifference(Difference diff);

        Guid GetChangesetGuid(RepositorySpec repSpec, long changesetId);

        /// <summary>
        /// GetTreeContent has two overloads, one for a changeset id and one for a branch name, and
        /// each has a recursion flag.
        /// </summary>
        TreeContent GetTreeContent(
            RepositorySpec repSpec,
            string path,
            long changesetId,
            bool bRecurse);

        TreeContent GetTreeContent(
            RepositorySpec repSpec,
            string path,
            string branchName,
            bool bRecurse);

        LockRule GetLockRule(RepositorySpec repSpec);

        /// <summary>
        /// Takes a bDryRun flag in addition to the rule text.
        /// </summary>
        void AddLockRule(RepositorySpec repSpec, string newRule, bool bDryRun);

        LicenseData GetLicenseData(string server);

        /// <summary>
        /// Sends the license to the server as a raw byte array.
        /// </summary>
        void SendLicense(string server, byte[] licenseData);

        Codice.Client.GameUI.Update.OutOfDateItems CalculateOutOfDateItems(WorkspaceInfo wkInfo);

        /// <summary>
        /// Takes a workspace, a repository spec and an item id.
        /// </summary>
        long GetLoadedRevisionId(WorkspaceInfo wkInfo, RepositorySpec repSpec, long itemId);

        bool IsWorkingChangesetDeleted(WorkspaceInfo wkInfo);

        /// <summary>
        /// Takes a list of configured paths and a progress object and returns nothing.
        /// </summary>
        void DownloadFileFromPath(
            List<ConfiguredPath> filePaths,
            WorkspaceInfo wkInfo,
            UpdateProgress updateProgress);

        /// <summary>
        /// Takes a file extension, a local path, a comparison method and an encoding.
        /// </summary>
        List<AnnotatedLine> GetAnnotations(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string extension,
            string localPath,
            string comparisonMethod,
            string encoding);

        /// <summary>
        /// Takes a RevisionInfo, while GetParentChangeset below takes a long changeset id.
        /// </summary>
        RevisionInfo GetParentRevision(RepositorySpec repSpec, RevisionInfo revInfo);

        long GetParentChangeset(RepositorySpec repSpec, long changesetId);

        RevisionInfo GetRevisionAtChangeset(RepositorySpec repSpec, long itemId, long changesetId);

        /// <summary>
        /// Attribute members mix identifiers: creation takes a spec and a name, while editing takes
        /// a RepositoryInfo with a spec string, and rename and delete take a long id.
        /// </summary>
        bool CheckAttributeExists(RepositorySpec repSpec, string attrName);

        AttributeInfo CreateAttribute(RepositorySpec repSpec, string attrName, string attrComment);

        void EditAttributeComment(RepositoryInfo repInfo, string attributeSpec, string newComment);

        void RenameAttribute(RepositoryInfo repInfo, long attId, string newName);

        void DeleteAttribute(RepositoryInfo repInfo, long attId);

        /// <summary>
        /// Attribute realizations are fetched for an object id and removed one
        /// AttributeRealizationInfo at a time.
        /// </summary>
        AttributeRealizationInfo[] GetAttributeRealizations(RepositorySpec repSpec, long objectId);

        void DeleteAttributeFromObject(RepositorySpec repSpec, AttributeRealizationInfo attribute);

        /// <summary>
        /// Takes a server, a RepId and an attribute name instead of a spec.
        /// </summary>
        AttributeInfo GetAttribute(string server, RepId repId, string attrName);

        IList GetValuesForAttribute(string server, RepId repId, string attributeName);

        /// <summary>
        /// Takes the attribute and the object both as long ids, with the value as a string.
        /// </summary>
        void SetAttribute(RepositorySpec repSpec, long attId, long objId, string attributeValue);

        IList FindAttributeTypes(RepositorySpec repSpec);

        long GetAttributeIdForRepository(RepositorySpec repSpec, string attributeName);

        /// <summary>
        /// Two overloads compute a layout and also return the BrExTree through an out parameter,
        /// and the third builds a layout from a tree the caller already has.
        /// </summary>
        BrExLayout GetBranchExplorerLayout(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            FilterCollection filters,
            DisplayOptions options,
            out BrExTree explorerTree);

        BrExLayout GetBranchExplorerLayout(
            WorkspaceInfo wkInfo,
            PlasticGui.WorkspaceWindow.BranchExplorer.RepositoryExplainMergeData explainMergeData,
            DisplayOptions options,
            out BrExTree explorerTree);

        BrExLayout GetBranchExplorerLayout(
            RepositorySpec repSpec,
            BrExTree explorerTree,
            DisplayOptions options);

        /// <summary>
        /// CreateReview and UpdateReview return a ReviewInfo, while DeleteReview returns nothing.
        /// </summary>
        ReviewInfo CreateReview(RepositorySpec repSpec, ReviewInfo reviewInfo);

        ReviewInfo UpdateReview (RepositorySpec repSpec, ReviewInfo reviewInfo);

        void DeleteReview(RepositorySpec repSpec, ReviewInfo reviewInfo);

        IList GetReviewComments(RepositorySpec repSpec, long reviewId);

        /// <summary>
        /// Fetches comments for several review ids in one call and returns a non-generic IList.
        /// </summary>
        IList GetReviewCommentsFromReviewIds(RepositorySpec repSpec, List<long> reviewIds);

        void CreateComment(RepositorySpec repSpec, long reviewId, CodeReviewCommentInfo comment);

        ReviewCommentInfo UpdateComment(RepositorySpec repSpec, ReviewCommentInfo editedComment);

        void DeleteComment(RepositorySpec repSpec, long commentId);

        ReviewInfo GetReview(RepositorySpec repSpec, long reviewId);

        List<ChangesetInfo> GetChangesetInfos(RepositorySpec repSpec, List<long> csetIds);

        /// <summary>
        /// Takes a diff view manager, a branch resolver and a preview generator factory.
        /// </summary>
        PlasticGui.Diff.IDiffViewerDataProvider GetDiffViewerDataProvider(
            WorkspaceInfo wkInfo,
            Codice.Client.BaseCommands.Differences.DiffViewManager diffViewManager,
            BranchResolver brResolver,
            Codice.Client.BaseCommands.Differences.IPreviewGeneratorFactory previewGeneratorFactory);

        /// <summary>
        /// Takes the revision ids, data types and segments as arrays and returns nothing.
        /// </summary>
        void GetObjectsData(
            string proxy,
            string server,
            RepositoryInfo repInfo,
            LongArray revIds,
            EnumDataType[] types,
            ULongArray segments);

        bool IsCloud(string server);

        /// <summary>
        /// SetCredsToSolveCloudOrg and CleanCredsToSolveCloudOrg form a pair; neither takes a
        /// server.
        /// </summary>
        void SetCredsToSolveCloudOrg(string user, string password);

        void CleanCredsToSolveCloudOrg();

        RepositoryServerInfo GetRepositoryServerInfo(string server);

        /// <summary>
        /// Takes the new branch ids as a long array along with the ACL parameters.
        /// </summary>
        void UpdateSecuredPath(
            RepositorySpec repSpec,
            SecuredPathInfo secPathInfo,
            long[] newBrIds,
            AclParams aclParams);

        SecuredPathInfo CreateSecuredPath(
            RepositorySpec repSpec,
            string path,
            string tag,
            long[] brIds,
            AclParams aclParams);

        void DeleteSecuredPath(RepositorySpec repSpec, SecuredPathInfo secPathInfo);

        /// <summary>
        /// Returns nothing and reports the ACL, the calculated permissions and the ownership flag
        /// through three out parameters.
        /// </summary>
        void CalculateAcl(
            string server,
            ObjectInfo obj,
            out AclInfo aclInfo,
            out AclEntry[] calculatedPermissions,
            out bool bIsOwner);

        SEID GetOwner(string server, ObjectInfo obj);

        IList<SecuredPathInfo> GetAllSecuredPaths(RepositorySpec repSpec);

        IList<SecuredPathInfo> GetSecuredPaths(RepositorySpec repSpec, string cmPath);

        /// <summary>
        /// Takes a server, a RepId, a path, a tag and branch ids, unlike the two spec-based
        /// overloads above.
        /// </summary>
        IList<SecuredPathInfo> GetSecuredPaths(
            string server,
            RepId repId,
            string path,
            string tag,
            LongArray brIds);

        /// <summary>
        /// Sets four separate Permissions values for one security member on one object.
        /// </summary>
        void SetPermissions(
            string server,
            ObjectInfo obj,
            SEID seid,
            Permissions granted,
            Permissions denied,
            Permissions overrideGranted,
            Permissions overrideDenied);

        void RemovePermissions(string server, ObjectInfo obj, SEID seid);

        /// <summary>
        /// One token builder takes no arguments, while the other takes a server, a working mode and
        /// a security config string.
        /// </summary>
        string BuildWebApiTokenForCloudEditionDefaultUser();

        string BuildWebApiTokenForCloudEditionForUser(
            string server,
            SEIDWorkingMode workingMode,
            string securityConfig);

        /// <summary>
        /// Takes a server, a user and a token string and returns nothing.
        /// </summary>
        void SaveToken(string server, string user, string token);

        SEID GetSeidFromProfile(ServerProfile profile);

        bool IsAdmin(SEID seid, string server);

        bool IsGluonWorkspace(WorkspaceInfo wkInfo);

        void SetAsGluonWorkspace(WorkspaceInfo wkInfo);

        /// <summary>
        /// Returns the configuration tree of a workspace; its children are listed per mount and
        /// path with a flag and an FsReader.
        /// </summary>
        Codice.Client.Common.GameUI.ConfigurationTreeNode GetConfigurationTree(
            WorkspaceInfo wkInfo);

        List<Codice.Client.Common.GameUI.ConfigurationTreeNode> GetConfigurationTreeNodeChildren(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            string path,
            bool bOnlyControlled,
            Codice.Client.Common.FsReader fsReader);

        Codice.Client.Common.GameUI.ConfigurationTreeNode GetLocalConfigurationTree(
            WorkspaceInfo wkInfo);

        /// <summary>
        /// Takes a flag for private items, an FsReader and a CancelToken.
        /// </summary>
        GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.StatusLoader.ICalculatedStatus CalculateConfigurationTreeStatus(
            WorkspaceInfo wkInfo,
            bool bSkipPrivate,
            Codice.Client.Common.FsReader fsReader,
            Codice.Utils.CancelToken cancelToken);

        Codice.Client.Common.GameUI.ConfigurationTreeNode GetHeadConfigurationTree(
            WorkspaceInfo wkInfo);

        Codice.Client.Commands.Tree.TreeChangedNode GetChangesTree(WorkspaceInfo wkInfo);

        /// <summary>
        /// Takes a branch name and a changeset id and returns the out-of-date items grouped by
        /// mount.
        /// </summary>
        List<Codice.Client.GameUI.Update.OutOfDateItemsByMount> SetSelectorAndUpdate(
            WorkspaceInfo wkInfo,
            string branchName,
            long changesetId,
            Codice.Client.BaseCommands.UpdateProgress progress);

        /// <summary>
        /// Takes no arguments and returns an ICalculateIncomingChanges object.
        /// </summary>
        PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges.ICalculateIncomingChanges GetCheckIncomingChangesCalculateIncomingChanges(
            );

        List<LockInfo> ListLocks(RepositorySpec repSpec);

        /// <summary>
        /// ReleaseLocks and RemoveLocks have the same parameters: a spec and a list of LockInfo.
        /// </summary>
        void ReleaseLocks(RepositorySpec repSpec, List<LockInfo> locks);

        void RemoveLocks(RepositorySpec repSpec, List<LockInfo> locks);

        /// <summary>
        /// Returns nothing; the only output channel is the nested dictionary passed in, keyed by
        /// RepositorySpec and then by a long.
        /// </summary>
        void GetLocksForRepoByItemId(
            RepositorySpec repSpec,
            Dictionary<RepositorySpec,
            Dictionary<long, LockInfo>> locksByItemByRepSpec);
    }
}
