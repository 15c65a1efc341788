/*
 * Console command that shows, creates, edits and changes expansion rules of xlinks. Execute checks
 * the options, parses them into user options, resolves the repository of the xlink's parent
 * directory, runs the requested action and prints the resulting xlink as "path --> data". Create
 * and edit first turn the user's branch, changeset or label spec into a changeset spec that must
 * exist, trying a changeset spec, then a branch, then a label. Show and the rule actions skip that
 * step.
 */
using System.IO;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.Client.BaseCommands.Parameters;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// XLink command is used to create, edit and show Xlinks.
    /// </summary>
    public class XLinkCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_XLINK");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_XLINK");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_XLINK");
        }

        /// <summary>
        /// Returns 1 for bad options, unparsable options or an action that yields no xlink, and 0
        /// after printing the xlink.
        /// </summary>
        public override int Execute(Common.CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string errorMessage;
            // Only the listed switches are accepted; anything else fails the check with a message.
            if (!CheckCommandOptions.Check(cla, new string[] {
                    "-e", "--edit",
                    "-w", "--writable",
                    "--relativeserver",
                    "-rs",
                    "--relativerepository",
                    "-rr",
                    "-s",
                    "--show",
                    "-ar",
                    "--addrules",
                    "-dr",
                    "--deleterules"}, out errorMessage))
            {
                // The error is followed by the usage text so the user sees the valid syntax.
                notifier.NotifyError(errorMessage);
                notifier.NotifyError(GetUsage(
                    cla));
                return 1;
            }

            XlinkParameters xlinkParams = new XlinkParameters();
            XlinkUserOptions userOptions = xlinkParams.GetUserOptions(cla);

            // A null result means the options could not be parsed into an action; only the usage
            // is printed.
            if (userOptions == null)
            {
                notifier.NotifyError(GetUsage(
                    cla));
                return 1;
            }

            userOptions.Path = Platform.GetPath(userOptions.Path);

            // The parent repository comes from the directory holding the xlink, not from the xlink
            // path itself.
            string parentPath = Path.GetDirectoryName(userOptions.Path);
            RepositoryInfo parentRepInfo = GetRepositoryFromPath(parentPath);

            // A null xlink means the action failed or was rejected; any message was already sent
            // inside PerformAction.
            ClientXlink xlink = PerformAction(
                notifier, userOptions, parentRepInfo);
            if (xlink == null)
                return 1;

            PrintXlinkInfo(
                notifier, userOptions.Path, parentRepInfo, xlink, new BranchResolver());

            return 0;
        }

        /// <summary>
        /// Dispatches on the action. Show and rule changes return at once; create and edit need a
        /// resolved changeset spec and full parameters first, and writable xlinks are only allowed
        /// with root "/".
        /// </summary>
        static ClientXlink PerformAction(
            ICmdNotifier notifier, XlinkUserOptions userOptions,
            RepositoryInfo parentRepInfo)
        {
            XLinkCmdImpl impl = new XLinkCmdImpl(notifier);
            switch (userOptions.Action)
            {
                case XlinkAction.Show:
                    return impl.GetXlink(userOptions.Path);
                case XlinkAction.AddRules:
                    return impl.AddXlinkExpansionRules(
                        userOptions.Path, userOptions.Rules, parentRepInfo);
                case XlinkAction.DeleteRules:
                    return impl.RemoveXlinkExpansionRules(
                        userOptions.Path, userOptions.Rules, parentRepInfo);
            }

            // Resolving the spec may throw when the branch, label or changeset does not exist.
            ChangesetSpec csetSpec = GetChangesetSpec(
                parentRepInfo, userOptions.Path, userOptions.BranchOrCsetOrLabel);

            XLinkCmdImpl.XlinkParams xlinkParams = BuildXlinkParams(
                userOptions, csetSpec, impl, parentRepInfo);

            // Checked after parameters are built, so for a changeset-only edit the writable flag
            // and root come from the existing xlink.
            if (xlinkParams.bWritable &&
                xlinkParams.rootPath != "/")
            {
                notifier.NotifyMessage(
                    "Only xlinks to root (/) are currently supported for writable Xlinks");
                return null;
            }

            switch (userOptions.Action)
            {
                case XlinkAction.Create:
                    return impl.CreateXlink(xlinkParams);
                case XlinkAction.Edit:
                case XlinkAction.CsetEdit:
                    return impl.EditXlink(xlinkParams);
            }

            // Any action not handled in either switch yields null, which Execute turns into exit
            // code 1.
            return null;
        }

        /// <summary>
        /// Fills the parameters passed to the implementation from the path, changeset spec and
        /// parent repository, plus link settings taken from either the user or the existing xlink.
        /// </summary>
        static XLinkCmdImpl.XlinkParams BuildXlinkParams(
            XlinkUserOptions userOptions, ChangesetSpec csetSpec,
            XLinkCmdImpl impl, RepositoryInfo parentRepInfo)
        {
            XLinkCmdImpl.XlinkParams xlinkParams = new XLinkCmdImpl.XlinkParams();

            xlinkParams.path = userOptions.Path;
            xlinkParams.csetSpec = csetSpec;
            xlinkParams.parentRepInfo = parentRepInfo;

            // Changeset-only edit keeps the existing xlink's root, writable and relative flags,
            // changes only the changeset, and leaves expansion rules unset.
            if (userOptions.Action == XlinkAction.CsetEdit)
            {
                ClientXlink xlink = impl.GetXlink(xlinkParams.path);

                xlinkParams.rootPath = xlink.Root;
                xlinkParams.bWritable = xlink.Writable;
                xlinkParams.bRelativeServer = xlink.RelativeServer;
                xlinkParams.bRelativeRepository = xlink.RelativeRepository;

                return xlinkParams;
            }

            xlinkParams.rootPath = userOptions.RootPath;
            xlinkParams.bWritable = userOptions.bWritable;
            xlinkParams.bRelativeRepository = userOptions.bRelativeRepository;
            xlinkParams.bRelativeServer = userOptions.bRelativeServer;

            // Rules are parsed against both the parent repository spec and the target changeset's
            // repository spec.
            xlinkParams.expansionRules = new XlinkRulesParser().GetExpansionRules(
                userOptions.Rules, parentRepInfo.GetRepSpec(),
                csetSpec.repSpec, true);

            return xlinkParams;
        }

        /// <summary>
        /// Prints one line like "path --&gt; data", with the data generated relative to the parent
        /// repository.
        /// </summary>
        static void PrintXlinkInfo(
            ICmdNotifier notifier, string path,
            RepositoryInfo parentRepInfo, ClientXlink xlink, BranchResolver brResolver)
        {
            HumanReadableXlinkDataGenerator xlinkDataGen =
                new HumanReadableXlinkDataGenerator(brResolver);

            notifier.NotifyMessage(
                string.Format("{0} --> {1}",
                    path,
                    xlinkDataGen.GetXlinkData(parentRepInfo.GetRepSpec(), xlink)));
        }

        /// <summary>
        /// The spec is generated against the repository of the path itself, while existence is
        /// checked with a resolver on the parent repository. A spec that is not a changeset falls
        /// back to branch and label handling.
        /// </summary>
        static ChangesetSpec GetChangesetSpec(
            RepositoryInfo parentRepInfo, string path, string objSpec)
        {
            SpecGenerator specGenerator = new SpecGenerator(
                GetRepositoryFromPath(path));

            ChangesetSpec csetSpec = specGenerator.GenChangesetSpec(
                false, objSpec);

            SpecResolver specResolver = new SpecResolver(parentRepInfo);

            if (csetSpec == null)
                return GetChangesetSpecFromBranchOrMarkerSpec(
                    specGenerator, specResolver, path, objSpec);

            // A changeset spec must name an existing changeset, otherwise CHANGESET_DOESNTEXIST is
            // thrown with its number.
            if (ExistChangeset(specResolver, csetSpec))
                return csetSpec;

            throw new CmException(
                "CHANGESET_DOESNTEXIST",
                csetSpec.csNumber);
        }

        /// <summary>
        /// Tries a branch spec first and then a label spec, mapping either to the changeset stored
        /// in its info and checking that changeset exists. A spec that is neither goes to
        /// ExceptIncorrectSpec.
        /// </summary>
        static ChangesetSpec GetChangesetSpecFromBranchOrMarkerSpec(
            SpecGenerator specGenerator, SpecResolver specResolver,
            string path, string objSpec)
        {
            ChangesetSpec csetSpec = new ChangesetSpec();

            // The branch spec is generated with true and the label spec below with false for the
            // same first argument.
            BranchSpec brSpec = specGenerator.GenBranchSpec(true, objSpec);
            if (brSpec != null)
            {
                csetSpec.repSpec = brSpec.repSpec;
                csetSpec.csNumber = GetChangesetNumberFromBranchSpec(
                    path, brSpec);

                CheckChangesetSpec(
                    specResolver, csetSpec, brSpec.brName, csetSpec.csNumber);

                return csetSpec;
            }

            MarkerSpec markerSpec = specGenerator.GenMarkerSpec(false, objSpec);
            if (markerSpec == null)
                specGenerator.ExceptIncorrectSpec(objSpec);

            csetSpec.repSpec = markerSpec.repSpec;
            csetSpec.csNumber = GetChangesetNumberFromMarkerSpec(
                path, markerSpec);

            CheckChangesetSpec(
                specResolver, csetSpec, markerSpec.markerName, csetSpec.csNumber);

            return csetSpec;
        }

        /// <summary>
        /// Throws LABEL_DOESNTEXIST when the spec does not resolve to label info, otherwise returns
        /// the label's changeset number.
        /// </summary>
        static long GetChangesetNumberFromMarkerSpec(string path, MarkerSpec lbSpec)
        {
            MarkerInfo markerInfo = GetObjectInfoFromSpec(path, lbSpec) as MarkerInfo;
            if (markerInfo == null)
                throw new CmException(
                    "LABEL_DOESNTEXIST", lbSpec.markerName);

            return markerInfo.Changeset;
        }

        /// <summary>
        /// Throws BRANCH_DOESNOTEXIST when the spec does not resolve to branch info; the type
        /// differs from the label case.
        /// </summary>
        static long GetChangesetNumberFromBranchSpec(string path, BranchSpec brSpec)
        {
            BranchInfo branchInfo = GetObjectInfoFromSpec(path, brSpec) as BranchInfo;
            if (branchInfo == null)
                throw new CmClientException(
                    "BRANCH_DOESNOTEXIST", brSpec.brName);

            return branchInfo.Changeset;
        }

        /// <summary>
        /// Resolves against the repository of the path's parent directory with a new resolver;
        /// callers cast the result, and a wrong type counts as not found.
        /// </summary>
        static ObjectInfo GetObjectInfoFromSpec(string path, ObjectSpec spec)
        {
            string directoryPath = Path.GetDirectoryName(path);
            RepositoryInfo parentRepInfo = GetRepositoryFromPath(
                directoryPath);

            SpecResolver specResolver = new SpecResolver(parentRepInfo);
            return specResolver.GetObjectInfoFromSpec(spec);
        }

        /// <summary>
        /// Names the branch or label and its changeset in the error, for example a branch whose
        /// changeset 42 cannot be found.
        /// </summary>
        static void CheckChangesetSpec(
            SpecResolver specResolver,
            ChangesetSpec csetSpec, string name, long csetId)
        {
            if (ExistChangeset(specResolver, csetSpec))
                return;

            throw new CmClientException(
                "BRANCH_OR_MARKER_CHANGESET_DOESNTEXIST", name, csetId);
        }

        /// <summary>
        /// A changeset exists when the resolver returns any info for its spec.
        /// </summary>
        static bool ExistChangeset(SpecResolver specResolver, ChangesetSpec csetSpec)
        {
            return specResolver.GetObjectInfoFromSpec(csetSpec) != null;
        }
    }
}
