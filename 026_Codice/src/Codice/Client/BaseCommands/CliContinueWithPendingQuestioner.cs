using Codice.Client.Commands;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Asks the console user whether to go on although the workspace has pending changes; with
    /// the question skipped the answer is yes.
    /// </summary>
    internal class CliContinueWithPendingQuestioner : IContinueWithPendingChangesQuestioner
    {
        internal CliContinueWithPendingQuestioner(
            IConsolePrinter printer,
            IConsoleReader reader,
            bool bIgnoreQuestion)
        {
            mUserAnswer = new UserAnswer(printer, reader);
            mbIgnoreQuestion = bIgnoreQuestion;
        }

        bool IContinueWithPendingChangesQuestioner.ContinueWithPendingChanges()
        {
            if (mbIgnoreQuestion)
                return true;

            UserAnswer.Answer answer = mUserAnswer.AskYesNo(
                BaseCommandsLocalization.GetString(
                    BaseCommandsLocalization.Name.ContinueWithPendingChangesQuestion));

            return answer == UserAnswer.Answer.Yes;
        }

        readonly UserAnswer mUserAnswer;
        readonly bool mbIgnoreQuestion;
    }
}
