/*
 * Joins email and password with a colon and returns the UTF-8 bytes as Base64.
 */
using System;
using System.Text;

namespace Codice.Client.Common.WebApi
{
    public static class BuildWebApiToken
    {
        public static string FromUserPassword(string email, string password)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(email + ":" + password));
        }
    }
}
