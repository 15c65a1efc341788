/*
 * Names a revision as the name, "#", the changeset id and the extension again, e.g. "a.cs" and 15
 * give "a.cs#15.cs".
 */
using System.IO;

namespace PlasticGui.WorkspaceWindow
{
    public static class DefaultRevisionName
    {
        public static string Get(string name, long csetId)
        {
            string ext = Path.GetExtension(name);
            return string.Format("{0}#{1}{2}", name, csetId, ext);
        }
    }
}
