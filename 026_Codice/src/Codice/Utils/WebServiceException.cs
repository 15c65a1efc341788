/*
 * Returns an exception's message, or, for a web exception whose HTTP response is 403 Forbidden,
 * the response body text.
 */
using System;
using System.IO;
using System.Net;

namespace Codice.Utils
{
    internal static class WebServiceException
    {
        internal static string GetExceptionMessage(Exception ex)
        {
            WebException webEx = ex as WebException;

            if (webEx == null)
                return ex.Message;

            HttpWebResponse response = webEx.Response as HttpWebResponse;

            if (response == null ||
                response.StatusCode != HttpStatusCode.Forbidden)
                return ex.Message;

            // If reading the response body fails, the method falls back to the exception message
            // instead of throwing.
            try
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch {
                return ex.Message;
            }
        }
    }
}
