/*
 * Request body that holds only the email address to send to.
 */
namespace PlasticGui.WebApi.Requests
{
    public class SendOrganizationEmailRequest
    {
        public string Email { get; set; }
    }
}
