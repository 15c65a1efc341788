/*
 * Stores a default cloud server name, either in the shared GUI configuration or in a configuration
 * file at a given path. Both methods ignore a null or empty name.
 */
using System;

using Codice.LogWrapper;
using PlasticGui.Configuration.CloudEdition.Welcome;
using PlasticGui.WebApi;

namespace PlasticGui
{
    public static class SaveCloudServer
    {
        public static void ToPlasticGuiConfig(string cloudServer)
        {
            if (string.IsNullOrEmpty(cloudServer))
                return;

            PlasticGuiConfig.Get().Configuration.DefaultCloudServer = cloudServer;
            PlasticGuiConfig.Get().Save();
        }

        public static void ToPlasticGuiConfigFile(
            string cloudServer,
            string file)
        {
            if (string.IsNullOrEmpty(cloudServer))
                return;

            // Load, change and save form one attempt. Any failure is logged with the file name and
            // message, the stack trace is logged at debug level, and the exception is not
            // rethrown.
            try
            {
                PlasticGuiConfigData config = PlasticGuiConfigData.Load(file);

                config.DefaultCloudServer = cloudServer;

                PlasticGuiConfigData.Save(file, config);
            }
            catch (Exception ex)
            {
                mLog.Error(PlasticLocalization.GetString(PlasticLocalization.Name.DefaultConfigSaveError, file, ex.Message));
                mLog.DebugFormat("StackTrace:{0}{1}", Environment.NewLine, ex.StackTrace);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("SaveCloudServer");
    }
}
