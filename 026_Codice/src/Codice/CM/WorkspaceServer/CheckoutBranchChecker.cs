using Codice.CM.Common;

namespace Codice.CM.WorkspaceServer
{
    /// <summary>
    /// A checkout needs the branch to put the checked-out revision on; -1 means the selector
    /// gave none.
    /// </summary>
    internal static class CheckoutBranchChecker
    {
        internal static void CheckCheckoutBranchId(long brId)
        {
            if (brId == -1)
                throw new CmException("NO_CHECKOUT_BRANCH");
        }
    }
}
