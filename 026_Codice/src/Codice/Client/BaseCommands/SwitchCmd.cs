/*
 * Exposes the switch-to-branch behavior under its own help texts. All parsing and switching is
 * inherited from SwitchToBranchCmd; only the description, usage and help lookups change.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class SwitchCmd : SwitchToBranchCmd
    {
        protected override string DoGetDescription()
        {
            return CmHelpLocalization.GetString(
                "CMD_DESCRIPTION_SWITCH");
        }

        protected override string DoGetUsage()
        {
            return CmHelpLocalization.GetString(
                "CMD_USAGE_SWITCH");
        }

        protected override string DoGetHelp()
        {
            return CmHelpLocalization.GetString(
                "CMD_HELP_SWITCH");
        }
    }
}
