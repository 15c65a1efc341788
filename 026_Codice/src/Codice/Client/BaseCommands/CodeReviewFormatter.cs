/*
 * Turns user format strings that name review fields into composite-format indices, with id mapped
 * to 0 and guid mapped to 1.
 */
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    internal class CodeReviewFormatter
    {
        internal CodeReviewFormatter()
        {
            mFields.Add("id", 0);
            mFields.Add("guid", 1);
        }

        internal string GetFormatString(string formatString)
        {
            if (string.IsNullOrEmpty(formatString))
                return string.Empty;

            string result = formatString;

            foreach (var field in mFields.Keys)
            {
                // For example, "{id} <guid>" becomes "{0} 1": names in braces become format
                // placeholders, while names in angle brackets become the bare index.
                result = result.Replace("{" + field + "}",
                    "{" + mFields[field].ToString() + "}");
                result = result.Replace("<" + field + ">",
                    mFields[field].ToString());
            }

            return result;
        }

        internal bool IsGuidUsed(string formatString)
        {
            // This looks for "{1" in an already converted string, so it also matches placeholders
            // such as {1,10}. A null formatString throws.
            return formatString.IndexOf("{" + mFields["guid"].ToString()) >= 0;
        }

        Dictionary<string, int> mFields = new Dictionary<string, int>();
    }
}
