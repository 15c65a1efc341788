/*
 * Serializable mode: tasks go with changesets, with branches, or with neither.
 */
using System;
using System.Resources;

namespace Codice.Client.IssueTracker
{
    [Serializable]
    public enum ExtensionWorkingMode
    {
        TaskOnChangeset,
        TaskOnBranch,
        None
    }
}
