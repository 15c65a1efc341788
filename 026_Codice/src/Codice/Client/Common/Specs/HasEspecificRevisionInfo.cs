/*
 * Tells whether revision text names a label, a branch, or a changeset number that parses as a
 * long; -123 from a shelve counts.
 */
namespace Codice.Client.Common.Specs
{
    internal static class HasEspecificRevisionInfo
    {
        internal static bool Check(
            string brName,
            string lbName,
            string csNumber)
        {
            if (!string.IsNullOrEmpty(lbName))
                return true;

            if (!string.IsNullOrEmpty(brName))
                return true;

            if (string.IsNullOrEmpty(csNumber))
                return false;

            long retVal;
            return IdParser.TryParse(csNumber, out retVal);
        }
    }
}
