/*
 * Exposes a static switch; ForGluon sets it, and nothing here clears it.
 */
namespace Codice.Client.Common
{
    public static class DisableIncomingChanges
    {
        public static void ForGluon()
        {
            mbIsDisabledForGluon = true;
        }

        internal static bool mbIsDisabledForGluon = false;
    }
}
