using System;

using Codice.Client.Commands.Merge;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// A read-only xlink change a fast update brings in, expanded into the merge of the linked
    /// repository. It is no conflict to solve: it counts as resolved, on the source side.
    /// </summary>
    [Serializable]
    public class ExplodedReadonlyXlinkChange : ReadonlyXlinkConflict, IExplodedXlinkConflict
    {
        public ExplodedReadonlyXlinkChange(
            DiffXlinkChanged xlinkDiff,
            MergeSource xlinkMergeSource,
            MergeResult xlinkMergeResult,
            bool bTargetRepositoryChanged)
            : base(xlinkDiff, null)
        {
            mMergeSource = xlinkMergeSource;
            mMergeResult = xlinkMergeResult;
            bIsResolved = true;
        }

        public MergeSource XlinkMergeSource { get { return mMergeSource; } }
        public MergeResult XlinkMergeResult { get { return mMergeResult; } }

        // Only the source side carries the change.
        public bool IsCopyMerge { get { return true; } }

        MergeSource mMergeSource;
        MergeResult mMergeResult;
    }
}
