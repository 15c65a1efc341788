/*
 * Validates a trigger before sending it to the trigger handler of the given server, both on
 * creation and on update. Create and Edit run the same checks in the same order: the web-trigger
 * target in Path, a name length limit of 100, and the name's allowed characters. Only then is the
 * server called, so a failed check throws before anything reaches the server.
 */
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Triggers;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public static class Trigger
    {
        public static TriggerInfo Create(
            TriggerInfo trigger,
            string server)
        {
            CheckWebTriggerPath(trigger.Path);

            ArgumentsCheck.CheckFieldSize(trigger.Name,
                LocalizedField.GetTriggerNameField(),
                100);

            ArgumentsCheck.CheckObjectName(trigger.Name,
                LocalizedField.GetTriggerNameField());

            return CmConnection.Get().GetTriggerHandler(server).
                CreateTrigger(trigger);
        }

        /// <summary>
        /// Paths that are not web triggers return at once. Email web triggers are checked by their
        /// payload with the prefix removed, and other web triggers by URI validity. Either failure
        /// throws CmClientException carrying the offending URI, for example "error text [uri]" in
        /// the email case.
        /// </summary>
        static void CheckWebTriggerPath(string path)
        {
            if (!TriggerProcess.IsWebTrigger(path))
                return;

            string uriWithoutPrefix = TriggerProcess.GetUriWithoutPrefix(path);

            if (TriggerProcess.IsEmailWebTrigger(path))
            {
                string error;
                if (!ValidateEmailWebtrigger.FromPayload(uriWithoutPrefix, out error))
                    throw new CmClientException(
                        "CMD_ERROR_INVALID_WEBTRIGGER_URI",
                        string.Format("{0} [{1}]", error, uriWithoutPrefix));
            }
            else
            {
                if (!TriggerProcess.IsValidURI(path))
                    throw new CmClientException(
                        "CMD_ERROR_INVALID_WEBTRIGGER_URI",
                        TriggerProcess.GetUriWithoutPrefix(path));
            }
        }

        public static void Edit(TriggerInfo trigger, string server)
        {
            CheckWebTriggerPath(trigger.Path);

            ArgumentsCheck.CheckFieldSize(trigger.Name,
                LocalizedField.GetTriggerNameField(),
                100);

            ArgumentsCheck.CheckObjectName(trigger.Name,
                LocalizedField.GetTriggerNameField());

            CmConnection.Get().GetTriggerHandler(server).UpdateTrigger(trigger);
        }
    }
}
