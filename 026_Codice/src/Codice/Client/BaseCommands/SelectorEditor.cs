/*
 * Lets a user edit a workspace selector in an external program. EditSelector writes the
 * workspace's current selector text to a temp file, or a default sample when no workspace is
 * given. It then passes the "EDITOR" key and the file to the base class's GetFromExternalProgram,
 * and returns the result. The base class reads the edited file back through the ProcessFileContent
 * override, and the temp file is deleted in a finally block whatever happens.
 */
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    class SelectorEditor : ExternalEditor
    {
        protected override string ProcessFileContent(string path)
        {
            return SelectorBuilder.GetSelectorFromFile(path);
        }

        /// <summary>
        /// A null workspace falls back to the sample selector for the default server; it can be ""
        /// when the server has no repositories.
        /// </summary>
        string GetSelectorText(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return SelectorBuilder.GetDefaultOrFirstSelector();

            ISelectorHandler handler = CmConnection.Get().GetSelectorHandler();

            return handler.GetSelectorText(wkInfo);
        }

        internal SelectorEditor(ICmdNotifier notifier)
            : base(notifier)
        {
        }

        internal string EditSelector(WorkspaceInfo wkInfo)
        {
            string result = null;
            string tmpFile = Path.GetTempFileName();
            try
            {
                WriteSelector(wkInfo, tmpFile);
                result = GetFromExternalProgram(EDITOR, tmpFile, true);

                // A null result means no change was made; the user is told so, and null is still
                // returned to the caller.
                if (result == null)
                    mCmdNotifier.NotifyMessage(BaseCommandsLocalization.GetString(
                        BaseCommandsLocalization.Name.SelectorNoChanges));

                return result;
            }
            finally
            {
                // Runs even when writing or editing throws, so the temp file is not left behind.
                BaseServices.DeleteTmpFile(tmpFile);
            }
        }

        void WriteSelector(WorkspaceInfo wkInfo, string path)
        {
            string selectorText = GetSelectorText(wkInfo);

            BaseServices.WriteFile(path, selectorText);
        }

        private static string EDITOR = "EDITOR";
    }
}
