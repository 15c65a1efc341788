/*
 * Turns a stream of replication status snapshots into a fixed-width text progress display. It
 * shows an overall bar, a spinner line with a caption, and one bar for each of three stages.
 * GetProgress sends each status to a per-stage setter, or to Finish for terminal statuses. Each
 * setter updates the shared PrintableStatus, and StatusToString then renders it. Because that
 * state lives in the instance and progress only ever moves forward, one builder should be fed the
 * statuses of a single replication in order. The spinner counter is static, so every instance
 * advances it.
 */
using System;
using System.Text;

using Codice.CM.Common.Replication;

namespace Codice.Client.BaseCommands.Replication
{
    /// <summary>
    /// Keeps the state between calls, so each GetProgress result reflects every status seen before
    /// it, not just the latest one.
    /// </summary>
    public class ReplicationProgressBuilder
    {
        /// <summary>
        /// Rendered text plus the number of line breaks it contains. That is two header lines plus
        /// one line per stage, so five lines with the three stages built here.
        /// </summary>
        public class ProgressMessage
        {
            public string Message;
            public int LineCount;
        }

        public ReplicationProgressBuilder()
        {
            mPrintableStatus = new PrintableStatus();

            // Stage order matters: the indexes 0, 1 and 2 used by the setters and by
            // FillStagesUpTo refer to these positions.
            mPrintableStatus.mStages = 
                new PrintableStatus.Stage[]{
                    new PrintableStatus.Stage(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.FetchingMetadata)),
                    new PrintableStatus.Stage(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.PushingMetadata)),
                    new PrintableStatus.Stage(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.IntroducingData))};
        }

        /// <summary>
        /// A null status returns an empty message with zero lines and leaves the stored state
        /// untouched.
        /// </summary>
        public ProgressMessage GetProgress(ReplicationStatus status)
        {
            if (status == null) 
                return new ProgressMessage(){Message=string.Empty,LineCount=0};

            // Rendering happens even when BuildPrintableStatus changes nothing, so an unrecognized
            // status still redraws the previous state with a new spinner character.
            BuildPrintableStatus(status);
            return StatusToString();
        }

        void BuildPrintableStatus(ReplicationStatus status)
        {
            // Terminal statuses skip the stage dispatch entirely; Finish alone decides the caption
            // and whether the bars are filled.
            if (Common.ReplicationProgress.IsFinished(status.Status))
            {
                Finish(status);
                return;
            }

            int stageIndex = Common.ReplicationProgress.GetStageIndex(status.Status);

            // A status that belongs to no stage is ignored, and the display keeps its previous
            // values.
            if (stageIndex == -1)
                return;

            // Marks every stage before the current one as complete. Reaching stage 2 therefore
            // shows fetch and push at 100% even if their last updates never arrived.
            FillStagesUpTo(stageIndex);

            if (stageIndex == 0)
            {
                SetFetchProgress(status);
                return;
            }

            if (stageIndex == 1)
            {
                SetPushProgress(status);
                return;
            }

            SetDataProgress(status);
        }

        /// <summary>
        /// Builds the text line by line and counts each AppendLine, so LineCount always matches the
        /// number of line breaks in Message.
        /// </summary>
        ProgressMessage StatusToString()
        {
            int lineCount = 0;
            StringBuilder result = new StringBuilder();

            result.Append(BuildProgressBar(mPrintableStatus.mOverallProgress, OUTPUT_WIDTH));

            result.AppendLine();
            lineCount++;

            // The caption is left-aligned and padded to OUTPUT_WIDTH - 2 = 62 characters, which
            // together with the spinner and a space gives a 64-character line. The padding
            // overwrites any leftover text from a longer caption on an earlier redraw.
            result.AppendFormat(
                "{0} {1,-" + (OUTPUT_WIDTH - 2) + "}", 
                GetSpinner(), 
                mPrintableStatus.mOverallCaption);

            result.AppendLine();
            lineCount++;

            foreach (PrintableStatus.Stage stage in mPrintableStatus.mStages)
            {
                const int STAGE_NAME_MAXIMUM_WIDTH = OUTPUT_WIDTH / 2;
                const int PROGRESS_BAR_WIDTH = OUTPUT_WIDTH / 2;

                // Each stage row is a caption padded to 32 characters followed by a 32-character
                // bar. A caption longer than 32 characters is not cut and pushes the bar to the
                // right.
                result.AppendFormat(
                    "{0,-" + STAGE_NAME_MAXIMUM_WIDTH + "}" + "{1}",
                    stage.mCaption,
                    BuildProgressBar(stage.mProgress, PROGRESS_BAR_WIDTH));

                result.AppendLine();
                lineCount++;
            }

            return new ProgressMessage(){Message=result.ToString(),LineCount=lineCount};
        }

        void SetDataProgress(ReplicationStatus status)
        {
            // Progress is read as a percentage and clamped to 0..1, so 50 becomes 0.5 and 150
            // becomes 1.
            double overallProgress = status.Progress * 0.01;

            if (overallProgress < 0)
                overallProgress = 0;

            if (overallProgress > 1)
                overallProgress = 1;

            if (status.Status == EnumReplicationStatus.IntroducingData)
            {
                // The data stage maps onto overall 0.4..0.9. For example, Progress 50 gives 0.4 +
                // 0.5 * 0.5 = 0.65, and the remaining 0.1 is reserved for the finished state.
                UpdateOverallProgress(0.4 + 0.5 * overallProgress);
                UpdateStageProgress(2, overallProgress);

                if (Common.ReplicationProgress.DetailedDataProgressAvailable(status))
                {
                    long writtenBytes = 
                        Common.ReplicationProgress.GetDataBytesWritten(status.Info);
                    long totalBytes = 
                        Common.ReplicationProgress.GetDataBytesTotal(status.Info);

                    mPrintableStatus.mOverallCaption = GetLocalizedCaption(
                        EnumReplicationStatus.IntroducingData,
                        GetDataProgressString(writtenBytes, totalBytes));
                    return;
                }
                
                mPrintableStatus.mOverallCaption = GetLocalizedCaption(
                    EnumReplicationStatus.IntroducingData);
                return;
            }

            // Any other status that reaches the data stage gets the Committing caption and is
            // treated as the data being fully introduced: overall 0.9 and the stage bar full.
            mPrintableStatus.mOverallCaption = BaseCommandsLocalization.GetString(
                BaseCommandsLocalization.Name.Committing);

            UpdateOverallProgress(0.9);
            UpdateStageProgress(2, 1);
        }

        /// <summary>
        /// The unit is chosen from the total, so both numbers share one unit and are printed with
        /// two decimals, as in "1.50 / 3.00" followed by that unit's string.
        /// </summary>
        static string GetDataProgressString(long bytes, long totalBytes)
        {
            Common.SizeConverter.EnumUnitSize unit = 
                Common.SizeConverter.GetSuitableUnit(totalBytes);

            return string.Format("{0} / {1} {2}",
                Common.SizeConverter.ConvertToSizeString_NoUnit(
                    bytes, unit, "{0:#0.00}"),
                Common.SizeConverter.ConvertToSizeString_NoUnit(
                    totalBytes, unit, "{0:#0.00}"),
                Common.SizeConverter.GetUnitString(unit));
        }

        void SetPushProgress(ReplicationStatus status)
        {
            // During push, Progress is shown as a percentage in the caption.
            mPrintableStatus.mOverallCaption = GetLocalizedCaption(
                status.Status,
                status.Progress.ToString() + "%");

            // Overall progress for push spans 0.2..0.38. It is derived from where the status falls
            // between OperationStartingPush and PushingFinished, not from Progress.
            double stageProgress = Common.ReplicationProgress.CalculateProgress(
                status.Status,
                EnumReplicationStatus.OperationStartingPush,
                EnumReplicationStatus.PushingFinished);

            UpdateOverallProgress(0.2 + 0.18 * stageProgress);

            // PushingChildren updates only the caption and overall bar; the stage bar keeps its
            // previous value.
            if (status.Status == EnumReplicationStatus.PushingChildren)
                return;

            // The push stage bar is split into 17 equal slices indexed by the status's numeric
            // value minus 20. For example, a status whose value is 25 with Progress 50 gives (5 +
            // 0.5) / 17 ≈ 0.32. The result can only raise the bar, never lower it.
            int stagesCount = 17;
            int stageIndex = (int)(status.Status - 20);

            double newStageProgress = (1.0 / stagesCount) * 
                (stageIndex + 0.01 * status.Progress);

            UpdateStageProgress(1, newStageProgress); 
        }

        void SetFetchProgress(ReplicationStatus status)
        {
            string metadataCaption = null;

            // For FetchingFinished, a Progress above 100 is read as a byte amount rather than a
            // percentage. The caption then shows written/total bytes when detailed figures exist,
            // or otherwise the single size.
            if (status.Status == EnumReplicationStatus.FetchingFinished)
            {
                if (status.Progress > 100)
                {
                    if (Common.ReplicationProgress.DetailedFetchProgressAvailable(status))
                    {
                        long writtenBytes = Common.ReplicationProgress.GetFetchBytesWritten(status);
                        long totalBytes = Common.ReplicationProgress.GetFetchBytesTotal(status);

                        metadataCaption = GetLocalizedCaption(
                            EnumReplicationStatus.FetchingFinished,
                            GetDataProgressString(writtenBytes, totalBytes));
                    }
                    else
                    {
                        metadataCaption = GetLocalizedCaption(
                            EnumReplicationStatus.FetchingFinished,
                            Common.SizeConverter.ConvertToSizeString(status.Progress));
                    }
                }
                else
                {
                    metadataCaption = GetLocalizedCaption(
                        status.Status,
                        status.Progress.ToString() + "%");
                }
            }

            // All other fetch statuses show Progress as a bare number, without a percent sign.
            if (metadataCaption == null)
                metadataCaption = GetLocalizedCaption(
                    status.Status, 
                    status.Progress.ToString());

            mPrintableStatus.mOverallCaption = metadataCaption;

            double stageProgress = Common.ReplicationProgress.CalculateProgress(
                status.Status, 
                EnumReplicationStatus.OperationStartingFetch, 
                EnumReplicationStatus.FetchingFinished);

            // The fetch stage fills overall 0..0.18. That leaves a gap below the 0.2 where push
            // begins, so the overall bar jumps slightly when push starts.
            UpdateOverallProgress(0.18 * stageProgress);
            UpdateStageProgress(0, stageProgress);
        }

        /// <summary>
        /// Overall progress only grows. A late or repeated status with a lower value cannot move
        /// the bar backwards.
        /// </summary>
        void UpdateOverallProgress(double newProgress)
        {
            if (newProgress > mPrintableStatus.mOverallProgress)
                mPrintableStatus.mOverallProgress = newProgress;
        }

        /// <summary>
        /// Stage progress is monotonic in the same way. The stage index must be 0, 1 or 2, the
        /// positions created in the constructor.
        /// </summary>
        void UpdateStageProgress(int stage, double newProgress)
        {
            if (newProgress > mPrintableStatus.mStages[stage].mProgress)
                mPrintableStatus.mStages[stage].mProgress = newProgress;
        }

        /// <summary>
        /// Public variant that returns the bare localized text without padding.
        /// </summary>
        public static string GetLocalizedCaption(EnumReplicationStatus status)
        {
            return BaseCommandsLocalization.GetString(GetMessageKey(status));
        }

        /// <summary>
        /// The caption is padded to 30 characters and the parenthesized parameter is right-aligned
        /// in 32. This keeps the values in a column when it is placed in the 62-character caption
        /// slot.
        /// </summary>
        static string GetLocalizedCaption(EnumReplicationStatus status, string parameter)
        {
            return string.Format(
                "{0,-" + 30 + "}" + 
                "{1," + (OUTPUT_WIDTH / 2) + "}",
                BaseCommandsLocalization.GetString(GetMessageKey(status)),
                "(" + parameter + ")");
        }

        /// <summary>
        /// Handles terminal statuses. Only OperationFinished fills the stages and forces overall to
        /// 1; abandon and error keep whatever progress was reached. Any other status is shown by
        /// its enum name through the FinishedStatus format.
        /// </summary>
        void Finish(ReplicationStatus status)
        {
            if (status == null)
                return;

            switch (status.Status)
            {
                case Codice.CM.Common.Replication.EnumReplicationStatus.OperationAbandoned:
                    mPrintableStatus.mOverallCaption = 
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.FinishedNotOk);
                    break;

                case Codice.CM.Common.Replication.EnumReplicationStatus.OperationFinished:
                    FillAllStages();

                    mPrintableStatus.mOverallProgress = 1;
                    mPrintableStatus.mOverallCaption = 
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.FinishedOk);
                    break;

                case Codice.CM.Common.Replication.EnumReplicationStatus.Error:
                    mPrintableStatus.mOverallCaption = 
                        BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.FinishedWithErrors);
                    break;

                default:
                    mPrintableStatus.mOverallCaption = string.Format(
                        BaseCommandsLocalization.GetString(
                            BaseCommandsLocalization.Name.FinishedStatus),
                        status.Status.ToString());
                    break;
            }
        }

        void FillAllStages()
        {
            FillStagesUpTo(mPrintableStatus.mStages.Length);
        }

        /// <summary>
        /// Sets every stage with an index below targetIndex to complete. The bounds check lets
        /// callers pass a value at or beyond the stage count, which FillAllStages relies on.
        /// </summary>
        void FillStagesUpTo(int targetIndex)
        {
            for (int i = 0; i < targetIndex; i++)
            {
                if (i < mPrintableStatus.mStages.Length)
                    mPrintableStatus.mStages[i].mProgress = 1;
            }
        }

        /// <summary>
        /// The brackets take two of the length characters. For example, length 32 and progress 0.5
        /// give an inner length of 30, floor(15) = 15 '#' and 15 '.'. Progress outside 0..1 is
        /// clamped first.
        /// </summary>
        static string BuildProgressBar(double progress, int length)
        {
            if (progress < 0)
                progress = 0;

            if (progress > 1)
                progress = 1;

            int innerBarLength = length - 2;
            int progressLength = (int)Math.Floor(innerBarLength * progress);

            return string.Format(
                "[{0}{1}]",
                new string(PROGRESS_UNIT,progressLength),
                new string(EMPTY_SPACE_UNIT, innerBarLength - progressLength));
        }

        /// <summary>
        /// Advances the shared counter on every call and cycles through the four characters, so
        /// each render shows the next frame.
        /// </summary>
        static char GetSpinner()
        {
            return mProgressChars[mProgressRule++ % mProgressChars.Length];
        }

        /// <summary>
        /// Any status without a case here, including the finish statuses not handled elsewhere,
        /// maps to the UnknownError text.
        /// </summary>
        static BaseCommandsLocalization.Name GetMessageKey(EnumReplicationStatus statusEnum)
        {
            switch (statusEnum)
            {
                case EnumReplicationStatus.OperationStartingFetch:
                    return BaseCommandsLocalization.Name.OperationStartingFetch;

                case EnumReplicationStatus.CalculatingInitialChangeset:
                    return BaseCommandsLocalization.Name.CalculatingInitialChangeset;

                case EnumReplicationStatus.FetchingACLs:
                    return BaseCommandsLocalization.Name.FetchingAcls;

                case EnumReplicationStatus.FetchingAttributes:
                    return BaseCommandsLocalization.Name.FetchingAttributes;

                case EnumReplicationStatus.FetchingBranches:
                    return BaseCommandsLocalization.Name.FetchingBranches;

                case EnumReplicationStatus.FetchingChangeSets:
                    return BaseCommandsLocalization.Name.FetchingChangesets;

                case EnumReplicationStatus.FetchingChildren:
                    return BaseCommandsLocalization.Name.FetchingChildren;

                case EnumReplicationStatus.FetchingFinished:
                    return BaseCommandsLocalization.Name.FetchingFinished;

                case EnumReplicationStatus.FetchingItems:
                    return BaseCommandsLocalization.Name.FetchingItems;

                case EnumReplicationStatus.FetchingLabels:
                    return BaseCommandsLocalization.Name.FetchingLabels;

                case EnumReplicationStatus.FetchingLinks:
                    return BaseCommandsLocalization.Name.FetchingLinks;

                case EnumReplicationStatus.FetchingMoveRealizations:
                    return BaseCommandsLocalization.Name.FetchingMoveRealizations;

                case EnumReplicationStatus.FetchingReferences:
                    return BaseCommandsLocalization.Name.FetchingReferences;

                case EnumReplicationStatus.FetchingReviews:
                    return BaseCommandsLocalization.Name.FetchingReviews;

                case EnumReplicationStatus.FetchingRevisions:
                    return BaseCommandsLocalization.Name.FetchingRevisions;

                case EnumReplicationStatus.FetchingSEIDs:
                    return BaseCommandsLocalization.Name.FetchingSeids;

                case EnumReplicationStatus.OperationStartingPush:
                    return BaseCommandsLocalization.Name.OperationStartingPush;

                case EnumReplicationStatus.ReconcilingObjects:
                    return BaseCommandsLocalization.Name.ReconcilingObjects;

                case EnumReplicationStatus.PushingReferences:
                    return BaseCommandsLocalization.Name.PushingReferences;

                case EnumReplicationStatus.ReconcilingACLs:
                    return BaseCommandsLocalization.Name.ReconcilingAcls;

                case EnumReplicationStatus.PushingBranches:
                    return BaseCommandsLocalization.Name.PushingBranches;

                case EnumReplicationStatus.PushingItems:
                    return BaseCommandsLocalization.Name.PushingItems;

                case EnumReplicationStatus.PushingLinks:
                    return BaseCommandsLocalization.Name.PushingLinks;

                case EnumReplicationStatus.PushingLabels:
                    return BaseCommandsLocalization.Name.PushingLabels;

                case EnumReplicationStatus.PushingAttributes:
                    return BaseCommandsLocalization.Name.PushingAttributes;

                case EnumReplicationStatus.ProcessingBranches:
                    return BaseCommandsLocalization.Name.ProcessingBranches;

                case EnumReplicationStatus.PushingChangeSets:
                    return BaseCommandsLocalization.Name.PushingChangesets;

                case EnumReplicationStatus.PushingRevisions:
                    return BaseCommandsLocalization.Name.PushingRevisions;

                case EnumReplicationStatus.PushingMoveRealizations:
                    return BaseCommandsLocalization.Name.PushingMoveRealizations;

                case EnumReplicationStatus.PushingChildren:
                    return BaseCommandsLocalization.Name.PushingChildren;

                case EnumReplicationStatus.PushingACLs:
                    return BaseCommandsLocalization.Name.PushingAcls;

                case EnumReplicationStatus.PushingFinished:
                    return BaseCommandsLocalization.Name.PushingFinished;

                case EnumReplicationStatus.IntroducingData:
                    return BaseCommandsLocalization.Name.IntroducingData;

                case EnumReplicationStatus.DataWritten:
                    return BaseCommandsLocalization.Name.DataWritten;

                case EnumReplicationStatus.OperationAbandoned:
                    return BaseCommandsLocalization.Name.OperationAbandoned;
            }

            return BaseCommandsLocalization.Name.UnknownError;
        }

        /// <summary>
        /// Total character width of the bar and caption lines; stage rows split it evenly between
        /// name and bar.
        /// </summary>
        const int OUTPUT_WIDTH = 64;
        const char PROGRESS_UNIT = '#';
        const char EMPTY_SPACE_UNIT = '.';

        /// <summary>
        /// Mutable display state that GetProgress reads and writes on every call.
        /// </summary>
        PrintableStatus mPrintableStatus;

        class PrintableStatus
        {
            internal string mOverallCaption;
            /// <summary>
            /// Fraction 0..1; only UpdateOverallProgress and the OperationFinished branch of Finish
            /// assign it.
            /// </summary>
            internal double mOverallProgress;

            internal Stage[] mStages;

            internal class Stage
            {
                internal Stage(string caption)
                {
                    mCaption = caption;
                }

                internal string mCaption;
                /// <summary>
                /// Fraction 0..1 for this stage. It starts at 0 and only increases.
                /// </summary>
                internal double mProgress;
            }
        }

        /// <summary>
        /// Static, so all builder instances share one spinner sequence.
        /// </summary>
        static int mProgressRule = 0;
        static char[] mProgressChars = new char[] { '-', '\\', '|', '/' };
    }
}
