/*
 * Console command that sets a user or group as owner of each object spec given on the command
 * line. It reads -user/--user and -group/--group and resolves the chosen name to a SEID on the
 * default server once. For each remaining argument it parses a spec against the current
 * repository, resolves it to an ObjectInfo and passes that with the SEID to SetOwnerCmdImpl. It
 * returns 1 on bad options, when neither name is given, for an unknown user or group, or at the
 * first object that can't be resolved, and 0 once all specs are done.
 */
using System;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class SetOwner : BaseConsoleCmd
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
            // Only these four options are accepted; the short and long forms mean the same.
            if (!CheckOptions(cla, new string[] { "-user", "--user", "-group", "--group" }))
                return 1;

            string userOption = cla["-user"];
            if (userOption == null)
                userOption = cla["--user"];

            string groupOption = cla["-group"];
            if (groupOption == null)
                groupOption = cla["--group"];
            if (userOption == null
                && groupOption == null)
            {
                NotifyMessage(GetUsage(cla));
                return 1;
            }

            // A non-empty user option wins. The group option is used, and looked up as a group,
            // only when the user option is null or empty. Example: --user u1 --group g1 makes user
            // u1 the owner.
            bool bGroupNameUserd = false;

            string name = userOption;
            if (name == null || name == String.Empty)
            {
                name = groupOption;
                bGroupNameUserd = true;
            }

            SEID userSeid = UserInfo.Get().GetSeidFromNameOnDefaultServer(
                name, bGroupNameUserd);
            if (userSeid == null)
            {
                NotifyError(String.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdErrorAclNoSuchUserOrGroup),
                    name));
                return 1;
            }

            RepositoryInfo repInfo = BaseConsoleCmd.GetCurrentRepository();

            string spec;
            // Specs are processed in argument order and processing stops at the first failure, so
            // owners already set on earlier specs stay set.
            while ((spec = cla.ReadArgument()) != null)
            {
                SpecGenerator specGen = new SpecGenerator(repInfo);

                ObjectSpec objSpec = specGen.GetObjectSpec(spec);
                if (objSpec == null)
                    specGen.ExceptIncorrectSpec(spec);

                if (!SetOwnerToObject(userSeid, objSpec, repInfo))
                    return 1;
            }

            return 0;
        }

        bool SetOwnerToObject(SEID seid, ObjectSpec spec, RepositoryInfo currRepInfo)
        {
            SpecGenerator specGen = new SpecGenerator();

            // A spec with no server, or one whose object can't be found, returns false, which
            // makes Execute return 1.
            string server = specGen.GetServerFromSpec(spec);
            if (server == null || server == String.Empty)
                return false;

            ObjectInfo objInfo = new SpecResolver(currRepInfo).GetObjectInfoFromSpec(spec);
            if (objInfo == null)
                return false;
            SetOwnerCmdImpl cmd = new SetOwnerCmdImpl(this);

            cmd.SetOwner(server, objInfo, seid);

            return true;
        }
    }
}
