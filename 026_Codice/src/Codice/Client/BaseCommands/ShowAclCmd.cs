/*
 * Prints the access control list of each object spec passed as an argument. Execute checks the
 * options and looks up the current workspace and repository, which may be missing. For each
 * argument, ShowAcl parses the spec and, for a secured path, can limit it to branch ids taken from
 * --branches. It then asks the spec's server for the ACL and prints it in extended or short form,
 * to the console or to XML. The exit code is 1 when any argument's spec names no server.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Client.BaseCommands.Acl;


namespace Codice.Client.BaseCommands
{
    public class ShowAclCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_SHOWACL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_SHOWACL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_SHOWACL");
        }

        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier Notifier = this;

            string[] Options = { "--extended", "--branches", "--xml", "--encoding" };

            string sErrorToken;
            // Any option outside this list stops the command with exit code 1 before any argument
            // is read.
            if (!CheckCommandOptions.Check(cla, Options, out sErrorToken))
            {
                Notifier.NotifyError(sErrorToken);
                return 1;
            }

            // Both lookups return null instead of failing, and these values are passed on to spec
            // parsing and display.
            WorkspaceInfo currentWk = GetCurrentWorkspace(false);
            RepositoryInfo currentRep = GetCurrentRepository();

            XmlOutputConfig xmlOutputConfig = GetXmlOutputConfig(cla);
            int code = 0;

            string arg;
            while ((arg = cla.ReadArgument()) != null)
            {
                // A return of 1 marks the exit code but the loop goes on, while an exception from
                // ShowAcl stops all remaining arguments.
                if (ShowAcl(
                    currentRep, currentWk, arg, (cla["--extended"] != null), cla["--branches"], xmlOutputConfig) == 1)
                    code = 1;
            }

            // With no arguments the usage text goes to error output, and the exit code stays 0.
            if (cla.ArgumentReadCount() < 1)
            {
                Notifier.NotifyError(GetUsage(cla));
            }

            return code;
        }

        int ShowAcl(RepositoryInfo currentRep, WorkspaceInfo currentWk, string s, bool bShowExtended, string securedPathBranches, XmlOutputConfig xmlOutputConfig)
        {
            ExtendedObjSpec extObjSpec = AclSpecHelper.GetExtendedObjectSpec(currentRep, s);
            string sServer = extObjSpec.Server;
            ObjectSpec ospec = extObjSpec.ObjSpec;

            if ((ospec is SecuredPathSpec) && (securedPathBranches != null))
            {
                // The option holds a comma-separated list, e.g. "main,task1" gives two names that
                // are turned into branch ids; for specs other than secured paths it is ignored.
                string[] securedPathBranchesArrayFromCommandLine = securedPathBranches.Split(',');

                long[] securedBranchIds = AclSpecHelper.TranslateBranchNamesToIds(currentRep, ((SecuredPathSpec)ospec).repSpec, securedPathBranchesArrayFromCommandLine);

                ((SecuredPathSpec)ospec).branches = securedBranchIds;
            }

            // A spec without a server returns 1 without printing anything.
            if (String.IsNullOrEmpty(sServer))
                return 1;


            ObjectInfo oinfo = AclSpecHelper.GetObjectInfo(currentRep, ospec);

            // A spec that resolves to no object throws INCORRECTSPEC, naming the original
            // argument.
            if (oinfo == null)
                throw new CmClientException("INCORRECTSPEC", s);


            bool bGlobal;
            AclInfo aclInfo;
            AclEntry[] arrEa;
            // The security handler of the spec's own server computes the ACL and sets bGlobal,
            // which the short display receives negated.
            CmConnection.Get().GetSecurityHandler(sServer).CalculateAcl(
                oinfo, out aclInfo, out arrEa, out bGlobal);

            if (bShowExtended)
            {
                // Both display classes print through this command's printer, or to the XML file
                // when xmlOutputConfig is not null.
                ExtendedAclDisplayInfo ExtendedAclDisplayInfo =
                    new ExtendedAclDisplayInfo(GetConsolePrinter(), xmlOutputConfig);

                ExtendedAclDisplayInfo.CalcExtendedAclInfo(aclInfo, sServer, currentWk);
                ExtendedAclDisplayInfo.NotifyExtendedAcl();

                return 0;
            }

            ShortAclDisplayInfo shortAclDisplayInfo =
                new ShortAclDisplayInfo(GetConsolePrinter(), xmlOutputConfig);


            shortAclDisplayInfo.CalcAclInfo(aclInfo, sServer, currentWk, !(bGlobal));
            shortAclDisplayInfo.NotifyAcl();

            return 0;
        }
    }
}
