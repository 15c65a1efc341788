/*
 * Builds annotations for a revision, either per line for files or per entry for directories, and
 * can add the local workspace file as the newest node. The entry points resolve the revision from
 * a spec string, map it to a remote repository, or take it as given, and all of them reach
 * InternalExecuteAnnotate. InternalExecuteAnnotate records statistics around CalculateAnnotations,
 * which fetches the annotate graph, sorts its nodes, puts a local node first when a local path is
 * given, and passes the nodes to the directory or file walker. For a workspace file that came from
 * an applied shelve, the graph starts at the shelve's base revision. The extended variants add an
 * owner name, a branch name and "branch#changeset" text to each line.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Codice.Client.BaseCommands.Annotate;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Client.Differences;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.Client.BaseCommands
{
    public class AnnotateCmdImpl : CmdImpl
    {
        public AnnotateCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// An invalid local path is not an error here; it is dropped and the revision is annotated
        /// without a local node.
        /// </summary>
        public List<AnnotateInfo> Annotate(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string localPath,
            bool bEnableStats,
            string comparisonMethod,
            string encodingMethod)
        {
            return AnnotateRevision(
                repSpec,
                revInfo,
                null, // extension
                IsValidLocalPath(localPath, revInfo) ? localPath : null,
                bEnableStats,
                comparisonMethod,
                encodingMethod);
        }

        internal void SolveAnnotateSpec(
            string revSpec,
            string localPath,
            out RevisionInfo revInfo,
            out RepositorySpec repSpec)
        {
            // An empty spec returns null for both outputs, which makes the later annotate step
            // return an empty or null result instead of failing.
            if (string.IsNullOrEmpty(revSpec))
            {
                repSpec = null;
                revInfo = null;
                return;
            }

            SpecGenerator specgen = new SpecGenerator();
            SpecResolver resolver = new SpecResolver();

            BaseRevSpec baseRevSpec = specgen.GenRevSpec(false, revSpec);
            revInfo = resolver.GetObjectInfoFromSpec(baseRevSpec) as RevisionInfo;

            // Throws when the spec resolves to no revision or to a binary file, naming the local
            // path if one was given, else the spec.
            CheckRevInfo(localPath, revInfo, revSpec);

            repSpec = baseRevSpec.repSpec;
        }

        public List<AnnotateInfo> AnnotateOnServer(
            string remoteRepSpec, RepositorySpec repSpec,
            RevisionInfo revInfo, string localPath, bool bEnableStats,
            string comparisonMethod, string encodingMethod)
        {
            SpecGenerator specGen = new SpecGenerator();
            RepositorySpec remoteSpec = specGen.GenRepositorySpec(false, remoteRepSpec);

            RevisionSpecResolver specResolver = new RevisionSpecResolver();
            // Maps the local revision to its counterpart in the remote repository and throws
            // REVISION_CANNOT_BE_FOUND_ON_REP when there is none.
            RevisionInfo remoteRevInfo = specResolver.GetRemoteRevInfo(
                repSpec, remoteSpec, revInfo);

            if (remoteRevInfo == null)
            {
                throw new CmClientException(
                    "REVISION_CANNOT_BE_FOUND_ON_REP",
                    localPath,
                    remoteRepSpec);
            }

            return AnnotateRevision(
                remoteSpec,
                remoteRevInfo,
                null, // extension
                IsValidLocalPath(localPath, revInfo) ? localPath : null,
                bEnableStats,
                comparisonMethod,
                encodingMethod);
        }

        internal List<AnnotatedLine> AnnotateWithExtendedInfo(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string extension,
            string localPath,
            string comparisonMethod,
            string encodingMethod)
        {
            // Statistics are always disabled in this overload, and the extension is passed through
            // to the file walker.
            List<AnnotateInfo> rawAnnotations =
                AnnotateRevision(repSpec, revInfo, extension, localPath, false,
                comparisonMethod, encodingMethod);

            return BuildAnnotationsWithBranchAndOwner(repSpec, rawAnnotations);
        }

        public List<AnnotatedLine> AnnotateWithExtendedInfo(
            string revSpec, string extension,
            string localPath, bool bEnableStats,
            string comparisonMethod, string encodingMethod)
        {
            RevisionInfo revInfo;
            RepositorySpec repSpec;
            SolveAnnotateSpec(revSpec, localPath, out revInfo, out repSpec);

            List<AnnotateInfo> rawAnnotations =
                AnnotateRevision(repSpec, revInfo, extension, localPath, bEnableStats,
                comparisonMethod, encodingMethod);

            return BuildAnnotationsWithBranchAndOwner(repSpec, rawAnnotations);
        }

        internal List<AnnotatedLine> AnnotateWithExtendedInfo(
            RevisionInfo revInfo,
            RepositorySpec repSpec,
            string comparisonMethod,
            string encodingMethod,
            IDataDecryptor decryptor)
        {
            // Uses no extension and no local path and carries the decryptor, so only repository
            // revisions are annotated.
            List<AnnotateInfo> rawAnnotations = InternalExecuteAnnotate(
                revInfo, null, null, repSpec, comparisonMethod, encodingMethod, false, decryptor);

            return BuildAnnotationsWithBranchAndOwner(repSpec, rawAnnotations);
        }

        internal List<AnnotateInfo> Annotate(
            RevisionInfo revInfo,
            RepositorySpec repSpec,
            bool bEnableStats,
            string comparisonString,
            string encodingString)
        {
            return InternalExecuteAnnotate(
                revInfo, null, null, repSpec, comparisonString, encodingString, bEnableStats, null);
        }

        List<AnnotateInfo> InternalExecuteAnnotate(
            RevisionInfo revInfo,
            string extension,
            string localPath,
            RepositorySpec repSpec,
            string comparisonString,
            string encodingString,
            bool bEnableStats,
            IDataDecryptor decryptor)
        {
            // A missing repository or revision gives an empty list rather than null, unlike
            // AnnotateRevision's early return.
            if (repSpec == null || revInfo == null)
                return new List<AnnotateInfo>();

            bool bIsDirectory = revInfo.Type == EnumRevisionType.enDirectory;

            AnnotatePerformanceStats stats = new AnnotatePerformanceStats(
                mCmdNotifier, bEnableStats);
            // Statistics are printed in the finally block, so they appear even when the
            // calculation throws.
            stats.Init();
            try
            {
                return CalculateAnnotations(
                    revInfo, extension, localPath, repSpec, comparisonString,
                    encodingString, bIsDirectory, decryptor);
            }
            finally
            {
                stats.PrintStats(bIsDirectory);
            }
        }

        List<AnnotateInfo> AnnotateRevision(
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            string extension,
            string localPath,
            bool bEnableStats,
            string comparisonString,
            string encodingString)
        {
            // Returns null only when there is neither a local path nor a revision.
            if (string.IsNullOrEmpty(localPath) && revInfo == null)
                return null;

            try
            {
                return InternalExecuteAnnotate(
                    revInfo, extension, localPath, repSpec, comparisonString,
                    encodingString, bEnableStats, null);
            }
            catch(CmException ex)
            {
                // Replaces the generic binary-file error with one that names the local path; every
                // other CmException is rethrown unchanged.
                if (ex.KeyMessage == "CANT_DIFF_BINARY_FILES_GENERIC")
                    throw new CmException("CANT_DIFF_BINARY_FILES", localPath);

                throw;
            }
        }

        static void CheckRevInfo(string localPath, RevisionInfo revInfo, string revSpec)
        {
            if (revInfo == null)
            {
                throw new CmException("GET_REVINFO",
                    string.IsNullOrEmpty(localPath) ? revSpec : localPath);
            }

            if (revInfo.Type == EnumRevisionType.enBinaryFile)
            {
                throw new CmException("CANT_DIFF_BINARY_FILES",
                    string.IsNullOrEmpty(localPath) ? revSpec : localPath);
            }
        }

        static List<AnnotateInfo> CalculateAnnotations(
            RevisionInfo revInfo,
            string extension,
            string localPath,
            RepositorySpec repSpec,
            string comparisonString,
            string encodingString,
            bool bIsDirectory,
            IDataDecryptor decryptor)
        {
            int iEnterTime = Environment.TickCount;

            IItemHandler itemHandler = CmConnection.Get().GetItemHandler(repSpec.Server);

            AnnotateNode graph = GetAnnotate(revInfo, localPath, itemHandler);

            // The timer covers only fetching the graph, including the shelve base lookup, and not
            // sorting or walking it.
            StatTimer.UpdateTimer(StatTimer.KnownTimers.timerObtainAncestors, iEnterTime);

            List<AnnotateNode> sortedNodes = AnnotateGraph.GetSortedNodes(graph);

            // The local node is inserted before counting, so NumRevisions includes it.
            AddLocalNode(localPath, sortedNodes);

            StatTimer.AddAmount(StatTimer.KnownAmounts.NumRevisions, sortedNodes.Count);

            // Directory walks receive neither the local path nor the encoding settings, and
            // AddLocalNode has already skipped directory graphs.
            if(bIsDirectory)
            {
                RepositoryInfo repInfo =
                    RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

                return AnnotateDirectoryWalker.GetAnnotations(
                    itemHandler, sortedNodes, repInfo);
            }

            ComparisonMethodTypes compMethod;
            // The success flag is ignored, so an unrecognised comparison string continues with
            // whatever value TryGetTypeFromString leaves in compMethod.
            ComparisonMethod.TryGetTypeFromString(
                comparisonString, out compMethod);

            return AnnotateFileWalker.GetAnnotations(
                itemHandler, sortedNodes, extension, localPath, repSpec,
                compMethod, EncodingManager.GetEncodingFromType(encodingString),
                decryptor);
        }

        static AnnotateNode GetAnnotate(
            RevisionInfo revInfo, string localPath, IItemHandler itemHandler)
        {
            if (!String.IsNullOrEmpty(localPath))
            {
                string workspacePath = Platform.GetSymLinkPath(localPath);
                RevisionInfo baseRevInfo;
                // A symlinked workspace path is resolved first, and a shelve base revision found
                // there replaces the requested revision as the graph's start.
                if (TryGetBaseRevisionBeforeApplyingShelve(workspacePath, out baseRevInfo))
                    revInfo = baseRevInfo;
            }

            // A negative item id gives a single-node graph with no ancestors and no server call.
            if (revInfo.ItemId < 0)
            {
                return new AnnotateNode() {
                    RevInfo = revInfo,
                    Ancestors = new List<AnnotateNode>()
                };
            }

            return itemHandler.GetAnnotate(revInfo);
        }

        /// <summary>
        /// Returns false when the path is outside a workspace, has no changed node, is not from a
        /// shelve, or was added. Otherwise it returns a base revision taken, in this order, from
        /// the replaced revision, from the changed revision when it has a parent, or from the file
        /// on disk.
        /// </summary>
        static bool TryGetBaseRevisionBeforeApplyingShelve(
            string workspacePath, out RevisionInfo revInfo)
        {
            revInfo = null;

            IWorkspaceHandler wkHandler =
                CmConnection.Get().GetWorkspaceHandler();

            WorkspaceInfo wkInfo = wkHandler.GetWorkspaceFromPath(workspacePath);

            if (wkInfo == null)
                return false;

            IWorkspaceTreeHandler wkTreeHandler =
                CmConnection.Get().GetWorkspaceTreeHandler();

            Codice.Client.Commands.Tree.TreeChangedNode changedNode =
                wkTreeHandler.GetChangedNodeForPath(wkInfo, workspacePath);

            if (changedNode == null)
                return false;

            if (!IsShelveRevision(changedNode.RevInfo))
                return false;

            if (changedNode.Added)
                return false;

            if (changedNode.Replaced)
            {
                revInfo = TreeOperations.CheckoutRevision(
                    changedNode.ReplacedRevInfo, -1);
                return true;
            }

            if (changedNode.RevInfo.ParentId != -1)
            {
                revInfo = TreeOperations.CheckoutRevision(
                    changedNode.RevInfo, -1);

                // ParentId is set again from the changed node so the returned revision keeps that
                // parent.
                revInfo.ParentId = changedNode.RevInfo.ParentId;
                return true;
            }

            revInfo = BuildLocalRevisionInfo(
                changedNode.RevInfo.RepId, workspacePath);

            return true;
        }

        /// <summary>
        /// BranchId -1 is what marks a shelve revision here; BuildLocalRevisionInfo uses the same
        /// value for local revisions.
        /// </summary>
        static bool IsShelveRevision(RevisionInfo revInfo)
        {
            return revInfo.BranchId == -1;
        }

        static List<AnnotatedLine> BuildAnnotationsWithBranchAndOwner(
            RepositorySpec repSpec, List<AnnotateInfo> rawAnnotations)
        {
            if (rawAnnotations == null || rawAnnotations.Count == 0)
                return new List<AnnotatedLine>();

            BranchNameResolver branchNameResolver =
                repSpec == null ? null : new BranchNameResolver(
                    RepositorySpecResolverProvider.Get().GetRepInfo(repSpec));

            string owner, branch, changeset;
            List<AnnotatedLine> linesInfo = new List<AnnotatedLine>();
            // Lines with no revision get a placeholder revision with changeset 0, branch 0 and an
            // empty comment, which changes the input annotations so callers can read info.Rev
            // without a null check.
            foreach(AnnotateInfo info in rawAnnotations)
            {
                owner = string.Empty;
                branch = string.Empty;
                changeset = string.Empty;

                if (info.Rev != null)
                {
                    owner = UserInfo.Get().GetNameFromSeidOnServer(
                        repSpec.Server, info.Rev.Owner);
                    // Branch and changeset text are filled only for revisions that are not checked
                    // out and have a branch, so local and shelve lines keep empty strings. For
                    // example, branch "/main" with changeset 42 becomes "/main#42".
                    if(!info.Rev.CheckedOut && info.Rev.BranchId != -1)
                    {
                        branch = branchNameResolver.GetProtectedBranchName(info.Rev.BranchId);
                        changeset = info.Rev.Changeset == -1 ?
                            string.Empty : string.Format("{0}#{1}", branch, info.Rev.Changeset);
                    }
                }
                else
                {
                    info.Rev = new RevisionInfo();
                    info.Rev.Changeset = 0;
                    info.Rev.BranchId = 0;
                    info.Rev.Comment = string.Empty;
                }

                linesInfo.Add(new AnnotatedLine(owner, branch, changeset, info));
            }
            return linesInfo;
        }

        /// <summary>
        /// Prepends a node for the local file, which has the previous first node as its only
        /// ancestor. When the list is empty, the local node has no ancestors.
        /// </summary>
        static void AddLocalNode(string localPath, IList orderedNodes)
        {
            if (string.IsNullOrEmpty(localPath))
                return;

            // get typed option to avoid class cast exception
            AnnotateNode firstNode = orderedNodes.Count > 0 ?
                orderedNodes[0] as AnnotateNode : null;

            // don't have to insert local node if it is a directory
            if (firstNode != null && firstNode.RevInfo.Type == EnumRevisionType.enDirectory)
                return;

            AnnotateNode localNode = new AnnotateNode();
            if (firstNode != null)
            {
                localNode.Ancestors = new List<AnnotateNode>();
                localNode.Ancestors.Add(firstNode);
            }

            // Revisions between shelve and base revision do not have repId
            RepId repId = firstNode == null ? RepId.Invalid :
                firstNode.RevInfo.RepId;

            localNode.RevInfo = BuildLocalRevisionInfo(repId, localPath);

            orderedNodes.Insert(0, localNode); // Make sure initial node is the local revision node
        }

        /// <summary>
        /// Id, Changeset and BranchId of -1, together with CheckedOut true, mark the local
        /// revision. Its owner is the current user, and its timestamp, size and hash come from the
        /// file on disk.
        /// </summary>
        static RevisionInfo BuildLocalRevisionInfo(RepId repId, string localPath)
        {
            RevisionInfo localRev = new RevisionInfo();
            localRev.Id = -1;
            localRev.CheckedOut = true;
            localRev.RepId = repId;
            localRev.Changeset = -1;
            localRev.BranchId = -1;
            localRev.Owner = UserInfo.Get().GetCurrentSEID();
            localRev.UtcTimeStamp = BaseServices.GetLastWriteTimeUtc(localPath);

            BaseServices.CalcFileInfo(localPath, out localRev.Size, out localRev.Hash);

            return localRev;
        }

        /// <summary>
        /// An empty path counts as valid. With a known revision, a directory revision is always
        /// valid and a file must exist on disk. With no revision, an existing file is valid, an
        /// existing directory throws CMD_ERROR_PRIVATE_ITEM, and anything else is invalid.
        /// </summary>
        static bool IsValidLocalPath(string localPath, RevisionInfo revInfo)
        {
            if (string.IsNullOrEmpty(localPath))
                return true;

            if (revInfo != null)
            {
                if (revInfo.Type == EnumRevisionType.enDirectory)
                    return true;

                return BaseServices.FileExists(localPath);
            }

            if (BaseServices.FileExists(localPath))
                return true;

            if (BaseServices.DirectoryExists(localPath))
            {
                throw new CmException(
                    "CMD_ERROR_PRIVATE_ITEM", localPath);
            }

            return false;
        }
    }
}
