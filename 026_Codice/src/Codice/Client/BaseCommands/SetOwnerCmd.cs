/*
 * Changes the owner of repository objects to a user or a group. Execute validates the options,
 * resolves the owner name to a SEID on the default server, then parses each remaining argument as
 * an object spec. Each spec goes to SetOwnerCmdImpl, which asks the server's security handler for
 * the change and copies the new owner into the local ObjectInfo. The exit code is 1 for bad
 * options, a missing or unknown owner, or the first object that cannot be resolved, and 0
 * otherwise.
 */
using Codice.CM.Common;
using Codice.CM.Common.Selectors;

using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public class SetOwnerCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SETOWNER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SETOWNER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SETOWNER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;
            string[] options = new string[] { "-user", "--user", "-group", "--group" };
            string errorMsg;

            if (!CheckCommandOptions.Check(cla, options, out errorMsg))
            {
                notifier.NotifyError(errorMsg);
                return 1;
            }

            // Each option is accepted in single- and double-dash form; if both are given, the
            // single-dash value wins.
            string user = cla["-user"] ?? cla["--user"];
            string group = cla["-group"] ?? cla["--group"];
            if (user == null && group == null)
            {
                notifier.NotifyError(GetUsage(cla));
                return 1;
            }

            bool isGroup = false;

            // The user name takes precedence; the group is used only when the user is null or
            // empty, so when both are passed the group is ignored.
            string ownerName = user;
            if (string.IsNullOrEmpty(ownerName))
            {
                ownerName = group;
                isGroup = true;
            }

            SEID owner = UserInfo.Get().GetSeidFromNameOnDefaultServer(ownerName, isGroup);

            if (owner == null)
            {
                notifier.NotifyError(BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.CmdErrorAclNoSuchUserOrGroup, ownerName));
                return 1;
            }

            RepositoryInfo currRepInfo = GetCurrentRepository();
            string argument;
            // Processing stops at the first object that fails, and objects handled before it keep
            // their new owner.
            while ((argument = cla.ReadArgument()) != null)
            {
                SpecGenerator specGen = new SpecGenerator(currRepInfo);
                ObjectSpec spec = specGen.GetObjectSpec(argument);
                if (spec == null)
                    specGen.ExceptIncorrectSpec(argument);

                if (!SetOwnerToObject(notifier, owner, spec, currRepInfo))
                    return 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns false without printing anything when the spec has no server or does not resolve
        /// to an object; Execute turns that into exit code 1.
        /// </summary>
        static bool SetOwnerToObject(ICmdNotifier notifier,
            SEID seid, ObjectSpec spec, RepositoryInfo currRepInfo)
        {
            SpecGenerator specGen = new SpecGenerator();
            string server = specGen.GetServerFromSpec(spec);
            if (string.IsNullOrEmpty(server))
                return false;

            SpecResolver specResolver = new SpecResolver(currRepInfo);
            ObjectInfo objInfo = specResolver.GetObjectInfoFromSpec(spec);
            if (objInfo == null)
                return false;

            SetOwnerCmdImpl impl = new SetOwnerCmdImpl(notifier);
            impl.SetOwner(server, objInfo, seid);
            return true;
        }
    }

    public class SetOwnerCmdImpl : CmdImpl
    {
        public SetOwnerCmdImpl(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        /// <summary>
        /// Rejects workspaces with a CmException. Otherwise it calls Invalidate on the resolver
        /// provider, applies the change on the server, and stores the returned owner id and SEID in
        /// objInfo so callers holding it see the new owner.
        /// </summary>
        public void SetOwner(
            string server, ObjectInfo objInfo, SEID seid)
        {
            if (objInfo is WorkspaceInfo)
            {
                throw new CmException("OPERATION_NOT_APPLICABLE_TO_WORKSPACES");
            }

            RepositorySpecResolverProvider.Invalidate();

            long ownerId = CmConnection.Get().
                GetSecurityHandler(server).SetOwner(objInfo, seid);

            objInfo.FIdOwner = ownerId;
            objInfo.Owner = seid;
        }
    }
}
