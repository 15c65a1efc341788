/*
 * Reverts each item named by a path-with-revision spec back to the requested revision in its
 * workspace. Execute reads every positional argument and passes each one to RevertItem, reporting
 * usage only when no argument was read. RevertItem parses the spec, finds the workspace and the
 * item's current workspace revision, and builds a RevSpec for the same item id on the spec's
 * branch, label or changeset. It resolves that RevSpec to a revision and hands both revisions to
 * RevertCmdImpl. An exception from any item leaves Execute, so later items are not processed.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class RevertCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_REVERT");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_REVERT");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_REVERT");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string itemSpec;
            RepositoryInfo repInfo = GetCurrentRepository();
            SpecGenerator specGen = new SpecGenerator();
            // One resolver, built from the current repository, is shared by all items. Each item's
            // own repository is set on its RevSpec inside RevertItem.
            SpecResolver resolver = new SpecResolver(repInfo);

            while ((itemSpec = cla.ReadArgument()) != null)
            {
                RevertItem(notifier, specGen, resolver, itemSpec);
            }

            // The exit code depends only on whether any argument was read, because per-item
            // failures surface as exceptions rather than results.
            if (cla.ArgumentReadCount() > 0)
                return 0;

            notifier.NotifyError(GetUsage(cla));
            return 1;
        }

        void RevertItem(
            ICmdNotifier notifier,
            SpecGenerator specGen,
            SpecResolver resolver,
            string spec)
        {
            PathUserRevSpec pathUserRevSpec = GetPathUserRevSpec(specGen, spec);
            // The workspace is looked up with the path exactly as written in the spec. The tree
            // and repository lookups below use the path returned by Platform.GetSymLinkPath.
            WorkspaceInfo wkInfo = GetWorkspaceFromPath(pathUserRevSpec.path);
            string path = GetPathFromRevSpec(pathUserRevSpec);
            RevisionInfo changedRevInfo = GetWorkspaceRevisionInfoByPath(wkInfo, path);
            // The item id comes from the current workspace revision, so the target revision is
            // always of the same item, even if the path now refers to it under another name.
            RevSpec revertRevSpec = GetRevSpecFromPathUserRevSpec(pathUserRevSpec, changedRevInfo.ItemId);
            RepositoryInfo repInfo = GetRepositoryFromPath(path);

            // When the path maps to a repository, that repository's spec is put on the RevSpec.
            // Otherwise repSpec keeps whatever new RevSpec() gave it.
            if (repInfo != null)
                revertRevSpec.repSpec = repInfo.GetRepSpec();

            RevisionInfo revertRevInfo = resolver.GetObjectInfoFromSpec(revertRevSpec)
                as RevisionInfo;

            // A spec that resolves to nothing, or to an object that is not a revision, is reported
            // as REVISION_CANT_BE_FOUND with the user's original text.
            if (revertRevInfo == null)
                throw new CmException("REVISION_CANT_BE_FOUND", spec);

            RevertCmdImpl revertCmdImpl = new RevertCmdImpl(notifier);
            revertCmdImpl.Revert(path, wkInfo, changedRevInfo, revertRevInfo, revertRevSpec, spec);
        }

        /// <summary>
        /// Throws REVISION_CANT_BE_FOUND when the path has no tree node or the node carries no
        /// revision, so callers never get null.
        /// </summary>
        static RevisionInfo GetWorkspaceRevisionInfoByPath(
            WorkspaceInfo wkInfo,
            string path)
        {
            Codice.Client.Commands.WkTree.WorkspaceTreeNode wkTreeNode =
                CmConnection.Get().GetWorkspaceTreeHandler().GetWorkspaceTree(
                    wkInfo, path, false
                );

            if (wkTreeNode == null || wkTreeNode.RevInfo == null)
                throw new CmException("REVISION_CANT_BE_FOUND", path);

            return wkTreeNode.RevInfo;
        }

        static string GetPathFromRevSpec(PathUserRevSpec revSpec)
        {
            return Platform.GetSymLinkPath(revSpec.path);
        }

        static PathUserRevSpec GetPathUserRevSpec(
            SpecGenerator specGen,
            string spec)
        {
            PathUserRevSpec result = specGen.GenRevSpec(
                false, spec) as PathUserRevSpec;

            // Any spec that does not parse to a PathUserRevSpec is handed to ExceptIncorrectSpec
            // with the original text.
            if (result == null)
                specGen.ExceptIncorrectSpec(spec);

            return result;
        }

        /// <summary>
        /// A branch or label takes precedence and leaves changesetNumber at -1. Only when both are
        /// empty is csNumber parsed, e.g. "42" gives 42. A spec with none of the three makes
        /// Int64.Parse throw.
        /// </summary>
        static RevSpec GetRevSpecFromPathUserRevSpec(
            PathUserRevSpec revSpec, long itemId)
        {
            RevSpec result = new RevSpec();
            result.itemId = itemId;

            result.brName = revSpec.brName;
            result.lbName = revSpec.lbName;
            result.changesetNumber = -1;
            if (!String.IsNullOrEmpty(revSpec.brName) ||
                (!String.IsNullOrEmpty(revSpec.lbName)))
                return result;

            result.changesetNumber = Int64.Parse(revSpec.csNumber);
            return result;
        }
    }
}
