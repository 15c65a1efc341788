/*
 * Stores, parses, validates and resolves the selector text that decides what a workspace loads.
 * Text goes in and out through WorkspaceDataStore, SelectorManager turns it into a
 * WorkspaceSelector, and SelectorTranslator optionally turns that into its equivalent form before
 * a SelectorSolver resolves repository, changeset, branch or tree content from it. SetSelector
 * saves the new text first, then checks the target and initializes the workspace tree, and writes
 * the previous text back if either step throws. Switching builds rules with SwitchSelector and
 * returns new text, which UpdateSelectorChangeset then passes back through SetSelector. Callers
 * share one lazily created instance, its spec generator and two static loggers.
 */
using System;
using System.Collections.Generic;

using Antlr.Runtime;

using Codice.Client.Commands;
using Codice.Client.Selector;
using Codice.Client.Common;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using Codice.LogWrapper;
using Codice.Utils;
using Codice.Client.Common.WkTree;
using Codice.Client.Commands.WkTree;
using Codice.CM.WorkspaceServer.SelectorSwitcher;
using Codice.Client.Commands.TransformerRule;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.Tree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common.EventTracking;

namespace Codice.CM.WorkspaceServer
{
    using Commands = Codice.Client.Commands;

    public class SelectorHandler : ISelectorHandler
    {
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static SelectorHandler Get()
        {
            if (mInstance == null)
                mInstance = new SelectorHandler();

            return mInstance;
        }

        public WorkspaceSelector SetSelector(
            WorkspaceInfo wkInfo,
            string selectorText)
        {
            CmAssert.CheckForNullParams(selectorText, wkInfo);

            // Parsing, translation and CheckSelector all run before anything is saved, so text
            // that fails syntax or repository checks never reaches the store.
            WorkspaceSelector selector = GetSelectorFromText(selectorText, true);
            // The old text is read before the save so that it can be written back if the later
            // steps fail.
            string previousSelectorText = GetSelectorText(wkInfo);

            // The new text is stored before the target check and tree initialization run; either
            // one throwing leads to the rollback below.
            WorkspaceDataStore.Get().SaveSelector(wkInfo, selectorText);

            try
            {
                CheckSelectorTarget(wkInfo, selector);

                WorkspaceTreeCache.GetWorkspaceTree(wkInfo).InitializeIfNeeded();

                return selector;
            }
            catch (Exception ex)
            {
                mLog.Error("Error setting selector: " + ex.Message + ex.StackTrace);

                // Restores the previous text and rethrows, so a failed call leaves the store
                // holding the old selector.
                WorkspaceDataStore.Get().SaveSelector(wkInfo, previousSelectorText);

                throw;
            }
        }

        /// <summary>
        /// Parse errors surface as a plain Exception from SelectorManager. CheckSelector then runs
        /// on the translated or untranslated result and may contact the repository server.
        /// </summary>
        public WorkspaceSelector GetSelectorFromText(string selectorText, bool bEquiv)
        {
            WorkspaceSelector selector = SelectorManager.ParseSelector(selectorText);

            if (bEquiv)
                selector = SelectorTranslator.GetEquivalentSelector(selector);

            CheckSelector(selector);

            return selector;
        }

        public WorkspaceSelector GetSelector(
            WorkspaceInfo wkInfo,
            bool bEquivalent)
        {
            string selectorText = WorkspaceDataStore.Get().GetSelector(wkInfo);

            // An empty stored string means the workspace has no selector. Callers such as
            // GetTargetChangeset turn the null into an error through CheckCmNull. Stored text is
            // only parsed here, never passed to CheckSelector.
            if (selectorText == string.Empty)
                return null;

            WorkspaceSelector selector = SelectorManager.ParseSelector(selectorText);

            // With bEquivalent false the selector comes back as parsed, with no translation.
            if (!bEquivalent)
                return selector;

            return SelectorTranslator.GetEquivalentSelector(selector);
        }

        public string GetSelectorText(WorkspaceInfo wkInfo)
        {
            return WorkspaceDataStore.Get().GetSelector(wkInfo);
        }

        /// <summary>
        /// Returns the switched selector text without saving it; the caller must pass it to
        /// SetSelector. Null or empty entries throw before the stored text is parsed.
        /// </summary>
        public string SwitchWorkspaceSelector(
            WorkspaceInfo wkInfo, SwitchToSelectorEntry [] entries)
        {
            string selectorText = GetSelectorText(wkInfo);

            if (entries == null || entries.Length == 0)
                throw new CmClientException("ERROR_NO_REPOSITORIES_FOUND");

            SwitchSelector switcher = new SwitchSelector(selectorText);
            return switcher.Switch(SwitchRulesCreator.CreateRules(switcher.GetSelector(), entries));
        }

        public RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo)
        {
            // Any failure, a missing selector or a missing first rule yields null instead of an
            // exception. Only the first rule's name is used.
            try
            {
                WorkspaceSelector selector = GetSelector(wkInfo, false);

                string repName = GetRepositoryName(selector);

                if (repName == null)
                    return null;

                return mSpecGenerator.GenRepositorySpec(false, repName);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first repository rule's name, or null when the selector, its rule array or
        /// its first rule is missing or the array is empty.
        /// </summary>
        string GetRepositoryName(WorkspaceSelector selector)
        {
            if (selector == null ||
                selector.Selectors == null || selector.Selectors.Length < 1 ||
                selector.Selectors[0] == null)
                return null;

            return selector.Selectors[0].name;
        }

        public long GetTargetChangeset(WorkspaceInfo wkInfo)
        {
            WorkspaceSelector selector = GetSelector(wkInfo, true);

            CmAssert.CheckCmNull(selector, "NO_SELECTOR_ON_WKS", wkInfo.Id);

            return GetTargetChangeset(selector);
        }

        /// <summary>
        /// Like the other solver helpers here, this resolves at the root path "/" with no
        /// transformer rules and no flags.
        /// </summary>
        public long GetTargetChangeset(WorkspaceSelector selector)
        {
            SelectorSolver solver = new SelectorSolver(selector, null, SelectorFlags.None);

            return solver.GetTargetChangeset("/");
        }

        public RepositoryInfo GetTargetRepInfo(WorkspaceInfo wkInfo)
        {
            WorkspaceSelector selector = GetSelector(wkInfo, true);

            CmAssert.CheckCmNull(selector, "NO_SELECTOR_ON_WKS", wkInfo.Id);

            return GetTargetRepInfo(selector);
        }

        public RepositoryInfo GetTargetRepInfo(WorkspaceSelector selector)
        {
            SelectorSolver solver = new SelectorSolver(selector, null, SelectorFlags.None);

            return solver.GetTargetRepInfo("/");
        }

        /// <summary>
        /// Returns null for a null selector or zero rules. More than one rule throws
        /// NotSupportedException, and a single rule's name is turned into a spec.
        /// </summary>
        public RepositorySpec GetTargetRepSpec(WorkspaceSelector selector)
        {
            if (selector == null || selector.Selectors.Length == 0)
                return null;

            if (selector.Selectors.Length > 1)
                throw new NotSupportedException("Multiple rules selector is not supported");

            return GetSelectorRepSpec(selector.Selectors[0].name);
        }

        public BranchInfo GetTargetBranchInfo(WorkspaceSelector selector)
        {
            SelectorSolver solver = new SelectorSolver(selector, null, SelectorFlags.None);

            return solver.GetTargetBranchInfo("/");
        }

        public Commands.TreeContent GetSelectorContent(
            string selectorText, string cmPath, SelectorFlags flags)
        {
            // Environment.TickCount counts milliseconds, so the logged difference is the elapsed
            // time in milliseconds.
            long TimeStart = Environment.TickCount;

            WorkspaceSelector selector = SelectorManager.ParseSelector(selectorText);

            // Always translated here; unlike GetSelectorFromText, no CheckSelector runs.
            WorkspaceSelector equivSelector = SelectorTranslator.GetEquivalentSelector(selector);

            SelectorSolver solver = new SelectorSolver(equivSelector, null, flags);

            Commands.TreeContent xmlContent = solver.GetSelectorContent(cmPath, null);

            mUpdatePerf.DebugFormat("WorkspaceHandler-GetSelectorContent: {0} ms", 
                Environment.TickCount - TimeStart);

            return xmlContent;
        }
        
        public Commands.TreeContent GetWorkspaceSelectorContent(
            WorkspaceInfo wkInfo,
            string cmPath,
            SelectorFlags flags)
        {
            // Same as the cloaked variant with no cloaked rules loader.
            return GetWorkspaceSelectorCloakedContent(
                wkInfo, cmPath, flags, null);
        }


        public Commands.TreeContent GetWorkspaceSelectorCloakedContent(
            WorkspaceInfo wkInfo, string cmPath, 
            SelectorFlags flags,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            // Reads the untranslated selector; the overload below translates it itself.
            WorkspaceSelector selector = GetSelector(wkInfo, false);

            CmAssert.CheckCmNull(selector, "NO_SELECTOR_ON_WKS", wkInfo.Id);

            return GetWorkspaceSelectorCloakedContent(wkInfo, selector, cmPath, flags, cloakedRulesLoader);
        }

        public Commands.TreeContent GetWorkspaceSelectorCloakedContent(
            WorkspaceInfo wkInfo, WorkspaceSelector selector, 
            string cmPath, SelectorFlags flags,
            ICloakedRulesLoader cloakedRulesLoader)
        {
            // The finally block logs the elapsed time whether the call returns or throws.
            long TimeStart = Environment.TickCount;

            try
            {
                WorkspaceTree wkTree = WorkspaceTreeCache.GetWorkspaceTree(wkInfo);

                // Transformer rules stored for the workspace go to the solver and decide which of
                // the two paths below is taken.
                IList<TransformerRule> rules = WorkspaceDataStore.Get().GetTransformerRules(wkInfo);
                selector = SelectorTranslator.GetEquivalentSelector(selector);
                SelectorSolver solver = new SelectorSolver(selector, rules, flags);

                // The root path is answered by the solver directly in every case.
                if (cmPath == "/")
                    return solver.GetSelectorContent("/", cloakedRulesLoader);

                // With no transformer rules, the mount point owning cmPath decides where the
                // content comes from.
                if ((rules == null) || (rules.Count == 0))
                {
                    MountPointWithPath mountPointWithPath = wkTree.GetMountPointFromCmPath(cmPath);

                    // Paths under the workspace root mount are solved against the workspace
                    // selector itself.
                    if (mountPointWithPath.IsWorkspaceRoot)
                        return solver.GetSelectorContent(cmPath, cloakedRulesLoader);

                    // Other paths belong to an xlink; its spec gives the repository, and its
                    // changeset is read at the path relative to the mount point.
                    ClientXlink xlink = wkTree.GetXlinkForMountPoint(mountPointWithPath);

                    RepositoryInfo repInfo = RepositorySpecResolverProvider.Get().
                        GetRepInfo(xlink.RepSpec);

                    // The lowest bit of flags is passed as the boolean argument.
                    return SelectorSolver.GetSelectorContent(mountPointWithPath,
                        repInfo, xlink.ChangesetId,
                        mountPointWithPath.GetRelativeCmPath(cmPath),
                        (1 & (byte)flags) == 1, cloakedRulesLoader);
                }

                // With transformer rules present, the whole root tree is loaded and the node for
                // cmPath is taken from it by TreeWalker, with no mount point lookup.
                Commands.TreeContent rootTreeContent = solver.GetSelectorContent(
                        "/", cloakedRulesLoader);

                if (cmPath == "/")
                    return rootTreeContent;

                rootTreeContent.Tree = TreeWalker.GetNodeForPath(cmPath, rootTreeContent.Tree);

                return rootTreeContent;
            }
            finally
            {
                mUpdatePerf.DebugFormat("WorkspaceHandler-GetSelectorContent: {0} ms",
                    Environment.TickCount - TimeStart);
            }
        }


        /// <summary>
        /// Finds the workspace that contains path, converts the cleaned path to a repository path
        /// relative to the workspace's client path, and returns the revision info of that node. It
        /// returns null when the content or its tree could not be loaded.
        /// </summary>
        public RevisionInfo WkGetSelectorRevisionInfo(string path)
        {
            CmAssert.CheckForEmptyStringParam(path);

            //Workspace where the item is located
            WorkspaceInfo wkInfo = WorkspaceCache.Get().FindWorkspaceForPath(path);

            CmAssert.CheckCmNull(wkInfo, "ISNOT_WK", path);

            //The workspace selector
            WorkspaceSelector selector = GetSelector(wkInfo, true);

            // Fails with the NO_SELECTOR_ON_WKS key when the workspace has no stored selector.
            CmAssert.CheckCmNull(selector, "NO_SELECTOR_ON_WKS", wkInfo.Id);

            //Required to get the tree for that path
            string cmPath = WorkspacePath.ClientToCM(
                WorkspacePath.GetCleanWorkspacePath(path), wkInfo.ClientPath);

            Commands.TreeContent treeContent = GetWorkspaceSelectorContent(
                wkInfo,
                cmPath,
                SelectorFlags.None);

            //if error loading data
            if (treeContent == null || treeContent.Tree == null)
                return null;

            return treeContent.Tree.RevInfo;
        }

        /// <summary>
        /// Yields one result per path in the same order, with null where content could not be
        /// loaded; an exception for any path stops the whole batch.
        /// </summary>
        public RevisionInfoArray WkGetSelectorRevisionInfo(string [] paths)
        {
            List<RevisionInfo> arrayList = new List<RevisionInfo>();
            for (int i = 0; i < paths.Length; i++)
                arrayList.Add(WkGetSelectorRevisionInfo(paths[i]));
            return new RevisionInfoArray(arrayList);
        }

        public RepositorySpec GetSelectorRepSpec(string repository)
        {
            return mSpecGenerator.GenRepositorySpec(false, repository);
        }

        /// <summary>
        /// Returns null when no spec is generated; otherwise the spec is resolved to repository
        /// info.
        /// </summary>
        public RepositoryInfo GetSelectorRepository(string repository)
        {
            RepositorySpec repSpec = GetSelectorRepSpec(repository);

            if (repSpec == null)
                return null;

            return RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
        }

        /// <summary>
        /// Builds a workspace tree node for the root item of changeset 0 in the selector's target
        /// repository. It throws for a null selector, an unresolved repository, or a root that
        /// cannot be loaded. The selector is used as given, without translation.
        /// </summary>
        internal WorkspaceTreeNode GetCsetZeroRootForSelector(WorkspaceSelector selector)
        {
            if (selector == null)
                throw new CmException("NO_SELECTOR_ON_WKS");

            SelectorSolver solver = new SelectorSolver(selector, null, SelectorFlags.None);

            RepositoryInfo repInfo = solver.GetTargetRepInfo("/");

            if (repInfo == null)
                throw new CmClientException("SELECTOR_REP_NOT_FOUND");

            RevisionInfo revInfo = GetInitialRootRevInfo(repInfo);
            if (revInfo == null)
                throw new CmClientException("SELECTOR_CSET_ZERO_ROOT_CANNOT_BE_LOADED");

            return WorkspaceNodeBuilder.CreateStandardNode(
                repInfo.GetRepSpec(), revInfo, null, string.Empty, -1);
        }

        /// <summary>
        /// Confirms the selector points at loadable content by resolving the repository and
        /// changeset at "/" and then loading the root tree. A changeset of -1 is treated as failure
        /// to load the root.
        /// </summary>
        void CheckSelectorTarget(WorkspaceInfo wkInfo, WorkspaceSelector selector)
        {
            if (selector == null)
                throw new CmException("MSG_NO_SELECTOR", wkInfo.ClientPath);

            SelectorSolver solver = new SelectorSolver(selector, null, SelectorFlags.None);

            RepositoryInfo repInfo = solver.GetTargetRepInfo("/");

            if (repInfo == null)
                throw new CmClientException("SELECTOR_REP_NOT_FOUND");

            long targetChangeset = solver.GetTargetChangeset("/");

            if (targetChangeset == -1)
                throw new CmException("CANT_LOAD_ROOT_ITEM");

            MountPointWithPath mountPointWithPath = MountPointWithPath.BuildWorkspaceRootMountPoint(repInfo);

            // The first attempt passes false as the boolean argument; if no tree comes back, the
            // call is repeated below with true.
            Commands.TreeContent xmlContent = SelectorSolver.GetSelectorContent(
                mountPointWithPath, repInfo, targetChangeset, 
                "/", false, null);
            if (xmlContent != null && xmlContent.Tree != null)
                return;

            //Cloaked!
            xmlContent = SelectorSolver.GetSelectorContent(
                mountPointWithPath, repInfo, targetChangeset, 
                "/", true, null);
            // The check throws only when both attempts return no tree.
            if (xmlContent == null || xmlContent.Tree == null)
                throw new CmClientException("SELECTOR_TREE_CONTENT_CANNOT_BE_LOADED");
        }

        /// <summary>
        /// Redirects branch items pinned to previousChangeset to newChangeset. Repository rules
        /// match when their name starts with repInfo.Name, so a repository named "code" also
        /// matches a rule named "codebase". Changesets are compared as strings: with previous 12
        /// and new 15, an item with "12" gets an entry for "15", but "012" does not match. With no
        /// matches nothing is saved; otherwise the switched text goes through SetSelector, which
        /// validates it again and rolls back on failure.
        /// </summary>
        public void UpdateSelectorChangeset(
            WorkspaceInfo wkInfo, 
            RepositoryInfo repInfo, 
            long previousChangeset, 
            long newChangeset)
        {
            // The untranslated selector is scanned so that the switch works on the rules as the
            // user wrote them.
            WorkspaceSelector selector = GetSelector(wkInfo, false);

            List<SwitchToSelectorEntry> entries = new List<SwitchToSelectorEntry>();
            foreach (RepositorySelector repSelector in selector.Selectors)
            {
                if (repSelector.items == null)
                    continue;

                if (!repSelector.name.StartsWith(repInfo.Name))
                    continue;

                foreach (ItemSelector item in repSelector.items)
                {
                    if (item.branch == null)
                        continue;

                    if (String.IsNullOrEmpty(item.branch.changeset))
                        continue;

                    if (item.branch.changeset != previousChangeset.ToString())
                        continue;

                    entries.Add(new SwitchToChangesetSelectorEntry(
                        repInfo, item.branch.name, newChangeset.ToString()));
                }
            }

            if (entries.Count > 0)
            {
                string newSelector = SwitchWorkspaceSelector(wkInfo, entries.ToArray());

                SetSelector(wkInfo, newSelector);
            }
        }

        /// <summary>
        /// Asks the repository server's item handler for the tree of changeset 0 at "/" with no
        /// options; returns null when no data comes back.
        /// </summary>
        RevisionInfo GetInitialRootRevInfo(RepositoryInfo repInfo)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            var treeContent = itemHandler.GetChangesetTree(
                repInfo.Id, 0, "/", TreeOptions.None);

            if (treeContent.Data == null)
                return null;

            return treeContent.Data.RevInfo;
        }

        /// <summary>
        /// Requires exactly one repository rule with a non-empty name that resolves to a
        /// repository, at most one item, and no mount value. Structural checks come before the
        /// server round trip at the end.
        /// </summary>
        void CheckSelector(WorkspaceSelector selector)
        {
            if (selector.Selectors.Length == 0)
                throw new IncorrectSelectorException("INCORRECT_SELECTOR_NO_RULE");

            if (selector.Selectors.Length > 1)
                throw new IncorrectSelectorException("INCORRECT_SELECTOR_MULTIPLE_RULES");

            RepositorySelector rep = selector.Selectors[0];

            if (rep.name == null || rep.name == string.Empty)
                throw new IncorrectSelectorException("INCORRECT_SELECTOR_PARAM_REPNAME_CANT_BE_EMPTY");

            RepositoryInfo repInfo = GetSelectorRepository(rep.name);

            if (repInfo == null)
                throw new IncorrectSelectorException(
                    "INCORRECT_SELECTOR_PARAM_REP_DOESNTEXIST", rep.name);

            if (rep.items.Length > 1)
                throw new IncorrectSelectorException(
                    "INCORRECT_SELECTOR_ERROR_MULTIPLE_PATHS_FOR_REP", rep.name);
            
            //legacy code has "mount" element. We do not support it anymore.
            if(!string.IsNullOrEmpty(rep.mount))
                throw new IncorrectSelectorException(
                    "INCORRECT_SELECTOR_PARAM_INVALID_MOUNT_POINT", rep.name, rep.mount);

            try
            {
                // Only reachability matters here; any failure is reported as
                // IncorrectSelectorException with the server and rule name.
                CmConnection.Get().GetRepositoryHandler(
                    repInfo.Server).GetRepositoryInfo(repInfo.Name);
            }
            catch (Exception)
            {
                throw new IncorrectSelectorException(
                    "INCORRECT_SELECTOR_PARAM_REP_SERVER_CANNOT_BE_REACHED",
                    repInfo.Server, rep.name);
            }
        }

        /// <summary>
        /// Per-instance generator used by GetSelectorRepSpec and GetRepositorySpec.
        /// </summary>
        SpecGenerator mSpecGenerator = new SpecGenerator();

        static ILog mLog = LogManager.GetLogger("SelectorHandler");
        /// <summary>
        /// Receives the elapsed-time debug messages from the content methods.
        /// </summary>
        static ILog mUpdatePerf = LogManager.GetLogger("UpdatePerf");
        static SelectorHandler mInstance = null;
    }
}
