/*
 * Holds the GUI settings as a lazily created singleton loaded from a configurable file, with
 * plasticgui.conf as the default. SetConfigFile affects loading only if called before the first
 * Get or after Reset; otherwise it just changes where Save writes.
 */
using Codice.Client.Common;

namespace PlasticGui
{
    public class PlasticGuiConfig
    {
        public const string PLASTIC_GUI_CONFIG_FILE = "plasticgui.conf";
        public const string GLUON_CONFIG_FILE = "gluon.conf";
        public const string UNITY_GUI_CONFIG_FILE = "unitygui.conf";

        public PlasticGuiConfigData Configuration
        {
            get
            {
                return mData;
            }
        }

        PlasticGuiConfig()
        {
            try
            {
                // A load failure is rethrown as a localized file-corrupt error that names the file
                // and the original message, so the first Get call throws.
                mData = PlasticGuiConfigData.Load(mConfigFile);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(PlasticLocalization.GetString(
                    PlasticLocalization.Name.FileCorruptError, mConfigFile, ex.Message));
            }
        }

        public static PlasticGuiConfig Get()
        {
            if (mInstance == null)
                mInstance = new PlasticGuiConfig();

            return mInstance;
        }

        public static void SetConfigFile(string file)
        {
            mConfigFile = file;
        }

        /// <summary>
        /// Get runs first, so the current file is loaded, and may throw, before the supplied data
        /// replaces what was loaded.
        /// </summary>
        public static void InitAndSetConfigFile(PlasticGuiConfigData data, string file)
        {
            Get().mData = data;
            SetConfigFile(file);
        }

        public static void Reset()
        {
            mInstance = null;
        }

        public static string GetConfigFile()
        {
            return mConfigFile;
        }

        public void Save()
        {
            PlasticGuiConfigData.Save(GetConfigFile(), mData);
        }

        static PlasticGuiConfig mInstance;
        PlasticGuiConfigData mData;

        static string mConfigFile = PLASTIC_GUI_CONFIG_FILE;
    }
}
