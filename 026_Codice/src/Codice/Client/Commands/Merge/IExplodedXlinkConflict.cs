/*
 * Xlink conflict that also exposes its merge source, its merge result, and whether it is a copy
 * merge.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.Commands.Merge
{
    public interface IExplodedXlinkConflict : IXlinkConflict
    {
        MergeSource XlinkMergeSource { get; }
        MergeResult XlinkMergeResult { get; }
        bool IsCopyMerge { get; }
    }
}
