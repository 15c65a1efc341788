/*
 * Holds the GUI client's settings from guiclient.conf as one process-wide instance, which Get
 * creates on its first call. The private constructor finds the file path through
 * ConfigFileLocation. When no file is there, it builds default settings, writes them under the
 * user config folder and keeps them. Otherwise it loads the file and turns any load failure into a
 * CmException carrying the path and the error text. Callers read and change settings through
 * Configuration, which returns the same data object each time, and Save writes that object back to
 * the located path.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.Utils;

namespace Codice.CM.Client.Gui
{
    public class GuiClientConfig
    {
        public const string CLIENT_CONFIG_FILE_NAME = "guiclient.conf";

        internal static int DEPRECATED_ANNOTATE_REGIONS_DEFAULT_OLDER_COLOR_CODE = -12360836;
        public static int ANNOTATE_REGIONS_DEFAULT_OLDER_COLOR_CODE = -3746079;
        public static int ANNOTATE_REGIONS_DEFAULT_NEWER_COLOR_CODE = -1;

        internal const string DEFAULT_MERGE_RESOLUTION_TYPE = "Forced";
        internal const string DEFAULT_COMPARISON_METHOD = "NotIgnore";

        public static GuiClientConfig Get()
        {
            // If the constructor throws, mInstance stays null, so the next call tries to build the
            // instance again.
            if (mInstance == null)
            {
                mInstance = new GuiClientConfig();
            }

            return mInstance;
        }

        public GuiClientConfigData Configuration
        {
            // Changes made to the returned object stay in memory only until Save writes them out.
            get
            {
                return mData;
            }
        }

        public void Save()
        {
            GuiClientConfigData.Save(
                ConfigFileLocation.GetConfigFilePath(CLIENT_CONFIG_FILE_NAME), mData);
        }

        GuiClientConfigData CreateDefaultConfigFile()
        {
            string userConfigFolder = UserConfigFolder.GetFolder();
            string configFile = Path.Combine(userConfigFolder, CLIENT_CONFIG_FILE_NAME);

            GuiClientConfigData data = new GuiClientConfigData();
            data.ShowAddComments = false;
            data.HeaderCommentMode = HeaderCommentMode.None.ToString();
            data.ItemViewMode = TreeListMode.Tree.ToString();
            data.SelectorExplorerViewMode = TreeListMode.Tree.ToString();
            data.ComparisonMethod = GuiClientConfig.DEFAULT_COMPARISON_METHOD;
            data.Encoding = null;
            data.ResultEncoding = null;
            data.MergeResolutionType = GuiClientConfig.DEFAULT_MERGE_RESOLUTION_TYPE;
            GuiClientConfigData.Save(configFile, data);
            return data;
        }

        GuiClientConfig()
        {
            string confFile = ConfigFileLocation.GetConfigFilePath(CLIENT_CONFIG_FILE_NAME);

            if (!File.Exists(confFile))
            {
                mData = CreateDefaultConfigFile();
                return;
            }

            try
            {
                mData = GuiClientConfigData.Load(confFile);
            }
            catch (Exception ex)
            {
                // Any load error, whatever its type, is reported as XML_FILE_CORRUPT with the path
                // and the original message; the original exception object is not passed on.
                throw new CmException("XML_FILE_CORRUPT", confFile, ex.Message);
            }
        }

        readonly GuiClientConfigData mData;

        static GuiClientConfig mInstance;
    }
}
