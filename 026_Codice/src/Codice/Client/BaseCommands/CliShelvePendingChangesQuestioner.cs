/*
 * Answers the console prompt that asks whether to shelve pending changes before a switch, using a
 * yes/no question through the given printer and reader.
 */
using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    internal class CliShelvePendingChangesQuestioner :
        Codice.Client.Commands.IShelvePendingChangesQuestioner
    {
        internal CliShelvePendingChangesQuestioner(
            IConsolePrinter printer,
            IConsoleReader reader,
            bool bIgnoreQuestion)
        {
            mUserAnswer = new UserAnswer(printer, reader);
            mbIgnoreQuestion = bIgnoreQuestion;
        }

        bool IShelvePendingChangesQuestioner.ShelvePendingChanges()
        {
            // When questions are ignored, shelving is taken as accepted and no prompt is shown.
            if (mbIgnoreQuestion)
                return true;

            UserAnswer.Answer answer = mUserAnswer.AskYesNo(
                BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.ShelvePendingChangesQuestion));

            // Any answer other than Yes counts as a refusal.
            return answer == UserAnswer.Answer.Yes;
        }

        readonly UserAnswer mUserAnswer;
        readonly bool mbIgnoreQuestion;
    }
}
