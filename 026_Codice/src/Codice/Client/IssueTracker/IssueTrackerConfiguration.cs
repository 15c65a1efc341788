/*
 * Holds an issue tracker extension's working mode and its named parameters. Parameters are stored
 * in a dictionary keyed by parameter name. The array-valued Parameters property exposes and
 * replaces that whole set, and the indexer and GetValue read single entries.
 */
using System;
using System.Collections.Generic;

using Codice.Utils;

namespace Codice.Client.IssueTracker
{
    [Serializable]
    public class IssueTrackerConfiguration
    {
        public ExtensionWorkingMode WorkingMode;

        /// <summary>
        /// Kept out of field-based serialization. The Parameters property exposes the same contents
        /// as an array.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, IssueTrackerConfigurationParameter> mParameters;

        public IssueTrackerConfigurationParameter[] Parameters
        {
            // Builds a new array on each read. The order follows dictionary enumeration.
            get { return GetAllParameters().ToArray(); }
            set
            {
                // Assigning null leaves the current parameters untouched, while any other array
                // replaces them all.
                if (value == null)
                    return;

                StoreParameters(new List<IssueTrackerConfigurationParameter>(value));
            }
        }

        public IssueTrackerConfiguration()
        {
            WorkingMode = ExtensionWorkingMode.TaskOnBranch;
            mParameters = new Dictionary<string, IssueTrackerConfigurationParameter>();
        }

        public IssueTrackerConfiguration(
            ExtensionWorkingMode workingMode,
            List<IssueTrackerConfigurationParameter> parameters)
        {
            WorkingMode = workingMode;
            mParameters = new Dictionary<string, IssueTrackerConfigurationParameter>();
            StoreParameters(parameters);
        }

        public IssueTrackerConfigurationParameter this[string name]
        {
            get
            {
                IssueTrackerConfigurationParameter param = null;

                // The lookup is case-sensitive on the name. A missing name gives null.
                if (!mParameters.TryGetValue(name, out param))
                    return null;

                return param;
            }
        }

        /// <summary>
        /// Returns "" for a missing parameter, so it cannot distinguish a missing parameter from an
        /// empty one.
        /// </summary>
        public string GetValue(string name)
        {
            IssueTrackerConfigurationParameter param = this[name];

            if (param == null)
                return string.Empty;

            return param.Value;
        }

        public List<IssueTrackerConfigurationParameter> GetAllParameters ()
        {
            return new List<IssueTrackerConfigurationParameter>(mParameters.Values);
        }

        /// <summary>
        /// Clears first, so a null list leaves the configuration empty. A repeated Name makes
        /// Dictionary.Add throw, leaving only the entries added before it.
        /// </summary>
        void StoreParameters(List<IssueTrackerConfigurationParameter> parameters)
        {
            mParameters.Clear();

            if (parameters == null)
                return;

            foreach (IssueTrackerConfigurationParameter param in parameters)
                mParameters.Add(param.Name, param);
        }
    }
}
