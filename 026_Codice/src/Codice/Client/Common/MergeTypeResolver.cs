/*
 * Turns a MergeType into the localized label shown for it, fetching each label through
 * ClientCommonLocalization; exactly five merge types have a dedicated label.
 */
using System.Runtime.CompilerServices;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class MergeTypeResolver
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMergeTypeString(MergeType mergeType)
        {
            switch (mergeType)
            {
                case MergeType.Cherrypicking:
                    return ClientCommonLocalization.GetString(ClientCommonLocalization.Name.CherryPick);
                case MergeType.IntervalCherrypick:
                    return ClientCommonLocalization.GetString(ClientCommonLocalization.Name.IntervalMerge);
                case MergeType.IntervalCherrypickSubtractive:
                    return ClientCommonLocalization.GetString(ClientCommonLocalization.Name.SubtractiveIntervalMerge);
                case MergeType.CherrypickSubtractive:
                    return ClientCommonLocalization.GetString(ClientCommonLocalization.Name.SubtractiveMerge);
                case MergeType.Merge:
                    return ClientCommonLocalization.GetString(ClientCommonLocalization.Name.Merge);
                // Any value without a case above, such as an integer cast to MergeType that names
                // no member, gets the generic unsupported label instead of throwing.
                default:
                    return ClientCommonLocalization.GetString(ClientCommonLocalization.Name.UnsupportedMergeType);
            }
        }
    }
}
