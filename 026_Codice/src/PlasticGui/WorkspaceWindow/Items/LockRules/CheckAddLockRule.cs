/*
 * Probes whether lock rules can be added on a repository by calling AddLockRule with an empty rule
 * and true, then maps the outcome to DryRunResult. It also tests a path against the repository's
 * lock rules and shows the message that matches a failed probe.
 */
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Locks;

using Codice.CM.Common;

using CodiceApp;

namespace PlasticGui.WorkspaceWindow.Items.LockRules
{
    public static class CheckAddLockRule
    {
        public enum DryRunResult
        {
            Success,
            Failure,
            Unsupported
        }

        public static DryRunResult TryExecuteDryRun(RepositorySpec repSpec)
        {
            try
            {
                // The feature-use event is recorded before the call, so it is tracked even when
                // the call throws.
                TrackFeatureUseEvent.For(repSpec, "add lock rule");
                Plastic.API.AddLockRule(repSpec, string.Empty, true);

                return DryRunResult.Success;
            }
            catch (CmSecurityAclException ex)
            {
                // Only a security error about the configlocks permission counts as Failure; any
                // other ACL error is rethrown.
                if (ex.Permissions == Permissions.configlocks.ToString())
                    return DryRunResult.Failure;

                throw;
            }
            catch (System.Exception ex)
            {
                // A server that lacks the method yields Unsupported; every other exception
                // propagates.
                if (NotSupportedMethod.IsNotSupportedMethodError(ex))
                    return DryRunResult.Unsupported;

                throw;
            }
        }

        public static bool IsFileLockable(RepositorySpec repSpec, string fullPath)
        {
            LockRule lockRule = Plastic.API.GetLockRule(repSpec);
            // A repository with no lock rule has no lockable files.
            if (lockRule == null)
                return false;

            LockedFilesFilter filter = new LockedFilesFilter(lockRule.Rules);
            return filter.IsLockable(fullPath);
        }

        /// <summary>
        /// Unsupported and Failure each show their own message; Success shows nothing.
        /// </summary>
        public static void ShowError(DryRunResult error, RepositorySpec repSpec, IGuiMessage guiMessage)
        {
            if (error == DryRunResult.Unsupported)
            {
                guiMessage.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ServerNotSupportingLockRulesUpdateMessage,
                    ApplicationVersion.GetExecutingAssemblyVersionString()));

                return;
            }

            if (error == DryRunResult.Failure)
            {
                guiMessage.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.UserDoesNotHaveAdminPermissionMessage,
                    repSpec.ToString()));
            }
        }
    }
}
