/*
 * String error codes for web API responses; each value is exactly its constant name, so comparing
 * with the constant or the literal text gives the same result.
 */
namespace PlasticGui.WebApi.Responses
{
    public static class ErrorCodes
    {
        /// <summary>
        /// Three general codes, then codes for specific sign up, organization, user, password and
        /// session failures.
        /// </summary>
        public const string ClientError = "ClientError";
        public const string ApiError = "ApiError";
        public const string Unauthorized = "Unauthorized";

        public const string InvalidCredentials = "InvalidCredentials";
        public const string InvalidInput = "InvalidInput";
        public const string OrganizationNotFound = "OrganizationNotFound";
        public const string OrganizationAlreadyExists = "OrganizationAlreadyExists";
        public const string UserNotFound = "UserNotFound";
        public const string ExceededSignupAttempt = "ExceededSignupAttempt";
        public const string UserAlreadyExists = "UserAlreadyExists";
        public const string InvalidPassword = "InvalidPassword";
        public const string CreationError = "CreationError";
        public const string InvalidSessionId = "InvalidSessionId";
    }
}
