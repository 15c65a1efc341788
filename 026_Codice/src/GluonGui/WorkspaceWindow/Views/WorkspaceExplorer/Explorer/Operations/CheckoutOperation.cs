/*
 * Checks out workspace items through the Plastic API on a background waiter. CheckoutRecursive
 * expands each selected path into the files under it that are not yet checked out. Checkout takes
 * paths as given, and AddLockRuleAndCheckout first asks the server whether the file is already
 * lockable and, if not, lets the user add a lock rule. Each successful checkout hides progress,
 * refreshes the explorer, checkin, incoming, search and locks views, then runs the end delegate.
 * When a multi-path checkout fails because items are already locked, the error text is parsed into
 * a per-file summary and the user may retry while ignoring the failed items. The workspace tree
 * handler is fetched once and cached in a static field.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items.LockRules;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class CheckoutOperation
    {
        /// <summary>
        /// Runs on the calling thread to build the file list and then always starts a non-modal
        /// checkout. If every file is already checked out, an empty array is passed on.
        /// </summary>
        public static void CheckoutRecursive(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            string[] paths,
            System.Action endOperationDelegate)
        {
            List<string> fullPaths = new List<string>();
            foreach(string path in paths)
            {
                // Each selected path is expanded on its own. A directory selected together with a
                // file inside it adds that file twice, since the list is not deduplicated.
                WorkspaceTreeNode wkNode = GetWkTreeHandler().GetWorkspaceTree(wkInfo, path, true);
                GetFilePathsRecursively(wkNode, path, fullPaths);
            }
            Checkout(viewHost, progressControls, guiMessage, fullPaths.ToArray(), false, endOperationDelegate, wkInfo);
        }

        public static void Checkout(
            ViewHost viewHost,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            string[] paths,
            bool isModalOperation,
            System.Action endOperationDelegate,
            WorkspaceInfo wkInfo)
        {
            // The public overload always uses ProcessSymlinks; IgnoreFailed is used only by the
            // retry in HandleException.
            Checkout(
                viewHost,
                progressControls,
                guiMessage,
                paths,
                CheckoutModifiers.ProcessSymlinks,
                isModalOperation,
                endOperationDelegate,
                wkInfo);
        }

        public static void AddLockRuleAndCheckout(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            IProgressControls progressControls,
            IGetLockRuleDataDialog getLockRuleDialog,
            IGuiMessage guiMessage,
            string fullPath,
            bool isModalOperation,
            System.Action endOperationDelegate)
        {
            // A null or empty path returns silently, before any progress is shown.
            if (string.IsNullOrEmpty(fullPath))
                return;

            // The repository-side form of the path is used for the lock checks and the lock rule
            // dialog; the client path is kept for the checkout itself.
            string serverPath = WorkspacePath.ClientToCM(fullPath, wkInfo.ClientPath);

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.CheckingLockRulesProgress));

            RepositorySpec repSpec = PlasticGui.Plastic.API.GetRepositorySpec(wkInfo);

            // These defaults are overwritten on the worker thread. If the worker throws first, the
            // exception branch returns before either value is read.
            bool bIsLockable = false;
            CheckAddLockRule.DryRunResult dryRunResult = CheckAddLockRule.DryRunResult.Failure;

            IThreadWaiter waiter = isModalOperation ? ThreadWaiter.GetModalWaiter() : ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // A file that is already lockable skips the dry run and is checked out
                    // directly.
                    bIsLockable = CheckAddLockRule.IsFileLockable(repSpec, serverPath);

                    if (bIsLockable)
                        return;

                    dryRunResult = CheckAddLockRule.TryExecuteDryRun(
                        repSpec);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Uses the public overload, so a lockable file gets a plain checkout with
                    // ProcessSymlinks and no lock rule is added.
                    if (bIsLockable)
                    {
                        Checkout(viewHost, progressControls, guiMessage, new string[] { fullPath }, isModalOperation, endOperationDelegate, wkInfo);
                        return;
                    }

                    // Any dry run result other than Success shows its error and stops before the
                    // lock rule dialog is offered.
                    if (dryRunResult != CheckAddLockRule.DryRunResult.Success)
                    {
                        CheckAddLockRule.ShowError(dryRunResult, repSpec, guiMessage);
                        return;
                    }

                    // Called from the completion delegate, after progress is hidden, so the dialog
                    // is opened once the background check has finished.
                    DoLockAndCheckout(viewHost, progressControls, getLockRuleDialog, guiMessage, repSpec,
                        serverPath, fullPath, isModalOperation, endOperationDelegate, wkInfo);
                });
        }

        static void DoLockAndCheckout(
            ViewHost viewHost,
            IProgressControls progressControls,
            IGetLockRuleDataDialog getLockRuleDialog,
            IGuiMessage guiMessage,
            RepositorySpec repSpec,
            string serverPath,
            string fullPath,
            bool isModalOperation,
            System.Action endOperationDelegate,
            WorkspaceInfo wkInfo)
        {
            // The dialog is given the repository path. A false Result stops here with nothing
            // added, no checkout and no end delegate.
            LockRuleData lockRuleData = getLockRuleDialog.GetLockRuleData(serverPath);

            if (!lockRuleData.Result)
                return;

            List<string> paths = new List<string>() { fullPath };

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.CheckoutProgress));

            TrackFeatureUseEvent.For(repSpec, "lock and checkout");

            IThreadWaiter waiter = isModalOperation ? ThreadWaiter.GetModalWaiter() : ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // Both calls run in the same worker delegate, so if adding the rule throws,
                    // the checkout is not attempted.
                    PlasticGui.Plastic.API.AddLockRule(repSpec, lockRuleData.Rule, false);
                    PlasticGui.Plastic.API.Checkout(
                        paths.ToArray(), CheckoutModifiers.ProcessSymlinks);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        // Only one path is ever passed here, so HandleException always takes its
                        // display branch and never offers the retry.
                        HandleException(viewHost, progressControls, guiMessage,
                            paths.ToArray(), isModalOperation, waiter.Exception, endOperationDelegate, wkInfo);
                        return;
                    }

                    viewHost.RefreshView(ViewType.WorkspaceExplorerView);
                    viewHost.RefreshView(ViewType.CheckinView);
                    viewHost.RefreshView(ViewType.IncomingChangesView);
                    viewHost.RefreshView(ViewType.SearchView);
                    viewHost.RefreshView(ViewType.LocksView);

                    if (endOperationDelegate != null)
                        endOperationDelegate();
                });
        }
            
        /// <summary>
        /// Core checkout used by every entry point and by the retry. The tracking call and
        /// repository spec lookup run on the calling thread before progress is shown.
        /// </summary>
        static void Checkout(
            ViewHost viewHost,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            string[] paths,
            CheckoutModifiers options,
            bool isModalOperation,
            System.Action endOperationDelegate,
            WorkspaceInfo wkInfo)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(wkInfo), "checkout");

            progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.CheckoutProgress));

            IThreadWaiter waiter = isModalOperation ? ThreadWaiter.GetModalWaiter() : ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    PlasticGui.Plastic.API.Checkout(paths, options);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        // HandleException may call this method again with IgnoreFailed. A retry
                        // that fails with the same error asks the user again.
                        HandleException(viewHost, progressControls, guiMessage,
                            paths, isModalOperation, waiter.Exception, endOperationDelegate, wkInfo);
                        return;
                    }

                    viewHost.RefreshView(ViewType.WorkspaceExplorerView);
                    viewHost.RefreshView(ViewType.CheckinView);
                    viewHost.RefreshView(ViewType.IncomingChangesView);
                    viewHost.RefreshView(ViewType.SearchView);
                    viewHost.RefreshView(ViewType.LocksView);

                    if (endOperationDelegate != null)
                        endOperationDelegate();
                });
        }

        /// <summary>
        /// Shows the error unless it is a CmException whose key is ITEMS_ALREADY_LOCKED and more
        /// than one path was requested. In that case, the user is asked whether to retry the same
        /// paths with IgnoreFailed. Answering no ends the operation without running
        /// endOperationDelegate.
        /// </summary>
        static void HandleException(
            ViewHost viewHost,
            IProgressControls progressControls,
            IGuiMessage guiMessage,
            string[] paths,
            bool isModalOperation,
            System.Exception exception,
            System.Action endOperationDelegate,
            WorkspaceInfo wkInfo)
        {
            if (!IsItemsAlreadyLockedException(exception) || paths.Length == 1)
            {
                ExceptionsHandler.DisplayException(guiMessage, exception);
                return;
            }

            if (!UserWantsCheckoutIgnoringFailed(guiMessage, exception.Message))
                return;

            Checkout(viewHost, progressControls, guiMessage, paths,
                CheckoutModifiers.IgnoreFailed, isModalOperation, endOperationDelegate, wkInfo);
        }

        /// <summary>
        /// Turns the locked-items error text into "name (locked by owner)" entries joined by ", ".
        /// For a line "/src/a.txt (wk:w1 owner:someone)", GetFileName takes "a.txt (wk:w1
        /// owner:someone)" after the last '/' and cuts it at '(' to "a.txt". The regex then matches
        /// "(wk:w1 owner:someone)", and the text after its last ':' minus ")" gives "someone".
        /// </summary>
        static class LockedPathsSummary
        {
            internal static string GetSummary(string errorMessage)
            {
                StringBuilder summary = new StringBuilder();

                List<string> lockedPathLines = GetLockedPathLines(errorMessage);

                foreach (string lockedPathLine in lockedPathLines)
                {
                    string fileName = GetFileName(lockedPathLine);

                    if (fileName == null)
                        continue;

                    string lockedByUser = GetLockedByUserFromMessage(lockedPathLine);

                    if (lockedByUser == null)
                        continue;

                    summary.Append(
                        string.Format("{0} (locked by {1})", fileName, lockedByUser) + SEPARATOR);
                }

                // Null when no line could be parsed. Otherwise the trailing separator appended
                // after the last entry is removed.
                if (summary.Length == 0)
                    return null;
                
                summary.Remove(summary.Length - SEPARATOR.Length, SEPARATOR.Length);

                return summary.ToString();
            }

            static List<string> GetLockedPathLines(string errorMessage)
            {
                List<string> lockedPathLines = errorMessage.
                    Split(new char[] { CR, LF }, System.StringSplitOptions.RemoveEmptyEntries).ToList();

                // The first non-empty line is dropped; only the lines after it are parsed as
                // locked paths.
                lockedPathLines.RemoveAt(0); 

                return lockedPathLines;
            }

            static string GetFileName(string errorMessageLine)
            {
                int index = errorMessageLine.LastIndexOf('/');

                if (index == -1)
                    return null;

                string cmPath = errorMessageLine.Substring(index + 1);

                index = cmPath.IndexOf(OPEN_PARENTHESIS);

                // Lines with a '/' but no '(' after the last one are skipped by the caller.
                if (index == -1)
                    return null;

                return cmPath.Substring(ZERO_INDEX, index).Trim();
            }

            static string GetLockedByUserFromMessage(string errorMessageLine)
            {
                // The match must contain both "(wk:" and " owner:". The owner is taken after the
                // last ':' inside the match, so a ':' later in the line moves that point.
                Regex regEx = new Regex("\\(wk:.* owner:.*\\)");
                Match match = regEx.Match(errorMessageLine);

                if (!match.Success)
                    return null;

                int index = match.Value.LastIndexOf(":");

                return match.Value.Substring(index + 1).Replace(")", "");
            }

            const string SEPARATOR = ", ";
        }

        /// <summary>
        /// Lazily created and cached for the process. It is only reached from CheckoutRecursive on
        /// the calling thread.
        /// </summary>
        static IWorkspaceTreeHandler GetWkTreeHandler()
        {
            if (mWkTreeHandler == null)
                mWkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            return mWkTreeHandler;
        }
        
        static bool UserWantsCheckoutIgnoringFailed(IGuiMessage guiMessage, string exceptionMessage)
        {
            // The summary may be null when no line could be parsed; it is passed as-is as the
            // message format argument.
            string lockedPathsSummary = LockedPathsSummary.GetSummary(exceptionMessage);

            return guiMessage.ShowYesNoQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckoutIgnoringFailedRequest),
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckoutIgnoringFailedRequestMessage,
                lockedPathsSummary));
        }

        static bool IsItemsAlreadyLockedException(System.Exception exception)
        {
            if (!(exception is CmException))
                return false;

            // The key is compared exactly to ITEMS_ALREADY_LOCKED; any other CmException is
            // displayed without the retry offer.
            return ((CmException)exception).KeyMessage == ITEMS_ALREADY_LOCKED;
        }

        /// <summary>
        /// Depth-first walk that adds each non-directory node not yet checked out. Directories are
        /// never added themselves, but their children are visited. Child paths are built with
        /// Path.Combine from the selected path downward.
        /// </summary>
        static void GetFilePathsRecursively(WorkspaceTreeNode treeNode, string path, List<string> filePaths)
        {
            if (treeNode.RevInfo.Type != EnumRevisionType.enDirectory && !treeNode.RevInfo.CheckedOut)
            {
                filePaths.Add(path);
            }

            if (!treeNode.HasChildren)
                return;

            foreach (WorkspaceTreeNode childNode in treeNode.Children)
            {
                string childPath = System.IO.Path.Combine (path, childNode.Name);
                GetFilePathsRecursively(childNode, childPath, filePaths);
            }
        }

        const char OPEN_PARENTHESIS = '(';
        const string ITEMS_ALREADY_LOCKED = "ITEMS_ALREADY_LOCKED";

        /// <summary>
        /// Splitting on both characters with RemoveEmptyEntries handles CRLF and LF endings alike,
        /// since the empty piece between CR and LF is discarded.
        /// </summary>
        const char CR = (char)13;
        const char LF = (char)10;
        const int ZERO_INDEX = 0;

        static IWorkspaceTreeHandler mWkTreeHandler;
    }
}
