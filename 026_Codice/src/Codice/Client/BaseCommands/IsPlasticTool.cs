using System;
using System.IO;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Tells whether a tool command line is a merge run by one of the built-in merge tools
    /// (mergetool, macmergetool, gtkmergetool, semanticmergetool, semanticmerge), which can be
    /// launched in-process and can report merge info; any other program is an external tool.
    /// </summary>
    public static class IsPlasticTool
    {
        /// <summary>
        /// True when the program (a path or a bare name, with or without extension) is a built-in
        /// merge tool and the arguments name a merge result (-r= or --result=); a diff run of the
        /// same tool has no result and is not a merge.
        /// </summary>
        public static bool CheckMerge(string program, string args)
        {
            if (!IsPlasticMergeToolName(program))
                return false;

            if (string.IsNullOrEmpty(args))
                return false;

            foreach (string arg in SplitArgs(args))
            {
                if (arg.StartsWith("-r=", StringComparison.Ordinal) ||
                    arg.StartsWith("--result=", StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when the program is the built-in binary tool: binmergetool, or plasticgui run with
        /// binmerge as its first argument.
        /// </summary>
        public static bool CheckBinaryMerge(string program, string args)
        {
            if (string.IsNullOrEmpty(program))
                return false;

            string name = Path.GetFileNameWithoutExtension(program.Trim().Trim('"'));

            if (string.Equals(name, "binmergetool", StringComparison.OrdinalIgnoreCase))
                return true;

            if (!string.Equals(name, "plasticgui", StringComparison.OrdinalIgnoreCase) ||
                string.IsNullOrEmpty(args))
                return false;

            string[] arguments = SplitArgs(args);
            return arguments.Length > 0 &&
                string.Equals(arguments[0], "binmerge", StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsPlasticMergeToolName(string program)
        {
            if (string.IsNullOrEmpty(program))
                return false;

            string name = Path.GetFileNameWithoutExtension(program.Trim().Trim('"'));

            foreach (string toolName in PLASTIC_MERGE_TOOLS)
            {
                if (string.Equals(name, toolName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        static string[] SplitArgs(string args)
        {
            return args.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static readonly string[] PLASTIC_MERGE_TOOLS = new string[] {
            "mergetool", "macmergetool", "gtkmergetool", "semanticmergetool", "semanticmerge" };
    }
}
