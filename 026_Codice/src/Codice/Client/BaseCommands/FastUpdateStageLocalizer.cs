/*
 * Maps each FastUpdateStage value to its localized display text. Each string is fetched from
 * BaseCommandsLocalization on first use and cached in its own static field for later calls. A
 * stage outside the five handled ones throws NotSupportedException.
 */
namespace Codice.Client.BaseCommands
{
    internal static class FastUpdateStageLocalizer
    {
        internal static string GetLocalizedStage(FastUpdateStage stage)
        {
            // This switch is the only link from a stage to its getter, so a new enum value needs a
            // case here or it throws.
            switch(stage)
            {
                case FastUpdateStage.CompilingInfo:
                    return GetCompilingInfoStageStr();

                case FastUpdateStage.CalculatingChanges:
                    return GetCalculatingChangesStageStr();

                case FastUpdateStage.ApplyingChanges:
                    return GetApplyingChangesStageStr();

                case FastUpdateStage.Cancelling:
                    return GetCancellingStageStr();

                case FastUpdateStage.Finished:
                    return GetFinishedStageStr();

                default:
                    throw new System.NotSupportedException();
            }
        }

        static string GetCompilingInfoStageStr()
        {
            // A null field means the string has not been fetched yet; if the lookup itself
            // returned null, it would be fetched again on every call.
            if (mCompilingInfoStageStr == null)
                mCompilingInfoStageStr = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FastUpdStageCompilingInfo);
            return mCompilingInfoStageStr;
        }

        static string GetCalculatingChangesStageStr()
        {
            if (mCalculatingChangesStageStr == null)
            {
                mCalculatingChangesStageStr = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FastUpdStageCalculatingChanges);
            }
            return mCalculatingChangesStageStr;
        }

        static string GetApplyingChangesStageStr()
        {
            if (mApplyingChangesStageStr == null)
                mApplyingChangesStageStr = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FastUpdStageApplyingChanges);
            return mApplyingChangesStageStr;
        }

        static string GetCancellingStageStr()
        {
            if (mCancellingStageStr == null)
                mCancellingStageStr = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FastUpdStageCancelling);
            return mCancellingStageStr;
        }

        static string GetFinishedStageStr()
        {
            if (mFinishedStageStr == null)
                mFinishedStageStr = BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.FastUpdStageFinished);
            return mFinishedStageStr;
        }

        /// <summary>
        /// There is one cache per stage, and each stays null until its getter first runs.
        /// </summary>
        static string mCompilingInfoStageStr = null;
        static string mCalculatingChangesStageStr = null;
        static string mApplyingChangesStageStr = null;
        static string mCancellingStageStr = null;
        static string mFinishedStageStr = null;
    }
}
