/*
 * Tests MergeOptions flag combinations, each helper asking IsOptionSet whether one named flag is
 * present.
 */
namespace Codice.CM.Common
{
    public static class MergeOptionsChecker
    {
        public static bool IsInterval(MergeOptions options)
        {
            return IsOptionSet(options, MergeOptions.Interval);
        }

        public static bool IsManual(MergeOptions options)
        {
            return IsOptionSet(options, MergeOptions.Manual);
        }

        public static bool IsSubstractive(MergeOptions options)
        {
            return IsOptionSet(options, MergeOptions.Subtractive);
        }

        public static bool IsCherrypick(MergeOptions options)
        {
            return IsOptionSet(options, MergeOptions.Cherrypick);
        }

        public static bool IsForced(MergeOptions options)
        {
            return IsOptionSet(options, MergeOptions.Forced);
        }

        public static bool IsOptionSet(
            MergeOptions options,
            MergeOptions optionToCheck)
        {
            // Every bit of optionToCheck must be set: options Interval|Cherrypick tested for
            // Interval|Manual gives false, and an option value of 0 always tests true.
            return (options & optionToCheck) == optionToCheck;
        }
    }
}
