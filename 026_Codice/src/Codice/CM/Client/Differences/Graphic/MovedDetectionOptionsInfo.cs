/*
 * Holds the settings for detecting moved text: whether detection is on, the similarity percentage
 * and the minimum number of lines. The allowed error rate is derived from the percentage.
 * LoadConfig and SaveConfig read and write the three settings as entries of mergetool.conf through
 * ConfigurationManager.
 */
using Codice.Utils;

namespace Codice.CM.Client.Differences.Graphic
{
    public class MovedDetectionOptionsInfo
    {
        private const short SIMILARITY_PERCENTAGE = 80;
        private const short MIN_NUMBER_OF_LINES = 2;

        private const string ENABLE_FIELD = "ALLOW_MOVE_DETECTION";
        private const string RATIO_FIELD = "MOVE_DETECTION_RATION";
        private const string LINES_FIELD = "MIN_LINES_IN_DIFFERENCE";

        bool mbAllowMoveDetection = true;

        double mErrorRateAllowed;
        int mSimilarPercent;
        int mMinLines;

        public MovedDetectionOptionsInfo()
            : this(SIMILARITY_PERCENTAGE, MIN_NUMBER_OF_LINES, true)
        {
        }

        /// <summary>
        /// Out-of-range input is corrected rather than rejected: a percentage outside 1–100 becomes
        /// 80, and a line count below 1 becomes 1. The error rate is fixed here; 80 gives (100 -
        /// 80) / 100.0 = 0.2, and 100 gives 0.0.
        /// </summary>
        public MovedDetectionOptionsInfo(
            int similarPercent, int minLines, bool bAllowed)
        {
            mSimilarPercent = similarPercent;
            if (similarPercent <= 0 || similarPercent > 100)
                mSimilarPercent = SIMILARITY_PERCENTAGE;

            if(minLines < 1)
                minLines = 1;

            mErrorRateAllowed = (100 - mSimilarPercent) / 100.0;
            mMinLines = minLines;

            mbAllowMoveDetection = bAllowed;
        }

        public int MinimunLinesNumber
        {
            get { return mMinLines; }
        }

        public int SimilarityPercentage
        {
            get { return mSimilarPercent; }
        }

        public double ErrorRateAllowed
        {
            get { return mErrorRateAllowed; }
        }

        /// <summary>
        /// This is the only setter, and changing it leaves the percentage, line count and error
        /// rate as they are.
        /// </summary>
        public bool AllowMoveDetection
        {
            get { return mbAllowMoveDetection; }
            set { mbAllowMoveDetection = value; }
        }

        public static MovedDetectionOptionsInfo LoadConfig()
        {
            string configFile = "mergetool.conf";

            // A missing or empty enable entry is treated as no saved settings, so the defaults
            // (enabled, 80, 2 lines) are returned without reading the other two entries. Otherwise
            // the values read still pass through the constructor's range corrections.
            if (string.IsNullOrEmpty(ConfigurationManager.GetEntry(
                    configFile, ENABLE_FIELD)))
                return new MovedDetectionOptionsInfo();

            MovedDetectionOptionsInfo config =
                new MovedDetectionOptionsInfo(
                    ConfigurationManager.GetInt(configFile, RATIO_FIELD),
                    ConfigurationManager.GetInt(configFile, LINES_FIELD),
                    ConfigurationManager.GetBool(configFile, ENABLE_FIELD));

            return config;
        }

        public static void SaveConfig(MovedDetectionOptionsInfo info)
        {
            string configFile = "mergetool.conf";

            ConfigurationManager.SetEntry(
                configFile, ENABLE_FIELD, info.AllowMoveDetection.ToString());
            ConfigurationManager.SetEntry(
                configFile, RATIO_FIELD, info.SimilarityPercentage.ToString());
            ConfigurationManager.SetEntry(
                configFile, LINES_FIELD, info.MinimunLinesNumber.ToString());

            ConfigurationManager.Save(configFile);
        }
    }
}
