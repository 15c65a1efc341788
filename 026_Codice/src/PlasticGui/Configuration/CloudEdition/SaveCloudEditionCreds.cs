/*
 * Saves cloud credentials to the client configuration, turning any exception into an error message
 * for the user and a false result.
 */
using System;

using Codice.Client.Common;

namespace PlasticGui.Configuration.CloudEdition
{
    public class SaveCloudEditionCreds : ISaveCloudEditionCreds
    {
        bool ISaveCloudEditionCreds.ToClientConf(CloudEditionCreds.Data config)
        {
            try 
            {
                CloudEditionCreds.SaveToClientConf(config);
                return true;
            }
            catch(Exception ex)
            {
                GuiMessage.ShowError(ex.Message);
                return false;
            }
        }
    }
}
