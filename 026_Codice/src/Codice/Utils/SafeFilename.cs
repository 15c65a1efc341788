/*
 * Makes a name usable as a file name by replacing each of nine separator and reserved characters
 * with a word token between underscores.
 */
using System.Collections.Generic;

namespace Codice.Utils
{
    ///<summary>
    /// Changes invalid filename characters into safe strings
    ///</summary>
    public class SafeFilename
    {
        public static string GetSafeFileName( string fileName )
        {
            // The table is built on the first call and reused after that.
            InitReplacementsDictionary();

            // Each character is replaced throughout the string in turn, so "a/b:c" becomes
            // "a_slash_b_cln_c". The tokens contain only letters and underscores, so a later pass
            // never matches text added by an earlier one.
            foreach( string replaceChar in replacements.Keys )
            {
                fileName = fileName.Replace( replaceChar, replacements[replaceChar] );
            }

            return fileName;
        }

        static void InitReplacementsDictionary()
        {
            if (replacements != null)
                return;

            replacements = new Dictionary<string, string>();

            replacements.Add("\\", "_bslash_");
            replacements.Add("/", "_slash_");
            replacements.Add(":", "_cln_");
            replacements.Add("?", "_q_");
            replacements.Add("*", "_ast_");
            replacements.Add("\"", "_quot_");
            replacements.Add("<", "_lt_");
            replacements.Add(">", "_gt_");
            replacements.Add("|", "_pipe_");
        }

        static Dictionary<string, string> replacements = null;
    }
}
