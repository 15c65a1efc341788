/*
 * Console command that prints the owner of each object spec given as an argument, labelled as user
 * or group. Each spec is parsed, checked for a known repository, and resolved to an ObjectInfo,
 * and its owner SEID is turned into a name on the default server. A spec that can't be parsed or
 * resolved, or that has no owner, gets an error line, and the loop moves on to the next spec.
 */
using System;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class ShowOwner : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_SHOWOWNER");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_SHOWOWNER");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_SHOWOWNER");
        }

        public override int Execute(CommandLineArguments cla)
        {
            // No options are accepted; every argument is read as a spec.
            if (!CheckOptions(cla, new string[0]))
                return 1;

            RepositoryInfo repInfo = BaseConsoleCmd.GetCurrentRepository();

            string spec;
            SpecGenerator specGen = new SpecGenerator();
            while ((spec = cla.ReadArgument()) != null)
            {
                ObjectSpec objSpec = specGen.GetObjectSpec(spec);
                if (objSpec == null)
                {
                    NotifyError(specGen.GetIncorrectSpecError(spec));
                    continue;
                }

                SpecResolver specResolver = new SpecResolver(repInfo);

                // For repository-scoped specs the client must know the repository. An unknown one
                // raises a CmException instead of printing an error line, which leaves the loop.
                if (objSpec is RepObjectSpec)
                    if(specResolver.GetRepInfo(((RepObjectSpec)objSpec).repSpec) == null)
                        throw new CmException("NO_REP_FOR_CLIENT_SPEC",
                            spec, "br:/main/task001@rep:default@localhost:8084");

                ObjectInfo objInfo = specResolver.GetObjectInfoFromSpec(objSpec);
                if (objInfo == null)
                {
                    NotifyError(specGen.GetIncorrectSpecError(spec));
                    continue;
                }

                SEID seid = objInfo.Owner;
                if (seid == null)
                {
                    NotifyError(
                        String.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdErrorNoSuchUser),
                            String.Empty));
                    continue;
                }

                string userName = UserInfo.Get().GetNameFromSeidOnDefaultServer(seid);

                string label = String.Empty;
                // The label comes from SEID.IsGroup, so the same output line tells groups apart
                // from users.
                if (seid.IsGroup)
                    label = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.GroupKey);
                else
                    label = BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.UserKey);

                NotifyMessage(
                    String.Format(BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.CmdMsgOwner),
                                 spec, userName, label));
            }

            // Checked after the loop. Usage is shown and 1 returned only when no argument was read
            // at all. When specs were read, the result is 0 even if every one of them reported an
            // error.
            if (cla.ArgumentReadCount() < 1)
            {
                NotifyMessage(GetUsage(cla));
                return 1;
            }

            return 0;
        }
    }            
}
