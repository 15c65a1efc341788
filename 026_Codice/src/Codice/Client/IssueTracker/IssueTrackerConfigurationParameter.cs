/*
 * One named issue tracker setting with its value, type and global flag. The defaults are empty
 * strings, Text type and not global.
 */
using System;

using Codice.Utils;

namespace Codice.Client.IssueTracker
{
    [Serializable]
    public class IssueTrackerConfigurationParameter
    {
        public string Name = string.Empty;
        public string Value = string.Empty;
        public IssueTrackerConfigurationParameterType Type =
            IssueTrackerConfigurationParameterType.Text;

        public bool IsGlobal = false;

        /// <summary>
        /// Leaves every field at its declared default.
        /// </summary>
        public IssueTrackerConfigurationParameter()
        {
        }

        public IssueTrackerConfigurationParameter(
            string name, string value, IssueTrackerConfigurationParameterType type, bool bIsGlobal)
        {
            Name = name;
            Value = value;
            Type = type;
            IsGlobal = bIsGlobal;
        }
    }
}
