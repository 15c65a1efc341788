/*
 * Checks that every address in an email web trigger payload parses as a MailAddress. It returns
 * true with an empty message, or false with a message listing the invalid addresses separated by
 * commas.
 */
using System;
using System.Linq;
using System.Net.Mail;

namespace Codice.CM.Triggers
{
    public static class ValidateEmailWebtrigger
    {
        public static bool FromPayload(string payload, out string errorMessage)
        {
            var payloadEmails = EmailWebTriggerClient.GetEmailsFromPayload(payload);
            return TryValidateEmailWebtriggerEmailList(payloadEmails, out errorMessage);
        }

        static bool TryValidateEmailWebtriggerEmailList(
            string[] emails, out string errorMessage)
        {
            var invalidEmails = emails.Where(IsInvalidEmail).ToList();
            if (!invalidEmails.Any())
            {
                errorMessage = string.Empty;
                return true;
            }

            errorMessage = $"Invalid email(s): {string.Join(", ", invalidEmails.ToArray())}";
            return false;
        }

        /// <summary>
        /// Only a FormatException from MailAddress counts as invalid; other exceptions, such as
        /// those for a null or empty string, propagate.
        /// </summary>
        static bool IsInvalidEmail(string email)
        {
            try
            {
                var _ = new MailAddress(email);
                return false;
            }
            catch (FormatException)
            {
                return true;
            }
        }
    }
}
