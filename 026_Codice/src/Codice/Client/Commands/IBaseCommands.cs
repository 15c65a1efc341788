using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Codice.Client.Commands
{
    /// <summary>
    /// Command surface of the desktop client: workspace, repository, branch, label, trigger, diff
    /// and code review operations, plus path and workspace resolution helpers.
    /// </summary>
    public interface IBaseCommands
    {
        /////////////////////////////////////////////////////////////////////////////////////
        //
        //            Initialization Methods
        //
        /////////////////////////////////////////////////////////////////////////////////////

        void InitLocalization();
        /// <summary>
        /// The Init methods set up process-wide state, so they belong before other calls; their
        /// order relative to each other is not fixed here.
        /// </summary>
        void InitClientHandlers();
        void InitAssemblyResolver();
        /// <summary>
        /// Messages from commands that take no notifier of their own go to the notifier set here.
        /// </summary>
        void SetNotifier(ICmdNotifier notifier);


        /////////////////////////////////////////////////////////////////////////////////////
        //
        //             WorkSpace Methods
        //
        /////////////////////////////////////////////////////////////////////////////////////

        WkCheckoutResult CheckOut(
            string[] paths,
            bool processSymlinks);

        /// <summary>
        /// This overload checks out on behalf of the given author instead of the current user.
        /// </summary>
        WkCheckoutResult CheckOut(
            string[] paths,
            Codice.CM.Common.SEID author,
            bool processSymlinks);

        /// <summary>
        /// CheckoutModifiers replaces the single symlink flag, so further checkout options can be
        /// passed.
        /// </summary>
        WkCheckoutResult CheckOut(
            string[] paths,
            CheckoutModifiers options);

        WkCheckoutResult CheckOut(
            string[] paths,
            Codice.CM.Common.SEID author,
            CheckoutModifiers options);

        /// <summary>
        /// Results and options travel in CheckinParams and CheckinResult, so new check-in settings
        /// do not change this signature.
        /// </summary>
        Codice.Client.Commands.CheckIn.CheckinResult CheckIn(
            Codice.Client.Commands.CheckIn.CheckinParams checkinParams);

        /// <summary>
        /// Creates a sync checkin operation.
        /// </summary>
        /// <returns>A checkin operation that cannot be cancelled</returns>
        CheckIn.ICheckinOperation CreateCheckInOperation();

        /// <summary>
        /// Shelve takes the same parameters as CheckIn, so one CheckinParams can be built for
        /// either operation.
        /// </summary>
        Codice.Client.Commands.CheckIn.CheckinResult Shelve(
            Codice.Client.Commands.CheckIn.CheckinParams checkinParams);

        /// <summary>
        /// Retrieves the revision history for the path specified
        /// </summary>
        /// <param name="path">The workspace path from where starting to find the history</param>
        /// <returns>An ItemHistory object  if found. Null otherwise.</returns>
        ItemHistory GetRevisionHistory(string path, bool processSymlinks);

        /// <summary>
        /// This overload reads history by repository and item id, so it needs no workspace path.
        /// </summary>
        ItemHistory GetRevisionHistory(
            Codice.CM.Common.RepositoryInfo repInfo,
            long itemId);

        /// <summary>
        /// Returns an untyped list; callers cast its elements to whatever the implementation adds.
        /// </summary>
        IList Update(string path, UpdateFlags flags);

        /// <summary>
        /// The controller decides how merges found during the update are run; the format string
        /// shapes each reported line.
        /// </summary>
        IUpdateResult Update(
            string path,
            string formatString,
            UpdateFlags flags,
            IRunMergeDuringUpdate controller);

        /// <summary>
        /// Takes its own notifier, so update output can be sent somewhere other than the notifier
        /// set by SetNotifier.
        /// </summary>
        IUpdateResult UpdateToLatest(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            string formatString,
            XmlOutputConfig xmlConfig,
            UpdateFlags flags,
            IRunMergeDuringUpdate controller,
            ICmdNotifier updateNotifier);

        /// <summary>
        /// Directories and files are passed as separate lists, so an entry in the wrong list is
        /// handled as the wrong kind.
        /// </summary>
        IList SelectiveUpdate(
            UpdateFlags flags,
            IList dirsSelected,
            IList filesSelected,
        Codice.CM.Common.WorkspaceInfo wkInfo);

        /// <summary>
        /// Looks up one node for each path given.
        /// </summary>
        Codice.Client.Commands.WkTree.WorkspaceTreeNode[] GetWorkspaceTreeNodes(string[] path);

        Codice.Client.Commands.WkTree.WorkspaceTreeNode GetWorkspaceTreeNodeFromPath(string path);

        /// <summary>
        /// Fills revInfo in place instead of returning a new object.
        /// </summary>
        void GetRevision(
            Codice.CM.Common.RepositorySpec repSpec,
            string path,
            Codice.CM.Common.RevisionInfo revInfo);

        Codice.CM.Common.RevisionInfo GetRevision(
            Codice.CM.Common.RepositoryInfo repInfo,
            long revId);

        /// <summary>
        /// Checkouts made while adding are handed back through the out list, separate from the
        /// WkAddResult.
        /// </summary>
        WkAddResult Add(
            string[] paths,
            AddOptions options,
            string outputFormat,
            string resultFormat,
            out IList checkouts);

        /// <summary>
        /// Reverses any action executed in paths
        /// Undo of a delete operation recovers the content from the server and replaces the one on disk
        /// Any other action such as move or checkout will be reverted
        /// New private files will be deleted
        /// It calls to OperationsHandler OpUndoChange
        /// </summary>
        /// <param name="paths">Workspace paths</param>
        void UndoChange(string[] paths);

        /// <summary>
        /// Makes an undo-checkout to each path in paths
        /// If a file is locked it will return the exception so the client can skip it
        /// </summary>
        /// <param name="wkInfo">The workspace WorkspaceInfo</param>
        /// <param name="paths">Paths we want to undo checkout</param>
        /// <param name="skippedLocks">The path of the locked file that was not undone checked out</param>
        /// <param name="flags">Modifiers for the undo-checkout</param>
        /// <param name="progressNotifier">The progress bar manager</param>
        void UndoCheckout(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            IList<string> paths,
            IList<string> skippedLocks,
            UndoCheckoutModifiers flags,
            IProgressNotifier progressNotifier);

        /// <summary>
        /// Makes an undo-checkout to each path in paths
        /// Will open the progress bar automatically with the given UI implementation
        /// </summary>
        /// <param name="wkInfo">The workspace WorkspaceInfo</param>
        /// <param name="paths">Paths we want to undo checkout</param>
        /// <param name="skippedLocks">The path of the locked file that was not undone checked out</param>
        /// <param name="flags">Modifiers for the undo-checkout</param>
        void UndoCheckout(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            IList<string> paths,
            IList<string> skippedLocks,
            UndoCheckoutModifiers flags);

        /// <summary>
        /// The MoveModifiers flags control how the move is applied.
        /// </summary>
        void Move(string source, string destination, MoveModifiers options);

        /// <summary>
        /// Given a workspace path deletes it. If it was a directory will delete its content too
        /// </summary>
        /// <param name="path">The workspace path to delete</param>
        /// <param name="flags">Modifiers for the delete</param>
        /// <returns>The delete success</returns>
        bool Delete(string path, DeleteModifiers flags);

        /// <summary>
        /// Deletes all the paths and its childs
        /// </summary>
        /// <param name="paths">The paths to delete</param>
        /// <param name="flags">Modifiers for the delete</param>
        /// <returns>The paths that could not be deleted</returns>
        List<ItemError> Delete(string[] paths, DeleteModifiers flags);

        /// <summary>
        /// Reports changed items through the notifier; nothing is returned to the caller.
        /// </summary>
        void FindChanged(string path, FindChangedModifiers flags);

        /// <summary>
        /// bRecurse walks subdirectories, and bRecusePrivates also descends into private
        /// directories; bCheckExcluded applies ignore rules.
        /// </summary>
        IList FindPrivate(string path, bool bRecurse,
                                       bool bCheckExcluded, bool bRecusePrivates);

        /// <summary>
        /// The date format controls how dates in the query result are rendered.
        /// </summary>
        Codice.CM.Common.QueryResult FindQuery(
            Codice.CM.Common.WorkspaceInfo currentWk,
            string stringQuery,
            string dateformat);

        Codice.CM.Common.QueryResult FindQuery(
            Codice.CM.Common.RepositoryInfo repInfo,
            string stringQuery);

        /// <summary>
        /// Runs several queries against one workspace and returns one result for each query string.
        /// </summary>
        Codice.CM.Common.QueryResult[] FindQuery(
            Codice.CM.Common.WorkspaceInfo currentWk,
            string[] stringQueries);


        /// <summary>
        /// Compares the revision given by spec with the one before it; ShowDialog controls whether
        /// a dialog is shown before the diff tool launches.
        /// </summary>
        void DiffWithPrevious(
            string spec,
            string symbolicName,
            string defaultPath,
            string comparisonMethod,
            string textEncoding,
            string fileExt,
            Codice.CM.Common.RepositoryInfo currentRepInfo,
            Codice.CM.Common.WorkspaceInfo currentWkInfo,
            IToolLauncher xDiffLauncher,
            bool ShowDialog);

        /// <summary>
        /// The two sides are positional: every parameter ending in 1 describes the left revision
        /// and every parameter ending in 2 the right one.
        /// </summary>
        void Diff(
            string revspec1, string revspec2,
            string symbolicName1, string symbolicName2,
            string defaultPath1, string defaultPath2,
            string comparisonMethod,
            string textEncoding,
            string fileExt,
            Codice.CM.Common.RepositoryInfo currentRepInfo,
            Codice.CM.Common.WorkspaceInfo currentWkInfo,
            IToolLauncher xDiffLauncher,
            bool showDialog);

        /// <summary>
        /// Builds the same data as Diff but returns it instead of launching a tool, so it can be
        /// passed to LaunchDifferences later.
        /// </summary>
        DiffInfo GetDiffInfo(
            string revspec1, string revspec2,
            string symbolicName1, string symbolicName2,
            string defaultPath1, string defaultPath2,
            string comparisonMethod,
            string textEncoding,
            string fileExt,
            Codice.CM.Common.RepositoryInfo currentRepInfo,
            Codice.CM.Common.WorkspaceInfo currentWkInfo);

        /// <summary>
        /// For an added item there is only a right side, so only the parameters ending in 2 are
        /// taken.
        /// </summary>
        DiffInfo GetAddedDiffInfo(
            string revspec2,
            string symbolicName2,
            string defaultPath2,
            string comparisonMethod,
            string textEncoding,
            string fileExt,
            Codice.CM.Common.RepositoryInfo currentRepInfo,
            Codice.CM.Common.WorkspaceInfo currentWkInfo);

        /// <summary>
        /// For a deleted item there is only a left side, so only the parameters ending in 1 are
        /// taken.
        /// </summary>
        DiffInfo GetDeletedDiffInfo(
           string revspec1,
           string symbolicName1,
           string defaultPath1,
           string comparisonMethod,
           string textEncoding,
           string fileExt,
           Codice.CM.Common.RepositoryInfo currentRepInfo,
           Codice.CM.Common.WorkspaceInfo currentWkInfo);

        /// <summary>
        /// Opens the external diff tool for a DiffInfo built earlier.
        /// </summary>
        void LaunchDifferences(
            DiffInfo info,
            IToolLauncher xDiffLauncher,
            bool bShowDialog);

        /// <summary>
        /// Lists the differences between two changesets, given by their ids, in one repository.
        /// </summary>
        List<ClientDiff> DiffChangeset(
            Codice.CM.Common.RepositoryInfo repInfo,
            long src,
            long dst);

        /// <summary>
        /// The spec is a string, resolved inside the given repository.
        /// </summary>
        List<ClientDiff> WebDiff(
            Codice.CM.Common.RepositorySpec repSpec,
            string spec);

        /// <summary>
        /// Both inputs are file specs, compared with the given method and encoding.
        /// </summary>
        DiffMetricsData ObtainDiffMetrics(
            string filespec1,
            string filespec2,
            string comparisonMethod,
            string encoding);

        /// <summary>
        /// Writes the content of the revision to outputfile.
        /// </summary>
        void GetRevisionDataToFile(
            Codice.CM.Common.RepositorySpec repSpec,
            Codice.CM.Common.RevisionInfo revInfo,
            string outputfile);


        /// <summary>
        /// Here the revision is given by its spec string, without repository and revision objects.
        /// </summary>
        void GetRevisionDataToFile(
            string revspec,
            string outputfile);

        /// <summary>
        /// The three arrays are matched by index, so they need to be the same length.
        /// </summary>
        void GetRevisionDatasToFiles(
            Codice.CM.Common.RepositorySpec[] repSpecs,
            Codice.CM.Common.RevisionInfo[] revInfos,
            string[] outputfiles);

        /// <summary>
        /// downloads the revision to the target path.
        /// </summary>
        /// <param name="repSpec">The repository of the revision</param>
        /// <param name="revInfo">The revision to download</param>
        /// <param name="outputFilePath">destionation</param>
        void DownloadRevisionToFile(
            Codice.CM.Interfaces.IItemHandler itemHandler,
            Codice.CM.Common.RepositorySpec repSpec,
            Codice.CM.Common.RevisionInfo revInfo,
            string outputFilePath);

        /// <summary>
        /// Applies the label with id mkId to the changeset with id csetId.
        /// </summary>
        bool LabelChangeset(
            Codice.CM.Common.RepositorySpec repSpec,
            Codice.CM.Common.WorkspaceInfo wkInfo,
            long mkId,
            long csetId);

        /// <summary>
        /// Creates a repository with the given name on the given server.
        /// </summary>
        Codice.CM.Common.RepositoryInfo MkRepository(
            string repositoryServer,
            string repositoryName);

        /// <summary>
        /// Creates a workspace at wkPath under the given name, bound to the named repository.
        /// </summary>
        Codice.CM.Common.WorkspaceInfo MkWorkspace(
            string wkPath,
            string wkName,
            string repName);

        /// <summary>
        /// bKeepMetadata chooses whether workspace metadata is kept after the workspace is removed.
        /// </summary>
        void RmWorkspace(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            bool bKeepMetadata);

        /// <summary>
        /// Returns the renamed workspace; callers use it in place of the old wkInfo.
        /// </summary>
        Codice.CM.Common.WorkspaceInfo RenameWorkspace(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            string newName);

        /// <summary>
        /// The repository given is the one that holds the label.
        /// </summary>
        Codice.CM.Common.MarkerInfo RenameLabel(
            Codice.CM.Common.RepositoryInfo lbSpecRepInfo,
            long lbID,
            string newName);

        /// <summary>
        /// Deletes the label with the given id from the given repository.
        /// </summary>
        void RemoveLabel(
            Codice.CM.Common.RepositoryInfo repInfo,
            long lbID);

        /// <summary>
        /// Parses and applies selector text to the workspace; the flags control how it is applied.
        /// </summary>
        Codice.CM.Common.Selectors.WorkspaceSelector SetSelector(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            string strSelector,
            SetSelectorFlags flags);

        /// <summary>
        /// Reads a changeset by its numeric id.
        /// </summary>
        Codice.CM.Common.ChangesetInfo GetChangeset(long csetId,
                                                    Codice.CM.Common.RepositoryInfo repInfo);

        /// <summary>
        /// Reads a branch by its numeric id.
        /// </summary>
        Codice.CM.Common.BranchInfo GetBranch(long branchId,
                                              Codice.CM.Common.RepositoryInfo repInfo);

        /// <summary>
        /// Looks the branch up by its full name, not by id.
        /// </summary>
        Codice.CM.Common.BranchInfo GetBranch(string fullBranchName,
                                              Codice.CM.Common.RepositoryInfo repInfo);

        /// <summary>
        /// Returns the changeset the branch was created from.
        /// </summary>
        Codice.CM.Common.ChangesetInfo GetBranchParentChangeset(
            long branchId,
            Codice.CM.Common.RepositoryInfo repInfo);


        /// <summary>
        /// Reads a label by its name.
        /// </summary>
        Codice.CM.Common.MarkerInfo GetLabel(string labelName,
                                             Codice.CM.Common.RepositoryInfo repInfo);

        /// <summary>
        /// Returns the workspace selector as a parsed object.
        /// </summary>
        Codice.CM.Common.Selectors.WorkspaceSelector GetWorkspaceSelector(
            Codice.CM.Common.WorkspaceInfo wkInfo);

        /// <summary>
        /// Returns the same selector as GetWorkspaceSelector, as raw text.
        /// </summary>
        string GetWorkspaceSelectorText(
            Codice.CM.Common.WorkspaceInfo wkInfo);

        /// <summary>
        /// Each ref string is filled with one part of the selector; bMachineReadable switches to
        /// output meant for parsing.
        /// </summary>
        void GetSelectorUserInformation(
            Codice.CM.Common.Selectors.WorkspaceSelector selector,
            ref string selectedRepository,
            ref string selectedBranch,
            ref string selectedLabel,
            ref string selectedChangeset,
            ref string selectedShelve,
            bool bMachineReadable);

        /// <summary>
        /// The default selector if the workspace column in the database has no SCM State.
        /// </summary>
        string GetDefaultOrFirstSelector();

        /// <summary>
        /// Reports whether the workspace is currently locked.
        /// </summary>
        bool IsWorkspaceLocked(
            Codice.CM.Common.WorkspaceInfo wkInfo);

        /// <summary>
        /// Creates the attribute definition only; values are set per object with SetAttribute.
        /// </summary>
        Codice.CM.Common.AttributeInfo MkAttribute(
            Codice.CM.Common.RepositoryInfo repInfo,
            string attributeName,
            string comment);

        /// <summary>
        /// Attaches a value of the attribute attId to the object objId.
        /// </summary>
        void SetAttribute(
            Codice.CM.Common.RepositoryInfo repInfo,
            long attId,
            long objId,
            string attributeValue);

        /// <summary>
        /// Renames the attribute with id attId.
        /// </summary>
        void RenameAttribute(
            Codice.CM.Common.RepositoryInfo repInfo,
            long attId,
            string newName);

        /// <summary>
        /// Removes the attribute with id attId.
        /// </summary>
        void DeleteAttribute(
            Codice.CM.Common.RepositoryInfo repInfo,
            long attId);

        /// <summary>
        /// The changeset argument is the id the new label points to.
        /// </summary>
        Codice.CM.Common.MarkerInfo MkLabel(
            Codice.CM.Common.RepositoryInfo repInfo,
            string labelName,
            long changeset,
            string comment);

        /// <summary>
        /// Creates one label with the same name in every xlinked repository and returns the labels
        /// created.
        /// </summary>
        IList MkLabelInAllXlinkedRepositories(
            string labelName,
            string comment,
            IList<Xlinks.ClientXlink> xlinks);


        /// <summary>
        /// This method creates an entry in the branch table.
        /// </summary>
        /// <param name="repInfo">Repository where the branch will be created</param>
        /// <param name="newbranchName">The name of the new branch.</param>
        /// <param name="changeset">The changeset from wich the new branch will be generated. -1 means last changeset in main</param>
        /// <param name="comment">The comentary for the generated branch</param>
        Codice.CM.Common.BranchInfo CreateBranch(
            Codice.CM.Common.RepositoryInfo repInfo,
            string newbranchName,
            long changeset,
            string comment);

        /// <summary>
        /// This overload also takes the id of the parent branch.
        /// </summary>
        Codice.CM.Common.BranchInfo CreateBranch(
            Codice.CM.Common.RepositoryInfo repinfo,
            string branchName,
            long parentBranch,
            long changeset,
            string comment);


        /// <summary>
        /// Returns the branch under its new name.
        /// </summary>
        Codice.CM.Common.BranchInfo RenameBranch(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.CM.Common.RepositoryInfo repInfo,
            string branchSpec,
            string newName);

        /// <summary>
        /// Removes the branch named by branchSpec.
        /// </summary>
        void RemoveBranch(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.CM.Common.RepositoryInfo repInfo,
            string branchSpec);

        /// <summary>
        /// Wrap IPathResolver GetPath method
        /// </summary>
        /// <param name="path">Path to resolver</param>
        /// <returns>Resolved path</returns>
        string GetPath(string path);

        /// <summary>
        /// Registers an existing repository database under an alias on the given server.
        /// </summary>
        void AddRepository(
            string repdbname,
            string repalias,
            string repServer);

        /// <summary>
        /// Returns the repository under its new name.
        /// </summary>
        Codice.CM.Common.RepositoryInfo RenameRepository(
            Codice.CM.Common.RepositoryInfo repInfo,
            string newName);

        /// <summary>
        /// Removes the given repository.
        /// </summary>
        void RemoveRepository(
            Codice.CM.Common.RepositoryInfo repInfo);

        /// <summary>
        /// Returns the revision type the item ends up with.
        /// </summary>
        Codice.CM.Common.EnumRevisionType ChangeRevisionType(
            string path,
            Codice.CM.Common.EnumRevisionType targetType);

        /// <summary>
        /// Same as the other overload, with the target type given as text.
        /// </summary>
        Codice.CM.Common.EnumRevisionType ChangeRevisionType(
            string path,
            string targetType);

        /// <summary>
        /// Entry names are returned and the matching revisions come back through the out list.
        /// </summary>
        string[] GetContent(string path, out IList revisionInfos);

        /// <summary>
        /// Runs a raw query against a repository chosen by server name and id.
        /// </summary>
        DataSet ExecuteRepositoryQuery(
            string serverName,
            Codice.CM.Common.RepId repId,
            string query);

        /// <summary>
        /// Same query, with the repository given as a RepositoryInfo.
        /// </summary>
        DataSet ExecuteRepositoryQuery(
            Codice.CM.Common.RepositoryInfo repInfo,
            string query);

        /// <summary>
        /// doPlatformSymLinkGetPath decides whether symlinks are resolved before the workspace is
        /// looked up.
        /// </summary>
        Codice.CM.Common.WorkspaceInfo GetWorkspaceFromPath(
            string path,
            bool doPlatformSymLinkGetPath);

        /// <summary>
        /// Wrap IWorkspaceResolver GetWorkspaceFromPath method
        /// </summary>
        /// <param name="path">A path in a workspace</param>
        /// <returns>A WorkspaceInfo object from a path in a workspace</returns>
        Codice.CM.Common.WorkspaceInfo GetWorkspaceFromPath(string path);

        /// <summary>
        /// Brings the path back from the workspace revision to the revision given by cmRevInfo or
        /// spec.
        /// </summary>
        void Revert(
            string path,
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.CM.Common.RevisionInfo wkRevInfo,
            Codice.CM.Common.RevisionInfo cmRevInfo,
            string spec);

        /// <summary>
        /// Given a string path returns its parent path
        /// </summary>
        /// <param name="path">The string path</param>
        /// <returns>The parent string path</returns>
        string GetParentPath(string path);

        /// <summary>
        /// Given a list of fileNames as paths it returns the rootPath where they belongs
        /// </summary>
        /// <param name="fileNames">A list of paths of the files(all files we want to checkout/checkin)</param>
        /// <returns>The rootPath for the files</returns>
        string GetRootFolderFromFileListOnDisk(string[] fileNames);

        /// <summary>
        /// Task ids are attached to the changeset as attributes, using attpreffix in their names.
        /// </summary>
        void LinkTask(Codice.CM.Common.WorkspaceInfo currentWkInfo,
                      Codice.CM.Common.RepositoryInfo currentRepInfo,
                      string changesetspec,
                      IList tasks,
                      string attpreffix,
                      bool updateExtension);

        /// <summary>
        /// Undoes LinkTask; the attpreffix needs to match the one used for linking.
        /// </summary>
        void UnlinkTask(Codice.CM.Common.WorkspaceInfo currentWkInfo,
                        Codice.CM.Common.RepositoryInfo currentRepInfo,
                        string changesetspec,
                        IList tasks,
                        string attpreffix,
                        bool updateExtension);

        /// <summary>
        /// Lists the tasks linked to the changeset.
        /// </summary>
        IList GetTaskList(Codice.CM.Common.WorkspaceInfo currentWkInfo,
                          Codice.CM.Common.RepositoryInfo currentRepInfo,
                          string changesetspec,
                          string attpreffix);

        /// <summary>
        /// Lists the changesets linked to the given task id.
        /// </summary>
        IList GetChangesetList(Codice.CM.Common.WorkspaceInfo currentWkInfo,
                               Codice.CM.Common.RepositoryInfo repInfo,
                               string taskid,
                               string attpreffix);

        /// <summary>
        /// Returns information about the given repository server.
        /// </summary>
        Codice.CM.Common.RepositoryServerInfo GetRepositoryServerInfo(string server);

        /// <summary>
        /// Looks the repository up by name on a given server.
        /// </summary>
        Codice.CM.Common.RepositoryInfo GetRepositoryInfo(string repName,string server);
        /// <summary>
        /// Here the single string names the repository.
        /// </summary>
        Codice.CM.Common.RepositoryInfo GetRepositoryInfo(string repository);
        /// <summary>
        /// Looks the repository up from a workspace path.
        /// </summary>
        Codice.CM.Common.RepositoryInfo GetRepositoryInfoFromPath(string path);

        /// <summary>
        /// defaultRep is used when the spec does not name a repository of its own.
        /// </summary>
        long GetObjectIdFromSpec(Codice.CM.Common.RepositoryInfo defaultRep,
                                 Codice.CM.Common.ObjectSpec spec);

        /// <summary>
        /// Creates the trigger on the given server and returns it as stored.
        /// </summary>
        Codice.CM.Common.TriggerInfo MkTrigger(
            Codice.CM.Common.TriggerInfo trigger,
            string server);

        /// <summary>
        /// Removes the trigger from the given server.
        /// </summary>
        void RemoveTrigger(
            Codice.CM.Common.TriggerInfo trigger,
            string server);

        /// <summary>
        /// Updates the stored trigger on the given server.
        /// </summary>
        void UpdateTrigger(
          Codice.CM.Common.TriggerInfo trigger,
          string server);

        /// <summary>
        /// Returns only the triggers of the given type and event subtype.
        /// </summary>
        Codice.CM.Common.TriggerInfo[] QueryTrigger(
            Codice.CM.Common.EnumTriggerType type,
            Codice.CM.Common.EnumTriggerEventType subtype,
            string server);

        /// <summary>
        /// Returns all triggers on the server.
        /// </summary>
        Codice.CM.Common.TriggerInfo[] QueryTrigger(string server);

        /// <summary>
        /// Applies the entries to the workspace selector and returns the resulting selector text.
        /// </summary>
        string SwitchWorkspaceSelector(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            SwitchToSelectorEntry[] entries);


        /// <summary>
        /// The detector asks the two delegates whether a path is controlled and whether a directory
        /// exists.
        /// </summary>
        IMoveRenameDetector GetMoveRenameDetector(
            IsControlledDelegate isControlledDelegate,
            DirectoryExistsDelegate directoryExistDelegate);

        /// <summary>
        /// bRecurse chooses between the single node and its whole subtree.
        /// </summary>
        Codice.Client.Commands.WkTree.WorkspaceTreeNode GetWorkspaceTree(
          Codice.CM.Common.WorkspaceInfo wkInfo,
          string path,
          bool bRecurse);

        /// <summary>
        /// Moves the changeset onto dstBranch.
        /// </summary>
        void MoveChangeset(
            Codice.CM.Common.RepositoryInfo repInfo,
            Codice.CM.Common.ChangesetInfo cset,
            Codice.CM.Common.BranchInfo dstBranch);

        /// <summary>
        /// Replaces the comment of the changeset.
        /// </summary>
        void EditChangesetComment(
            Codice.CM.Common.RepositoryInfo repInfo,
            Codice.CM.Common.ChangesetInfo cset,
            string newComment);

        /// <summary>
        /// Tests whether childPath is under basePath.
        /// </summary>
        bool IsParentOf(string basePath, string childPath);

        /// <summary>
        /// Compares two paths with the client's path rules.
        /// </summary>
        bool IsSamePath(string path1, string path2);

        /// <summary>
        /// forceToCheckContent makes the check read file content.
        /// </summary>
        bool IsChanged(string path, Codice.Client.Commands.WkTree.WorkspaceTreeNode node, bool forceToCheckContent);

        /// <summary>
        /// Tests whether the path lies on a tree that has changes.
        /// </summary>
        bool IsOnChangedTree(string path, Codice.CM.Common.WorkspaceInfo wkInfo);

        /// <summary>
        /// bReplaced reports, through the out parameter, whether the copy replaced an item.
        /// </summary>
        bool IsCopied(string path, out bool bReplaced);

        /// <summary>
        /// Lists the repositories on the given server.
        /// </summary>
        Codice.CM.Common.RepositoryInfo[] GetRepositoryList(string server);

        /// <summary>
        /// Given the name of the repository server gets the output of a check against the Repository Server Database
        /// </summary>
        /// <param name="repServer">Name of the repository server host to check</param>
        /// <returns>An IList with the result of DBIntegrity check of a RepositoryServer db.</returns>
        IList CheckRepositoryServerDBIntegrity(string repServer);

        /// <summary>
        /// Given the name of the repository server and a repository id (which contains name and id) 
        /// gets the output of a check against the Repository Database
        /// </summary>
        /// <param name="repServer">Name of the repository server host of the repository to check</param>
        /// <param name="repId">The id of the repository to check integrity</param>
        /// <returns>An IList with the result of DBIntegrity check of a repository db.</returns>
        IList CheckRepositoryDBIntegrity(string repServer, Codice.CM.Common.RepId repId);

        /// <summary>
        /// Returns the name of the current user.
        /// </summary>
        string GetCurrentUserName();

        /// <summary>
        /// Gets the current user using the information stored in session and caching it.
        /// </summary>
        /// <returns>A <see cref="Codice.CM.Common.SEID"/> representing the logged user.</returns>
        Codice.CM.Common.SEID GetCurrentSeid();

        /// <summary>
        /// The filter narrows the users returned.
        /// </summary>
        Codice.CM.Common.SecurityMember[] GetUsers(string servername,
                                                   string filter);

        /// <summary>
        /// The filter narrows the groups returned.
        /// </summary>
        Codice.CM.Common.SecurityMember[] GetGroups(string servername,
                                                    string filter);

        /// <summary>
        /// Returns users and groups that match the filter.
        /// </summary>
        Codice.CM.Common.SecurityMember[] GetSecurityMembers(string servername,
                                                    string filter);

        /// <summary>
        /// Undoes checkouts whose content did not change; the returned list holds paths.
        /// </summary>
        List<string> UncoUnchanged(
                CM.Common.WorkspaceInfo wkInfo,
                List<string> paths,
                UncoUnchangedModifiers flags);

        /// <summary>
        /// Groups the paths by the workspace, among wkInfos, that holds each one.
        /// </summary>
        Dictionary<CM.Common.WorkspaceInfo, List<string>> GroupPathsByWorkspace(
                List<string> paths,CM.Common.WorkspaceInfo[] wkInfos);

        /// <summary>
        /// Returns the latest path of each item, one path for each id.
        /// </summary>
        string[] GetItemLastPath(Codice.CM.Common.RepositoryInfo repInfo,
                 Codice.CM.Common.WorkspaceInfo wkInfo, long[] itemIds);

        /// <summary>
        /// Returns the name of the repository that holds the path.
        /// </summary>
        string GetRepostoryForPath(string path);

        /// <summary>
        /// Returns the revision that the selector loads for the path.
        /// </summary>
        Codice.CM.Common.RevisionInfo GetSelectorRevisionInfo(string path);

        /// <summary>
        /// Lists the workspaces known to the client.
        /// </summary>
        Codice.CM.Common.WorkspaceInfo[] GetWorkspaceList();

        /// <summary>
        /// Lists the repositories the workspace uses.
        /// </summary>
        IList GetRepositoriesFromWorkspace(Codice.CM.Common.WorkspaceInfo wkInfo);

        /// <summary>
        /// bFilterDeleted leaves out deleted repositories.
        /// </summary>
        IList GetAllRepositories(bool bFilterDeleted);

        /// <summary>
        /// A path resolver is needed before a workspace resolver can be created.
        /// </summary>
        IPathResolver CreatePathResolver();
        /// <summary>
        /// The workspace resolver is built on top of the given path resolver.
        /// </summary>
        IWorkspaceResolver CreateWorkspaceResolver(IPathResolver pathResolver);

        /// <summary>
        /// Lists the content that the selector loads under cmPath.
        /// </summary>
        TreeContent GetSelectorContent(
            string selector,
            string cmPath,
            bool bRecurse);

        /// <summary>
        /// A yes or no check, lighter than listing every change with GetWorkspaceChanges.
        /// </summary>
        bool HasChanges(
                Codice.CM.Common.WorkspaceInfo wkInfo,
                WorkspaceStatusOptions options,
                MovedMatchingOptions matchingOptions);

        /// <summary>
        /// Returns the workspace changes that match the options.
        /// </summary>
        IList GetWorkspaceChanges(
                Codice.CM.Common.WorkspaceInfo wkInfo,
                WorkspaceStatusOptions options,
                MovedMatchingOptions matchingOptions);

        /// <summary>
        /// Considers only controlled items, not private files.
        /// </summary>
        bool HasControlledChanges(Codice.CM.Common.WorkspaceInfo wkInfo);

        /// <summary>
        /// The questioners decide what happens to pending changes before the switch: go on, shelve
        /// them, or stop.
        /// </summary>
        IUpdateResult SwitchToBranch(
                Codice.CM.Common.WorkspaceInfo wkInfo,
                Codice.CM.Common.RepositoryInfo repInfo,
                Codice.CM.Common.BranchInfo brInfo,
                UpdateFlags updFlags,
                IContinueWithPendingChangesQuestioner questioner,
                IShelvePendingChangesQuestioner shelveQuestioner,
                IShelveBeforeSwitchOperations shelveOperations,
                IProgressNotifier progressNotifier,
                ICmdNotifier updateNotifier);

        /// <summary>
        /// Same switch flow, with a label as the target.
        /// </summary>
        IUpdateResult SwitchToLabel(
                Codice.CM.Common.WorkspaceInfo wkInfo,
                Codice.CM.Common.RepositoryInfo repInfo,
                Codice.CM.Common.MarkerInfo mkInfo,
                UpdateFlags updFlags,
                IContinueWithPendingChangesQuestioner questioner,
                IShelvePendingChangesQuestioner shelveQuestioner,
                IShelveBeforeSwitchOperations shelveOperations,
                IProgressNotifier progressNotifier,
                ICmdNotifier updateNotifier);

        /// <summary>
        /// The branch is passed together with the changeset being switched to.
        /// </summary>
        IUpdateResult SwitchToChangeset(
                Codice.CM.Common.WorkspaceInfo wkInfo,
                Codice.CM.Common.RepositoryInfo repInfo,
                Codice.CM.Common.BranchInfo brInfo,
                Codice.CM.Common.ChangesetInfo csInfo,
                UpdateFlags updFlags,
                IContinueWithPendingChangesQuestioner questioner,
                IShelvePendingChangesQuestioner shelveQuestioner,
                IShelveBeforeSwitchOperations shelveOperations,
                IProgressNotifier progressNotifier,
                ICmdNotifier updateNotifier);

        /// <summary>
        /// Switches the workspace to the content of a shelve.
        /// </summary>
        IUpdateResult SwitchToShelve(
                Codice.CM.Common.WorkspaceInfo wkInfo,
                Codice.CM.Common.RepositoryInfo repInfo,
                Codice.CM.Common.ChangesetInfo shInfo,
                UpdateFlags updFlags,
                IContinueWithPendingChangesQuestioner questioner,
                IShelvePendingChangesQuestioner shelveQuestioner,
                IShelveBeforeSwitchOperations shelveOperations,
                IProgressNotifier progressNotifier,
                ICmdNotifier updateNotifier);

        /// <summary>
        /// Sets selector text and then updates the workspace in the same switch flow.
        /// </summary>
        IUpdateResult SetSelectorAndUpdate(
                Codice.CM.Common.WorkspaceInfo wkInfo,
                string selector,
                UpdateFlags updFlags,
                IContinueWithPendingChangesQuestioner questioner,
                IShelvePendingChangesQuestioner shelveQuestioner,
                IShelveBeforeSwitchOperations shelveOperations,
                IProgressNotifier progressNotifier,
                ICmdNotifier updateNotifier);

        /// <summary>
        /// Returns false when pending changes should stop the update, after the questioners have
        /// been asked.
        /// </summary>
        bool PendingChangesAllowsUpdate(
                Codice.CM.Common.WorkspaceInfo wkInfo,
                UpdateFlags updFlags,
                IContinueWithPendingChangesQuestioner questioner,
                IShelvePendingChangesQuestioner shelveQuestioner,
                IShelveBeforeSwitchOperations shelveOperations,
                IProgressNotifier progressNotifier);

        /// <summary>
        /// Validates selector text without applying it.
        /// </summary>
        void CheckSelector(string selector);

        /// <summary>
        /// Builds diff info for one entry of a diff view.
        /// </summary>
        DiffInfo GetDiffInfo(
            Codice.CM.Common.DiffViewEntry entry,
            string compMethod,
            string encoding,
            string fileExtension);

        /// <summary>
        /// Lists merges of the given change type that involve the object.
        /// </summary>
        Codice.CM.Common.RevisionMerge[] GetRevisionMerges(
            string serverName,
            Codice.CM.Common.RepId repId,
            long objId,
            Codice.CM.Common.ObjectType type,
            Codice.CM.Common.MergeChangeType changeType);

        /// <summary>
        /// status is an int, passed through as given.
        /// </summary>
        Codice.CM.Common.ReviewInfo CreateCodeReviewForChangeset(
            Codice.CM.Common.RepositoryInfo repInfo,
            Codice.CM.Common.ChangesetInfo csInfo,
            string title,
            int status,
            Codice.CM.Common.SEID assignee);

        /// <summary>
        /// Same as CreateCodeReviewForChangeset, with a branch as the target.
        /// </summary>
        Codice.CM.Common.ReviewInfo CreateCodeReviewForBranch(
            Codice.CM.Common.RepositoryInfo repInfo,
            Codice.CM.Common.BranchInfo branchInfo,
            string title,
            int status,
            Codice.CM.Common.SEID assignee);

        /// <summary>
        /// Reads the review with the given id.
        /// </summary>
        Codice.CM.Common.ReviewInfo GetCodeReviewInfo(
            Codice.CM.Common.RepositoryInfo repInfo,
            long reviewId);

        /// <summary>
        /// Saves the edited review.
        /// </summary>
        void EditCodeReview(
            Codice.CM.Common.RepositoryInfo repInfo,
            Codice.CM.Common.ReviewInfo editedReview);

        /// <summary>
        /// Deletes the review with the given id.
        /// </summary>
        void DeleteCodeReview(Codice.CM.Common.RepositoryInfo repInfo,
             long reviewId);

        /// <summary>
        /// Lists the xlinks in the changeset tree of the repository given by spec.
        /// </summary>
        List<Xlinks.ClientXlink> GetXlinksInChangesetTree(
            Codice.CM.Common.RepositorySpec repSpec,
            long changesetId);

        /// <summary>
        /// Same lookup, with the repository given as a RepositoryInfo.
        /// </summary>
        List<Xlinks.ClientXlink> GetXlinksInChangesetTree(
            Codice.CM.Common.RepositoryInfo repInfo,
            long changesetId);
    }
}
