/*
 * Options for a merge; every flag defaults to false and Strategy to the enum's default value.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public class MergeParameters
    {
        public bool CherryPicking = false;
        public bool Subtractive = false;
        public bool Forced = false;
        public bool Interval = false;
        public MergeStrategy Strategy;

        public bool CreateShelve = false;
        public bool EnsureNoDstChanges = false;
    }
}
