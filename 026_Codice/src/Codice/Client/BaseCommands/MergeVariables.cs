/*
 * Holds name/value pairs for an external tool command and substitutes each "@name" occurrence with
 * its value; the constants are the variable names a caller can set.
 */
using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    internal abstract class ToolVariables
    {
        internal abstract void AddPair(string Var, string Value);
        internal abstract string ReplaceVars(string s);
    }

    internal class MergeVariables : ToolVariables
    {
        internal static readonly string BASE = "basefile";
        internal static readonly string SOURCE = "sourcefile";
        internal static readonly string DESTINATION = "destinationfile";
        internal static readonly string OUTPUT = "output";
        internal static readonly string BASESYMBOLIC = "basesymbolic";
        internal static readonly string BASEHASH = "basehash";
        internal static readonly string SOURCESYMBOLIC = "sourcesymbolic";
        internal static readonly string SOURCEHASH = "sourcehash";
        internal static readonly string DESTINATIONSYMBOLIC = "destinationsymbolic";
        internal static readonly string DESTINATIONHASH = "destinationhash";
        internal static readonly string PROGRESS = "progress";
        internal static readonly string EXTRAINFOFILE = "extrainfofile";
        internal static readonly string FILETYPE = "filetype";
        internal static readonly string COMPARATIONMETHOD = "comparationmethod";
        internal static readonly string DEFAULTENCODING = "fileencoding";
        internal static readonly string MERGETYPE = "mergetype";

        internal static readonly string RESULTENCODING = "resultencoding";

        internal override void AddPair(string Var, string Value)
        {
            // A duplicate name throws from Dictionary.Add, so each variable can be set only once
            // per instance.
            mValues.Add(Var, Value);
        }

        internal override string ReplaceVars(string s)
        {
            string result = s;
            foreach(string sKey in mValues.Keys)
            {
                result = result.Replace("@" + sKey, mValues[sKey]);
            }
            return result;                    
        }

        Dictionary<string, string> mValues = new Dictionary<string, string>();
    }
}
