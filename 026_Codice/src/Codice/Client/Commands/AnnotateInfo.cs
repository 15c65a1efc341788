/*
 * Models annotate (blame) output: each AnnotatedLine holds an author, branch and revision spec,
 * plus an AnnotateInfo with the line's content and the revision it came from.
 */
using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public class AnnotateInfo
    {
        public string Content;
        public RevisionInfo Rev;
        public bool IsMergeDstRev = false;
    }

    public class AnnotatedLine
    {
        public string Author;
        public string Branch;
        public string Revision;
        public AnnotateInfo AnnotateInfo;

        public AnnotatedLine(
            string author,
            string revSpec,
            AnnotateInfo info)
            : this(author, string.Empty, revSpec, info)
        {
        }

        public AnnotatedLine(
            string author,
            string branch,
            string revSpec,
            AnnotateInfo info)
        {
            Author = author;
            Branch = branch;
            Revision = revSpec;
            AnnotateInfo = info;
        }

        /// <summary>
        /// Counts a line as local when its annotate info or revision is missing, when the revision
        /// is checked out, or when its changeset is -1; any other changeset id means committed
        /// history.
        /// </summary>
        public bool IsLocalChange()
        {
            if (AnnotateInfo == null
                || AnnotateInfo.Rev == null
                || AnnotateInfo.Rev.CheckedOut)
            {
                return true;
            }

            return AnnotateInfo.Rev.Changeset == -1;
        }
    }
}
