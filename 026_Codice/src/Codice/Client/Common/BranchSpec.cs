/*
 * Carries a branch name; BranchSpecGenerator stores it with a leading slash.
 */
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class BranchSpec : RepObjectSpec
    {
        public string brName;
    }
}
