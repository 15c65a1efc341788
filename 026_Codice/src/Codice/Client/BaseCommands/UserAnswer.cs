/*
 * Asks a yes-or-no question on a console printer and reads replies until one matches the localized
 * yes or no list. Each list is loaded on first use from a semicolon-separated localized string,
 * and replies are compared with the current culture, ignoring case. End of input ends the loop
 * with NotValid.
 */
using System.Collections.Generic;

using Codice.Client.Common;


namespace Codice.Client.BaseCommands
{
    internal class UserAnswer
    {
        internal enum Answer
        {
            NotValid = 0,
            Yes = 1,
            No = 2 
        }

        internal UserAnswer(IConsolePrinter printer, IConsoleReader reader)
        {
            mPrinter = printer;
            mReader = reader;
        }

        /// <summary>
        /// The message is printed again before each read, so any reply that is not recognised
        /// brings back the prompt.
        /// </summary>
        public Answer AskYesNo(string message)
        {
            Answer answer = Answer.NotValid;

            do
            {
                mPrinter.WriteLine(message);

                string line = mReader.ReadLine();

                // A null line, such as at end of input, is the only way this returns NotValid,
                // since the loop otherwise runs until a valid reply.
                if (line == null)
                    return Answer.NotValid;

                answer = GetAnswer(line);
            }
            while (answer == Answer.NotValid);

            return answer;
        }

        Answer GetAnswer(string userAnswer)
        {
            // Yes is checked first, so a word found in both lists counts as Yes.
            if (IsYesAnswer(userAnswer))
                return Answer.Yes;

            if (IsNoAnswer(userAnswer))
                return Answer.No;

            return Answer.NotValid;
        }

        bool IsYesAnswer(string userAnswer)
        {
            // The list is loaded once and kept for the life of this instance.
            if (mValidYesAnswers == null)
            {
                LoadValidYesAnswers(); 
            }

           return IsValidAnswer(userAnswer, mValidYesAnswers);
        }

        bool IsNoAnswer(string userAnswer)
        {
            if (mValidNoAnswers == null)
            { 
                LoadValidNoAnswers();
            }

            return IsValidAnswer(userAnswer, mValidNoAnswers);
        }

        /// <summary>
        /// A null reply, such as end of input, matches nothing.
        /// </summary>
        bool IsValidAnswer(string userAnswer, IList<string> validAnswers)
        {
            foreach (string validAnswer in validAnswers)
            {
                //answers are localized, CurrentCulture welcomed
                if (System.StringComparer.CurrentCultureIgnoreCase.Equals(
                    validAnswer, userAnswer))
                {
                    return true;
                }
            }

            return false;
        }

        void LoadValidNoAnswers()
        {
            mValidNoAnswers = LoadValidAnswers(BaseCommandsLocalization.Name.NoValidAnswers);
        }

        void LoadValidYesAnswers()
        {
            mValidYesAnswers = LoadValidAnswers(BaseCommandsLocalization.Name.YesValidAnswers);
        }

        IList<string> LoadValidAnswers(BaseCommandsLocalization.Name validAnswersId)
        {
            string validAnswers = BaseCommandsLocalization.GetString(validAnswersId);

            // Example: "y;yes;" gives "y" and "yes"; empty entries are dropped, but spaces are not
            // trimmed, so " yes" would have to be typed with its leading space.
            return validAnswers.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        IConsolePrinter mPrinter;
        IConsoleReader mReader;

        IList<string> mValidYesAnswers = null;
        IList<string> mValidNoAnswers = null;
    }
}
