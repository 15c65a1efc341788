/*
 * Builds header text from the HeaderCommentMode setting in the GUI config. The header is the user
 * name, the current date, a custom format string, or the working branch name. Any non-empty header
 * gets ": " appended. A missing, blank, or unparsable setting yields "".
 */
using Codice.Client.Common;
using Codice.CM.Client.Gui;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class GetDefaultComment
    {
        public static string GetHeaderStr(WorkspaceInfo wkInfo)
        {
            string result = string.Empty;

            HeaderCommentMode headerMode;

            // Parsing ignores case. A blank setting, or any exception while reading or parsing it,
            // returns "" with no header.
            try
            {
                string headerModePref =
                    PlasticGuiConfig.Get().Configuration.HeaderCommentMode;

                if (string.IsNullOrEmpty(headerModePref))
                    return "";

                headerMode = (HeaderCommentMode)
                    System.Enum.Parse(
                        typeof(HeaderCommentMode), headerModePref, true);
            }
            catch
            {
                return "";
            }

            // Enum values without a case here leave result empty, so they produce "".
            switch (headerMode)
            {
                case HeaderCommentMode.UserName:
                    result = UserInfo.Get().GetNameFromSeidOnDefaultServer(
                        UserInfo.Get().GetCurrentSEID());
                    break;

                case HeaderCommentMode.Date:
                    // Uses DateTime.ToString() with the current culture's default format.
                    result = System.DateTime.Now.ToString();
                    break;

                case HeaderCommentMode.Custom:
                    // In the custom format, {0} is the user name, {1} the current DateTime (so
                    // "{1:yyyy}" works), {2} a newline, and {3} the working branch name. For
                    // example, "{3} - {0}" gives "<branch> - <user>".
                    string customHeaderFromConfig =
                        PlasticGuiConfig.Get().Configuration.HeaderCommentStr;

                    if (customHeaderFromConfig != null && customHeaderFromConfig != string.Empty)
                    {
                        try
                        {
                            result = string.Format(customHeaderFromConfig,
                            UserInfo.Get().GetNameFromSeidOnDefaultServer(
                                UserInfo.Get().GetCurrentSEID()),
                                System.DateTime.Now,
                                System.Environment.NewLine,
                                GetWorkingBranchName(wkInfo));
                        }
                        catch (System.Exception)
                        {
                            GuiMessage.ShowError(
                                string.Format(
                                    PlasticLocalization.GetString(
                                        PlasticLocalization.Name.CommentsAutoTextFormatErrorMessage),
                                    customHeaderFromConfig));
                        }
                    }
                    break;

                case HeaderCommentMode.BranchName:
                    result = GetWorkingBranchName(wkInfo);
                    break;
            }

            if (result == string.Empty) // should return "" here as pressing the button will append the text, whereas if it has a separator: ": " then it will not get the field automatically filled prior to user input
            {
                return result;
            }

            // For example, BranchName mode on a branch named X returns "X: ".
            return result + ": ";
        }

        /// <summary>
        /// Any failure to get the working branch yields "". In BranchName mode this means no
        /// header, and in Custom mode it means an empty {3}.
        /// </summary>
        static string GetWorkingBranchName(WorkspaceInfo wkInfo)
        {
            try
            {
                BranchInfo workingBranch =
                    Plastic.API.GetWorkingBranch(wkInfo);
                return workingBranch.BranchName;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
