/*
 * Generic contract that loads a list of annotation entries of type T for one revision, given its
 * mount point, revision info, file extension and local path.
 */
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using System.Collections.Generic;

namespace PlasticGui.Diff.Annotate
{
    public interface IAnnotateLoader<T>
    {
        List<T> LoadAnnotations(
            MountPoint mount,
            RevisionInfo revInfo,
            string extension,
            string localPath);
    }
}
