/*
 * Request body with a new organization's name, datacenter and encryption flag.
 */
namespace PlasticGui.WebApi.Requests
{
    public class CreateOrganizationRequest
    {
        public string Name { get; set; }
        public string Datacenter { get; set; }
        public bool IsEncrypted { get; set; }
    }
}
