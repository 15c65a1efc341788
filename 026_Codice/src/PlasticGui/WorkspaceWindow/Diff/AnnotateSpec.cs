/*
 * Key for one annotate request; two specs are equal when their revision id, mount and local path
 * match. The hash uses only the revision id, so specs of one revision in different mounts or paths
 * share a bucket. RevInfo and Mount must be set on both sides before comparing.
 */
using System;
using Codice.Client.Commands;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class AnnotateSpec : IEquatable<AnnotateSpec>
    {
        public MountPoint Mount = null;
        public RevisionInfo RevInfo = null;
        public string LocalPath;

        public override bool Equals(object obj)
        {
            return Equals(obj as AnnotateSpec);
        }

        public bool Equals(AnnotateSpec other)
        {
            if (other == null)
                return false;

            return RevInfo.Id == other.RevInfo.Id
                && Mount.Equals(other.Mount)
                && LocalPath == other.LocalPath;
        }

        public override int GetHashCode()
        {
            return RevInfo.Id.GetHashCode();
        }
    }
}
