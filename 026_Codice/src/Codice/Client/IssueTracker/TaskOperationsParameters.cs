/*
 * Merges user-supplied issue tracker parameters into a list of defaults through a name map. The
 * result is wrapped in a new IssueTrackerConfiguration. The string constants hold fixed parameter
 * names.
 */
using System.Collections.Generic;

namespace Codice.Client.IssueTracker
{
    public static class TaskOperationsParameters
    {
        public const string NAME = "user";
        public const string PASSWORD = "password";
        public const string HOST = "host";
        public const string PROJECT_KEY = "projectkey";

        /// <summary>
        /// Changes the default parameter objects in place and hands that same list to the new
        /// configuration. The caller's defaultParameters list therefore reflects the merged values
        /// afterwards.
        /// </summary>
        public static IssueTrackerConfiguration Combine(
            List<IssueTrackerConfigurationParameter> parameters,
            List<IssueTrackerConfigurationParameter> defaultParameters,
            Dictionary<string, string> namesMap)
        {
            foreach (IssueTrackerConfigurationParameter param in defaultParameters)
            {
                string paramName;

                // namesMap turns a default parameter's Name into the name to look for in
                // parameters. Defaults without a mapping keep their value.
                if (!namesMap.TryGetValue(param.Name, out paramName))
                    continue;

                // Example: a default named "Host" with namesMap {"Host": "host"}, and a supplied
                // {Name "host", Value "srv1"}. The default's Value becomes "srv1".
                string valueForParam = GetValue(parameters, paramName);

                // A missing supplied parameter, or one whose Value is null, keeps the default
                // value.
                if (valueForParam == null)
                    continue;

                param.Value = valueForParam;
            }

            return new IssueTrackerConfiguration(
                ExtensionWorkingMode.None, defaultParameters);
        }

        /// <summary>
        /// Returns the Value of the first parameter whose Name matches exactly. It returns null
        /// when none does.
        /// </summary>
        public static string GetValue(
            List<IssueTrackerConfigurationParameter> parameters, string paramName)
        {
            foreach (IssueTrackerConfigurationParameter param in parameters)
            {
                if (param.Name == paramName)
                    return param.Value;
            }

            return null;
        }
    }
}
