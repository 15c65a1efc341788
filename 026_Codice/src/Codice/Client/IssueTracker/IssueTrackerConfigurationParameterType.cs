/*
 * Serializable kinds of tracker configuration parameter, from host and credentials to free text
 * and booleans.
 */
using System;
using System.Windows.Forms;

using log4net;
using PlasticGui;

namespace Codice.Client.IssueTracker
{
    [Serializable]
    public enum IssueTrackerConfigurationParameterType
    {
        Host,
        User,
        Password,
        Label,
        BranchPrefix,
        Text,
        Boolean
    }
}
