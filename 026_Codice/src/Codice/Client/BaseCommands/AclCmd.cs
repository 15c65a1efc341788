/*
 * Runs the acl console command, which works in one of two modes. If -inherit names a source
 * object, each free argument is a target that is made to inherit from that source. Otherwise each
 * free argument is an object spec whose permissions are changed from the user, group, allowed,
 * denied and override options. Specs that resolve to a secured path go to SecuredPathCmd, and all
 * other objects go to AclCmdImpl. The options are checked before any argument is read, and each
 * argument is resolved against the current repository unless its spec names another.
 */
using System;

using log4net;

using Codice.Client.BaseCommands.Acl;
using Codice.Client.Common;
using Codice.Client.Commands;

using Codice.CM.Common;

using SEID = Codice.CM.Common.SEID;

namespace Codice.Client.BaseCommands
{
    public class AclCmd : BaseConsoleCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString("CMD_DESCRIPTION_ACL");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString("CMD_USAGE_ACL");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString("CMD_HELP_ACL");
        }

        /// <summary>
        /// Rejects any option outside the accepted list before anything else runs. The presence of
        /// -inherit then decides the mode for every argument in the call.
        /// </summary>
        public override int Execute(CommandLineArguments cla)
        {
            ICmdNotifier notifier = this;

            string[] options = new string[] { "-user", "--user", "-group", "--group", "-allowed",
                "-denied", "-cut", "-cutncpy", "-inherit", "--branches", "--delete",
                "-overrideallowed", "-overridedenied" };

            if (!CheckCommandOptions.Check(
                cla, options, out string errorMessage))
            {
                notifier.NotifyError(errorMessage);
                return (int)BaseCommandsExitCode.Error;
            }

            string inheritanceobj = cla["-inherit"];
            return inheritanceobj != null ?
                InheritFromObjSpec(notifier, cla, inheritanceobj) :
                ChangePermission(notifier, cla);
        }

        /// <summary>
        /// Resolves the source object once and then links each target to it. The server from the
        /// -inherit spec is used for every target, not the server of each target. With no target
        /// arguments nothing is changed, and success is still reported.
        /// </summary>
        static int InheritFromObjSpec(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            string inheritanceobj)
        {
            RepositoryInfo defaultRepInfo = GetCurrentRepository();

            ExtendedObjSpec inheritacionExtObjSpec =
                AclSpecHelper.GetExtendedObjectSpec(defaultRepInfo, inheritanceobj);

            ObjectInfo source = AclSpecHelper.GetObjectInfo(
                defaultRepInfo, inheritacionExtObjSpec.ObjSpec);

            AclCmdImpl aclImpl = new AclCmdImpl(notifier);

            string rawExtendedObjSpec;
            // Each target is resolved on its own, so a failing spec throws before the targets
            // after it are handled.
            while ((rawExtendedObjSpec = cla.ReadArgument()) != null)
            {
                ObjectInfo target = AclSpecHelper.GetObjectInfo(defaultRepInfo, rawExtendedObjSpec);

                aclImpl.InheritFrom(
                    inheritacionExtObjSpec.Server,
                    target,
                    source);
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CommandFinishedSuccesfully));
            return (int)BaseCommandsExitCode.Success;
        }

        /// <summary>
        /// Applies the permission options to each object spec in turn and reports a usage error
        /// only after the loop, when no spec was read. Exceptions from any object stop the loop.
        /// </summary>
        int ChangePermission(
            ICmdNotifier notifier,
            CommandLineArguments cla)
        {
            // Snapshot of the read count taken before the loop, so the check below can tell
            // whether at least one object spec was consumed.
            int argCount = cla.ArgumentReadCount();

            RepositoryInfo defaultRepInfo = GetCurrentRepository();

            string rawExtendedObjSpec;
            while ((rawExtendedObjSpec = cla.ReadArgument()) != null)
            {
                // The call context is reset to the default user for each object before its spec is
                // resolved.
                CmConnection.Get().InitCallContextWithDefaultUser();

                ExtendedObjSpec extObjSpec = AclSpecHelper.GetExtendedObjectSpec(
                    defaultRepInfo, rawExtendedObjSpec);

                // Secured path specs take their own route and skip the generic ACL update for that
                // argument.
                if (extObjSpec.ObjSpec is SecuredPathSpec)
                {
                    ExecuteSecuredPathCommand(
                        notifier,
                        cla,
                        defaultRepInfo,
                        rawExtendedObjSpec,
                        extObjSpec.ObjSpec as SecuredPathSpec,
                        extObjSpec.Server);
                    continue;
                }

                ExecuteAclCommand(notifier, cla, defaultRepInfo, extObjSpec);
            }

            // The count has to have grown by at least one since the snapshot; if it has not, no
            // object was given and the usage text is shown.
            if (cla.ArgumentReadCount() < argCount + 1)
            {
                notifier.NotifyError(GetUsage(cla));
                return (int)BaseCommandsExitCode.Error;
            }

            notifier.NotifyMessage(BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.CommandFinishedSuccesfully));
            return (int)BaseCommandsExitCode.Success;
        }

        static void ExecuteSecuredPathCommand(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            RepositoryInfo defaultRepInfo,
            string rawSecuredPathSpec,
            SecuredPathSpec spec,
            string server)
        {
            CheckCorrectBranchesArg(cla["--branches"]);

            AclParams aclParams = new AclParams(notifier, cla);
            SecuredPathCmd securedPathCmd = new SecuredPathCmd(
                notifier, defaultRepInfo, rawSecuredPathSpec, spec, server, aclParams);

            securedPathCmd.Execute();
        }

        /// <summary>
        /// Only a list ending in a comma is rejected: "main," throws, while "main,task" and an
        /// absent or empty value pass.
        /// </summary>
        static void CheckCorrectBranchesArg(string branchesArg)
        {
            if (string.IsNullOrEmpty(branchesArg))
                return;

            if (branchesArg.EndsWith(","))
                throw new CmClientException("ERROR_ACL_WRONG_BRANCHES_ARG");
        }

        static void ExecuteAclCommand(
            ICmdNotifier notifier,
            CommandLineArguments cla,
            RepositoryInfo defaultRepInfo,
            ExtendedObjSpec objSpec)
        {
            // The parameters are rebuilt from the same arguments for every object, so each object
            // gets the same permission change.
            AclParams aclParams = new AclParams(notifier, cla);

            AclCmdImpl aclImpl = new AclCmdImpl(notifier);

            ObjectInfo objInfo = AclSpecHelper.GetObjectInfo(defaultRepInfo, objSpec.ObjSpec);

            aclImpl.SetPermissionsToObject(objInfo, objSpec.Server, aclParams);
        }
    }
}
