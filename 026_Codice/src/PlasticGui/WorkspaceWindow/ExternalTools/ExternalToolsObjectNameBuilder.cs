/*
 * Builds the object spec passed to external tools. Changeset 42 becomes "cs:42", a branch becomes
 * "br:" plus its name, and a label becomes "lb:" plus its name.
 */
using PlasticGui;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.ExternalTools
{
    public static class ExternalToolsObjectNameBuilder
    {
        public static string GetObjectName(RepObjectInfo selectedObject)
        {
            if (selectedObject is ChangesetInfo)
                return "cs:" + ((ChangesetInfo)selectedObject).ChangesetId;

            if (selectedObject is BranchInfo)
                return "br:" + ((BranchInfo)selectedObject).BranchName;

            if (selectedObject is MarkerInfo)
                return "lb:" + ((MarkerInfo)selectedObject).Name;

            // Any other kind of object gives an empty string, which then replaces the object
            // token.
            return string.Empty;
        }
    }
}
