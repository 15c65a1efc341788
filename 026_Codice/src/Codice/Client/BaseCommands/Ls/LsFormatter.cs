/*
 * Turns a user format with named fields into a composite format string for string.Format. Each
 * name maps to the argument position LsDisplay uses, and aliases such as co and checkout share a
 * number. PrintGuid checks the converted string for the guid positions.
 */
using System.Collections.Generic;
using Codice.CM.Client.Differences;

namespace Codice.Client.BaseCommands.Ls
{
    internal class LsFormatter
    {
        internal LsFormatter()
        {
            InitPairs();
        }

        internal string GetFormatString(string format)
        {
            // A null or empty format yields an empty string rather than an error.
            if (format == null || format == string.Empty)
            {
                return string.Empty;
            }

            string result = format;

            // For each key the replacements run in a fixed order: the braced form first, then the
            // aligned form, then the bare form. Running the bare form first would turn {<size>,10}
            // into {{0},10}.
            foreach (string key in mPairs.Keys)
            {
                result = result.Replace(
                    "{" + key + "}". ToLower(),
                    "{" + mPairs[key].ToString() + "}");

                // Inside braces the angle-bracket form gives the number, so "{<size>,10}" keeps
                // its alignment; on its own it becomes the same numbered placeholder in braces.
                result = result.Replace(
                    "{<" + key + ">",
                    "{" + mPairs[key].ToString());

                result = result.Replace(
                    "<" + key + ">".ToLower(),
                    "{" + mPairs[key].ToString() + "}");
            }
            return result;
        }

        internal bool PrintGuid(string format)
        {
            int index_guid = mPairs["guid"];
            int index_itemguid = mPairs["itemguid"];

            // Expects the converted format: a guid field shows as {23 and an item guid as {24,
            // with or without alignment.
            return format.IndexOf("{" + index_guid.ToString()) >= 0 ||
                   format.IndexOf("{" + index_itemguid.ToString()) >= 0;
        }

        void InitPairs()
        {
            mPairs.Add("size", 0);
            mPairs.Add("date", 1);
            mPairs.Add("type", 2);
            mPairs.Add("location", 3);
            mPairs.Add("checkout", 4);
            // Aliases share a number, so <co> and <checkout> print the same field.
            mPairs.Add("co", 4);
            mPairs.Add("name", 5);
            mPairs.Add("changeset", 6);
            mPairs.Add("cset", 6);
            mPairs.Add("fullpath", 7);
            mPairs.Add("path", 7);
            mPairs.Add("repspec", 8);
            mPairs.Add("owner", 9);
            mPairs.Add("formattedsize", 10);
            mPairs.Add("revid", 11);
            mPairs.Add("parentrevid", 12);
            mPairs.Add("itemid", 13);
            mPairs.Add("brid", 14);
            mPairs.Add("repid", 15);
            mPairs.Add("server", 16);
            mPairs.Add("symlinktarget", 17);
            mPairs.Add("hash", 18);
            mPairs.Add("chmod", 19);
            mPairs.Add("wkpath", 20);
            mPairs.Add("branch", 21);
            mPairs.Add("newlocation", 22);
            mPairs.Add("guid", 23);
            mPairs.Add("itemguid", 24);
            // The name transformed selects the transformer rule text at position 25.
            mPairs.Add("transformed", 25);
        }

        Dictionary<string, int> mPairs = new Dictionary<string, int>();
    }
}
