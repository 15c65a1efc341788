/*
 * Splits a command line into arguments on spaces, keeping text between double quotes as one
 * argument. A two-state machine flips on every quote character. Quotes are dropped and spaces
 * inside quotes are kept. Each unquoted space hands the buffer to AddParsedResult, which skips
 * empty tokens.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Codice.Client.Common
{
    public class ArgumentsParser
    {
        public static string[] ParseArguments(string line)
        {
            List<string> result = new List<string>();

            ParserStatus status = ParserStatus.Regular;
            StringBuilder currentArgument = new StringBuilder();

            foreach(char ch in line)
            {
                switch(ch)
                {
                    case ' ':
                        if (status == ParserStatus.DoubleQuote)
                        {
                            currentArgument.Append(ch); break;
                        }

                        // Runs of spaces add no empty arguments because AddParsedResult returns
                        // the same builder when the trimmed text is empty. For example, a  "b c"
                        // gives ["a", "b c"].
                        currentArgument = AddParsedResult(currentArgument, result);
                        break;

                    case '\"':
                        if (status == ParserStatus.Regular)
                        {
                            status = ParserStatus.DoubleQuote;
                        }
                        else
                        {
                            status = ParserStatus.Regular;
                        }
                        break;

                    default:
                        currentArgument.Append(ch); break;
                }
            }

            // Adds the final argument, which no trailing space has ended. An unterminated quote
            // still yields its collected text.
            if (currentArgument.Length > 0)
                result.Add(currentArgument.ToString());

            return result.ToArray();
        }

        static StringBuilder AddParsedResult(StringBuilder current, List<string> result)
        {
            string currentArgument = current.ToString().Trim();

            if (currentArgument.Length == 0)
                return current;

            result.Add(currentArgument);

            // A fresh builder is returned only after a token is stored, so the caller must
            // reassign its buffer from this return value.
            return new StringBuilder();
        }

        private enum ParserStatus { Regular, DoubleQuote };
    }
}
