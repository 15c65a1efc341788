/*
 * Implements IPlasticAPI as a facade the GUI calls for workspaces, repositories, branches,
 * changesets, labels, diffs, reviews, attributes, locks, security and replication. Nearly every
 * method does one of two things: it creates a fresh BaseCommandsImpl through GetBaseCommandsImpl,
 * or it asks the CmConnection singleton for a per-server handler. Spec-based methods usually first
 * turn a RepositorySpec into a RepositoryInfo with GetRepositoryInfo. Several operations build a
 * textual find query and run it through a FindQuery overload, then read the first result list.
 * Instance state is limited to three lazily created resolvers. Because each GetBaseCommandsImpl
 * call returns a new object, a notifier must be set on the same instance that then runs the
 * operation.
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

using Codice.Client.BaseCommands.BranchExplorer.ExplorerData;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.BranchExplorer.Layout;

namespace PlasticGui
{
    /// <summary>
    /// Methods declared with the IPlasticAPI. prefix are explicit interface implementations, so
    /// they are reachable only through an IPlasticAPI reference and not through a PlasticAPI
    /// variable.
    /// </summary>
    public class PlasticAPI : IPlasticAPI
    {
        /// <summary>
        /// Reports the server's security working mode; CheckCredentials uses that mode to decide
        /// how to cipher the password.
        /// </summary>
        public SEIDWorkingMode GetWorkingMode(string server)
        {
            return CmConnection.Get().GetServerSecurityWorkingMode(server);
        }

        /// <summary>
        /// Validates credentials by requesting a SEID from the server. Any value the call returns
        /// is discarded, so the request is made only for its check.
        /// </summary>
        public void CheckCredentials(string server, SEIDWorkingMode mode, string user, string password)
        {
            // In AD mode the typed password is ignored and replaced by the local user ID, which is
            // then ciphered like a password.
            if (mode == SEIDWorkingMode.ADWorkingMode)
            {
                password = new Codice.CM.SEIDInfo.WinSEIDInfo().GetLocalUserID();
            }

            // The password is ciphered for the mode first. See GetCipherPassword for the inputs
            // that turn into an empty string.
            CmConnection.Get().GetSEIDFromServer(server, user, GetCipherPassword(mode, password));
        }

        public WorkspaceInfo GetWorkspaceFromPath(string wkPath)
        {
            return GetBaseCommandsImpl().GetWorkspaceFromPath(wkPath);
        }

        public WorkspaceInfo GetWorkspaceFromId(Guid wkId)
        {
            return GetBaseCommandsImpl().GetWorkspaceFromId(wkId);
        }

        /// <summary>
        /// Builds one GUI entry per registered workspace. An entry gets the selector's object spec
        /// and a regenerated repository spec only when the selector can be read.
        /// </summary>
        public List<WorkspaceGuiEntry> GetAllWorkspaces()
        {
            List<WorkspaceGuiEntry> result = new List<WorkspaceGuiEntry>();

            IList wkList = GetBaseCommandsImpl().GetWorkspaceList();

            // A null list yields an empty result rather than null, so callers can iterate without
            // checking.
            if (wkList == null)
                return result;

            foreach (WorkspaceInfo wkInfo in wkList)
            {
                SelectorInformation selectorUserInfo = null;

                // A failure reading one workspace's selector is logged and does not abort the
                // listing. That workspace still gets an entry below, just without selector
                // details.
                try
                {
                    selectorUserInfo = GetSelectorUserInformation(wkInfo);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat(
                        "Unable to get selector for workspace '{0}': {1}",
                        wkInfo.Name, ex.Message);
                    mLog.DebugFormat("Stack trace:{0}{1}",
                        Environment.NewLine, ex.StackTrace);
                }

                // Both an exception and a selector without a repository spec end here, and the
                // entry is built from the workspace alone.
                if (selectorUserInfo == null || selectorUserInfo.RepSpec == null)
                {
                    result.Add(new WorkspaceGuiEntry(wkInfo));
                    continue;
                }

                // The selector's repository spec text is parsed again and printed back through
                // RepositorySpec.ToString, so the entry shows it in that form rather than exactly
                // as written in the selector.
                SpecGenerator generator = new SpecGenerator();
                RepositorySpec repSpec = generator.GenRepositorySpec(
                    false, selectorUserInfo.RepSpec);

                // The regenerated text replaces the original in selectorUserInfo before the entry
                // is built from it.
                selectorUserInfo.RepSpec = repSpec.ToString();

                result.Add(new WorkspaceGuiEntry(
                    wkInfo,
                    selectorUserInfo.GetPrefixedObjectSpec(),
                    selectorUserInfo.RepSpec));
            }

            return result;
        }

        /// <summary>
        /// Unlike GetAllWorkspaces, this returns the raw WorkspaceInfo array with no selector
        /// lookup and no null-to-empty conversion.
        /// </summary>
        public WorkspaceInfo[] GetAllWorkspacesArray()
        {
            return GetBaseCommandsImpl().GetWorkspaceList();
        }

        /// <summary>
        /// Looks up the webadmin port and protocol. A server that does not offer the method gets a
        /// fixed fallback instead of an error.
        /// </summary>
        public WebadminAddress GetServerWebPortAndProtocol(string server)
        {
            try
            {
                IInfoHandler infoHandler = CmConnection.Get().GetInfoHandler(server);
                return infoHandler.GetWebadminPortAndProtocol();
            }
            catch (Exception ex)
            {
                // Only the not-supported-method error is tolerated here; the fallback returned is
                // WebadminAddress(7178, false).
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                {
                    mLog.ErrorFormat(
                        "The GetWebadminPortAndProtocol method is not available on the server'{0}'. " +
                        "Using the default port: {1}",
                        server, ex.Message);
                    mLog.DebugFormat("Stack trace:{0}{1}",
                        Environment.NewLine, ex.StackTrace);

                    return new WebadminAddress(7178, false);
                }

                // Any other failure is logged and rethrown with a bare throw, which keeps the
                // original stack trace.
                mLog.ErrorFormat(
                    "Unable to obtain the webadmin port and protocol for the server'{0}': {1}",
                    server, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}",
                    Environment.NewLine, ex.StackTrace);

                throw;
            }
        }

        public IList GetAllRepositories(string server, bool bFilterDeleted)
        {
            return DoGetAllRepositories(server, bFilterDeleted);
        }

        /// <summary>
        /// Stores the profile through ProfilesConfig.SaveTemporaryProfile before listing. Apart
        /// from that, the listing is the same as in the two-argument overload.
        /// </summary>
        public IList GetAllRepositories(
            string server,
            bool bFilterDeleted,
            ServerProfile profile)
        {
            ProfilesConfig.SaveTemporaryProfile(profile);
            return DoGetAllRepositories(server, bFilterDeleted);
        }

        /// <summary>
        /// Lists the server's repositories. With bFilterDeleted true, entries
        /// RepositoryInfo.IsDeleted reports as deleted are dropped; with false, all entries are
        /// kept.
        /// </summary>
        public IList DoGetAllRepositories(string server, bool bFilterDeleted)
        {
            RepositoryInfo[] repInfoList = GetBaseCommandsImpl().GetRepositoryList(server);

            List<RepositoryInfo> result = new List<RepositoryInfo>();
            foreach(RepositoryInfo repInfo in repInfoList)
            {
                if(bFilterDeleted && RepositoryInfo.IsDeleted(repInfo))
                    continue;

                // Each kept entry is stamped with the server string that was queried, which
                // mutates the RepositoryInfo objects returned by the list call.
                repInfo.SetExplicitServer(server);
                result.Add(repInfo);
            }

            return result;
        }

        public string GetUserName(string server, SEID seid)
        {
            return UserInfo.Get().GetNameFromSeidOnServer(server, seid);
        }

        /// <summary>
        /// The user, group and member lookups all go to the per-server security handler, and each
        /// passes its filter string through unchanged.
        /// </summary>
        public SecurityMember[] GetUsers(
            string server,
            string serverSideFilter)
        {
            return CmConnection.Get().GetSecurityHandler(server).GetUsers(serverSideFilter);
        }

        public SecurityMember[] GetGroups(
            string server,
            string serverSideFilter)
        {
            return CmConnection.Get().GetSecurityHandler(server).GetGroups(serverSideFilter);
        }

        public SecurityMember[] GetSecurityMembers(
            string server,
            string serverSideFilter)
        {
            return CmConnection.Get().GetSecurityHandler(server).GetSecurityMembers(serverSideFilter);
        }

        public SecurityMember GetSecurityMemberFromName(string server, string name)
        {
            return CmConnection.Get().GetSecurityHandler(server).GetSecurityMemberFromName(name);
        }

        public SEID GetSeidFromName(string server, string name, bool isGroup)
        {
            return CmConnection.Get().GetSecurityHandler(server).GetSEIDFromName(name, isGroup);
        }

        public OidcSignInInfo GetOidcSignInUrl(string server, Guid state)
        {
            return CmConnection.Get().GetOidcSignInUrlFromServer(server, state);
        }

        /// <summary>
        /// This no-server overload delegates entirely to BaseCommandsImpl and does not stamp
        /// servers on the entries.
        /// </summary>
        public IList GetAllRepositories(bool bFilterDeleted)
        {
            return GetBaseCommandsImpl().GetAllRepositories(bFilterDeleted);
        }

        /// <summary>
        /// Takes the spec from the workspace through the SelectorHandler singleton rather than
        /// through the connection's per-server handlers.
        /// </summary>
        public RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo)
        {
            return Codice.CM.WorkspaceServer.SelectorHandler.Get().GetRepositorySpec(wkInfo);
        }

        public bool CheckServerConnection(string repServer)
        {
            return Codice.Client.Common.Connection.ConnectionChecker.CheckConnection(repServer);
        }

        public bool CheckRepositoryExists(string repServer, string repName)
        {
            return GetBaseCommandsImpl().CheckRepositoryExists(repServer, repName);
        }

        public RepositoryInfo CreateRepository(string repServer, string repName)
        {
            return GetBaseCommandsImpl().MkRepository(repServer, repName);
        }

        /// <summary>
        /// Restores a deleted repository by adding it back. The name argument is "rep_" followed by
        /// the string form of the repository id, passed together with the display name and server.
        /// </summary>
        public void UndeleteRepository(RepositoryInfo repInfo)
        {
            GetBaseCommandsImpl().AddRepository(
                string.Format("rep_{0}", repInfo.Id.ToString()), repInfo.Name, repInfo.Server);
        }

        public RepositoryInfo RenameRepository(RepositoryInfo repInfo, string newName)
        {
            return GetBaseCommandsImpl().RenameRepository(repInfo, newName);
        }

        public void RemoveRepository(RepositoryInfo repInfo)
        {
            GetBaseCommandsImpl().RemoveRepository(repInfo);
        }

        public WorkspaceInfo CreateWorkspace(
            string wkPath, string wkName, string repName)
        {
            return GetBaseCommandsImpl().MkWorkspace(wkPath, wkName, repName);
        }

        public WorkspaceInfo CreateDynamicWorkspace(
            string wkPath, string wkName, string repName)
        {
            return GetBaseCommandsImpl().MkDynamicWorkspace(wkPath, wkName, repName);
        }

        public WorkspaceInfo CreateTemporaryWorkspace(
            RepositorySpec repSpec)
        {
            return GetBaseCommandsImpl().MkTemporaryWorkspace(repSpec);
        }

        public WorkspaceInfo RenameWorkspace(WorkspaceInfo wkInfo, string newName)
        {
            return GetBaseCommandsImpl().RenameWorkspace(wkInfo, newName);
        }

        public void RemoveWorkspace(WorkspaceInfo wkInfo)
        {
            GetBaseCommandsImpl().RmWorkspace(wkInfo, false);
        }

        /// <summary>
        /// Reads the find output date format from client config on every call, so a config change
        /// applies to the next query.
        /// </summary>
        public QueryResult FindQuery(WorkspaceInfo wkInfo, string query)
        {
            string outputDateFormat = ClientConfig.Get().GetClientConfigData().FindOutputDateFormat;
            return GetBaseCommandsImpl().FindQuery(
                wkInfo, query, outputDateFormat);
        }

        public QueryResult FindQuery(RepositoryInfo repInfo, string query)
        {
            return GetBaseCommandsImpl().FindQuery(repInfo, query);
        }

        /// <summary>
        /// Resolves the spec to a RepositoryInfo and then runs the same query path as the
        /// RepositoryInfo overload.
        /// </summary>
        public QueryResult FindQuery(RepositorySpec repSpec, string query)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            return GetBaseCommandsImpl().FindQuery(repInfo, query);
        }

        /// <summary>
        /// Returns the GUIDs of the branches, changesets or labels that match a find condition. Any
        /// exception inside the query section is logged and yields an empty set instead of
        /// propagating.
        /// </summary>
        public HashSet<Guid> FindGuids(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            string condition,
            ObjectType objectType)
        {
            HashSet<Guid> result = new HashSet<Guid>();

            // A null or empty condition returns an empty set with no server call.
            if (string.IsNullOrEmpty(condition))
                return result;

            // Example: ObjectType.Branch with condition name like 'task%' produces the query find
            // branches where name like 'task%' on repository '<repSpec text>'.
            string findObject = GetFindObjectForRule(objectType);
            string query = string.Format(
                "find {0} where {1} on repository '{2}'",
                findObject, condition, repSpec);

            try
            {
                QueryResult queryResult = FindQuery(wkInfo, query);

                if (queryResult == null
                    || queryResult.Result == null
                    || queryResult.Result.Length == 0)
                {
                    return result;
                }

                // Labels need an extra server call in GetLabelGuids to get their GUIDs. Other
                // types read the GUID straight from each returned object.
                if (objectType == ObjectType.Marker)
                    return GetLabelGuids(repSpec, queryResult.Result[0]);

                // Only Result[0] is read, and the foreach casts each item to RepObjectInfo.
                foreach (RepObjectInfo repObjInfo in queryResult.Result[0])
                    result.Add(repObjInfo.GUID);

                return result;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Error executing query \"{0}\": {1}", query, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}",
                    Environment.NewLine, ex.StackTrace);
                return result;
            }
        }

        public string SwitchWorkspaceSelector(
            WorkspaceInfo wkInfo,
            SwitchToSelectorEntry[] entries)
        {
            return GetBaseCommandsImpl().SwitchWorkspaceSelector(wkInfo, entries);
        }

        public void SetSelector(
            WorkspaceInfo wkInfo,
            string selector,
            SetSelectorFlags flags)
        {
            GetBaseCommandsImpl().SetSelector(wkInfo, selector, flags);
        }

        /// <summary>
        /// On Windows and macOS the answer is false without touching the watcher cache. On other
        /// platforms it is also false when the cache holds no reader for this workspace.
        /// </summary>
        public bool IsFsReaderWatchLimitReached(WorkspaceInfo wkInfo)
        {
            if (PlatformIdentifier.IsWindows() || PlatformIdentifier.IsMac())
                return false;

            WorkspaceWatcherFsNodeReadersCache cache = WorkspaceWatcherFsNodeReadersCache.Get();
            IWatcherFsReader watcher;
            if (!cache.TryGetWorkspaceFsNodeReader(wkInfo, out watcher))
                return false;

            return watcher.IsWatchLimitReached();
        }

        public IList<Codice.Client.BaseCommands.ChangeInfo> GetChanges(
            WorkspaceInfo wkInfo,
            List<string> basePaths,
            WorkspaceStatusOptions options)
        {
            // A fresh status command, built with a null constructor argument, scans every base
            // path to unlimited depth, with null for the fourth argument.
            WorkspaceStatusCmdImpl impl = new WorkspaceStatusCmdImpl(null);
            WorkspaceStatusResult result = impl.GetChanges(
                wkInfo,
                basePaths,
                options,
                null,
                SearchChanges.RecursionDepth.Infinity);

            return result.Changes;
        }

        /// <summary>
        /// This overload returns the whole status result and takes move-matching options, instead
        /// of just the change list.
        /// </summary>
        public WorkspaceStatusResult GetChanges(
            WorkspaceInfo wkInfo,
            WorkspaceStatusOptions options,
            MovedMatchingOptions matchingOptions)
        {
            WorkspaceStatusCmdImpl impl = new WorkspaceStatusCmdImpl(null);
            return impl.GetChanges(
                wkInfo, options, matchingOptions);
        }

        /// <summary>
        /// Finds candidate matches for a path. Only AllowedChangesPerUnit is set on the matching
        /// options; the rest keep their defaults.
        /// </summary>
        public List<Codice.Client.BaseCommands.ChangeInfo> SearchMatches(
            WorkspaceInfo wkInfo,
            string path,
            double allowedChangesPerUnit)
        {
            MovedMatchingOptions options = new MovedMatchingOptions();
            options.AllowedChangesPerUnit = allowedChangesPerUnit;

            WorkspaceStatusCmdImpl impl = new WorkspaceStatusCmdImpl(null);
            return impl.GetChangeMatches(wkInfo, path, options);
        }

        public bool IsIncomingChangesInProgress(
            WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetOperationsHandler().IsIncomingChangesInProgress(wkInfo);
        }

        public ICheckinOperation CreateCheckInOperation()
        {
            return GetBaseCommandsImpl().CreateCheckInOperation();
        }

        /// <summary>
        /// The two nulls are passed straight through, and checkouts receives whatever Add reports
        /// through its out parameter.
        /// </summary>
        public WkAddResult Add(
            string[] paths, AddOptions options, out IList checkouts)
        {
            return GetBaseCommandsImpl().Add(paths, options, null, null, out checkouts);
        }

        /// <summary>
        /// A trigger failure is carried in the result object, so it is thrown here to reach the
        /// caller. The second overload behaves the same way but takes modifiers.
        /// </summary>
        public void Checkout(string[] paths)
        {
            WkCheckoutResult result = GetBaseCommandsImpl().CheckOut(paths, false);
            if (result.HasTriggerFailed)
                throw result.AfterTriggerException;
        }

        public void Checkout(string[] paths, CheckoutModifiers options)
        {
            WkCheckoutResult result = GetBaseCommandsImpl().CheckOut(paths, options);
            if (result.HasTriggerFailed)
                throw result.AfterTriggerException;
        }

        /// <summary>
        /// Shelves the given paths with Shelve, Recurse and ProcessSymlinks combined in the flags,
        /// and DateTime.MinValue as the time.
        /// </summary>
        public CheckinResult ShelveChanges(
            string[] paths, string comment)
        {
            CheckinParams chkParams = new CheckinParams();
            chkParams.paths = paths;
            chkParams.comment = comment;
            chkParams.time = DateTime.MinValue;

            chkParams.flags = CheckinFlags.Shelve;
            chkParams.flags |= CheckinFlags.Recurse;
            chkParams.flags |= CheckinFlags.ProcessSymlinks;

            return ShelvesetCommon.RunShelveOperation(chkParams, null);
        }

        /// <summary>
        /// Undoes the shelved paths with ProcessSymlinks alone. Unlike the three-argument
        /// UndoCheckout, Recurse is not added.
        /// </summary>
        public void UndoShelvedChanges(WorkspaceInfo wkInfo, string[] paths)
        {
            GetBaseCommandsImpl().UndoCheckout(wkInfo,
                paths,
                null,
                UndoCheckoutModifiers.ProcessSymlinks);
        }

        /// <summary>
        /// The notifier is set on the instance kept in impl, which then runs the undo. A second
        /// GetBaseCommandsImpl call would give a different object.
        /// </summary>
        public void UndoCheckout(
            WorkspaceInfo wkInfo,
            string[] paths,
            ICmdNotifier notifier)
        {
            BaseCommandsImpl impl = GetBaseCommandsImpl();
            impl.SetNotifier(notifier);
            impl.UndoCheckout(wkInfo, paths, null, UndoCheckoutModifiers.Recurse, null);
        }

        public void UndoCheckout(
            WorkspaceInfo wkInfo,
            string[] paths,
            ICmdNotifier notifier,
            UndoCheckoutModifiers flags)
        {
            BaseCommandsImpl impl = GetBaseCommandsImpl();
            impl.SetNotifier(notifier);
            impl.UndoCheckout(wkInfo, paths, null, flags, null);
        }

        /// <summary>
        /// Uses a fresh applier built with a ChangeInfo converter and updater for the workspace and
        /// mode. The final true is passed through to ApplyLocalChanges.
        /// </summary>
        public LocalChangesApplierResult ApplyLocalChanges(
            WorkspaceInfo wkInfo,
            List<Codice.Client.BaseCommands.ChangeInfo> changes,
            LocalChangesApplierMode applierMode,
            ChangeTypes typesToApply)
        {
            var applier = new LocalChangesApplier<Codice.Client.BaseCommands.ChangeInfo>(
                wkInfo,
                applierMode,
                new ChangeInfoConverter(),
                new ChangeInfoUpdater());

            return applier.ApplyLocalChanges(changes, typesToApply, true);
        }

        public EnumRevisionType ChangeRevisionType(string path, EnumRevisionType type)
        {
            return GetBaseCommandsImpl().ChangeRevisionType(path, type);
        }

        /// <summary>
        /// Merge resolution is fixed to the "forced" option, WithUncontrolled contributors and two
        /// false flags; callers cannot choose other settings.
        /// </summary>
        public List<ErrorMessage> ApplyPartialShelveset(
            WorkspaceInfo wkInfo,
            ChangesetInfo shelveInfo,
            IToolLauncher xMergeLauncher,
            UpdateProgress updateProgress)
        {
            return GetBaseCommandsImpl().ApplyPartialShelveset(
                wkInfo,
                shelveInfo,
                new Codice.Client.BaseCommands.Merge.MergeResolutionOptions(
                    "forced",
                    Codice.Client.Commands.MergeContributorType.WithUncontrolled,
                    false, false),
                xMergeLauncher,
                updateProgress);
        }

        /// <summary>
        /// Modifiers start from ProcessSymlinks, and each flag adds its own bit. With both flags
        /// true, the result is ProcessSymlinks | KeepLocalChanges | HandleDeletedChangesets.
        /// </summary>
        public void UndoCheckout(
            WorkspaceInfo wkInfo,
            IList<string> paths,
            IList<string> skippedLocks,
            bool bKeepLocalChanges,
            bool bHandleDeletedChangeset)
        {
            UndoCheckoutModifiers modifiers = UndoCheckoutModifiers.ProcessSymlinks;

            if (bKeepLocalChanges)
                modifiers |= UndoCheckoutModifiers.KeepLocalChanges;

            if (bHandleDeletedChangeset)
                modifiers |= UndoCheckoutModifiers.HandleDeletedChangesets;

            GetBaseCommandsImpl().UndoCheckout(
                wkInfo, paths, skippedLocks, modifiers, null);
        }

        /// <summary>
        /// Passes UncoUnchangedModifiers.None and returns the path list that UncoUnchanged
        /// produces.
        /// </summary>
        public List<string> UndoUnchanged(WorkspaceInfo wkInfo, List<string> paths)
        {
            return GetBaseCommandsImpl().UncoUnchanged(
                wkInfo, paths, UncoUnchangedModifiers.None);
        }

        public WorkspaceTreeNode GetWorkspaceTree(
            WorkspaceInfo wkInfo,
            string path)
        {
            return GetBaseCommandsImpl().GetWorkspaceTree(wkInfo, path, false);
        }

        public WorkspaceTreeNode GetWorkspaceTreeNode(string path)
        {
            return GetBaseCommandsImpl().GetWorkspaceTreeNodeFromPath(path);
        }

        public IList<RevisionMerge> GetRevisionMerges(
            string serverName,
            RepId repId,
            long objId,
            ObjectType type,
            MergeChangeType changeType)
        {
            return GetBaseCommandsImpl().GetRevisionMerges(
                serverName, repId, objId, type, changeType);
        }

        /// <summary>
        /// Deletes by the label's own RepId and Id; the spec supplies only the server name.
        /// </summary>
        public void DeleteLabel(RepositorySpec repSpec, MarkerInfo labelInfo)
        {
            CmConnection.Get().GetMarkerHandler(repSpec.Server).DeleteMarker(
                labelInfo.RepId, labelInfo.Id);
        }

        /// <summary>
        /// MoveChangeset receives the RepositoryInfo resolved from the spec together with the
        /// changeset and target branch as given.
        /// </summary>
        public void MoveChangeset(RepositorySpec repSpec, ChangesetInfo csetInfo, BranchInfo brInfo)
        {
            GetBaseCommandsImpl().MoveChangeset(GetRepositoryInfo(repSpec), csetInfo, brInfo);
        }

        /// <summary>
        /// The deletion is addressed by the changeset's RepId and ChangesetId, and the boolean
        /// comes straight from the item handler.
        /// </summary>
        public bool DeleteChangeset(RepositorySpec repSpec, ChangesetInfo changesetInfo)
        {
            return CmConnection.Get().GetItemHandler(repSpec.Server).DeleteChangeset(
                changesetInfo.RepId,
                changesetInfo.ChangesetId);
        }

        /// <summary>
        /// newName is trimmed before the rename, so " v2 " is sent as "v2".
        /// </summary>
        public MarkerInfo RenameLabel(WorkspaceInfo wkInfo, RepositorySpec repSpec, MarkerInfo labelInfo, string newName)
        {
            return GetBaseCommandsImpl().RenameLabel(
                GetRepositoryInfo(repSpec), labelInfo.Id, newName.Trim());
        }

        public bool IsCopied(string path, out bool bReplaced)
        {
            return GetBaseCommandsImpl().IsCopied(path, out bReplaced);
        }

        /// <summary>
        /// The repository is resolved from the spec, and its Server picks the marker handler.
        /// </summary>
        public bool CheckLabelExists(RepositorySpec repSpec, MarkerInfo mkInfo)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            return CmConnection.Get().GetMarkerHandler(repInfo.Server).CheckMarkerExists(
                repInfo.Id, mkInfo);
        }

        public MarkerInfo MkLabel(
            RepositorySpec repSpec, string labelName, long changeset, string comment)
        {
            return GetBaseCommandsImpl().MkLabel(
                GetRepositoryInfo(repSpec), labelName, changeset, comment);
        }

        public IList MkLabelInAllXlinkedRepositories(
            IList<ClientXlink> targetXlinks, string labelName, string comment)
        {
            return GetBaseCommandsImpl().MkLabelInAllXlinkedRepositories(
                labelName, comment, targetXlinks);
        }

        /// <summary>
        /// Applies the label by passing -1 as the changeset argument to LabelChangeset.
        /// </summary>
        public void ApplyLabelToWorkspace(WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            MarkerInfo labelInfo)
        {
            LabelChangeset(wkInfo, repSpec, labelInfo.Id, -1);
        }

        public BranchInfo GetMainBranch(RepositorySpec repSpec)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            return CmConnection.Get().GetBranchHandler(repInfo.Server).GetMainBranch(
                repInfo.Id);
        }

        /// <summary>
        /// RemoveBranch is given the "br:"-prefixed name; for example, BranchName "/main/task"
        /// becomes "br:/main/task". The cache entry is invalidated only after RemoveBranch returns,
        /// so an exception from it leaves the cache untouched.
        /// </summary>
        public void DeleteBranch(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchInfo branchInfo)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            string brName = "br:" + branchInfo.BranchName;

            GetBaseCommandsImpl().RemoveBranch(wkInfo, repInfo, brName);

            BranchCache.InvalidateBranchEntry(
                repInfo, branchInfo);
        }

        public bool WorkspaceHasChanges(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().HasChanges(wkInfo);
        }

        /// <summary>
        /// Goes through the RepositorySpec and RepositoryInfo overloads, so the workspace is turned
        /// into a spec and then a RepositoryInfo before the item handler is asked.
        /// </summary>
        public ChangesetInfo GetChangesetInfoFromId(
            WorkspaceInfo wkInfo, long csId)
        {
            return GetChangesetInfoFromId(GetRepositorySpec(wkInfo), csId);
        }

        public long GetLoadedChangeset(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().GetLoadedChangeset(wkInfo);
        }

        /// <summary>
        /// Uses the same "br:" prefix as DeleteBranch and trims newName. It returns the BranchInfo
        /// produced by the rename, not the one passed in.
        /// </summary>
        public BranchInfo RenameBranch(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchInfo branchInfo,
            string newName)
        {
            string brName = "br:" + branchInfo.BranchName;

            branchInfo = GetBaseCommandsImpl().RenameBranch(
                wkInfo,
                GetRepositoryInfo(repSpec),
                brName, newName.Trim());

            return branchInfo;
        }

        public BranchInfo GetBranchInfo(
            RepositorySpec repSpec, string fullBranchName)
        {
            return GetBaseCommandsImpl().GetBranch(
                fullBranchName, GetRepositoryInfo(repSpec));
        }

        /// <summary>
        /// Resolves the spec once, then fetches all the ids in a single branch-handler call.
        /// </summary>
        public List<BranchInfo> GetBranchInfos(
            RepositorySpec repSpec, List<long> branchIds)
        {
            return GetBranchInfos(GetRepositoryInfo(repSpec), branchIds);
        }

        public List<BranchInfo> GetBranchInfos(
            RepositoryInfo repInfo, List<long> branchIds)
        {
            return CmConnection.Get().GetBranchHandler(repInfo.Server).GetBranchInfos(
                repInfo.Id, branchIds);
        }

        public ChangesetInfo GetChangesetInfoFromId(
            RepositorySpec repSpec, long csId)
        {
            return GetChangesetInfoFromId(GetRepositoryInfo(repSpec), csId);
        }

        public ChangesetInfo GetChangesetInfoFromId(
            RepositoryInfo repInfo, long csId)
        {
            return CmConnection.Get().GetItemHandler(repInfo.Server).GetChangesetInfo(
                repInfo.Id, csId);
        }

        public BranchInfo GetBranchInfo(
            RepositorySpec repSpec, Guid brGuid)
        {
            return GetBaseCommandsImpl().GetBranchInfo(
                GetRepositoryInfo(repSpec), brGuid);
        }

        public BranchInfo GetBranchInfo(
            RepositoryInfo repInfo, long brId)
        {
            return GetBaseCommandsImpl().GetBranchInfo(repInfo, brId);
        }

        public MarkerInfo GetMarkerInfo(RepositorySpec repSpec, long markerId)
        {
            return GetBaseCommandsImpl().GetMarkerInfo(
                GetRepositoryInfo(repSpec), markerId);
        }

        public MarkerInfo GetMarkerInfoByName(
            RepositorySpec repSpec, string markerName)
        {
            return GetBaseCommandsImpl().GetMarkerInfoByName(
                GetRepositoryInfo(repSpec), markerName);
        }

        public ChangesetInfo GetChangesetInfo(RepositorySpec repSpec, Guid csetGuid)
        {
            return GetBaseCommandsImpl().GetChangesetInfo(
                GetRepositoryInfo(repSpec), csetGuid);
        }

        /// <summary>
        /// Tries the batched server method first. If the server lacks it, MethodNotFoundException
        /// is caught and the private query-based GetChangesetInfos is used instead. That call binds
        /// to the private method because this explicit implementation is not visible by simple
        /// name.
        /// </summary>
        List<ChangesetInfo> IPlasticAPI.GetChangesetInfos(RepositorySpec repSpec, List<long> csetIds)
        {
            try
            {
                return CmConnection.Get().GetItemHandler(repSpec.Server).GetChangesetsInfo(
                    GetRepositoryInfo(repSpec).Id, csetIds);
            }
            catch (MethodNotFoundException)
            {
                return GetChangesetInfos(repSpec, csetIds);
            }
        }

        /// <summary>
        /// Stores a new comment on a repository object on the server, then refreshes the local
        /// state that depends on the object's type.
        /// </summary>
        public void UpdateObjectComment(
            RepositorySpec repSpec,
            RepObjectInfo repObject,
            string newComment)
        {
            // A null object or a negative id returns silently, with no server call.
            if (repObject == null || repObject.Id < 0)
                return;

            // The passed object is changed before the server call, so the caller's instance holds
            // the new comment even if UpdateObject then throws.
            repObject.Comment = newComment;

            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            CmConnection.Get().GetItemHandler(repInfo.Server).UpdateObject(
                repInfo.Id, repObject);

            // For a branch, the BranchCache entry is invalidated after the server update.
            if (repObject is BranchInfo)
            {
                BranchInfo branchInfo = (BranchInfo)repObject;
                BranchCache.InvalidateBranchEntry(repInfo, branchInfo);
            }

            // For a changeset, UpdateChangeRequestsAppliedInChangeset receives its id and the new
            // comment, once the server call has returned.
            if (repObject is ChangesetInfo)
            {
                ChangesetInfo changeset = (ChangesetInfo)repObject;
                UpdateChangeRequestsAppliedInChangeset.Update(
                    repInfo, changeset.ChangesetId, newComment);
            }
        }

        /// <summary>
        /// Asks for the sources of one object by wrapping its id in a one-element list; a null
        /// object yields an empty list.
        /// </summary>
        public IList<ReplicationSourceInfo> GetReplicationSources(
            RepositorySpec repSpec,
            RepObjectInfo repObject)
        {
            List<ReplicationSourceInfo> result = new List<ReplicationSourceInfo>();

            if (repObject == null)
                return result;

            List<long> repObjectIds = new List<long>();
            repObjectIds.Add(repObject.Id);

            IList sourceRepositories = CmConnection.Get().GetReplicationHandler(repSpec.Server).GetReplicationSourcesForObjects(
                repObject.RepId, repObjectIds);

            foreach (ReplicationSourceInfo replicationSourceInfo in sourceRepositories)
                result.Add(replicationSourceInfo);

            return result;
        }

        /// <summary>
        /// The credentials are taken for the destination server, while the replication handler
        /// belongs to the source server.
        /// </summary>
        public Codice.CM.Common.Serialization.Replication.SerializedReplicationSyncStatus GetReplicationSyncStatus(RepositoryInfo sourceRepository,
            RepositoryInfo destinationRepository, BranchesFilter filter)
        {
            Credentials creds = CmConnection.Get().GetRemoteCreds(destinationRepository.Server);
            IReplicationHandler replicationHandler = CmConnection.Get().GetReplicationHandler(sourceRepository.Server);
            return replicationHandler.GetReplicationSyncStatus(sourceRepository, destinationRepository, creds, filter);
        }

        /// <summary>
        /// For a push, the remote credentials come from the destination server; otherwise they come
        /// from the source server. SEIDs are translated by name, and the last argument is true
        /// exactly when the type is not Push.
        /// </summary>
        public void RunReplica(Codice.Client.BaseCommands.Replication.DirectReplicationOperation operation,
            BranchReplicationData replicationData)
        {
            Credentials creds = replicationData.Type == ReplicationType.Push ?
                CmConnection.Get().GetRemoteCreds(replicationData.DestinationRepSpec.Server) :
                CmConnection.Get().GetRemoteCreds(replicationData.SourceRepSpec.Server);

            operation.Run(GetRepositoryInfo(replicationData.SourceRepSpec),
                replicationData.BranchInfo,
                GetRepositoryInfo(replicationData.DestinationRepSpec),
                creds,
                replicationData.FetchOptions,
                EnumReplicationSEIDTranslationMode.estmTranslateByName,
                null,
                replicationData.Type != ReplicationType.Push);
        }

        public Guid GetObjectGuid(RepositorySpec repSpec, long objectId)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            return CmConnection.Get().GetReplicationHandler(repSpec.Server).GetObjectGuid(
                repInfo.Id, objectId);
        }

        public BranchInfo MkBranch(
            RepositorySpec repSpec,
            string fullBranchName,
            long changeset,
            string comment)
        {
            return GetBaseCommandsImpl().CreateBranch(
                GetRepositoryInfo(repSpec), fullBranchName, changeset, comment);
        }

        /// <summary>
        /// Overwrites brInfo.RepId with the resolved repository id before the check, which changes
        /// the caller's object.
        /// </summary>
        public bool CheckBranchExists(RepositorySpec repSpec, BranchInfo brInfo)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            brInfo.RepId = repInfo.Id;

            return CmConnection.Get().GetBranchHandler(repSpec.Server).CheckBranchExists(brInfo);
        }

        public bool IsBranchEmpty(RepositorySpec repSpec, long branchId)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            return CmConnection.Get().GetBranchHandler(repInfo.Server).IsBranchEmpty(
                repInfo.Id, branchId);
        }

        public void UpdateBranchHead(
            RepositorySpec repSpec, long branchId, long changesetId)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            CmConnection.Get().GetBranchHandler(repInfo.Server).UpdateBranchHead(
                repInfo.Id, branchId, changesetId);
        }

        /// <summary>
        /// Names the child as the parent's Name, a slash and the title; for example, "/main" and
        /// "fix" give "/main/fix". It starts from the workspace's loaded changeset and uses an
        /// empty comment.
        /// </summary>
        public BranchInfo CreateChildBranch(
            WorkspaceInfo wkInfo,
            BranchInfo branchInfo,
            string title)
        {
            string branchName = string.Format("{0}/{1}", branchInfo.Name, title);

            return MkBranch(GetRepositorySpec(wkInfo),
                branchName,
                GetCurrentChangesetOnWorkspace(wkInfo),
                string.Empty);
        }

        /// <summary>
        /// Passes -1 as the changeset to the five-argument overload.
        /// </summary>
        public BranchInfo CreateChildBranch(
            RepositorySpec repSpec,
            BranchInfo parentBranchInfo,
            string name,
            string comment)
        {
            return CreateChildBranchFromChangeset(
                repSpec, parentBranchInfo, -1, name, comment);
        }

        public BranchInfo CreateChildBranchFromChangeset(
            RepositorySpec repSpec,
            BranchInfo parentBranchInfo,
            long changeset,
            string name)
        {
            return CreateChildBranchFromChangeset(
                repSpec, parentBranchInfo, changeset, name, string.Empty);
        }

        /// <summary>
        /// Every CreateChildBranch and CreateChildBranchFromChangeset overload ends here, with the
        /// name built as parent Name + "/" + name before MkBranch runs.
        /// </summary>
        public BranchInfo CreateChildBranchFromChangeset(
            RepositorySpec repSpec,
            BranchInfo parentBranchInfo,
            long changeset,
            string name,
            string comment)
        {
            string branchName = string.Format("{0}/{1}", parentBranchInfo.Name, name);

            return MkBranch(repSpec, branchName, changeset, comment);
        }

        /// <summary>
        /// Each task is marked in its own try block, so one failure is logged and the loop
        /// continues with the rest. Nothing is reported back to the caller.
        /// </summary>
        public void MarkTaskAsOpen(
            Codice.Client.IssueTracker.IPlasticIssueTrackerExtension extension,
            List<string> taskIds,
            string assignee)
        {
            foreach (string taskId in taskIds)
            {
                try
                {
                    extension.MarkTaskAsOpen(taskId, assignee);
                }
                catch(Exception ex)
                {
                    mLog.ErrorFormat(
                        "Unable to mark as open the work item '{0}': {1}",
                        taskId, ex.Message);
                    mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);
                }
            }
        }

        public List<Codice.Client.IssueTracker.PlasticTask> LoadTasks(
            Codice.Client.IssueTracker.IPlasticIssueTrackerExtension extension,
            List<string> taskIds)
        {
            return extension.LoadTasks(taskIds);
        }

        public IIssueTrackerExtension GetIssueTracker(
            IGlobalConfig globalConfig,
            RepositorySpec mRepSpec)
        {
            return IssueTrackerExtensionCache.GetIssueTracker(globalConfig, mRepSpec);
        }

        public IIssueTrackerExtension GetIssueTracker(
            IGlobalConfig globalConfig, string wkPath)
        {
            return IssueTrackerExtensionCache.GetIssueTracker(globalConfig, wkPath);
        }

        /// <summary>
        /// A null loader returns null. Otherwise, the factory comes from the issue tracker cached
        /// for wkPath under GlobalConfig.Instance, loaded from the loader's extension DLL path.
        /// </summary>
        public Codice.Client.IssueTracker.IPlasticIssueTrackerExtensionFactory GetExtensionFactoryFromConfigLoader(
            Codice.Client.BaseCommands.IssueTracker.ExtensionConfigurationLoader configLoader,
            string wkPath)
        {
            if (configLoader == null)
                return null;

            return IssueTrackerExtensionCache.GetIssueTracker(
                    GlobalConfig.Instance, wkPath).GetIssueTrackerExtensionFactory(
                        configLoader.GetExtensionDllFullPath());
        }

        /// <summary>
        /// Both config loaders pass true as their last argument. The all-repos variant selects by
        /// server name, and the single-repo variant by repository spec.
        /// </summary>
        public Codice.Client.IssueTracker.IssueTrackerConfiguration GetAllReposIssueTrackerConfig(
            IGlobalConfig globalConfig, string serverName, string issueTrackerName)
        {
            return Codice.Client.BaseCommands.IssueTrackerConfigurationLoader.LoadAllReposConfig(
                globalConfig, serverName, issueTrackerName, true);
        }

        public Codice.Client.IssueTracker.IssueTrackerConfiguration GetSingleRepoIssueTrackerConfig(
            IGlobalConfig globalConfig, RepositorySpec repSpec, string issueTrackerName)
        {
            return Codice.Client.BaseCommands.IssueTrackerConfigurationLoader.LoadConfig(
                    globalConfig, repSpec, issueTrackerName, true);
        }

        /// <summary>
        /// The notifier must go on the same impl that runs Update, because each GetBaseCommandsImpl
        /// call returns a new instance.
        /// </summary>
        public IUpdateResult Update(
            string path,
            UpdateFlags flags,
            IRunMergeDuringUpdate mergeController,
            ICmdNotifier notifier)
        {
            BaseCommandsImpl impl = GetBaseCommandsImpl();
            impl.SetNotifier(notifier);
            return impl.Update(path, null, flags, mergeController);
        }

        public IUpdateResult UpdateToLatest(
            WorkspaceInfo wkInfo,
            UpdateFlags flags,
            IRunMergeDuringUpdate mergeController,
            ICmdNotifier notifier)
        {
            BaseCommandsImpl impl = GetBaseCommandsImpl();
            impl.SetNotifier(notifier);
            return impl.UpdateToLatest(wkInfo,
                null, null, flags, mergeController, null);
        }

        /// <summary>
        /// Builds a merge applier from the workspace and notifier, then applies the given merge
        /// result for its source.
        /// </summary>
        public void PerformUpdateMerge(
            WorkspaceInfo wkInfo,
            MergeSource source,
            MergeResult result,
            ICmdNotifier notifier)
        {
            Codice.Client.BaseCommands.Merge.BuildMerge.ApplyMergeForMerge(wkInfo, notifier).
                PerformUpdateMerge(source, result);
        }

        /// <summary>
        /// The parameter order changes here: BaseCommandsImpl takes flags, dirs and files first,
        /// with the workspace last.
        /// </summary>
        public IList SelectiveUpdate(
            WorkspaceInfo wkInfo,
            UpdateFlags flags,
            IList dirs, IList files)
        {
            return GetBaseCommandsImpl().SelectiveUpdate(flags, dirs, files, wkInfo);
        }

        public List<ErrorMessage> PartialUpdate(WorkspaceInfo wkInfo, List<string> paths)
        {
            return GetBaseCommandsImpl().PartialUpdate(wkInfo, paths);
        }

        /// <summary>
        /// All three switch operations pass UpdateFlags.AvoidCheckChanged and null for the last two
        /// arguments. Each one sets the notifier on the same instance that performs the switch.
        /// </summary>
        public IUpdateResult SwitchToBranch(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchInfo brInfo,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            ICmdNotifier notifier)
        {
            BaseCommandsImpl impl = GetBaseCommandsImpl();
            impl.SetNotifier(notifier);
            return impl.SwitchToBranch(
                wkInfo, GetRepositoryInfo(repSpec),
                brInfo, UpdateFlags.AvoidCheckChanged, questioner, shelveQuestioner,
                shelveOperations, null, null);
        }

        public IUpdateResult SwitchToChangeset(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchInfo brInfo,
            ChangesetInfo csInfo,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            ICmdNotifier notifier)
        {
            BaseCommandsImpl impl = GetBaseCommandsImpl();
            impl.SetNotifier(notifier);
            return impl.SwitchToChangeset(wkInfo, GetRepositoryInfo(repSpec),
                brInfo, csInfo, UpdateFlags.AvoidCheckChanged, questioner, shelveQuestioner,
                shelveOperations, null, null);
        }

        public IUpdateResult SwitchToLabel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            MarkerInfo labelInfo,
            IContinueWithPendingChangesQuestioner questioner,
            IShelvePendingChangesQuestioner shelveQuestioner,
            IShelveBeforeSwitchOperations shelveOperations,
            ICmdNotifier notifier)
        {
            BaseCommandsImpl impl = GetBaseCommandsImpl();
            impl.SetNotifier(notifier);
            return impl.SwitchToLabel(wkInfo, GetRepositoryInfo(repSpec),
                labelInfo, UpdateFlags.AvoidCheckChanged, questioner, shelveQuestioner,
                shelveOperations, null, null);
        }

        /// <summary>
        /// Switches by building a selector entry for the repository at the workspace root and
        /// setting it with SkipCheckChanges. Only after that does it record the checkout branch, so
        /// a failing selector change skips the second step.
        /// </summary>
        public void SwitchToBranch(
            WorkspaceInfo wkInfo, BranchInfo branchInfo)
        {
            SwitchToSelectorEntry entry = new SwitchToBranchSelectorEntry(
                GetRootRepositoryInfo(wkInfo.ClientPath), branchInfo.Name);

            SetSelectorForWorkspace(wkInfo,
                new SwitchToSelectorEntry[] { entry },
                SetSelectorFlags.SkipCheckChanges);

            UpdateCheckoutBranch(wkInfo, branchInfo);
        }

        public void UpdateCheckoutBranch(WorkspaceInfo wkInfo, BranchInfo branchInfo)
        {
            CmConnection.Get().GetOperationsHandler().UpdateCheckoutBranch(wkInfo, branchInfo);
        }

        /// <summary>
        /// Makes the same call as GetLoadedChangeset; both return the changeset the workspace tree
        /// handler reports as loaded.
        /// </summary>
        public long GetCurrentChangesetOnWorkspace(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().GetLoadedChangeset(wkInfo);
        }

        public IDictionary<MountPoint, IList<PendingMergeLink>>
            GetPendingMergeLinks(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetOperationsHandler().GetAllPendingMergeLinks(wkInfo);
        }

        public IDictionary<MountPoint, PendingMergeLink>
            GetInProgressMergeLinks(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetOperationsHandler().GetInProgressMergeLinks(wkInfo);
        }

        public bool HasWorkspaceMergeChanges(WorkspaceInfo wkInfo)
        {
            return Codice.CM.WorkspaceServer.OperationsHandler.HasWorkspaceMergeChanges(wkInfo);
        }

        /// <summary>
        /// Single-revision diff: the left revspec, symbolic name and path are null, and only the
        /// right side is given.
        /// </summary>
        public DiffInfo GetDiffInfo(
            string revSpec,
            string symbolicName,
            string defaultPath,
            string fileExtension,
            WorkspaceInfo currrentWk)
        {
            return GetDiffInfo(
                null,
                revSpec,
                null,
                symbolicName,
                null,
                defaultPath,
                fileExtension,
                currrentWk);
        }

        /// <summary>
        /// Comparison method and encoding are read from the GUI configuration at call time, and the
        /// null before the workspace is passed through.
        /// </summary>
        public DiffInfo GetDiffInfo(
            string revspec1,
            string revspec2,
            string symbolicName1,
            string symbolicName2,
            string defaultPath1,
            string defaultPath2,
            string fileExtension,
            WorkspaceInfo currrentWk)
        {
            return GetBaseCommandsImpl().GetDiffInfo(revspec1,
                revspec2,
                symbolicName1,
                symbolicName2,
                defaultPath1,
                defaultPath2,
                PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                PlasticGuiConfig.Get().Configuration.Encoding,
                fileExtension,
                null,
                currrentWk);
        }

        public DiffInfo GetDiffInfo(
            WorkspaceInfo wkInfo, Codice.Client.BaseCommands.ChangeInfo changeInfo)
        {
            return GetDiffInfo(wkInfo, changeInfo, null);
        }

        /// <summary>
        /// Returns null before any adapter is created when the change has no diff info.
        /// </summary>
        public DiffInfo GetDiffInfo(
            WorkspaceInfo wkInfo,
            Codice.Client.BaseCommands.ChangeInfo changeInfo,
            Codice.Client.BaseCommands.ChangeInfo changedForMoved)
        {
            if (!Codice.Client.BaseCommands.ChangeInfoType.HasDiffInfo(changeInfo))
                return null;

            Codice.Client.BaseCommands.Differences.DiffViewEntryChangeInfoAdapter adapter =
                new Codice.Client.BaseCommands.Differences.DiffViewEntryChangeInfoAdapter(
                    GetBranchResolver());

            DiffViewEntry entry = adapter.Adapt(changeInfo, changedForMoved);

            // Added and deleted changes use the one-sided calls, and every other change uses the
            // two-sided call. The extension always comes from the change itself.
            if (Codice.Client.BaseCommands.ChangeInfoType.IsAdded(changeInfo))
                return GetBaseCommandsImpl().GetAddedDiffInfo(entry,
                    PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                    PlasticGuiConfig.Get().Configuration.Encoding,
                    changeInfo.GetExtension());

            if (Codice.Client.BaseCommands.ChangeInfoType.IsDeleted(changeInfo))
                return GetBaseCommandsImpl().GetDeletedDiffInfo(entry,
                    PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                    PlasticGuiConfig.Get().Configuration.Encoding,
                    changeInfo.GetExtension());

            return GetBaseCommandsImpl().GetDiffInfo(entry,
                PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                PlasticGuiConfig.Get().Configuration.Encoding,
                changeInfo.GetExtension());
        }

        /// <summary>
        /// Builds DiffInfo for a server-side difference under a mount, choosing one-sided or
        /// two-sided handling from the adapted entry.
        /// </summary>
        public DiffInfo GetDiffInfo(
            WorkspaceInfo wkInfo, MountPoint mount, Difference diff)
        {
            Codice.Client.BaseCommands.Differences.DiffViewEntryClientDiffAdapter adapter =
                new Codice.Client.BaseCommands.Differences.DiffViewEntryClientDiffAdapter(
                    GetBranchResolver(),
                    new Codice.Client.BaseCommands.FileTypeChecker(
                        GlobalConfig.Instance, wkInfo, true),
                    wkInfo.ClientPath);

            // A file that was moved and whose revision also changed is rewritten as a plain
            // change, so it is diffed between its source and destination revisions.
            if (IsMovedChangedDifference(diff))
                diff = GetChangedForMovedDifference(diff);

            Codice.CM.Common.DiffViewEntry entry = adapter.Adapt(mount, diff);

            // OnlyRight, meaning only the new side exists, is handled as an addition, and OnlyLeft
            // as a deletion.
            if (entry.Type == EnumCodeReviewEntryType.OnlyRight)
                return GetAddedDiffInfo(wkInfo, mount, entry, wkInfo);

            if (entry.Type == EnumCodeReviewEntryType.OnlyLeft)
                return GetDeletedDiffInfo(wkInfo, mount, entry, wkInfo);

            // The repository path is turned into a local workspace path. That path serves as both
            // default paths, both symbolic names and the source of the extension.
            string workspacePath = WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath, entry.Path, Path.DirectorySeparatorChar);

            CodeReviewData leftData = entry.Left;
            CodeReviewData rightData = entry.Right;

            return GetDiffInfo(
                GetRevSpec(leftData.Revision, leftData.RepositorySpec),
                GetRevSpec(rightData.Revision, rightData.RepositorySpec),
                GetSymbolicDiffName(leftData.Revision, workspacePath),
                GetSymbolicDiffName(rightData.Revision, workspacePath),
                workspacePath,
                workspacePath,
                Path.GetExtension(workspacePath),
                wkInfo);
        }

        /// <summary>
        /// Both sides share one repository spec and use wkInfo.ClientPath in their symbolic names,
        /// and no extension is passed.
        /// </summary>
        public DiffInfo GetDiffInfo(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            RevisionInfo leftRev,
            RevisionInfo rightRev,
            string leftDefaultPath,
            string rightDefaultPath)
        {
            return GetDiffInfo(
                GetRevSpec(leftRev, repSpec),
                GetRevSpec(rightRev, repSpec),
                GetSymbolicDiffName(leftRev, wkInfo.ClientPath),
                GetSymbolicDiffName(rightRev, wkInfo.ClientPath),
                leftDefaultPath,
                rightDefaultPath,
                null,
                wkInfo);
        }

        public void LaunchDifferences(DiffInfo diffInfo, IToolLauncher xDiffLauncher)
        {
            GetBaseCommandsImpl().LaunchDifferences(diffInfo, xDiffLauncher, false);
        }

        /// <summary>
        /// Builds the same request as the single-revision GetDiffInfo overload, with null for every
        /// left-side value.
        /// </summary>
        public DiffInfo BuildDiffInfoForDiffWithPrevious(
            string revspec2,
            string symbolicName2,
            string defaultPath2,
            string fileExt,
            WorkspaceInfo currrentWk)
        {
            return GetBaseCommandsImpl().GetDiffInfo(
                    null,
                    revspec2,
                    null,
                    symbolicName2,
                    null,
                    defaultPath2,
                    PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                    PlasticGuiConfig.Get().Configuration.Encoding,
                    fileExt, null, currrentWk);
        }

        /// <summary>
        /// Diffs from the branch's parent changeset up to the branch head changeset, which costs
        /// one extra server call to find the parent.
        /// </summary>
        public List<ClientDiff> GetBranchDifferences(
            RepositorySpec repSpec,
            BranchInfo brInfo)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            return GetBaseCommandsImpl().DiffChangeset(
                repInfo,
                GetParentChangesetIdForBranch(repInfo, brInfo),
                brInfo.Changeset);
        }

        /// <summary>
        /// Here the caller supplies the base changeset instead of having it looked up.
        /// </summary>
        public List<ClientDiff> GetBranchDifferencesWithoutMergeTracking(
            RepositorySpec repSpec, BranchInfo brInfo, long baseCsetId)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            return GetBaseCommandsImpl().DiffChangesetWithoutMergeTracking(
                repInfo, baseCsetId, brInfo.Changeset);
        }

        /// <summary>
        /// Never lets an exception escape: on failure it sets the id to -1, logs the error and
        /// returns false.
        /// </summary>
        public bool GetParentBranchCommonAncestorId(
            RepositoryInfo repInfo,
            BranchInfo brInfo,
            out long commonAncestorId)
        {
            try
            {
                return GetParentBranchCommonAncestor.TryGet(
                    repInfo, brInfo, out commonAncestorId);
            }
            catch(Exception ex)
            {
                commonAncestorId = -1;
                mLog.ErrorFormat(
                    "Unable to obtain parent branch common ancestor for branch '{0}': {1}",
                    brInfo.Name, ex.Message);
                mLog.DebugFormat("Stack trace:{0}{1}",
                    Environment.NewLine, ex.StackTrace);
                return false;
            }
        }

        public long GetParentChangesetIdForBranch(RepositoryInfo repInfo, BranchInfo brInfo)
        {
            return CmConnection.Get().GetItemHandler(repInfo.Server).GetParentChangesetForBranch(
                repInfo.Id,
                brInfo.Id).ChangesetId;
        }

        /// <summary>
        /// A negative ParentId returns an empty list without contacting the server; the mount
        /// overload below applies the same rule.
        /// </summary>
        public List<ClientDiff> GetChangesetDifferences(
            RepositorySpec repSpec, ChangesetInfo csetInfo)
        {
            if (csetInfo.ParentId < 0)
                return new List<ClientDiff>();

            return GetBaseCommandsImpl().DiffChangeset(
                GetRepositoryInfo(repSpec),
                csetInfo.ParentId,
                csetInfo.ChangesetId);
        }

        public List<ClientDiff> GetChangesetDifferences(
            MountPointWithPath mount, ChangesetInfo csetInfo)
        {
            if (csetInfo.ParentId < 0)
                return new List<ClientDiff>();

            return GetBaseCommandsImpl().DiffChangeset(
                mount,
                csetInfo.ParentId,
                csetInfo.ChangesetId);
        }

        /// <summary>
        /// Diffs between two arbitrary changesets, with the source changeset first.
        /// </summary>
        public List<ClientDiff> GetChangesetsDifferences(
            RepositorySpec repSpec,
            ChangesetInfo sourceCsetInfo,
            ChangesetInfo destinationCsetInfo)
        {
            return GetBaseCommandsImpl().DiffChangeset(
                GetRepositoryInfo(repSpec),
                sourceCsetInfo.ChangesetId,
                destinationCsetInfo.ChangesetId);
        }

        public List<ClientDiff> GetChangesetsDifferences(
            RepositoryInfo repInfo,
            long sourceCsetId,
            long destinationCsetId)
        {
            return GetBaseCommandsImpl().DiffChangeset(
                repInfo,
                sourceCsetId,
                destinationCsetId);
        }
        /// <summary>
        /// Prefers the branch the workspace tree handler records for the path. Only when that is
        /// null does it fall back to the branch of the loaded changeset.
        /// </summary>
        public BranchInfo GetWorkingBranch(WorkspaceInfo wkInfo)
        {
            BranchInfo brInfo = CmConnection.Get().GetWorkspaceTreeHandler().
                 TryGetWorkingBranch(wkInfo.ClientPath);

            if (brInfo != null)
                return brInfo;

            return GetBranchFromWorkingLabel(wkInfo);
        }

        /// <summary>
        /// Unlike GetWorkingBranch, this has no fallback and returns whatever TryGetWorkingBranch
        /// gives, including null.
        /// </summary>
        public BranchInfo GetCheckoutBranch(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().TryGetWorkingBranch(wkInfo.ClientPath);
        }

        public RevisionInfo GetRemoteRevInfo(
            RepositorySpec localRepSpec, RepositorySpec remoteRepSpec, RevisionInfo localRevInfo)
        {
            RevisionSpecResolver resolver = new RevisionSpecResolver();
            return resolver.GetRemoteRevInfo(localRepSpec, remoteRepSpec, localRevInfo);
        }

        /// <summary>
        /// Returns -1 when no mount point is found for the repository in the workspace; otherwise
        /// it returns the changeset loaded under that mount.
        /// </summary>
        public long GetWorkingChangeset(RepositorySpec repSpec, WorkspaceInfo wkInfo)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            MountPointWithPath mount = Codice.Client.BaseCommands.Merge.GetMountPointForRep.Get(
                wkInfo, repInfo, null,
                CmConnection.Get().GetWorkspaceTreeHandler());

            if (mount == null)
                return -1;

            return CmConnection.Get().GetWorkspaceTreeHandler().GetLoadedChangeset(
                    wkInfo, mount);
        }

        /// <summary>
        /// Returns null for a null workspace. Otherwise, the result's fields are filled through ref
        /// arguments from the workspace selector.
        /// </summary>
        public SelectorInformation GetSelectorUserInformation(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return null;

            BaseCommandsImpl impl = GetBaseCommandsImpl();

            Codice.CM.Common.Selectors.WorkspaceSelector workingSelector =
                impl.GetWorkspaceSelector(wkInfo);

            SelectorInformation result = new SelectorInformation();

            GetBaseCommandsImpl().GetSelectorUserInformation(
                workingSelector,
                ref result.RepSpec,
                ref result.BranchName,
                ref result.LabelName,
                ref result.ChangesetNumber,
                ref result.ShelveNumber,
                false);

            return result;
        }

        /// <summary>
        /// Undeletes an item by finding its revision among the children of the parent directory
        /// revision recorded in the removal info.
        /// </summary>
        public void UndeleteRevision(RepositorySpec repSpec, RemovedRealizationInfo removed, string restorePath)
        {
            RepId repId = GetRepositoryInfo(repSpec).Id;

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);

            ChildItem[] childs = RevisionDataHandler.GetDirectoryRevisionData(itemHandler, repId, removed.DirRev.ParentId);

            long revIdToUndelete = -1;

            // Scans the children for the removed item id. The first match wins, and -1 stays when
            // nothing matches.
            foreach (ChildItem child in childs)
            {
                if (child.FileItemId == removed.ItemId)
                {
                    revIdToUndelete = child.FileRevisionId;
                    break;
                }
            }

            RevisionInfo revInfo = null;

            if (revIdToUndelete != -1)
                revInfo = itemHandler.GetRevisionInfo(repId, revIdToUndelete);

            // A missing child and a missing revision both end here; the localized message naming
            // the path, item id and directory is logged and thrown.
            if (revInfo == null)
            {
                string exMsg = PlasticLocalization.GetString(PlasticLocalization.Name.ItemCannotBeUndeleted, removed.CmPath, removed.ItemId, removed.DirRev.ParentId);
                mLog.Error(exMsg);
                throw new Exception(exMsg);
            }

            // The restored revision is addressed by item id and changeset, not by revision id.
            RevSpec revSpec = new RevSpec();
            revSpec.itemId = revInfo.ItemId;
            revSpec.changesetNumber = revInfo.Changeset;

            GetBaseCommandsImpl().UndeleteRevision(repSpec, revSpec, restorePath);
        }

        /// <summary>
        /// Uses the repository spec of the diff's own mount, with the item id and changeset taken
        /// from the diff's revision.
        /// </summary>
        public void UndeleteClientDiff(ClientDiffInfo diff, string restorePath)
        {
            RevSpec revSpec = new RevSpec();
            revSpec.itemId = diff.DiffWithMount.Difference.RevInfo.ItemId;
            revSpec.changesetNumber = diff.DiffWithMount.Difference.RevInfo.Changeset;

            GetBaseCommandsImpl().UndeleteRevision(diff.DiffWithMount.Mount.RepSpec, revSpec, restorePath);
        }

        public RevisionInfo GetRevisionInfo(RepositorySpec repSpec, long revisionId)
        {
            RepId repId = GetRepositoryInfo(repSpec).Id;

            return CmConnection.Get().GetItemHandler(repSpec.Server).GetRevisionInfo(repId, revisionId);
        }

        public ObjectInfo GetObjectInfoFromSpec(ObjectSpec objectSpec)
        {
            SpecResolver resolver = new SpecResolver();
            return resolver.GetObjectInfoFromSpec(objectSpec);
        }

        public void Move(
            string source, string destination, MoveModifiers options)
        {
            GetBaseCommandsImpl().Move(source, destination, options);
        }

        /// <summary>
        /// Constructs BaseCommandsImpl directly, which is what GetBaseCommandsImpl returns anyway.
        /// </summary>
        public void DeleteControlled(string path, DeleteModifiers options)
        {
            BaseCommandsImpl impl = new BaseCommandsImpl();
            impl.Delete(path, options);
        }

        public bool IsOnChangedTree(WorkspaceInfo wkInfo, string path)
        {
            return GetBaseCommandsImpl().IsOnChangedTree(path, wkInfo);
        }

        /// <summary>
        /// Formats an xlink for display. For example, a writable xlink at root "/" to changeset 15
        /// gives "wXlink -&gt; 15@&lt;repspec&gt;", while root "/src" gives "wXlink -&gt; /src
        /// 15@&lt;repspec&gt;".
        /// </summary>
        public string GetXlinkTypeString(Xlink xlink)
        {
            string xlinkString = xlink.Writable ? "wXlink" : "Xlink";

            string changeShString = GetXLinkCoreString(xlink);

            if (xlink.Root == "/")
            {
                return string.Format("{0} -> {1}@{2}",
                    xlinkString, changeShString, xlink.RepSpec);
            }

            return string.Format("{0} -> {1} {2}@{3}",
                xlinkString, xlink.Root, changeShString, xlink.RepSpec);
        }

        public List<ClientXlink> GetXLinksInChangesetTree(
            RepositorySpec repSpec, long changesetId)
        {
            BaseCommandsImpl impl = GetBaseCommandsImpl();
            return impl.GetXlinksInChangesetTree(repSpec, changesetId);
        }

        public List<WorkspaceXlink> GetWorkspaceXLinks(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().
                GetWorkspaceXlinks(wkInfo).GetXLinksList();
        }

        /// <summary>
        /// Builds one list for an item's history: the revisions first, then the moves, then the
        /// removals, each in the order the calls return them.
        /// </summary>
        public List<RepObjectInfo> GetHistory(
            RepositorySpec repSpec,
            long itemId)
        {
            List<RepObjectInfo> result = new List<RepObjectInfo>();
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            ItemHistory history = GetBaseCommandsImpl().GetRevisionHistory(
                repInfo, itemId);

            AddToTypedList(result, history.Revisions);

            string query1 = string.Format(MOVED_HISTORY_QUERY, itemId);
            QueryResult movedHistory = FindQuery(repInfo, query1);

            string query2 = string.Format(REMOVED_HISTORY_QUERY, itemId);
            QueryResult removedHistory = FindQuery(repInfo, query2);

            // Comments are loaded into the moved and removed entries before they are appended,
            // using Result[0] from each query.
            LoadHistoryComments.ForMovedAndRemovedRealizationInfo(
                repInfo, movedHistory.Result[0], removedHistory.Result[0]);

            AddToTypedList(result, movedHistory.Result[0]);
            AddToTypedList(result, removedHistory.Result[0]);

            return result;
        }

        public ItemHistory GetRevisionHistory(RepositoryInfo repInfo, long itemId)
        {
            return GetBaseCommandsImpl().GetRevisionHistory(repInfo, itemId);
        }

        /// <summary>
        /// Reverts path to a history revision. A path with no workspace tree node throws
        /// CmException with key "ISNOT_WK", and both the node's current revision and the target
        /// revision are passed to Revert.
        /// </summary>
        public void RevertToThisRevision(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            HistoryRevision revision,
            string path)
        {
            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            WorkspaceTreeNode wkTreeNode = wkTreeHandler.WkGetWorkspaceTreeNode(path);

            if (wkTreeNode == null)
                throw new CmException("ISNOT_WK", path);

            RevisionInfo revInfo = CmConnection.Get().GetItemHandler(repSpec.Server).GetRevisionInfo(
                revision.RepId, revision.Id);

            GetBaseCommandsImpl().Revert(path, wkInfo, wkTreeNode.RevInfo, revInfo,
                GetRevisionSpecResolver().GetRevisionSpec(revInfo));
        }

        /// <summary>
        /// Reverts to the diff's base revision, which is looked up on the server of the diff's
        /// mount.
        /// </summary>
        public void RevertToClientDiffRevisions(
            WorkspaceInfo wkInfo, ClientDiffInfo clientDiff, WorkspaceTreeNode wkNode, string workspacePath)
        {
            RevisionInfo revInfo = CmConnection.Get().GetItemHandler(clientDiff.DiffWithMount.Mount.RepSpec.Server).GetRevisionInfo(
                clientDiff.DiffWithMount.Difference.Base.RepId, clientDiff.DiffWithMount.Difference.Base.Id);

            GetBaseCommandsImpl().Revert(workspacePath, wkInfo, wkNode.RevInfo, revInfo,
                GetRevisionSpecResolver().GetRevisionSpec(revInfo));
        }

        public IItemHandler GetItemHandler(string server)
        {
            return CmConnection.Get().GetItemHandler(server);
        }

        public RepositoryInfo GetRootRepositoryInfo(string clientPath)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().GetRepositoryFromPath(clientPath);
        }

        /// <summary>
        /// Turns the history revision into a RevisionInfo first, then writes its content to tmpFile
        /// through the other overload.
        /// </summary>
        public void GetRevisionDataToFile(
            RepositorySpec repSpec, HistoryRevision revision, string tmpFile)
        {
            RevisionInfo revInfo = CmConnection.Get().GetItemHandler(repSpec.Server).GetRevisionInfo(
                revision.RepId, revision.Id);

            GetRevisionDataToFile(repSpec, revInfo, tmpFile);
        }

        public void GetRevisionDataToFile(
            RepositorySpec repSpec, RevisionInfo revInfo, string tmpFile)
        {
            GetBaseCommandsImpl().GetRevisionDataToFile(
                repSpec, revInfo, tmpFile);
        }

        /// <summary>
        /// Both replication log queries resolve the spec and delegate to ReplicationQuerier; the
        /// branch variant also passes the branch name.
        /// </summary>
        public ReplicationLogEntryInfo[]
            GetSortedReplicationLogsFromBranch(RepositorySpec repSpec, BranchInfo branchInfo)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            return Codice.Client.BaseCommands.Replication.ReplicationQuerier.
                GetSortedReplicationLogsFromBranch(repInfo, branchInfo.Name);
        }

        public ReplicationLogEntryInfo[] GetSortedReplicationLogsFromRepository(RepositorySpec repSpec)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            return Codice.Client.BaseCommands.Replication.ReplicationQuerier.
                GetSortedReplicationLogsFromRepository(repInfo);
        }

        public Codice.Client.Common.Xlinks.HumanReadableXlinkDataGenerator
            GetHumanReadableXlinkDataGenerator()
        {
            return new Codice.Client.Common.Xlinks.HumanReadableXlinkDataGenerator(GetBranchResolver());
        }

        /// <summary>
        /// Most spec-based methods in this class get their RepositoryInfo here, through the
        /// resolver provider.
        /// </summary>
        public RepositoryInfo GetRepositoryInfo(RepositorySpec repSpec)
        {
            return RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
        }

        public RepositoryInfo GetTargetRepInfo(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetSelectorHandler().GetTargetRepInfo(wkInfo);
        }

        public RepositoryInfo GetRepositoryInfo(string server, string repName)
        {
            return CmConnection.Get().GetRepositoryHandler(server).GetRepositoryInfo(repName);
        }

        /// <summary>
        /// Any exception while reading the config is logged and treated as false.
        /// </summary>
        public bool IsStackTraceEnabled()
        {
            try
            {
                return ClientConfig.Get().DumpStackTrace();
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(ex.Message);
                return false;
            }
        }

        public bool IsReadOnlyFilesPreferenceEnabled()
        {
            return ClientConfig.Get().SetFilesAsReadOnly();
        }

        /// <summary>
        /// Reads the current config data, changes only the read-only setting and saves the whole
        /// data back.
        /// </summary>
        public void SetReadonlyFilesPreference(bool value)
        {
            ClientConfigData configData = ClientConfig.Get().GetClientConfigData();
            configData.SetKeepFilesAsReadOnly(value);
            ClientConfig.Get().Save(configData);
        }

        /// <summary>
        /// The added side is read from entry.Right. The local path built from the repository path
        /// feeds the symbolic name, the default path and the extension.
        /// </summary>
        public DiffInfo GetAddedDiffInfo(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            DiffViewEntry entry,
            WorkspaceInfo currrentWk)
        {
            string workspacePath = WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath, entry.Path, Path.DirectorySeparatorChar);

            CodeReviewData data = entry.Right;

            return GetBaseCommandsImpl().GetAddedDiffInfo(
                GetRevSpec(data.Revision, data.RepositorySpec),
                GetSymbolicDiffName(data.Revision, workspacePath),
                workspacePath,
                PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                PlasticGuiConfig.Get().Configuration.Encoding,
                Path.GetExtension(workspacePath), null, currrentWk);
        }

        /// <summary>
        /// A null spec or revision returns null instead of querying.
        /// </summary>
        public ChildItem[] GetRevisionChildren(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            if (repSpec == null || revInfo == null)
                return null;

            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(
                repSpec.Server);

            return itemHandler.GetRevisionChildren(
                repInfo.Id, revInfo.Id);
        }

        public Codice.Client.Commands.Tree.TreeChangedNode GetChangedNodeForPath(
            WorkspaceInfo wkInfo, string path)
        {
            if (wkInfo == null)
                return null;

            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            return wkTreeHandler.GetChangedNodeForPath(wkInfo, path);
        }

        /// <summary>
        /// True only for a moved item that is not a directory and whose source and destination
        /// revision ids differ.
        /// </summary>
        public bool IsMovedChangedDifference(Difference diff)
        {
            if (!(diff is DiffMoved))
                return false;

            if (diff.RevInfo.Type == EnumRevisionType.enDirectory)
                return false;

            DiffMoved diffMoved = (DiffMoved)diff;

            return diffMoved.SrcRevInfo.Id != diffMoved.DstRevInfo.Id;
        }

        /// <summary>
        /// Precondition: diff must be a DiffMoved, or the cast throws InvalidCastException. The
        /// destination revision becomes the changed revision, and the source revision becomes its
        /// base.
        /// </summary>
        public Difference GetChangedForMovedDifference(Difference diff)
        {
            DiffMoved diffMoved = (DiffMoved)diff;
            return new DiffChanged(
                    diffMoved.DstRevInfo,
                    diffMoved.ItemFSProtection,
                    diffMoved.Path,
                    diffMoved.ParentItemId,
                    Difference.DiffNodeStatus.Changed,
                    diffMoved.SrcRevInfo,
                    diffMoved.BaseItemFSProtection);
        }

        /// <summary>
        /// A null spec or changeset -1 gives Guid.Empty without a server call, and so does a lookup
        /// that returns null.
        /// </summary>
        public Guid GetChangesetGuid(RepositorySpec repSpec, long changesetId)
        {
            if (repSpec == null || changesetId == -1)
                return Guid.Empty;

            ChangesetInfo changesetInfo = GetChangesetInfoFromId(repSpec, changesetId);
            return changesetInfo != null ? changesetInfo.GUID : Guid.Empty;
        }

        public TreeContent GetTreeContent(RepositorySpec repSpec, string path, long changesetId, bool bRecurse)
        {
            return GetBaseCommandsImpl().GetSelectorContent(
                GetRepositoryInfo(repSpec), changesetId, path, bRecurse);
        }

        /// <summary>
        /// Builds a selector with a single rule for branchName from the repository root. For branch
        /// "/main", the three lines are repository "&lt;spec&gt;", path "/" and smartbranch
        /// "/main".
        /// </summary>
        public TreeContent GetTreeContent(RepositorySpec repSpec, string path, string branchName, bool bRecurse)
        {
            string selectorContent = string.Format(
                "repository \"{0}\"" + Environment.NewLine +
                "  path \"/\"" + Environment.NewLine +
                "    smartbranch \"{1}\"",
                repSpec,
                branchName);

            return GetBaseCommandsImpl().GetSelectorContent(
                selectorContent, path, bRecurse);
        }

        /// <summary>
        /// The lock rule is read by repository name, but AddLockRule below adds one by repository
        /// id.
        /// </summary>
        public LockRule GetLockRule(RepositorySpec repSpec)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);

            return itemHandler.GetLockRule(repSpec.Name);
        }

        public void AddLockRule(RepositorySpec repSpec, string newRule, bool bDryRun)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);
            itemHandler.AddLockRule(repInfo.Id, newRule, bDryRun);
        }

        public LicenseData GetLicenseData(string server)
        {
            return CmConnection.Get().GetInfoHandler(server).GetLicenseData();
        }

        public void SendLicense(string server, byte[] licenseData)
        {
            IInfoHandler infoHandler = CmConnection.Get().GetInfoHandler(server);

            infoHandler.UpdateLicense(licenseData);
        }

        public Codice.Client.GameUI.Update.OutOfDateItems CalculateOutOfDateItems(WorkspaceInfo wkInfo)
        {
            return GetBaseCommandsImpl().PartialCalulateOutOfDateItems(wkInfo);
        }

        /// <summary>
        /// Returns the revision id loaded in the workspace for itemId. It returns -1 when the spec
        /// is not the workspace root repository, when no node is found, or when the node is checked
        /// out.
        /// </summary>
        public long GetLoadedRevisionId(WorkspaceInfo wkInfo,
            RepositorySpec repSpec, long itemId)
        {
            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            RepositoryInfo repInfo = wkTreeHandler.GetRepositoryFromPath(wkInfo.ClientPath);

            if (!repSpec.EqualsToRepInfo(repInfo))
            {
                //current partial support only for single-repository mounted
                //workspaces
                return -1;
            }

            MountPointWithPath mpRoot = MountPointWithPath.BuildWorkspaceRootMountPoint(repSpec);
            WorkspaceTreeNode node = wkTreeHandler.GetWorkspaceContentForItem(
                wkInfo,
                mpRoot,
                itemId);

            if (node == null)
                return -1;

            // A checked-out node yields -1 instead of its revision id.
            return node.RevInfo.CheckedOut ? -1 : node.RevInfo.Id;
        }

        public bool IsWorkingChangesetDeleted(WorkspaceInfo wkInfo)
        {
            return IsWorkspaceChangesetDeleted.Check(wkInfo);
        }

        /// <summary>
        /// Runs a partial configure over the given paths, with both boolean flags false and
        /// progress reported through updateProgress.
        /// </summary>
        public void DownloadFileFromPath(
            List<ConfiguredPath> filePaths, WorkspaceInfo wkInfo, UpdateProgress updateProgress)
        {
            PartialConfigureCmdImpl partialConfigureCmdImpl =
                new PartialConfigureCmdImpl(new PartialConfigureCmd(), updateProgress);

            partialConfigureCmdImpl.PartialConfigure(wkInfo, false, filePaths, false);
        }

        /// <summary>
        /// Creates a new provider on each call from the workspace, view manager, resolver and
        /// preview factory.
        /// </summary>
        PlasticGui.Diff.IDiffViewerDataProvider IPlasticAPI.GetDiffViewerDataProvider(
            WorkspaceInfo wkInfo,
            Codice.Client.BaseCommands.Differences.DiffViewManager diffViewManager,
            BranchResolver brResolver,
            Codice.Client.BaseCommands.Differences.IPreviewGeneratorFactory previewGeneratorFactory)
        {
            return new PlasticGui.Diff.DiffViewerDataProvider(
                wkInfo, diffViewManager, brResolver, previewGeneratorFactory);
        }

        /// <summary>
        /// Fetches object data through the cache handler for this proxy and server pair.
        /// </summary>
        void IPlasticAPI.GetObjectsData(
            string proxy,
            string server,
            RepositoryInfo repInfo,
            LongArray revIds,
            EnumDataType[] types,
            ULongArray segments)
        {
            ICacheHandler cacheHandler = CmConnection.Get().GetCacheHandler(
                proxy, server);

            cacheHandler.GetObjectsData(repInfo, revIds, types, segments);
        }

        /// <summary>
        /// This method and the two that follow delegate to the CmConnection singleton, where the
        /// cloud-organization credentials are set and later cleaned.
        /// </summary>
        bool IPlasticAPI.IsCloud(string server)
        {
            return CmConnection.Get().IsCloud(server);
        }

        void IPlasticAPI.SetCredsToSolveCloudOrg(string user, string password)
        {
            CmConnection.Get().SetCredsToSolveCloudOrg(user, password);
        }

        void IPlasticAPI.CleanCredsToSolveCloudOrg()
        {
            CmConnection.Get().CleanCredsToSolveCloudOrg();
        }

        RepositoryServerInfo IPlasticAPI.GetRepositoryServerInfo(string server)
        {
            return GetBaseCommandsImpl().GetRepositoryServerInfo(server);
        }

        void IPlasticAPI.UpdateSecuredPath(
            RepositorySpec repSpec,
            SecuredPathInfo secPathInfo,
            long[] newBrIds,
            AclParams aclParams)
        {
            GetBaseCommandsImpl().UpdateSecuredPath(
                GetRepositoryInfo(repSpec), secPathInfo, newBrIds, aclParams);
        }

        SecuredPathInfo IPlasticAPI.CreateSecuredPath(
            RepositorySpec repSpec,
            string path,
            string tag,
            long[] brIds,
            AclParams aclParams)
        {
            return GetBaseCommandsImpl().CreateSecuredPath(
                GetRepositoryInfo(repSpec), path, tag, brIds, aclParams);
        }

        void IPlasticAPI.DeleteSecuredPath(
            RepositorySpec repSpec, SecuredPathInfo secPathInfo)
        {
            GetBaseCommandsImpl().DeleteSecuredPath(
                GetRepositoryInfo(repSpec), secPathInfo);
        }

        /// <summary>
        /// The results come back only through the three out parameters the security handler fills.
        /// </summary>
        void IPlasticAPI.CalculateAcl(
            string server,
            ObjectInfo obj,
            out AclInfo aclInfo,
            out AclEntry[] calculatedPermissions, out bool bIsOwner)
        {
            CmConnection.Get().GetSecurityHandler(
                 server).CalculateAcl(
                     obj, out aclInfo, out calculatedPermissions, out bIsOwner);
        }

        SEID IPlasticAPI.GetOwner(string server, ObjectInfo obj)
        {
            return CmConnection.Get().GetSecurityHandler(server).GetOwner(obj);
        }

        /// <summary>
        /// This method and the next resolve the repository through Plastic.API rather than this
        /// instance's GetRepositoryInfo.
        /// </summary>
        IList<SecuredPathInfo> IPlasticAPI.GetAllSecuredPaths(RepositorySpec repSpec)
        {
            return GetBaseCommandsImpl().GetAllSecuredPaths(Plastic.API.GetRepositoryInfo(repSpec));
        }

        IList<SecuredPathInfo> IPlasticAPI.GetSecuredPaths(
            RepositorySpec repSpec, string cmPath)
        {
            return GetBaseCommandsImpl().GetSecuredPaths(
                Plastic.API.GetRepositoryInfo(repSpec), cmPath);
        }

        IList<SecuredPathInfo> IPlasticAPI.GetSecuredPaths(
            string server, RepId repId, string path, string tag, LongArray brIds)
        {
            return CmConnection.Get().GetSecurityHandler(server).GetSecuredPaths(repId, path, tag, brIds);
        }

        void IPlasticAPI.SetPermissions(string server,
            ObjectInfo obj,
            SEID seid,
            Permissions granted,
            Permissions denied,
            Permissions overrideGranted,
            Permissions overrideDenied)
        {
            CmConnection.Get().GetSecurityHandler(server).SetPermissions(
                obj,
                seid,
                granted,
                denied,
                overrideGranted,
                overrideDenied);
        }

        void IPlasticAPI.RemovePermissions(string server, ObjectInfo obj, SEID seid)
        {
            CmConnection.Get().GetSecurityHandler(server).RemovePermissions(
                obj, seid);
        }

        string IPlasticAPI.BuildWebApiTokenForCloudEditionDefaultUser()
        {
            return CmConnection.Get().BuildWebApiTokenForCloudEditionDefaultUser();
        }

        string IPlasticAPI.BuildWebApiTokenForCloudEditionForUser(string server, SEIDWorkingMode workingMode, string securityConfig)
        {
            return CmConnection.Get().BuildWebApiTokenForCloudEditionForUser(server, workingMode, securityConfig);
        }

        void IPlasticAPI.SaveToken(string server, string user, string token)
        {
            CmConnection.Get().SaveAccessToken(server, user, token);
        }

        /// <summary>
        /// Builds the SEID from the profile's server, working mode and security config, using the
        /// shared connection.
        /// </summary>
        SEID IPlasticAPI.GetSeidFromProfile(ServerProfile profile)
        {
            return UserInfo.GetSeidFromConfiguration(profile.Server, profile.GetSEIDWorkingMode(), profile.SecurityConfig, CmConnection.Get());
        }

        bool IPlasticAPI.IsAdmin(SEID seid, string server)
        {
            return Codice.Client.Common.CmConnection.Get().GetSecurityHandler(server).IsAdministrator(seid);
        }

        /// <summary>
        /// Fallback for servers without the batched call, which builds one OR query. For example,
        /// ids 3 and 7 give "find changesets where changesetid=3 OR changesetid=7". An empty list
        /// returns at once, with no query.
        /// </summary>
        List<ChangesetInfo> GetChangesetInfos(
            RepositorySpec repSpec, List<long> csetIds)
        {
            if (csetIds.Count == 0)
                return new List<ChangesetInfo>(0);

            StringBuilder query = new StringBuilder();
            query.Append("find changesets where");

            for (int i = 0; i<csetIds.Count; i++)
            {
                if (i > 0)
                    query.Append(" OR");
                query.Append(" changesetid=").Append(csetIds[i]);
            }

            return GetChangesetInfosFromQuery(repSpec, query.ToString());
        }

        /// <summary>
        /// Missing results give an empty list; otherwise every item of the first result list is
        /// cast to ChangesetInfo.
        /// </summary>
        List<ChangesetInfo> GetChangesetInfosFromQuery(
            RepositorySpec repSpec,
            string query)
        {
            QueryResult result = FindQuery(repSpec, query);

            if (result == null
                || result.Result == null
                || result.Result.Length < 1)
                return new List<ChangesetInfo>(0);

            return result.Result[0].Cast<ChangesetInfo>().ToList();
        }

        /// <summary>
        /// The foreach casts each element to T, so an element of another type throws
        /// InvalidCastException.
        /// </summary>
        void AddToTypedList<T>(List<T> result, IEnumerable data)
        {
            foreach (T item in data)
                result.Add(item);
        }

        /// <summary>
        /// Mirrors GetAddedDiffInfo but reads entry.Left.
        /// </summary>
        DiffInfo GetDeletedDiffInfo(
            WorkspaceInfo wkInfo, MountPoint mount, DiffViewEntry entry, WorkspaceInfo currrentWk)
        {
            string workspacePath = WorkspacePath.GetWorkspacePathFromCmPath(
                wkInfo.ClientPath, entry.Path, Path.DirectorySeparatorChar);

            CodeReviewData data = entry.Left;

            return GetBaseCommandsImpl().GetDeletedDiffInfo(
                GetRevSpec(data.Revision, data.RepositorySpec),
                GetSymbolicDiffName(data.Revision, workspacePath),
                workspacePath,
                PlasticGuiConfig.Get().Configuration.ComparisonMethod,
                PlasticGuiConfig.Get().Configuration.Encoding,
                Path.GetExtension(workspacePath),
                null,
                currrentWk);
        }

        /// <summary>
        /// Shows the changeset id only for a resolved client xlink. Plain xlinks and unresolved
        /// client xlinks fall back to the changeset GUID.
        /// </summary>
        string GetXLinkCoreString(Xlink xlink)
        {
            if (!ClientXlink.IsClientXlink(xlink))
                return xlink.ChangesetGuid.ToString();

            ClientXlink clientXlink = (ClientXlink)xlink;

            if (clientXlink.IsUnresolved)
                return xlink.ChangesetGuid.ToString();

            return clientXlink.ChangesetId.ToString();
        }

        /// <summary>
        /// The call order differs from the parameters here: repSpec is passed before wkInfo.
        /// </summary>
        void LabelChangeset(
            WorkspaceInfo wkInfo, RepositorySpec repSpec, long label, long changeset)
        {
            GetBaseCommandsImpl().LabelChangeset(repSpec, wkInfo, label, changeset);
        }

        /// <summary>
        /// Computes the new selector text for the entries, then applies it through the overload
        /// that normalizes line endings.
        /// </summary>
        void SetSelectorForWorkspace(
            WorkspaceInfo wkInfo,
            SwitchToSelectorEntry[] entries,
            SetSelectorFlags flags)
        {
            string selector = GetBaseCommandsImpl().SwitchWorkspaceSelector(
                wkInfo, entries);

            SetSelectorForWorkspace(wkInfo, selector, flags);
        }

        /// <summary>
        /// Example: path "/src/a.cs" with changeset 12 gives "rev:/src/a.cs#cs:12"; a null revision
        /// gives null.
        /// </summary>
        string GetSymbolicDiffName(RevisionInfo revInfo, string path)
        {
            if (revInfo == null)
                return null;

            return string.Format("{0}#{1}",
                "rev:" + path,
                "cs:" + revInfo.Changeset);
        }

        /// <summary>
        /// Example: revision id 42 in repository "proj" on server "srv" gives
        /// "rev:revid:42@rep:proj@srv"; a null revision gives null.
        /// </summary>
        string GetRevSpec(RevisionInfo revInfo, RepositorySpec repSpec)
        {
            if (revInfo == null)
                return null;

            return string.Format("{0}@{1}@{2}",
                "rev:revid:" + revInfo.Id,
                "rep:" + repSpec.Name,
                repSpec.Server);
        }

        /// <summary>
        /// Fallback for GetWorkingBranch: finds the branch of the loaded changeset in the
        /// workspace's root repository.
        /// </summary>
        BranchInfo GetBranchFromWorkingLabel(
            WorkspaceInfo wkInfo)
        {
            long changeset = CmConnection.Get().GetWorkspaceTreeHandler().GetLoadedChangeset(wkInfo);

            RepositoryInfo rootRepInfo = GetRootRepositoryInfo(wkInfo.ClientPath);

            return ChangesetBranchResolver.GetChangesetBranchInfo(rootRepInfo, changeset);
        }

        void SetSelectorForWorkspace(
            WorkspaceInfo wkInfo,
            string selector,
            SetSelectorFlags flags)
        {
            // Normalizes line endings to CRLF. For example, "a\r\nb\nc" first becomes "a\nb\nc"
            // and then "a\r\nb\r\nc". Removing \r first keeps an existing CRLF from becoming
            // \r\r\n.
            selector = selector.Replace("\r", string.Empty);
            selector = selector.Replace("\n", "\r\n");

            GetBaseCommandsImpl().SetSelector(
                wkInfo, selector, flags);
        }

        /// <summary>
        /// Each resolver is created on first use and then reused by this instance; there is no
        /// locking around the null check.
        /// </summary>
        SpecResolver GetSpecResolver()
        {
            if (mSpecResolver == null)
                mSpecResolver = new SpecResolver();

            return mSpecResolver;
        }

        BranchResolver GetBranchResolver()
        {
            if (mBranchResolver == null)
                mBranchResolver = new BranchResolver();

            return mBranchResolver;
        }

        RevisionSpecResolver GetRevisionSpecResolver()
        {
            if (mRevisionSpecResolver == null)
                mRevisionSpecResolver = new RevisionSpecResolver();

            return mRevisionSpecResolver;
        }

        /// <summary>
        /// Returns a new instance on every call, so state set on one instance, such as a notifier,
        /// belongs to that instance only.
        /// </summary>
        BaseCommandsImpl GetBaseCommandsImpl()
        {
            return new BaseCommandsImpl();
        }

        /// <summary>
        /// A null or empty password gives an empty string in every mode. LDAP and AD use the
        /// reversible cipher, UP uses the one-way cipher with the FIPS setting, and any other mode
        /// gets an empty string.
        /// </summary>
        static string GetCipherPassword(
            SEIDWorkingMode mode, string password)
        {
            if (string.IsNullOrEmpty(password))
                return string.Empty;

            switch (mode)
            {
                case SEIDWorkingMode.LDAPWorkingMode:
                case SEIDWorkingMode.ADWorkingMode:
                    return CryptoServices.GetCipherPassword(password);

                case SEIDWorkingMode.UPWorkingMode:
                    return CryptoServices.GetOneWayCipherPassword(password, IsFIPSCompliant());

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Any failure reading the FIPS setting counts as not compliant.
        /// </summary>
        static bool IsFIPSCompliant()
        {
            try
            {
                return Codice.Client.Common.ClientConfig.IsFIPSCompliant();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Parses revSpec against repInfo, resolves it and returns the first element the
        /// enumeration yields.
        /// </summary>
        static RevisionInfo GetRevisionInfo(RepositoryInfo repInfo, string revSpec)
        {
            SpecGenerator specGenerator = new SpecGenerator(repInfo);
            BaseRevSpec baseRev = specGenerator.GenRevSpec(false, revSpec);

            SpecResolver specResolver = new SpecResolver(repInfo);
            IEnumerable<RevisionInfo> revInfos = specResolver.GetRevisionInfosFromSpec(
                repInfo.GetRepSpec(), new List<BaseRevSpec> { baseRev });

            using (IEnumerator<RevisionInfo> enumerator = revInfos.GetEnumerator())
            {
                enumerator.MoveNext();

                return enumerator.Current;
            }
        }

        /// <summary>
        /// Collects the label objects' ids and fetches their GUIDs in one call, with duplicate
        /// GUIDs collapsing in the set. The repository is looked up by name on the spec's server.
        /// </summary>
        static HashSet<Guid> GetLabelGuids(RepositorySpec repSpec, IList labels)
        {
            RepositoryInfo repInfo = CmConnection.Get().GetRepositoryHandler(
                repSpec.Server).GetRepositoryInfo(repSpec.Name);

            long[] objIds = new long[labels.Count];

            for (int i = 0; i < objIds.Length; i++)
                objIds[i] = ((MarkerInfo)labels[i]).Id;

            Guid[] items = CmConnection.Get().GetItemHandler(repSpec.Server).GetObjectGuids(
                repInfo.Id, new LongArray(objIds));

            return new HashSet<Guid>(items);
        }

        /// <summary>
        /// Branch and any type not listed both map to "branches".
        /// </summary>
        static string GetFindObjectForRule(ObjectType objectType)
        {
            switch (objectType)
            {
                case ObjectType.ChangeSet:
                    return "changesets";
                case ObjectType.Marker:
                    return "labels";
                case ObjectType.Branch:
                default:
                    return "branches";
            }
        }

        /// <summary>
        /// The local file is passed only if it exists on disk; otherwise null is passed.
        /// </summary>
        public List<AnnotatedLine> GetAnnotations(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string extension,
            string localPath,
            string comparisonMethod,
            string encoding)
        {
            return GetBaseCommandsImpl().AnnotateWithExtendedInfo(
                repSpec, revInfo, extension,
                File.Exists(localPath) ? localPath : null,
                comparisonMethod, encoding);
        }

        public RevisionInfo GetParentRevision(RepositorySpec repSpec, RevisionInfo revInfo)
        {
            return CmConnection.Get().GetItemHandler(repSpec.Server).GetRevisionInfo(
                revInfo.RepId, revInfo.ParentId);
        }

        /// <summary>
        /// Changeset 0 returns 0 without a server call, and any other id returns the changeset's
        /// ParentId.
        /// </summary>
        public long GetParentChangeset(RepositorySpec repSpec, long changesetId)
        {
            if (changesetId == 0)
                return 0;

            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            ChangesetInfo curChangesetInfo = CmConnection.Get().GetItemHandler(repInfo.Server).
                    GetChangesetInfo(repInfo.Id, changesetId);

            return curChangesetInfo.ParentId;
        }

        /// <summary>
        /// Example: item 10 at changeset 20 in "proj" on "srv" gives
        /// "rev:itemid:10#cs:20@proj@srv".
        /// </summary>
        public RevisionInfo GetRevisionAtChangeset(RepositorySpec repSpec, long itemId, long changesetId)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            string revSpec = string.Format(
                "rev:itemid:{0}#cs:{1}@{2}@{3}",
                itemId, changesetId, repInfo.Name, repInfo.Server);

            return GetRevisionInfo(repInfo, revSpec);
        }

        /// <summary>
        /// Parses the name as an attribute spec, so the server is queried with the parsed Name
        /// rather than the raw text. A null spec is passed to ExceptIncorrectSpec.
        /// </summary>
        public bool CheckAttributeExists(RepositorySpec repSpec, string attrName)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            RepId repId = repInfo.Id;

            SpecGenerator specGenerator = new SpecGenerator();
            AttributeSpec attSpec = specGenerator.GenAttributeSpec(false, attrName);

            if(attSpec == null)
                specGenerator.ExceptIncorrectSpec(attrName);

            return CmConnection.Get().GetAttributeHandler(repSpec.Server).GetAttributeInfoByName(repId, attSpec.Name) != null;
        }

        /// <summary>
        /// The AttributeInfo is built from the repository id, the parsed spec name and the comment
        /// before the create call.
        /// </summary>
        public AttributeInfo CreateAttribute(RepositorySpec repSpec, string attrName, string attrComment)
        {
            RepId repId = GetRepositoryInfo(repSpec).Id;

            SpecGenerator specGenerator = new SpecGenerator();
            AttributeSpec attSpec = specGenerator.GenAttributeSpec(false, attrName);

            if(attSpec == null)
                specGenerator.ExceptIncorrectSpec(attrName);

            AttributeInfo attributeInfo = new AttributeInfo();
            attributeInfo.RepId = repId;
            attributeInfo.Name = attSpec.Name;
            attributeInfo.Comment = attrComment;

            return CmConnection.Get().GetAttributeHandler(repSpec.Server).CreateAttribute(repId, attributeInfo);
        }

        public void EditAttributeComment(RepositoryInfo repInfo, string attributeSpec, string newComment)
        {
            Codice.Client.BaseCommands.Attribute.EditComment(repInfo, attributeSpec, newComment);
        }

        public void RenameAttribute(RepositoryInfo repInfo, long attId, string newName)
        {
            Codice.Client.BaseCommands.Attribute.Rename(repInfo, attId, newName);
        }

        public void DeleteAttribute(RepositoryInfo repInfo, long attId)
        {
            Codice.Client.BaseCommands.Attribute.Delete(repInfo, attId);
        }

        /// <summary>
        /// Queries realizations for one object. A null list from the server is returned as null,
        /// not as an empty array.
        /// </summary>
        public AttributeRealizationInfo[] GetAttributeRealizations(RepositorySpec repSpec, long objectId)
        {
            List<long> objectIds = new List<long>();
            objectIds.Add(objectId);

            RepId repId = GetRepositoryInfo(repSpec).Id;
            IList attributeRealizations = CmConnection.Get().GetAttributeHandler(repSpec.Server).
                                GetAttributeRealizationForObjects(repId, objectIds);

            if(attributeRealizations == null)
                return null;

            return attributeRealizations.Cast<AttributeRealizationInfo>().ToArray();
        }

        public void DeleteAttributeFromObject(RepositorySpec repSpec, AttributeRealizationInfo attribute)
        {
            CmConnection.Get().GetAttributeHandler(repSpec.Server).
                DeleteAttributeFromObject(attribute.RepId, attribute.SourceObject.Id, attribute.IdAttribute);
        }

        public AttributeInfo GetAttribute(string server, RepId repId, string attrName)
        {
            return CmConnection.Get().GetAttributeHandler(server).GetAttributeInfoByName(repId, attrName);
        }

        public IList GetValuesForAttribute(string server, RepId repId, string attributeName)
        {
            return CmConnection.Get().GetAttributeHandler(server).GetValuesForAttribute(repId, attributeName);
        }

        public void SetAttribute(RepositorySpec repSpec, long attId, long objId, string attributeValue)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            GetBaseCommandsImpl().SetAttribute(repInfo, attId, objId, attributeValue);
        }

        /// <summary>
        /// Returns null when the query yields nothing; otherwise it returns the first result list
        /// unchanged.
        /// </summary>
        public IList FindAttributeTypes(RepositorySpec repSpec)
        {
            QueryResult result = FindQuery(GetRepositoryInfo(repSpec), FIND_ATTRIBUTES_TYPES);

            if (result == null ||
                result.Result == null ||
                result.Result.Length == 0)
                return null;

            return result.Result[0];
        }

        /// <summary>
        /// Example: "status" gives "find attributetype where name = 'status'". It returns the first
        /// row's Id, or -1 when there are no rows or the row is not an AttributeInfo.
        /// </summary>
        public long GetAttributeIdForRepository(RepositorySpec repSpec, string attributeName)
        {
            string query = string.Format(FIND_ATTRIBUTE_TYPES_FOR_REPOSITORY_FMT, attributeName);
            QueryResult result = FindQuery(GetRepositoryInfo(repSpec), query);

            if (result == null ||
                result.Result == null ||
                result.Result.Length == 0 ||
                result.Result[0].Count == 0)
                return -1;

            AttributeInfo attributeType = result.Result[0][0] as AttributeInfo;

            if (attributeType != null)
                return attributeType.Id;

            return -1;
        }

        /// <summary>
        /// A null spec returns null and sets the tree to null. Otherwise it builds the explorer
        /// tree with the caller's filters and computes its layout.
        /// </summary>
        public BrExLayout GetBranchExplorerLayout(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            FilterCollection filters,
            DisplayOptions options,
            out BrExTree explorerTree)
        {
            if (repSpec == null)
            {
                explorerTree = null;
                return null;
            }

            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            BrExCmdImpl imp = new BrExCmdImpl(null);

            explorerTree = imp.GetExplorerTree(
                wkInfo,
                repInfo,
                filters,
                options,
                false);

            return imp.GetLayoutFromExplorerTree(repInfo, explorerTree, options);
        }

        /// <summary>
        /// Builds a layout focused on a merge's destination changeset. The destination changeset's
        /// branch is marked as the checkout branch, and the tree is built with an empty filter
        /// collection.
        /// </summary>
        public BrExLayout GetBranchExplorerLayout(
            WorkspaceInfo wkInfo,
            PlasticGui.WorkspaceWindow.BranchExplorer.RepositoryExplainMergeData explainMergeData,
            DisplayOptions options,
            out BrExTree explorerTree)
        {
            if (explainMergeData == null ||
                explainMergeData.RepSpec == null)
            {
                explorerTree = null;
                return null;
            }

            RepositoryInfo repInfo = GetRepositoryInfo(explainMergeData.RepSpec);

            ChangesetInfo dstChangeset = CmConnection.Get().GetItemHandler(repInfo.Server).
                GetChangesetInfo(repInfo.Id, explainMergeData.DstCset);

            BranchInfo dstBranch = CmConnection.Get().GetBranchHandler(repInfo.Server).
                GetBranchInfo(repInfo.Id, dstChangeset.BranchId);

            BrExWorkspaceCheckoutInfo checkoutInfo = new BrExWorkspaceCheckoutInfo();
            checkoutInfo.HasCheckotus = true;
            checkoutInfo.CheckoutBranch = dstBranch.GUID;

            BrExCmdImpl imp = new BrExCmdImpl(null);

            explorerTree = imp.GetExplorerTree(
                    wkInfo,
                    repInfo,
                    new FilterCollection(),
                    options,
                    true,
                    explainMergeData.DstCset,
                    dstBranch.Name,
                    checkoutInfo);

            // The explain-merge filter is applied to the tree before the layout is computed, so
            // the layout reflects the filtered tree.
            ExplainMergeExplorerTreeFilter explainMergeFilter = 
                explainMergeData.BuildFilter(explorerTree);

            explainMergeFilter.ApplyFilter();

            return imp.GetLayoutFromExplorerTree(repInfo, explorerTree, options);
        }

        /// <summary>
        /// Recomputes only the layout for a tree the caller already holds.
        /// </summary>
        public BrExLayout GetBranchExplorerLayout(
            RepositorySpec repSpec,
            BrExTree explorerTree,
            DisplayOptions options)
        {
            BrExCmdImpl imp = new BrExCmdImpl(null);
            return imp.GetLayoutFromExplorerTree(
                GetRepositoryInfo(repSpec), explorerTree, options);
        }

        public ReviewInfo CreateReview(RepositorySpec repSpec, ReviewInfo reviewInfo)
        {
            return CmConnection.Get().GetReviewHandler(repSpec.Server).CreateReview(
                reviewInfo.RepId, reviewInfo);
        }

        /// <summary>
        /// Updates go through EditLegacyReview, using the review's own RepId.
        /// </summary>
        public ReviewInfo UpdateReview (RepositorySpec repSpec, ReviewInfo reviewInfo)
        {
            return CmConnection.Get().GetReviewHandler(repSpec.Server).EditLegacyReview(
                reviewInfo.RepId, reviewInfo);
        }

        public void DeleteReview(RepositorySpec repSpec, ReviewInfo reviewInfo)
        {
            CmConnection.Get().GetReviewHandler(repSpec.Server).DeleteReview(
                reviewInfo.RepId, reviewInfo.Id);
        }

        /// <summary>
        /// Example: review 12 gives "find changereviewcomment where reviewid = 12".
        /// </summary>
        public IList GetReviewComments(RepositorySpec repSpec, long reviewId)
        {
            string query = "find changereviewcomment where reviewid = " + reviewId;
            return GetReviewCommentsFromQuery(repSpec, query);
        }

        /// <summary>
        /// An empty id list returns an empty ArrayList without a query. Ids 4 and 9 give "find
        /// changereviewcomment where reviewid=4 OR reviewid=9".
        /// </summary>
        public IList GetReviewCommentsFromReviewIds(
            RepositorySpec repSpec, List<long> reviewIds)
        {
            if (reviewIds.Count == 0)
                return new ArrayList(0);

            StringBuilder query = new StringBuilder();
            query.Append("find changereviewcomment where");

            for (int i = 0; i<reviewIds.Count; i++)
            {
                if (i > 0)
                    query.Append(" OR");
                query.Append(" reviewid=").Append(reviewIds[i]);
            }

            return GetReviewCommentsFromQuery(repSpec, query.ToString());
        }

        /// <summary>
        /// A code review version incompatibility shows a localized error and returns an empty list,
        /// and any other CmException is rethrown. Missing results also give an empty list.
        /// </summary>
        IList GetReviewCommentsFromQuery(
            RepositorySpec repSpec,
            string query)
        {
            QueryResult result = null;

            try
            {
                result = FindQuery(repSpec, query);
            }
            catch (CmException ex)
            {
                if (ExceptionsHandler.IsNewCodeReviewVersionIncompatibility(ex))
                {
                    GuiMessage.ShowError(PlasticLocalization.GetString(
                        PlasticLocalization.Name.UpgradeServerForNewCodeReviewError));
                    return new ArrayList();
                }

                throw;
            }


            if (result == null ||
                result.Result == null ||
                result.Result.Length < 1)
                return new ArrayList();

            return result.Result[0];
        }

        /// <summary>
        /// ParentCommentId -1 creates a top-level comment that carries the revision, location and
        /// changeset. Any other value creates a reply under that comment with only text and type.
        /// </summary>
        public void CreateComment(RepositorySpec repSpec, long reviewId, CodeReviewCommentInfo comment)
        {
            IReviewHandler reviewerHandler = CmConnection.Get().GetReviewHandler(repSpec.Server);
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            if (comment.ParentCommentId == -1)
            {
                reviewerHandler.CreateCodeReviewComment(
                    repInfo.Id, reviewId,
                    comment.Comment, comment.Type,
                    comment.RevisionId, comment.LocationSpec, comment.ChangesetId);
            }
            else
                reviewerHandler.CreateCodeReviewCommentReply(
                    repInfo.Id, comment.ParentCommentId,
                    comment.Comment, comment.Type);
        }

        /// <summary>
        /// Sets RepId on the passed comment before sending it, which changes the caller's object.
        /// </summary>
        public ReviewCommentInfo UpdateComment(
            RepositorySpec repSpec, ReviewCommentInfo editedComment)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            editedComment.RepId = repInfo.Id;

            return CmConnection.Get().GetReviewHandler(repSpec.Server).EditComment(
                repInfo.Id, editedComment);
        }

        public void DeleteComment(RepositorySpec repSpec, long commentId)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            CmConnection.Get().GetReviewHandler(repSpec.Server).DeleteComment(
                repInfo.Id, commentId);
        }

        public ReviewInfo GetReview(RepositorySpec repSpec, long reviewId)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);

            return GetBaseCommandsImpl().GetCodeReviewInfo(repInfo, reviewId);
        }

        /// <summary>
        /// Copies twelve properties into a new ReviewInfo, with reference values shared, while
        /// every other property keeps what the constructor gives. A null review returns null.
        /// </summary>
        public static ReviewInfo CloneCodeReview(ReviewInfo review)
        {
            if (review == null)
                return null;

            return new ReviewInfo
            {
                RepId = review.RepId,
                Id = review.Id,
                GUID = review.GUID,
                Owner = review.Owner,
                UtcTimeStamp = review.UtcTimeStamp,
                Comment = review.Comment,
                Title = review.Title,
                Assignee = review.Assignee,
                StatusId = review.StatusId,
                TargetId = review.TargetId,
                TargetType = review.TargetType,
                UtcModifiedTimeStamp = review.UtcModifiedTimeStamp,
            };
        }

        /// <summary>
        /// The Gluon query and setter below both act on the workspace tree handler's GameUI flag.
        /// </summary>
        bool IPlasticAPI.IsGluonWorkspace(WorkspaceInfo wkInfo)
        {
            return CmConnection.Get().GetWorkspaceTreeHandler().IsGameUIWorkspace(wkInfo);
        }

        void IPlasticAPI.SetAsGluonWorkspace(WorkspaceInfo wkInfo)
        {
            CmConnection.Get().GetWorkspaceTreeHandler().SetAsGameUIWorkspace(wkInfo);
        }

        Codice.Client.Common.GameUI.ConfigurationTreeNode IPlasticAPI.GetConfigurationTree(
            WorkspaceInfo wkInfo)
        {
            return Codice.Client.GameUI.Trees.WorkspaceTreeLoader.GetRoot(wkInfo);
        }

        List<Codice.Client.Common.GameUI.ConfigurationTreeNode> IPlasticAPI.GetConfigurationTreeNodeChildren(
            WorkspaceInfo wkInfo,
            MountPoint mount,
            string path,
            bool bOnlyControlled,
            Codice.Client.Common.FsReader fsReader)
        {
            return Codice.Client.GameUI.Trees.WorkspaceTreeLoader.GetChildren(
                wkInfo, mount, path, bOnlyControlled, fsReader);
        }

        Codice.Client.Common.GameUI.ConfigurationTreeNode IPlasticAPI.GetLocalConfigurationTree(
            WorkspaceInfo wkInfo)
        {
            return Codice.CM.WorkspaceServer.Tree.GameUI.WorkspaceConfigurationTreeLoader.
                GetLocalConfigurationTree(wkInfo, wkInfo.ClientPath, true);
        }

        GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.StatusLoader.ICalculatedStatus IPlasticAPI.
            CalculateConfigurationTreeStatus(
            WorkspaceInfo wkInfo,
            bool bSkipPrivate,
            Codice.Client.Common.FsReader fsReader,
            Codice.Utils.CancelToken cancelToken)
        {
            return GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.StatusCalculator
                .CalculateStatus(wkInfo, bSkipPrivate, fsReader, cancelToken);
        }

        Codice.Client.Common.GameUI.ConfigurationTreeNode IPlasticAPI.GetHeadConfigurationTree(
            WorkspaceInfo wkInfo)
        {
            return Codice.Client.GameUI.Trees.TreeLoader.GetHeadConfigurationTree(wkInfo);
        }

        Codice.Client.Commands.Tree.TreeChangedNode IPlasticAPI.GetChangesTree(
            WorkspaceInfo wkInfo)
        {
            return Codice.Client.Common.CmConnection.Get().GetWorkspaceTreeHandler().GetChangesTree(wkInfo);
        }

        /// <summary>
        /// Changeset -1 takes the branch-only SetSelectorAndUpdate. Any other value goes to
        /// SetSelectorAndUpdateToChangeset with that changeset.
        /// </summary>
        List<Codice.Client.GameUI.Update.OutOfDateItemsByMount> IPlasticAPI.SetSelectorAndUpdate(
                WorkspaceInfo wkInfo, string branchName, long changesetId, Codice.Client.BaseCommands.UpdateProgress progress)
        {
            RepositoryInfo repInfo = GetRootRepositoryInfo(wkInfo.ClientPath);
            PartialSwitchCmdImpl impl = PartialSwitchCmdImpl.Build(null, null, null);

            if (changesetId == -1)
                return impl.SetSelectorAndUpdate(repInfo, wkInfo, branchName, progress);

            return impl.SetSelectorAndUpdateToChangeset(
                repInfo, wkInfo, branchName, changesetId, progress);
        }

        /// <summary>
        /// Returns a new calculator on each call.
        /// </summary>
        PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges.ICalculateIncomingChanges
            IPlasticAPI.GetCheckIncomingChangesCalculateIncomingChanges()
        {
            return new PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges.
                CalculateIncomingChanges();
        }

        List<LockInfo> IPlasticAPI.ListLocks(RepositorySpec repSpec)
        {
            RepositoryInfo repInfo = GetRepositoryInfo(repSpec);
            return CmConnection.Get().GetLockHandler(repInfo.Server).ListLocks(
                repInfo.Id, ListLockOptions.All);
        }

        /// <summary>
        /// ReleaseLocks and RemoveLocks differ only in the final flag passed to SmartUnlock.Unlock,
        /// false here and true there. Both send the locks' item ids under the one spec.
        /// </summary>
        void IPlasticAPI.ReleaseLocks(RepositorySpec repSpec, List<LockInfo> locks)
        {
            Codice.Client.BaseCommands.SmartUnlock.Unlock(
                new Dictionary<RepositorySpec, List<long>>
                {
                    { repSpec, GetItemIds(locks) }
                },
                false);
        }

        void IPlasticAPI.RemoveLocks(RepositorySpec repSpec, List<LockInfo> locks)
        {
            Codice.Client.BaseCommands.SmartUnlock.Unlock(
                new Dictionary<RepositorySpec, List<long>>
                {
                    { repSpec, GetItemIds(locks) }
                },
                true);
        }

        /// <summary>
        /// Fills the caller's dictionary in place rather than returning a result.
        /// </summary>
        void IPlasticAPI.GetLocksForRepoByItemId(
            RepositorySpec repSpec,
            Dictionary<RepositorySpec, Dictionary<long, LockInfo>> locksByItemByRepSpec)
        {
            Codice.Client.Common.Locks.ServerLocks.GetLocksForRepoByItemId(repSpec, locksByItemByRepSpec);
        }

        /// <summary>
        /// The list is pre-sized to the lock count and keeps the locks' order.
        /// </summary>
        static List<long> GetItemIds(List<LockInfo> locks)
        {
            List<long> result = new List<long>(locks.Count);

            foreach(LockInfo singleLock in locks)
                result.Add(singleLock.ItemId);

            return result;
        }

        /// <summary>
        /// One static logger is shared by all instances and used for every log call in this class.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("PlasticAPI");

        /// <summary>
        /// Formatted with an item id in GetHistory; for example, item 10 gives "find moved where
        /// itemid = 10".
        /// </summary>
        const string MOVED_HISTORY_QUERY =
                "find moved where itemid = {0}";

        const string REMOVED_HISTORY_QUERY =
            "find removed where itemid = {0}";

        /// <summary>
        /// FindAttributeTypes uses this constant unchanged, and GetAttributeIdForRepository formats
        /// the next one with a name.
        /// </summary>
        const string FIND_ATTRIBUTES_TYPES =
            "find attributetype";

        const string FIND_ATTRIBUTE_TYPES_FOR_REPOSITORY_FMT =
            "find attributetype where name = '{0}'";

        SpecResolver mSpecResolver;
        BranchResolver mBranchResolver;
        RevisionSpecResolver mRevisionSpecResolver;
    }
}
