/*
 * Carries the organization, server type and user for a tracked event; GetServerType maps the
 * cloud-edition flag to the "cloud" or "local" label.
 */
namespace CodiceApp.EventTracking
{
    public class EventCloudOrganizationInfo
    {
        const string SERVERTYPE_CLOUD = "cloud";
        const string SERVERTYPE_LOCAL = "local";

        public string Name;
        public string ServerType;
        public string User;

        public static string GetServerType(bool isCloudEdition)
        {
            return isCloudEdition ? SERVERTYPE_CLOUD : SERVERTYPE_LOCAL;
        }
    }
}
