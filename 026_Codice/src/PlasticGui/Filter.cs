/*
 * Parses the filter text once in the constructor into a plain phrase and a map from normalized
 * column names to values, and IsMatch then picks one of two modes. With no terms, a row passes
 * when any listed column contains the whole phrase. With terms, the phrase is not consulted, and a
 * row passes when each listed column that has a term contains that term's value. Example:
 * "@Name:foo bar baz" stores name→foo and the phrase "bar baz".
 */
using System;
using System.Collections.Generic;

namespace PlasticGui
{
    /// <summary>
    /// The text typed in a view's filter box. Plain words match a row when any column contains
    /// them; "@column:value" terms make a parameterized filter, where every column named by a term
    /// must contain its value. Matching ignores case.
    /// </summary>
    public class Filter
    {
        public interface IFilterableRow
        {
            string GetColumnText(string columnName);
        }

        public Filter(string filterText)
        {
            mPlainText = string.Empty;

            if (string.IsNullOrEmpty(filterText))
                return;

            List<string> plainWords = new List<string>();

            // Splitting on spaces and tabs drops empty pieces, so text of only whitespace leaves
            // an empty filter.
            foreach (string word in filterText.Split(
                new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string parameterName;
                string parameterValue;
                if (TryParseParameter(word, out parameterName, out parameterValue))
                {
                    // A repeated column term keeps its last value.
                    mParameters[parameterName] = parameterValue;
                    continue;
                }

                plainWords.Add(word);
            }

            // The plain words are rejoined with single spaces and matched as one phrase, so "bar
            // baz" needs those words adjacent and in that order.
            mPlainText = string.Join(" ", plainWords.ToArray());
        }

        public bool IsEmpty
        {
            get { return mPlainText.Length == 0 && mParameters.Count == 0; }
        }

        public bool IsNonParameterizedFilter
        {
            get { return mParameters.Count == 0; }
        }

        public bool IsMatch(IFilterableRow row, IList<string> columnNames)
        {
            if (IsEmpty)
                return true;

            if (IsNonParameterizedFilter)
            {
                foreach (string columnName in columnNames)
                {
                    if (MatchFull(row.GetColumnText(columnName)))
                        return true;
                }

                return false;
            }

            // Terms naming a column not in columnNames are never checked, so they reject nothing.
            foreach (string columnName in columnNames)
            {
                if (!MatchParameter(row.GetColumnText(columnName), columnName))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True when the text contains the filter's plain words.
        /// </summary>
        public bool MatchFull(string text)
        {
            return Contains(text, mPlainText);
        }

        /// <summary>
        /// True when the filter has no term for the column, or the text contains the term's value.
        /// </summary>
        public bool MatchParameter(string text, string columnName)
        {
            string value;
            if (!mParameters.TryGetValue(NormalizeName(columnName), out value))
                return true;

            return Contains(text, value);
        }

        static bool TryParseParameter(string word, out string name, out string value)
        {
            name = null;
            value = null;

            if (!word.StartsWith(PARAMETER_PREFIX))
                return false;

            int separatorIndex = word.IndexOf(PARAMETER_SEPARATOR);
            // Rejects a word with no colon (-1) or with nothing between "@" and the colon (1);
            // only the first colon splits, so "@path:c:/x" gives the value "c:/x".
            if (separatorIndex <= 1)
                return false;

            name = NormalizeName(word.Substring(1, separatorIndex - 1));
            value = word.Substring(separatorIndex + 1);
            return true;
        }

        static string NormalizeName(string columnName)
        {
            if (columnName == null)
                return string.Empty;

            // Spaces are removed and case is lowered on both sides, so a column "Item Name" is
            // matched by "@itemname:x".
            return columnName.Replace(" ", string.Empty).ToLowerInvariant();
        }

        static bool Contains(string text, string value)
        {
            // An empty value, as from "@name:", matches any text, even null.
            if (string.IsNullOrEmpty(value))
                return true;

            if (text == null)
                return false;

            return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        readonly string mPlainText;
        readonly Dictionary<string, string> mParameters = new Dictionary<string, string>();

        const string PARAMETER_PREFIX = "@";
        const char PARAMETER_SEPARATOR = ':';
    }
}
