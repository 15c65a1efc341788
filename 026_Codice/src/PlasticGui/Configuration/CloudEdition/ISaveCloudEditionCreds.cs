/*
 * Contract for writing CloudEditionCreds.Data into client configuration, answering with a bool.
 */
namespace PlasticGui.Configuration.CloudEdition
{
    public interface ISaveCloudEditionCreds
    {
        bool ToClientConf(CloudEditionCreds.Data data);
    }
}
