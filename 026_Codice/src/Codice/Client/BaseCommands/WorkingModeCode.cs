/*
 * Maps the four two-letter working-mode codes (label, branch, changeset, shelve) to a localized
 * display name and to the lowercase prefix used in object specs. Any other code, including null,
 * yields null from both methods.
 */
using Codice.Client.BaseCommands;

namespace Codice.Client.BaseCommands
{
    public class WorkingModeCode
    {
        internal const string LABEL = "LB";
        internal const string BRANCH = "BR";
        internal const string CHANGESET = "CS";
        internal const string SHELVE = "SH";

        /// <summary>
        /// Looks up the localized name for the code, so callers must handle null for an
        /// unrecognized code.
        /// </summary>
        public static string GetWorkingModeString(string workingModeCode)
        {
            switch (workingModeCode)
            {
                case BRANCH:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Branch);
                case LABEL:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Label);
                case CHANGESET:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Changeset);
                case SHELVE:
                    return BaseCommandsLocalization.GetString(BaseCommandsLocalization.Name.Shelve);
                default:
                    return null;
            }
        }

        /// <summary>
        /// For example, CHANGESET ("CS") gives "cs:", which a caller can put in front of an object
        /// name to form a spec.
        /// </summary>
        public static string GetSpecPrefix(string workingModeCode)
        {
            switch (workingModeCode)
            {
                case BRANCH:
                    return "br:";
                case LABEL:
                    return "lb:";
                case CHANGESET:
                    return "cs:";
                case SHELVE:
                    return "sh:";
                default:
                    return null;
            }
        }
    }
}
