/*
 * Treats MergeChangeType as a set of bit flags. One helper tests whether two values share any bit,
 * and the other uses that test to split a combined value into a list of single known flags.
 */
using System.Collections.Generic;

namespace Codice.CM.Common
{
    public class MergeChangeTypesOperator
    {
        /// <summary>
        /// True when the two values share at least one set bit; zero on either side always gives
        /// false.
        /// </summary>
        public static bool ContainsAny(MergeChangeType types, MergeChangeType matchTo)
        {
            return (types & matchTo) != 0;
        }

        /// <summary>
        /// Tests six known flags in a fixed order (Copied, Replaced, Merged, Moved, Deleted,
        /// Added), and the list follows that order. Bits outside these flags are not reported, and
        /// zero yields an empty list. Example: Added | Merged gives [Merged, Added].
        /// </summary>
        public static List<MergeChangeType> GetMergeChangeTypes(MergeChangeType mergeChangeType)
        {
            List<MergeChangeType> mergeChangeTypes = new List<MergeChangeType>();

            if (ContainsAny(mergeChangeType, MergeChangeType.Copied))
                mergeChangeTypes.Add(MergeChangeType.Copied);

            if (ContainsAny(mergeChangeType, MergeChangeType.Replaced))
                mergeChangeTypes.Add(MergeChangeType.Replaced);

            if (ContainsAny(mergeChangeType, MergeChangeType.Merged))
                mergeChangeTypes.Add(MergeChangeType.Merged);

            if (ContainsAny(mergeChangeType, MergeChangeType.Moved))
                mergeChangeTypes.Add(MergeChangeType.Moved);

            if (ContainsAny(mergeChangeType, MergeChangeType.Deleted))
                mergeChangeTypes.Add(MergeChangeType.Deleted);

            if (ContainsAny(mergeChangeType, MergeChangeType.Added))
                mergeChangeTypes.Add(MergeChangeType.Added);

            return mergeChangeTypes;
        }
    }
}
