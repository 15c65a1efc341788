/*
 * Sign-up request body: token, email, plaintext password, and a Unity login flag.
 */
namespace PlasticGui.WebApi.Requests
{
    public class SignUpRequest
    {
        public string Token { get; set; }
        public string Email { get; set; }
        public string ClearPassword { get; set; }
        public bool IsUnityLogin { get; set; }
    }
}
