/*
 * Asks a localized yes/no question on the console about discarding all changes when a changeset is
 * deleted, and returns true only when the answer is Yes.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal class CliUndoDeletedChangesetChangesQuestion
    {
        internal static bool AllowDiscardAll(IConsolePrinter printer, IConsoleReader reader)
        {
            UserAnswer userAnswer = new UserAnswer(printer, reader);
            UserAnswer.Answer answer = userAnswer.AskYesNo(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.DeleteChangesetDiscardAllChangesQuestion));
            return answer == UserAnswer.Answer.Yes;
        }
    }
}
