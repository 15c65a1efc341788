/*
 * Interprets replication status for progress display. It maps a status code to one of three stage
 * indices by numeric range, tells when a status is terminal and computes fractions between two
 * statuses. Byte-level progress is read from counters in ReplicatedDataInfo only when those
 * counters match set patterns. The fetch byte getters assert DetailedFetchProgressAvailable, so
 * callers check it before calling them.
 */
using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace Codice.Client.Common
{
    public static class ReplicationProgress
    {
        public const int FETCHING_STAGE = 0;
        public const int PUSHING_STAGE = 1;
        public const int DATA_STAGE = 2;

        public static bool IsFinished(EnumReplicationStatus statusEnum)
        {
            return statusEnum == EnumReplicationStatus.OperationFinished ||
                   statusEnum == EnumReplicationStatus.OperationAbandoned ||
                   statusEnum == EnumReplicationStatus.Error;
        }

        public static int GetStageIndex(EnumReplicationStatus status)
        {
            int code = (int)status;
            // Ranges are half-open: codes below 20 are fetching, 20 to 37 pushing and 38 to 51
            // data, and 52 or more gives -1. E.g. code 25 fails the first test and passes the
            // second, so it is PUSHING_STAGE.
            if (code < FETCHING_END)
                return FETCHING_STAGE;

            if (code < PUSHING_END)
                return PUSHING_STAGE;

            if (code < DATA_END)
                return DATA_STAGE;

            return -1;
        }

        public static bool DetailedDataProgressAvailable(ReplicationStatus status)
        {
            if (status.Info == null)
                return false;

            // True only when CreatedACLs and CreatedAttributeReals are both positive and every
            // other counter is zero, with a null branch list counting as empty. In that case
            // GetDataBytesWritten and GetDataBytesTotal read the bytes from those two fields.
            return
                status.Info.CreatedACLs > 0 &&
                status.Info.CreatedAttributeReals > 0 &&

                status.Info.CreatedAttributes == 0 &&
                (status.Info.CreatedBranches == null ||
                    status.Info.CreatedBranches.Count == 0) &&
                status.Info.CreatedChangesets == 0 &&
                status.Info.CreatedItems == 0 &&
                status.Info.CreatedLabelReals == 0 &&
                status.Info.CreatedLabels == 0 &&
                status.Info.CreatedLinkReals == 0 &&
                status.Info.CreatedLinks == 0 &&
                status.Info.CreatedMoveReals == 0 &&
                status.Info.CreatedReviewComments == 0 &&
                status.Info.CreatedReviews == 0 &&
                status.Info.CreatedRevisionMerges == 0 &&
                status.Info.CreatedRevs == 0;
        }

        public static long GetDataBytesWritten(ReplicatedDataInfo replicatedDataInfo)
        {
            CmAssert.AssertIsNotNull(replicatedDataInfo);
            return replicatedDataInfo.CreatedACLs;
        }

        public static long GetDataBytesTotal(ReplicatedDataInfo replicatedDataInfo)
        {
            CmAssert.AssertIsNotNull(replicatedDataInfo);
            return replicatedDataInfo.CreatedAttributeReals;
        }

        public static bool DetailedFetchProgressAvailable(ReplicationStatus status)
        {
            if (status.Info == null)
                return false;

            // Only the exact value 101 enables detailed fetch progress. The written bytes then
            // come from status.Progress and the total from CreatedACLs.
            return (status.Info.CreatedAttributeReals == 101);
        }

        public static long GetFetchBytesWritten(ReplicationStatus status)
        {
            CmAssert.AssertTrue(DetailedFetchProgressAvailable(status));
            return status.Progress;
        }

        public static long GetFetchBytesTotal(ReplicationStatus status)
        {
            CmAssert.AssertTrue(DetailedFetchProgressAvailable(status));
            return status.Info.CreatedACLs;
        }

        public static double CalculateProgress(
            EnumReplicationStatus current,
            EnumReplicationStatus start,
            EnumReplicationStatus end)
        {
            // Gives the fraction of the way from start to end; e.g. current 25 between start 20
            // and end 38 gives 5/18, about 0.28. When start equals end, floating-point division
            // yields NaN or infinity instead of throwing.
            return (double)((current - start)) /
                (double)((end - start));
        }

        /// <summary>
        /// These are exclusive upper bounds that GetStageIndex compares against the integer value
        /// of EnumReplicationStatus.
        /// </summary>
        const int FETCHING_END = 20;
        const int PUSHING_END = 38;
        const int DATA_END = 52;
    }
}
