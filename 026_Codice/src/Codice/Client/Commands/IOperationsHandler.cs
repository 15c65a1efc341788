using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Merge;

namespace Codice.Client.Commands
{        
    /// <summary>
    /// Low-level workspace operations that the command layer calls.
    /// </summary>
    public interface IOperationsHandler
    {

        /// <summary>
        /// Adds every item described in the info list.
        /// </summary>
        WkAddResult AddItem(
            List<AddInfo> info,
            OpAddOptions options);

        /// <summary>
        /// Remove Temp files but keeps .pend
        /// </summary>
        /// <param name="wkInfo">The workspace WorkspaceInfo</param>
        void OpCleanMergeLinks(WorkspaceInfo wkInfo);

        /// <summary>
        /// Checks in as described by the operation data.
        /// </summary>
        WkCheckInResult OpCheckIn(Codice.Client.Commands.CheckIn.CheckinOperationData ciData);

        /// <summary>
        /// Shelves with the same operation data as check-in.
        /// </summary>
        WkCheckInResult OpShelve(CheckIn.CheckinOperationData ciData);

        /// <summary>
        /// Checks out the given paths.
        /// </summary>
        WkCheckoutResult OpCheckout(string[] paths,
            OpCheckoutOptions options);

        /// <summary>
        /// Moves a checked-out item onto rebasedRevision at the given path.
        /// </summary>
        void OpRebaseCheckedOutItem(
            WorkspaceInfo wkInfo,
            RevisionInfo rebasedRevision,
            string path);

        /// <summary>
        /// Sets a given list of items FsProtection
        /// </summary>
        /// <param name="paths">The list of items we want to set the FsProtection</param>
        /// <param name="fsProtections">The list of FsProtections we want to set</param>
        void OpSetItemFsProtection(
            IList<string> paths,
            IList<int> fsProtections);

        /// <summary>
        /// Returns a MergeResult with the merge information to execute the given merge.
        /// </summary>
        /// <param name="wkInfo">The workspace WorkspaceInfo</param>
        /// <param name="mergeSource">The MergeSource with data about from which revspec merge</param>
        /// <param name="mountChangedNode">The mount changed node</param>
        /// <returns>The mergeResult with information about the merge</returns>
        MergeResult OpFindMergeFromToWorkspace(
            WorkspaceInfo wkInfo,
            MergeSource mergeSource,
            ChangedNode mountChangedNode);

        /// <summary>
        /// Merges the source and checks the result in with the given comment.
        /// </summary>
        MergeToResult OpMergeTo(
            MergeSource mergeSource,
            string comment);

        /// <summary>
        /// Pending merges for one mount; the next overload groups them by mount.
        /// </summary>
        PendingMergeLink[] GetPendingMergesToCheckin(WorkspaceInfo wkInfo, MountPoint mount);

        /// <summary>
        /// Returns the pending merges of every mount, grouped by mount.
        /// </summary>
        IDictionary<MountPoint, IList<PendingMergeLink>> GetPendingMergesToCheckin(WorkspaceInfo wkInfo);

        /// <summary>
        /// Returns the merge link in progress for the mount.
        /// </summary>
        PendingMergeLink GetInProgressMergeLink(WorkspaceInfo wkInfo, MountPoint mount);

        /// <summary>
        /// Tells whether incoming changes are being applied.
        /// </summary>
        bool IsIncomingChangesInProgress(WorkspaceInfo wkInfo);

        /// <summary>
        /// Returns the merge link in progress for each mount.
        /// </summary>
        IDictionary<MountPoint, PendingMergeLink> GetInProgressMergeLinks(WorkspaceInfo wkInfo);

        /// <summary>
        /// Returns every pending merge link, grouped by mount.
        /// </summary>
        IDictionary<MountPoint, IList<PendingMergeLink>> GetAllPendingMergeLinks(WorkspaceInfo wkInfo);

        /// <summary>
        /// Returns every pending merge link for one mount.
        /// </summary>
        List<PendingMergeLink> GetAllPendingMergeLinks(Codice.CM.Common.WorkspaceInfo wkInfo, MountPoint mount);

        /// <summary>
        /// Forces a CheckoutBranch cmd in the WorkingObjInfo of wkpath. 
        /// It is recommended that it is called as soon as possible after the cmd execution, since we only have an internal resolver
        /// </summary>
        /// <param name="wkInfo">The workspace WorkspaceInfo</param>
        /// <param name="targetBranch">The BranchInfo of the destination branch</param>
        void UpdateCheckoutBranch(
            WorkspaceInfo wkInfo,
            BranchInfo targetBranch);

        /// <summary>
        /// Removes the given paths.
        /// </summary>
        void OpRemove(
            string[] paths,
            OpRemoveOptions options);

        /// <summary>
        /// Moves srcpath to dstpath.
        /// </summary>
        void OpMove(string srcpath,
            string dstpath,
            OpMoveOptions options);

        /// <summary>
        /// Records the given nodes as copied.
        /// </summary>
        void OpCopy(
            System.Collections.Generic.IList<Codice.Client.Commands.WkTree.WorkspaceTreeNode> copiedWkNodes);

        /// <summary>
        /// Changes the revision type of the item at the path.
        /// </summary>
        void OpChangeRevisionType(
            string path,
            EnumRevisionType revType);

        /// <summary>
        /// Changes it by item id within a mount, without a path.
        /// </summary>
        void OpChangeRevisionType(
            WorkspaceInfo wkInfo,
            MountPointWithPath mount,
            long itemId,
            EnumRevisionType revType);


        /// <summary>
        /// Unloads the item, recalculating the xlink expansion riles
        /// </summary>
        /// <param name="path">The item we want to unload</param>
        void OpUnloadItem(string path);

        /// <summary>
        /// Moves without recording a pending change.
        /// </summary>
        void OpMoveWithoutCreatingChanges(
            string srcpath,
            string dstpath);

        /// <summary>
        /// itemFsProtection sets the file system protection of the new xlink.
        /// </summary>
        WkTriggerResult CreateXlink(
            string path,
            ClientXlink xlink,
            int itemFsProtection);

        /// <summary>
        /// Edits one xlink.
        /// </summary>
        WkTriggerResult EditXlink(
            string path,
            ClientXlink xlink);

        /// <summary>
        /// The two lists are matched by index.
        /// </summary>
        WkTriggerResult EditXlinks(
            List<string> paths,
            List<ClientXlink> xlinks);

        /// <summary>
        /// Records a structure change for cmPath.
        /// </summary>
        void OpGenerateStructureChange(
            WorkspaceInfo wkInfo,
            string cmPath);

        /// <summary>
        /// Clears the recorded structure changes.
        /// </summary>
        void OpCleanStructureChanges(
            WorkspaceInfo wkInfo);

        /// <summary>
        /// Locks the items
        /// </summary>
        /// <param name="paths">The paths where we want to apply the item lock</param>
        void LockNonCheckedOutItems(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            List<string> paths);

        /// <summary>
        /// revInfos are matched by index with paths.
        /// </summary>
        void LockCopiedItems(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            IList<string> paths,
         System.Collections.Generic.IList<Codice.CM.Common.RevisionInfo> revInfos);

        /// <summary>
        /// revInfos are matched by index with paths.
        /// </summary>
        void UnLockItems(Codice.CM.Common.WorkspaceInfo wkInfo,
                 System.Collections.Generic.IList<string> paths,
                 System.Collections.Generic.IList<CM.Common.RevisionInfo> revInfos);

        /// <summary>
        /// Same as UnLockItems, limited to one mount.
        /// </summary>
        void UnLockMountItems(WorkspaceInfo wkInfo,
                 MountPointWithPath mount,
                 System.Collections.Generic.IList<string> paths,
                 System.Collections.Generic.IList<CM.Common.RevisionInfo> revInfos);

        /// <summary>
        /// Loads the given nodes into the workspace.
        /// </summary>
        void OpLoadItems(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            System.Collections.Generic.IList<Codice.Client.Commands.WkTree.WorkspaceTreeNode> loadedNodes);


        /// <summary>
        /// Updates the xlink expansion rules, and notifies if recalculation of the mounts is needed
        /// </summary>
        /// <param name="xlinkPath">The workspace path of the xlink</param>
        /// <param name="rules">The new expansion rules</param>
        /// <returns>Returns a new ClientXlink object with the recalculated info</returns>
        ClientXlink UpdateXlinkExpansionRules(
            string xlinkPath,
            IList<ExpansionRule> rules);

        /// <summary>
        /// Updates all the xlinks expansion rules
        /// </summary> 
        /// <param name="xlinkPath">The workspace path of the xlink</param>
        /// <param name="rules">The new expansion rules</param>
        void UpdateExpansionRulesWithoutCreatingChange(
            string xlinkPath,
            IList<ExpansionRule> rules);

        /// <summary>
        /// Clears the given merges, grouped by mount id.
        /// </summary>
        void OpCleanMerges(
            WorkspaceInfo wkInfo,
            Dictionary<Mount.MountPointId, List<PendingMergeLink>> merges);

        /// <summary>
        /// Updates local timestamps of files whose content did not change.
        /// </summary>
        void UpdateLocalTimestamps(WorkspaceInfo wkInfo, List<FileWithContentUnchangedAndTimestampModified> fileTimestamps);
    }
}
