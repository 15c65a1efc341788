/*
 * Turns replication status values into captions and percentages for a progress display.
 * GetCurrentStageCaption maps the status to a localized text key and fills it with the progress
 * value, except at the end of a fetch, where the filler is a size string. The two global progress
 * methods place a status within a fixed range of enum integer values, one range for fetching and
 * one for pushing, and scale it to a percentage. IsFinalStage and HasDefinedProgress classify
 * statuses, so callers know when to stop polling and when a progress figure is meaningful.
 */
using Codice.Client.Common;
using Codice.CM.Common.Replication;

namespace PlasticGui
{
    public static class ReplicationStatusTranslator
    {
        public static string GetCurrentStageCaption(ReplicationStatus status)
        {
            // The switch covers both fetch and push stages; any status it does not list maps to
            // UnknownStatus.
            PlasticLocalization.Name descriptiveName = GetCurrentStageName(status);

            // Only the fetch-finished stage gets a preformatted string argument; every other key
            // is formatted with the raw numeric Progress.
            if (descriptiveName == PlasticLocalization.Name.FetchingFinishedWithProgress)
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.FetchingFinishedWithProgress,
                    GetFetchingFinishedProgress(status));
            }

            return PlasticLocalization.GetString(
                descriptiveName,
                status.Progress);
        }

        /// <summary>
        /// Finished, failed and abandoned runs are final; any other status means the operation may
        /// still report progress.
        /// </summary>
        public static bool IsFinalStage(EnumReplicationStatus status)
        {
            return status == EnumReplicationStatus.OperationFinished ||
                   status == EnumReplicationStatus.Error ||
                   status == EnumReplicationStatus.OperationAbandoned;
        }

        /// <summary>
        /// IntroducingData counts regardless of its numeric value. Otherwise only statuses whose
        /// integer value lies strictly between 21 and 37, that is 22 through 36, report a defined
        /// progress.
        /// </summary>
        public static bool HasDefinedProgress(EnumReplicationStatus status)
        {
            if (status == EnumReplicationStatus.IntroducingData)
                return true;

            return (int)status > 21 &&
                   (int)status < 37;
        }

        /// <summary>
        /// Divides the status's integer value by 17 and scales the result to a percentage. A value
        /// of 0 gives 0 and 17 gives 100; a value of 34 would give 200, since nothing clamps the
        /// result.
        /// </summary>
        public static double GetFetchGlobalProgress(EnumReplicationStatus status)
        {
            int minimumCurrentStage = 0;
            int maximumCurrentStage = 17;
            float progress = ((int)status - minimumCurrentStage) /
                (float)(maximumCurrentStage - minimumCurrentStage);

            return progress * PERCENTAGE;
        }

        /// <summary>
        /// Same scaling, shifted to start at 20: a value of 20 gives 0, 37 gives 100, and values
        /// below 20 come out negative.
        /// </summary>
        public static double GetPushGlobalProgress(EnumReplicationStatus status)
        {
            int minimumCurrentStage = 20;
            int maximumCurrentStage = 37;
            float progress = ((int)status - minimumCurrentStage) /
                (float)(maximumCurrentStage - minimumCurrentStage);

            return progress * PERCENTAGE;
        }

        /// <summary>
        /// PushingChildren maps to the PushingTrees key, and FetchingFinished maps to the variant
        /// that takes a progress argument. Stages not listed, including Error and
        /// OperationFinished, map to UnknownStatus.
        /// </summary>
        static PlasticLocalization.Name GetCurrentStageName(ReplicationStatus status)
        {
            switch (status.Status)
            {
                case EnumReplicationStatus.OperationStartingFetch:
                    return PlasticLocalization.Name.OperationStartingFetch;
                case EnumReplicationStatus.CalculatingInitialChangeset:
                    return PlasticLocalization.Name.CalculatingInitialChangeset;
                case EnumReplicationStatus.FetchingRevisions:
                    return PlasticLocalization.Name.FetchingRevisions;
                case EnumReplicationStatus.FetchingBranches:
                    return PlasticLocalization.Name.FetchingBranches;
                case EnumReplicationStatus.FetchingItems:
                    return PlasticLocalization.Name.FetchingItems;
                case EnumReplicationStatus.FetchingLabels:
                    return PlasticLocalization.Name.FetchingLabels;
                case EnumReplicationStatus.FetchingLinks:
                    return PlasticLocalization.Name.FetchingLinks;
                case EnumReplicationStatus.FetchingChildren:
                    return PlasticLocalization.Name.FetchingChildren;
                case EnumReplicationStatus.FetchingChangeSets:
                    return PlasticLocalization.Name.FetchingChangeSets;
                case EnumReplicationStatus.FetchingMoveRealizations:
                    return PlasticLocalization.Name.FetchingMoveRealizations;
                case EnumReplicationStatus.FetchingReviews:
                    return PlasticLocalization.Name.FetchingReviews;
                case EnumReplicationStatus.FetchingAttributes:
                    return PlasticLocalization.Name.FetchingAttributes;
                case EnumReplicationStatus.FetchingACLs:
                    return PlasticLocalization.Name.FetchingACLs;
                case EnumReplicationStatus.FetchingReferences:
                    return PlasticLocalization.Name.FetchingReferences;
                case EnumReplicationStatus.FetchingSEIDs:
                    return PlasticLocalization.Name.FetchingSEIDs;
                case EnumReplicationStatus.FetchingFinished:
                    return PlasticLocalization.Name.FetchingFinishedWithProgress;
                case EnumReplicationStatus.OperationStartingPush:
                    return PlasticLocalization.Name.OperationStartingPush;
                case EnumReplicationStatus.ReconcilingObjects:
                    return PlasticLocalization.Name.ReconcilingObjects;
                case EnumReplicationStatus.PushingReferences:
                    return PlasticLocalization.Name.PushingReferences;
                case EnumReplicationStatus.ReconcilingACLs:
                    return PlasticLocalization.Name.ReconcilingACLs;
                case EnumReplicationStatus.PushingBranches:
                    return PlasticLocalization.Name.PushingBranches;
                case EnumReplicationStatus.PushingItems:
                    return PlasticLocalization.Name.PushingItems;
                case EnumReplicationStatus.PushingLinks:
                    return PlasticLocalization.Name.PushingLinks;
                case EnumReplicationStatus.PushingLabels:
                    return PlasticLocalization.Name.PushingLabels;
                case EnumReplicationStatus.PushingAttributes:
                    return PlasticLocalization.Name.PushingAttributes;
                case EnumReplicationStatus.ProcessingBranches:
                    return PlasticLocalization.Name.ProcessingBranches;
                case EnumReplicationStatus.PushingChangeSets:
                    return PlasticLocalization.Name.PushingChangeSets;
                case EnumReplicationStatus.PushingRevisions:
                    return PlasticLocalization.Name.PushingRevisions;
                case EnumReplicationStatus.PushingMoveRealizations:
                    return PlasticLocalization.Name.PushingMoveRealizations;
                case EnumReplicationStatus.PushingChildren:
                    return PlasticLocalization.Name.PushingTrees;
                case EnumReplicationStatus.PushingACLs:
                    return PlasticLocalization.Name.PushingACLs;
                case EnumReplicationStatus.PushingFinished:
                    return PlasticLocalization.Name.PushingFinished;
                case EnumReplicationStatus.IntroducingData:
                    return PlasticLocalization.Name.IntroducingDataProgress;
                case EnumReplicationStatus.DataWritten:
                    return PlasticLocalization.Name.DataWritten;
                case EnumReplicationStatus.OperationAbandoned:
                    return PlasticLocalization.Name.OperationAbandoned;
                default:
                    return PlasticLocalization.Name.UnknownStatus;
            }
        }

        /// <summary>
        /// When Info is present and its CreatedAttributeReals equals 101, the caption shows
        /// Progress and CreatedACLs as two size strings joined by " / ". Otherwise only Progress is
        /// shown, as a size string.
        /// </summary>
        static string GetFetchingFinishedProgress(ReplicationStatus status)
        {
            if (status.Info != null && status.Info.CreatedAttributeReals == 101L)
            {
                return string.Format(
                    "{0} / {1}", SizeConverter.ConvertToSizeString(status.Progress),
                    SizeConverter.ConvertToSizeString(status.Info.CreatedACLs));
            }

            return SizeConverter.ConvertToSizeString(status.Progress);
        }

        /// <summary>
        /// Multiplier that turns the 0 to 1 fraction into a percentage.
        /// </summary>
        const float PERCENTAGE = 100f;
    }
}
