/*
 * Merges a stored issue-tracker configuration onto the current default parameter list. The saved
 * working mode and values are kept, parameters added since are gained, and parameters no longer
 * defined are dropped.
 */
using System.Collections.Generic;

using Codice.Client.IssueTracker;

namespace Codice.Client.Common
{
    public static class IssueTrackerConfigurationValidator
    {
        public static IssueTrackerConfiguration UpgradeStoredConfigurationWithDefaultParams(
            IssueTrackerConfiguration storedConfiguration,
            List<IssueTrackerConfigurationParameter> defaultParameters)
        {
            if (storedConfiguration == null)
            {
                // When nothing is stored, the defaults are used as they are, in task-on-branch
                // mode.
                return new IssueTrackerConfiguration(
                    ExtensionWorkingMode.TaskOnBranch,
                    defaultParameters);
            }

            List<IssueTrackerConfigurationParameter> upgradedParameters =
                new List<IssueTrackerConfigurationParameter>(defaultParameters);

            // A stored parameter with no default of the same name (ignoring case) is skipped. A
            // matching one overwrites that default's value.
            foreach (IssueTrackerConfigurationParameter storedParam in storedConfiguration.GetAllParameters())
            {
                IssueTrackerConfigurationParameter paramFound =
                    GetParameterByName(upgradedParameters, storedParam.Name);

                if (paramFound == null)
                    continue;

                paramFound.Value = storedParam.Value;
            }

            return new IssueTrackerConfiguration(
                storedConfiguration.WorkingMode,
                upgradedParameters);
        }

        static IssueTrackerConfigurationParameter GetParameterByName(
            List<IssueTrackerConfigurationParameter> parameters, string name)
        {
            // Linear search in which the first name match wins.
            foreach (IssueTrackerConfigurationParameter param in parameters)
                if (param.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    return param;

            return null;
        }
    }
}
