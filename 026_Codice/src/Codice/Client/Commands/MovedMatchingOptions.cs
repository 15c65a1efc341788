/*
 * Settings for matching moved items; AllowedChangesPerUnit starts at 0 and
 * bIgnoreEolAndWhitespaces at true.
 */
namespace Codice.Client.Commands
{
    public class MovedMatchingOptions
    {
        public bool bBinMatchingOnlySameExtension;
        public bool bTxtMatchingOnlySameExtension;
        public double AllowedChangesPerUnit = 0;
        public bool bIgnoreEolAndWhitespaces = true;
    }
}
