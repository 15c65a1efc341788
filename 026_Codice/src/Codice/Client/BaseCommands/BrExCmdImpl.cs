/*
 * Carries out the branch explorer commands: it builds explorer trees from repository data and
 * workspace state, computes layouts from trees, and saves or loads both as files. The tree path
 * resolves the workspace mount point, working branch and loaded changeset, and checks whether the
 * workspace has controlled changes. It then gathers explorer data for the date range taken from
 * DisplayOptions and hands it, with pending merge links, to BrExTreeBuilder. The layout path reads
 * a serialized tree and runs BrExLayoutBuilder with the repository's hidden-branch manager. When
 * the working changeset or branch cannot be found, it logs a warning and carries -1 or null
 * forward.
 */
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerData;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.Commands;
using Codice.Client.Commands.CheckIn;
using Codice.Client.Common;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Codice.Client.BaseCommands
{
    public class BrExCmdImpl : CmdImpl
    {
        public BrExCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// Lays out a tree that has already been built, using the hidden-branch manager looked up
        /// by repository name.
        /// </summary>
        public BrExLayout GetLayoutFromExplorerTree(
            RepositoryInfo repInfo, BrExTree explorerTree, DisplayOptions options)
        {
            BrExLayoutBuilder builder = new BrExLayoutBuilder();
            HiddenBranchManager hiddenBranchManager = 
                HiddenBranchManager.GetManagerForRepository(repInfo.Name);

            return builder.CalculateLayout(
                explorerTree, hiddenBranchManager, options, true);
        }

        /// <summary>
        /// This workspace-driven overload resolves the working branch and loaded changeset itself,
        /// then delegates to the overload below. Checkouts are flagged when the caller forces them
        /// or the workspace has controlled changes, and CheckoutBranch is set only if a working
        /// branch was found. Example: with bForceCheckoutCset false and no changes, HasCheckotus
        /// stays false and CheckoutBranch is not set.
        /// </summary>
        public BrExTree GetExplorerTree(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo,
            FilterCollection filters, DisplayOptions options,
            bool bForceCheckoutCset)
        {
            IWorkspaceTreeHandler treeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            MountPointWithPath mountPoint =
                treeHandler.GetMountPointFromRep(wkInfo, repInfo);

            // Standard-command applicability is checked before the working branch, the controlled
            // changes or the loaded changeset are queried.
            ApplicableWorkspaceCommandsChecker.CheckCommand(wkInfo, WorkspaceCommandType.Standard);

            BranchInfo wkBranch = GetWorkingBranch(treeHandler, wkInfo, mountPoint);

            IBaseCommands baseCommands = new BaseCommandsImpl();
            BrExWorkspaceCheckoutInfo wkCoInfo = new BrExWorkspaceCheckoutInfo();
            wkCoInfo.HasCheckotus =
                bForceCheckoutCset || baseCommands.HasControlledChanges(wkInfo);

            if ((wkCoInfo.HasCheckotus) && (wkBranch != null))
                wkCoInfo.CheckoutBranch = wkBranch.GUID;

            // GetLoadedChangeset is evaluated here, so a temporary workspace or a failed lookup
            // passes -1 as the workspace changeset.
            return GetExplorerTree(
                wkInfo, repInfo, filters, options, bForceCheckoutCset, GetLoadedChangeset(
                    treeHandler, wkInfo, mountPoint),
                    wkBranch != null ? wkBranch.Name : null,
                    wkCoInfo);
        }

        /// <summary>
        /// Builds the tree from a workspace changeset, branch name and checkout info supplied by
        /// the caller. Only the given repository goes into the spec list, and the date range comes
        /// from options, with defaults when options is null.
        /// </summary>
        public BrExTree GetExplorerTree(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo,
            FilterCollection filters, DisplayOptions options, bool bForceCheckoutCset,
            long workspaceChangesetId, string workspaceBranch,
            BrExWorkspaceCheckoutInfo wkCoInfo)
        {
            List<RepositorySpec> repSpecs = new List<RepositorySpec>();
            repSpecs.Add(repInfo.GetRepSpec());

            long startDateInTicks = GetStartDateTimeInTicks(options);
            long endDateInTicks = GetEndDateTimeInTicks(options);

            BrExData brExData = BrExDataBuilder.GetBrExData(
                repInfo, repSpecs, startDateInTicks, endDateInTicks);

            ReplicationSourceSelection replicationSourceSelection =
                new ReplicationSourceSelection(repInfo);

            // The mount point is looked up again because this public overload can be called
            // directly; its Mount selects which pending merge links are included.
            IWorkspaceTreeHandler treeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            MountPointWithPath mountPoint =
                treeHandler.GetMountPointFromRep(wkInfo, repInfo);

            return BrExTreeBuilder.Build(
                repInfo, brExData, workspaceChangesetId, workspaceBranch, 
                wkCoInfo, GetPendingMergeLinks(wkInfo, mountPoint.Mount),
                replicationSourceSelection, filters);
        }

        /// <summary>
        /// Requests the raw branch explorer data over the default start and end ticks, then reports
        /// success through the notifier.
        /// </summary>
        internal void GetExplorerDataSet(RepositoryInfo repInfo)
        {
            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repInfo.Server);

            Int64 startDateInTicks = DEFAULT_START_DATETIME;
            Int64 endDateInTicks = DEFAULT_END_DATETIME;

            itemHandler.GetBranchExplorer(
                repInfo.Id, 
                startDateInTicks,
                endDateInTicks);

            NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CommandFinishedSuccesfully));
        }

        /// <summary>
        /// Reads the tree file, lays it out with a default DisplayOptions, and writes the result to
        /// filename.
        /// </summary>
        internal void GetLayoutFromExplorerTree(
            RepositoryInfo repInfo, string treefile, string filename)
        {
            BrExTree explorerTree = ReadExplorerTree(treefile);

            BrExLayout explorerLayout = GetLayoutFromExplorerTree(
                repInfo, explorerTree, new DisplayOptions());

            WriteExplorerLayout(explorerLayout, filename);
        }

        /// <summary>
        /// Builds the tree with an empty filter collection, null options and no forced checkout, so
        /// the default date range applies, then writes it to filename.
        /// </summary>
        internal void GetExplorerTree(
            WorkspaceInfo wkInfo, RepositoryInfo repInfo, string filename)
        {
            BrExTree explorerTree = GetExplorerTree(
                wkInfo, repInfo, new FilterCollection(), null, false);

            WriteExplorerTree(explorerTree, filename);
        }

        List<PendingMergeLink> GetPendingMergeLinks(
            WorkspaceInfo wkInfo, MountPoint mount)
        {
            IOperationsHandler operationsHandler = 
                CmConnection.Get().GetOperationsHandler();

            return operationsHandler.GetAllPendingMergeLinks(wkInfo, mount);
        }

        /// <summary>
        /// Temporary workspaces return -1 without asking the tree handler. Any exception from the
        /// handler is logged and also yields -1, so callers receive -1 instead of an error.
        /// </summary>
        long GetLoadedChangeset(
            IWorkspaceTreeHandler treeHandler, 
            WorkspaceInfo wkInfo, 
            MountPointWithPath mount)
        {
            if (wkInfo.IsTemporary)
                return -1;

            try
            {
                return treeHandler.GetLoadedChangeset(wkInfo, mount);
            }
            catch (Exception ex)
            {
                mLog.WarnFormat(
                    "Unable to get working changeset: {0}", ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Tries the direct working-branch query first. If that gives null, it derives the branch
        /// step by step: the loaded changeset id, then its ChangesetInfo, then the branch from its
        /// BranchId. Each step that finds nothing logs a warning and yields null. This path has no
        /// try block, so exceptions from these handler calls propagate to the caller.
        /// </summary>
        BranchInfo GetWorkingBranch(
            IWorkspaceTreeHandler treeHandler, WorkspaceInfo wkInfo, MountPointWithPath mountPoint)
        {
            BranchInfo wkBranch = treeHandler.TryGetWorkingBranch(wkInfo, mountPoint);
            if (wkBranch != null)
                return wkBranch;

            long wkChangesetId = treeHandler.GetLoadedChangeset(wkInfo, mountPoint);

            if (wkChangesetId == -1)
            {
                mLog.Warn("Unable to get working branch, current changeset was -1");
                return null;
            }

            // The repository is resolved from the workspace client path, and its server and Id
            // drive the changeset and branch lookups below.
            RepositoryInfo repInfo = treeHandler.GetRepositoryFromPath(wkInfo.ClientPath);

            ChangesetInfo cset = CmConnection.Get().GetItemHandler(repInfo.Server)
                .GetChangesetInfo(repInfo.Id, wkChangesetId);

            if (cset == null)
            {
                mLog.WarnFormat("Unable to get working branch, changeset cs:{0}@{1} not found",
                    wkChangesetId, repInfo.GetRepSpec());
                return null;
            }

            wkBranch = CmConnection.Get().GetBranchHandler(repInfo.Server)
                .GetBranchInfo(repInfo.Id, cset.BranchId);

            if (wkBranch == null)
            {
                mLog.WarnFormat("Unable to get working branch with ID {0} in repo '{1}'",
                    cset.BranchId, repInfo.GetRepSpec());
            }

            return wkBranch;
        }

        /// <summary>
        /// Creates or overwrites filename and writes the tree with Unicode encoding. The finally
        /// block logs the elapsed milliseconds at debug level even when serialization throws.
        /// </summary>
        void WriteExplorerTree(BrExTree explorerTree, string filename)
        {
            long ini = System.Environment.TickCount;

            try
            {
                PlasticBinaryWriter writer = new PlasticBinaryWriter(
                    System.IO.File.Open(filename, FileMode.Create), Encoding.Unicode);

                BrExTreeSerializer serializer = new BrExTreeSerializer();

                serializer.Serialize(explorerTree, writer);

                writer.CloseFile();
            }
            finally
            {
                mLog.DebugFormat("Time serializing the explorer tree: {0}ms",
                    System.Environment.TickCount - ini);
            }
        }

        /// <summary>
        /// Reads the format that WriteExplorerTree writes, using the same serializer and encoding.
        /// The using block closes the file after deserialization, and the timing is logged whether
        /// or not it succeeds.
        /// </summary>
        BrExTree ReadExplorerTree(string filename)
        {
            long ini = System.Environment.TickCount;

            try
            {
                using (Stream fileStream = System.IO.File.OpenRead(filename))
                {
                    PlasticBinaryReader reader = new PlasticBinaryReader(fileStream, Encoding.Unicode);

                    BrExTreeSerializer serializer = new BrExTreeSerializer();

                    return serializer.Deserialize(reader);
                }
            }
            finally
            {
                mLog.DebugFormat("Time deserializing the explorer tree: {0}ms",
                    System.Environment.TickCount - ini);
            }
        }

        void WriteExplorerLayout(BrExLayout explorerLayout, string filename)
        {
            long ini = System.Environment.TickCount;

            try
            {
                // The printer is closed in the inner finally so the layout file is closed even if
                // serialization fails; the outer finally only logs the timing.
                LayoutPrinter printer = new LayoutPrinter(filename);

                try
                {
                    SerializedExplorerLayout serializedLayout =
                        new SerializedExplorerLayout(explorerLayout, explorerLayout.Size);

                    serializedLayout.Serialize(printer);
                }
                finally
                {
                    if (printer != null)
                        printer.Close();
                }
            }
            finally
            {
                mLog.DebugFormat("Time serializing the Branch Explorer layout: {0}ms",
                    System.Environment.TickCount - ini);
            }
        }

        /// <summary>
        /// When options is null the default start applies; otherwise StartDate is used without
        /// checking any enabled flag.
        /// </summary>
        long GetStartDateTimeInTicks(DisplayOptions options)
        {
            if (options == null)
                return DEFAULT_START_DATETIME;

            return options.StartDate.Ticks;
        }

        /// <summary>
        /// The end date is used only when options exist and EndDateEnabled is set; in every other
        /// case the default of -1 is returned.
        /// </summary>
        long GetEndDateTimeInTicks(DisplayOptions options)
        {
            if (options == null || !options.EndDateEnabled)
                return DEFAULT_END_DATETIME;

            return options.EndDate.Ticks;
        }

        static readonly Codice.LogWrapper.ILog mLog = Codice.LogWrapper.LogManager.GetLogger("BranchExplorer");

        /// <summary>
        /// Default start ticks, taken from a fixed UTC date and used when no DisplayOptions are
        /// given.
        /// </summary>
        static readonly long DEFAULT_START_DATETIME = new DateTime(1999, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
        static readonly long DEFAULT_END_DATETIME = -1;
    }
}
