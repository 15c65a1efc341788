/*
 * Loads per-line annotation data for a revision. It builds a revision spec from the revision id
 * and the mount's repository name and server, then runs the annotate command with the GUI
 * configuration's comparison method and encoding.
 */
using System.Collections.Generic;
using Codice.CM.Client.Gui;
using Codice.Client.BaseCommands;
using Codice.Client.Commands; // AnnotatedLine
using Codice.CM.Common;
using PlasticGui.Diff.Annotate;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class ContentAnnotateLoader : IAnnotateLoader<AnnotatedLine>
    {
        public List<AnnotatedLine> LoadAnnotations(
            MountPoint mount,
            RevisionInfo revInfo,
            string extension,
            string localPath)
        {
            return mAnnotateCmd.AnnotateWithExtendedInfo(
                GetRevisionSpec(mount.RepSpec, revInfo.Id),
                extension, localPath, false,
                GuiClientConfig.Get().Configuration.ComparisonMethod,
                GuiClientConfig.Get().Configuration.Encoding);
        }

        string GetRevisionSpec(
            RepositorySpec repSpec,
            long revisionId)
        {
            // For revision 42 in repository code on server host:8087 this yields
            // rev:revid:42@rep:code@host:8087.
            return string.Format("rev:revid:{0}@rep:{1}@{2}",
                revisionId, repSpec.Name, repSpec.Server);
        }

        AnnotateCmdImpl mAnnotateCmd = new AnnotateCmdImpl(null);
    }
}
