/*
 * Header comment choices: none, user name, date, branch name, or custom.
 */
namespace Codice.CM.Client.Gui
{
    public enum HeaderCommentMode
    {
        None,
        UserName,
        Date,
        BranchName,
        Custom
    }
}
