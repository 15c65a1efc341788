using System;
using System.Collections.Generic;
using System.Reflection;

using Codice.Client.Common;

namespace Codice.Client.IssueTracker
{
    /// <summary>
    /// A loaded issue tracker extension together with the configuration it was loaded with.
    /// Extension is null when no tracker is configured.
    /// </summary>
    public class IssueTrackerExtension : IIssueTrackerExtension
    {
        public readonly IPlasticIssueTrackerExtension Extension;

        /// <summary>
        /// The prefix that ties a branch to a task, the first branch prefix configured; with no
        /// tracker, "None", as the working mode answers.
        /// </summary>
        public string AttributePrefix
        {
            get
            {
                if (Extension == null)
                    return ExtensionWorkingMode.None.ToString();

                List<string> prefixes = GetBranchPrefixes();
                return prefixes.Count > 0 ? prefixes[0] : string.Empty;
            }
        }

        public IssueTrackerExtension(
            IPlasticIssueTrackerExtension extension,
            IssueTrackerConfiguration configuration)
        {
            Extension = extension;
            mConfiguration = configuration;
        }

        public ExtensionWorkingMode GetWorkingMode()
        {
            if (Extension == null || mConfiguration == null)
                return ExtensionWorkingMode.None;

            return mConfiguration.WorkingMode;
        }

        public List<string> GetBranchPrefixes()
        {
            List<string> result = new List<string>();

            foreach (string value in GetValues(IssueTrackerConfigurationParameterType.BranchPrefix))
            {
                result.AddRange(value.Split(
                    new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
            }

            return result;
        }

        public string GetConfiguredUser()
        {
            List<string> users = GetValues(IssueTrackerConfigurationParameterType.User);
            return users.Count > 0 ? users[0] : string.Empty;
        }

        /// <summary>
        /// Loads the extension assembly and creates its first public type that builds task
        /// operations. Null when the assembly has none.
        /// </summary>
        public static IDevOpsTaskOperationsFactory GetDevOpsTaskOperationsFactory(
            string extensionDllFullPath)
        {
            return CreateFromAssembly<IDevOpsTaskOperationsFactory>(extensionDllFullPath);
        }

        /// <summary>
        /// The same for the factory of the extension itself.
        /// </summary>
        public IPlasticIssueTrackerExtensionFactory GetIssueTrackerExtensionFactory(
            string extensionDllFullPath)
        {
            return CreateFromAssembly<IPlasticIssueTrackerExtensionFactory>(extensionDllFullPath);
        }

        static T CreateFromAssembly<T>(string extensionDllFullPath) where T : class
        {
            Assembly assembly = Assembly.LoadFrom(extensionDllFullPath);

            foreach (Type type in assembly.GetExportedTypes())
            {
                if (type.IsAbstract || !typeof(T).IsAssignableFrom(type))
                    continue;

                return (T)Activator.CreateInstance(type);
            }

            return null;
        }

        List<string> GetValues(IssueTrackerConfigurationParameterType type)
        {
            List<string> result = new List<string>();

            if (mConfiguration == null)
                return result;

            foreach (IssueTrackerConfigurationParameter parameter in mConfiguration.GetAllParameters())
            {
                if (parameter.Type != type || string.IsNullOrEmpty(parameter.Value))
                    continue;

                result.Add(parameter.Value);
            }

            return result;
        }

        readonly IssueTrackerConfiguration mConfiguration;
    }
}
