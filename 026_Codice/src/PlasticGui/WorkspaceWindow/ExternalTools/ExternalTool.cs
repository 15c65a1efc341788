/*
 * Represents one configured external tool: a display name, a command, the kinds of object it
 * applies to, and an argument template. The template's tokens are replaced with the selected
 * object, the repository and the workspace path when the tool is launched.
 */
using System;

namespace PlasticGui.WorkspaceWindow.ExternalTools
{
    public class ExternalTool
    {
        public readonly string Name;
        public readonly string Command;

        /// <summary>
        /// These are bit flags, so targets combine. For example, Branch|Label is 6.
        /// </summary>
        [Flags]
        public enum ExternalToolTarget
        {
            None = 0,
            Changeset = 1,
            Branch = 2,
            Label = 4,
            Item = 8,
        }

        public ExternalTool(
            ExternalToolTarget target, string name, string command, string args)
        {
            mTarget = target;
            Name = name;
            Command = command;
            mArgsString = args;
        }

        public bool AppliesTo(ExternalToolTarget target)
        {
            // Any shared bit is enough. A tool for Changeset|Branch (3) applies to Branch (2)
            // because 3 & 2 = 2, and a None target never applies.
            return (mTarget & target) != 0;
        }

        public string GetFormattedArgs(string objectName, string repository, string wkPath)
        {
            // Each Replace is case-sensitive and replaces every occurrence. The tokens are
            // replaced in a fixed order: object, then repository, then workspace path.
            return mArgsString
                .Replace(OBJECT_NAME_TOKEN, objectName)
                .Replace(REPOSITORY_TOKEN, repository)
                .Replace(WKPATH_TOKEN, wkPath);
        }

        const string OBJECT_NAME_TOKEN = "@object";
        const string REPOSITORY_TOKEN = "@repository";
        const string WKPATH_TOKEN = "@wkpath";

        ExternalToolTarget mTarget;
        string mArgsString;
    }
}
