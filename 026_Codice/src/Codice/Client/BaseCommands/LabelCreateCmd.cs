/*
 * Creates a label on a changeset, or applies an existing label to it. Execute checks the options
 * and arguments: a label name plus an optional changeset spec or path, or a --changeset number. It
 * then resolves the label spec, the changeset spec, the workspace, the repository and the
 * changeset number, in that order. A label not yet in the repository is created through
 * LabelCreator, optionally across xlinked repositories. An existing label can get a new comment
 * and is applied to the changeset through Labeler. Usage errors return 1 and success returns 0,
 * while resolution failures surface as CmException.
 */
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class LabelCreateCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_LABEL_CREATE");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_LABEL_CREATE");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_LABEL_CREATE");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] validOptions = new string[]
            {
                "--allxlinkedrepositories",
                "-s",
                "--changeset"
            };

            string error;
            if (!CheckCommandOptions.Check(cla, validOptions, out error))
            {
                notifier.NotifyError(error);
                return 1;
            }

            // -s and --allxlinkedrepositories are synonyms.
            bool bApplyToXlinkedRepositories = (cla["-s"] != null) ||
                (cla["--allxlinkedrepositories"] != null);
            // -1 marks that --changeset was not given; a value that is not a number makes
            // long.Parse throw.
            long specChangesetNumberFromOptions = (cla["--changeset"] != null) ?
                long.Parse(cla["--changeset"]) : -1;

            string labelName = cla.ReadArgument();
            string specOrPath = cla.ReadArgument();

            if (string.IsNullOrEmpty(labelName))
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // A positional spec or path and --changeset both name a changeset, so giving both is a
            // usage error.
            if (!string.IsNullOrEmpty(specOrPath) && specChangesetNumberFromOptions != -1)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            // A third positional argument is a usage error.
            if (cla.ReadArgument() != null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            SpecGenerator specGenerator = new SpecGenerator();
            MarkerSpec labelSpec = GetLabelSpec(labelName, specGenerator);
            ChangesetSpec changesetSpec = GetChangesetSpec(
                specOrPath, specChangesetNumberFromOptions, specGenerator);

            // When the second argument did not parse as a changeset spec, it is taken as a path
            // and made absolute; otherwise the workspace and repository are looked up from the
            // current directory.
            string path = (changesetSpec == null && !string.IsNullOrEmpty(specOrPath)) ?
                System.IO.Path.GetFullPath(specOrPath) :
                CurrentDirectory.Get();

            WorkspaceInfo wkInfo = GetWorkspaceFromPath(path, false);

            // Only a path argument forces the label's repository to match the repository found at
            // that path.
            bool bNeedToCheckPathRepo = (changesetSpec == null) && !string.IsNullOrEmpty(specOrPath);

            RepositoryInfo repInfo = GetRepositoryInfo(labelSpec, changesetSpec, path, bNeedToCheckPathRepo);

            // Without a changeset spec, the label goes on the changeset that the workspace has
            // loaded.
            long csetId = GetChangeset(wkInfo, changesetSpec);

            string label = labelSpec.markerName;
            string comment = GetComment(cla);

            SpecResolver specResolver = new SpecResolver(repInfo);
            // Whether the label already exists decides between creating a new label and reusing
            // the existing one.
            MarkerInfo existingLabel = specResolver.ResolveMarkerSpec(labelSpec);

            if (existingLabel == null)
            {
                LabelCreator.MkLabel(repInfo, label, csetId, comment);

                if (bApplyToXlinkedRepositories)
                {
                    // With no changeset spec, the xlinks come from the workspace's loaded tree;
                    // with one, they come from that changeset's tree in the repository.
                    var xlinks = (changesetSpec == null) ?
                        GetLoadedXlinksOnWorkspace(wkInfo) :
                        BuildBaseCommands().GetXlinksInChangesetTree(repInfo, csetId);

                    LabelCreator.MkLabelInAllXlinkedRepositories(label, comment, xlinks);
                }

                return 0;
            }

            // An empty or missing comment leaves the existing label's comment unchanged.
            if (!string.IsNullOrEmpty(comment))
            {
                existingLabel.Comment = comment;
                Labeler.UpdateComment(repInfo, existingLabel);
            }

            // An existing label is applied to csetId instead of being recreated; xlinked
            // repositories are handled only when the label is created.
            Labeler.LabelChangeset(notifier,repInfo.GetRepSpec(), wkInfo, existingLabel.Id, csetId);

            return 0;
        }

        /// <summary>
        /// Chooses the label's repository. Differing repository specs in the changeset and label
        /// specs throw REPSPECS_DONT_MATCH. A repository named in the changeset spec is taken
        /// first, then the one at path. If a path argument was given, the label's repspec must
        /// match that repository, which is then returned. Otherwise a repspec in the label spec
        /// wins, and if no repository is found at all, CmException is thrown.
        /// </summary>
        static RepositoryInfo GetRepositoryInfo(
            MarkerSpec labelSpec, ChangesetSpec csetSpec,
            string path, bool bNeedToCheckPathRepo)
        {
            RepositoryInfo path_repInfo = null;

            if (csetSpec == null && labelSpec == null)
            {
                path_repInfo = GetRepositoryFromPath(path);
                if (path_repInfo == null)
                    throw new CmException("COULDNT_GET_REPOSITORY_FROM_PATH", path);
            }

            if (csetSpec != null && csetSpec.repSpec != null &&
                labelSpec != null && labelSpec.repSpec != null &&
                !csetSpec.repSpec.Equals(labelSpec.repSpec))
            {
                throw new CmException("REPSPECS_DONT_MATCH");
            }

            if (csetSpec != null && csetSpec.repSpec != null)
                path_repInfo = RepositorySpecResolverProvider.Get().
                    GetRepInfo(csetSpec.repSpec);

            if (path_repInfo == null)
                path_repInfo = GetRepositoryFromPath(path);

            if (path_repInfo != null && bNeedToCheckPathRepo)
            {
                if (labelSpec.repSpec != null &&
                    !labelSpec.repSpec.EqualsToRepInfo(path_repInfo))
                    throw new CmException("REPSPECS_DONT_MATCH");

                return path_repInfo;
            }

            if (labelSpec.repSpec != null)
                return RepositorySpecResolverProvider.Get().GetRepInfo(labelSpec.repSpec);

            if (path_repInfo == null)
                throw new CmException("COULDNT_GET_REPOSITORY_FROM_PATH", path);

            return path_repInfo;
        }

        static RepositoryInfo GetChangesetRepositoryInfo(ChangesetSpec csetSpec, string path)
        {
            if (csetSpec.repSpec != null)
                return RepositorySpecResolverProvider.Get().GetRepInfo(csetSpec.repSpec);

            RepositoryInfo path_repInfo = GetRepositoryFromPath(path);

            if (path_repInfo == null)
                throw new CmException("COULDNT_GET_REPOSITORY_FROM_PATH", path);

            return path_repInfo;
        }

        /// <summary>
        /// With --changeset, the spec holds only that number and no repository; otherwise the
        /// positional argument is parsed, and a null result makes Execute treat it as a path.
        /// </summary>
        static ChangesetSpec GetChangesetSpec(
            string spec, long csNumber, SpecGenerator spg)
        {
            if (csNumber == -1)
                return spg.GenChangesetSpec(false, spec);
            return new ChangesetSpec() { csNumber = csNumber };
        }

        static long GetChangeset(WorkspaceInfo wkInfo, ChangesetSpec csetSpec)
        {
            if (csetSpec != null)
                return csetSpec.csNumber;

            return GetLoadedChangesetOnWorkspace(wkInfo);
        }

        /// <summary>
        /// A name that does not parse as a label spec raises CMD_ERROR_LABEL_INCORRECTMARKERSPEC.
        /// </summary>
        static MarkerSpec GetLabelSpec(string labelName, SpecGenerator spg)
        {
            MarkerSpec label_spec = spg.GenMarkerSpec(false, labelName);
            if (label_spec == null)
            {
                throw new CmException("CMD_ERROR_LABEL_INCORRECTMARKERSPEC", labelName);
            }
            return label_spec;
        }

        static long GetLoadedChangesetOnWorkspace(WorkspaceInfo wkInfo)
        {
            IWorkspaceTreeHandler wktreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            // The workspace must allow standard commands before its loaded changeset is read.
            ApplicableWorkspaceCommandsChecker.CheckCommand(wkInfo, WorkspaceCommandType.Standard);

            return wktreeHandler.
                GetLoadedChangeset(wkInfo);
        }

        static System.Collections.Generic.IList<ClientXlink> GetLoadedXlinksOnWorkspace(WorkspaceInfo wkInfo)
        {
            ApplicableWorkspaceCommandsChecker.CheckCommand(wkInfo, WorkspaceCommandType.Standard);

            IWorkspaceTreeHandler wktreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            WorkspaceXlinkList wkXlinks = wktreeHandler.GetWorkspaceXlinks(wkInfo);

            // A null result makes MkLabelInAllXlinkedRepositories create no labels.
            if (wkXlinks == null)
                return null;

            System.Collections.Generic.List<ClientXlink> result =
                new System.Collections.Generic.List<ClientXlink>();

            // Each WorkspaceXlink is added as a ClientXlink, the type LabelCreator takes.
            foreach (WorkspaceXlink wkXlink in wkXlinks.GetXLinksList())
                result.Add(wkXlink);

            return result;
        }
    }
}
