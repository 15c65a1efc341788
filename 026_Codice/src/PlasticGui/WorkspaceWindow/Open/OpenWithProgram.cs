/*
 * Data for one "open with" entry. Arguments starts as "@file" unless set otherwise.
 */
namespace PlasticGui.WorkspaceWindow.Open
{
    public class OpenWithProgram
    {
        public string Header;
        public string Path;
        public string Arguments = "@file";
        public string Shortcut;

        public void SetShortcut(string shortcut)
        {
            Shortcut = shortcut;
        }
    }
}
