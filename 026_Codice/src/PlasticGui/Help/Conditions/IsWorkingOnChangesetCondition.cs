/*
 * Asks the API for the selector information of the workspace and returns its IsChangeset flag as
 * the condition value.
 */
using Codice.CM.Common;

namespace PlasticGui.Help.Conditions
{
    public static class IsWorkingOnChangesetCondition
    {
        public static bool Evaluate(
            WorkspaceInfo wkInfo,
            IPlasticAPI api)
        {
            SelectorInformation information =
                api.GetSelectorUserInformation(wkInfo);

            return information.IsChangeset;
        }
    }
}
