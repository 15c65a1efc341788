/*
 * A link counts as a file link for Gluon when it passes the general link check and contains
 * "?ui=gluon" anywhere in its text.
 */
namespace PlasticGui.Gluon.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class IsFilePlasticLink
    {
        public static bool FromArgs(string args)
        {
            return IsPlasticLink.Check(args) && args.Contains(GLUON_SUFFIX_TEXT);
        }

        const string GLUON_SUFFIX_TEXT = "?ui=gluon";
    }
}
