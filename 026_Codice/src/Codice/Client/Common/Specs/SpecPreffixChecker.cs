/*
 * Normalizes a spec's prefix: null fails, an existing prefix passes, and a missing one fails when
 * forced, otherwise gets prepended, as "x" becoming "rev:x".
 */
namespace Codice.Client.Common.Specs
{
    internal static class SpecPreffixChecker
    {
        internal static bool Check(bool bForcePreffix, string preffix, ref string spec)
        {
            if (spec == null)
                return false;

            bool bHasPreffix = spec.StartsWith(preffix);
            if(bHasPreffix)
                return true;

            if(bForcePreffix)
                return false;

            spec = preffix + spec;
            return true;
       }
    }
}
