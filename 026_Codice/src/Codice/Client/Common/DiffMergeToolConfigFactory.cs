/*
 * Process-wide lazily created singleton that supplies the diff/merge tool configuration. A
 * configuration stored through SetDiffMergeToolConfig always wins. Without one, each call builds a
 * new default: the Windows variant on Windows and the base class everywhere else.
 */
using Codice.Utils;

namespace Codice.Client.Common
{
    public class DiffMergeToolConfigFactory
    {
        public static DiffMergeToolConfigFactory Get()
        {
            if (mInstance == null)
            {
                mInstance = new DiffMergeToolConfigFactory();
            }
            return mInstance;
        }

        public void SetDiffMergeToolConfig(DiffMergeToolConfig toolConfig)
        {
            mToolConfig = toolConfig;
        }

        public DiffMergeToolConfig GetDiffMergeToolConfig()
        {
            if (mToolConfig != null)
                return mToolConfig;

            if (PlatformIdentifier.IsWindows())
                return new WinDiffMergeToolConfig();

            return new DiffMergeToolConfig();
        }

        /// <summary>
        /// Private, so instances come only from Get.
        /// </summary>
        DiffMergeToolConfigFactory()
        {
        }

        DiffMergeToolConfig mToolConfig;

        static DiffMergeToolConfigFactory mInstance;
    }
}
