/*
 * Client-side writable xlink conflict that can also hold the outcome of merging inside the xlinked
 * repository: merge source, result, subset result and resolved sub-conflicts. The static
 * converters move conflicts between this type and the common base type and keep only source,
 * destination and resolution state. Resolve records a merge attempt and sets the resolved flag
 * from its status.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Serialization;

namespace Codice.Client.Commands.Merge
{
    [Serializable]
    public class ClientWritableXlinkConflict :
        WritableXlinkConflict,
        IExplodedXlinkConflict
    {
        public ClientWritableXlinkConflict(
            DiffXlinkChanged src,
            DiffXlinkChanged dst)
            : base(src, dst)
        {
        }

        /// <summary>
        /// An unresolved conflict becomes a plain copy of Src and Dst. A resolved one without a
        /// result diff is built from Src and only marked resolved; with a result diff, that diff
        /// takes the place of Src and is also set as the result.
        /// </summary>
        public static WritableXlinkConflict ConvertClientToCommon(
            ClientWritableXlinkConflict conflict)
        {
            if (!conflict.IsResolved())
                return new WritableXlinkConflict(conflict.Src, conflict.Dst);

            // ResultDiff casts the stored operation, so this throws if that operation is of
            // another type.
            DiffXlinkChanged finalSrc = conflict.ResultDiff;

            WritableXlinkConflict commonConflict =
                new WritableXlinkConflict(finalSrc ?? conflict.Src, conflict.Dst);

            if (finalSrc == null)
            {
                commonConflict.MarkAsResolved();
                return commonConflict;
            }

            commonConflict.SetResult(finalSrc);
            return commonConflict;
        }

        /// <summary>
        /// Only source, destination and the resolved flag carry over; any result set on the input
        /// is not copied.
        /// </summary>
        public static ClientWritableXlinkConflict ConvertCommonToClient(
            WritableXlinkConflict conflict)
        {
            ClientWritableXlinkConflict clientConflict =
                new ClientWritableXlinkConflict(conflict.Src, conflict.Dst);

            if (conflict.IsResolved())
                clientConflict.MarkAsResolved();

            return clientConflict;
        }

        /// <summary>
        /// Clears earlier resolved sub-conflicts and the subset result before judging the new
        /// result. The conflict counts as resolved only with a non-null result whose status is not
        /// InvalidInterval, AncestorNotFound or NotConnected.
        /// </summary>
        public bool Resolve(
            MergeSource xlinkMergeSource,
            MergeResult xlinMergeResult)
        {
            mMergeSource = xlinkMergeSource;
            mMergeResult = xlinMergeResult;

            mSolvedConflicts.Clear();
            mMergeSubSetResult = null;

            bIsResolved = mMergeResult != null &&
                mMergeResult.ResultStatus != MergeResultStatus.InvalidInterval &&
                mMergeResult.ResultStatus != MergeResultStatus.AncestorNotFound &&
                mMergeResult.ResultStatus != MergeResultStatus.NotConnected;

            return bIsResolved;
        }

        public MergeSource XlinkMergeSource
        {
            get { return mMergeSource; }
            set { mMergeSource = value; }
        }

        public MergeResult XlinkMergeResult
        {
            get { return mMergeResult; }
            set { mMergeResult = value; }
        }

        public MergeResult XlinkMergeSubSetResult
        {
            get { return mMergeSubSetResult; }
            set { mMergeSubSetResult = value; }
        }

        public MergeConflictArray ResolvedConflicts
        {
            get { return mSolvedConflicts; }
            set { mSolvedConflicts = value; }
        }

        public DiffXlinkChanged ResultDiff
        {
            get { return (DiffXlinkChanged)mOpToApply; }
        }

        MergeSource mMergeSource;
        MergeResult mMergeResult;

        MergeResult mMergeSubSetResult = null;

        MergeConflictArray mSolvedConflicts = new MergeConflictArray();
    }
}
