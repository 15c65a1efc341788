/*
 * Builds the diff-with-previous parameters for one file node. The revision spec is "rev:" plus the
 * path plus "#cs:" plus the node's changeset text. If the file exists on disk, the local path is
 * shown in its place, while the spec is still passed as the standard revision.
 */
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public static class DiffInfoBuilder
    {
        public static DiffInfo GetSelectedDiffInfoForDiffWithPrevious(
            WorkspaceInfo wkInfo, ConfigurationTreeNode cfgNode, string fullPath)
        {
            string standardRevToShow = "rev:" + fullPath + "#cs:" +
                                              cfgNode.RevInfo.ChangesetToString();

            string revToShow = standardRevToShow;
            if (File.Exists(fullPath))
                revToShow = fullPath;

            string fileExtension = Path.GetExtension(fullPath);

            return global::PlasticGui.Plastic.API.BuildDiffInfoForDiffWithPrevious(
                                                                 revToShow, standardRevToShow,
                                                                 fullPath, fileExtension, wkInfo);
        }
    }
}
