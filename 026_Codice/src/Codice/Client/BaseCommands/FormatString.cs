/*
 * Validates a user-supplied console format string by formatting the display parameters with it
 * once and discarding the result. A format that throws, such as "{2}" with two parameters, becomes
 * a CmClientException. A null or empty format returns the default without any check.
 */
using System;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public class FormatString
    {
        public static string GetInfoFormatString(
            string consoleFormat,
            string defaultFormat,
            params object[] displayParams)
        {
            if (String.IsNullOrEmpty(consoleFormat))
            {
                return defaultFormat;
            }

            try
            {
                string.Format(consoleFormat, displayParams);
                return consoleFormat;
            }
            catch (Exception)
            {
                throw new Client.Common.CmClientException(
                    "INVALID_FORMAT_STRING");
            }
        }
    }
}
