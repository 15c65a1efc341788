/*
 * Holds the input for labeling a changeset: target repository, label name, changeset, comment and
 * xlink choices. Result starts false in both constructors.
 */
using Codice.CM.Common;
using System.Collections.Generic;
using Codice.Client.Commands.Xlinks;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public class ChangesetLabelData
    {
        public bool Result;
        internal RepositorySpec RepSpec;
        internal string LabelName;
        internal long ChangesetId;
        internal string Comments;
        internal bool LabelAllXlinks;
        /// <summary>
        /// Can be left null; ChangesetLabelValidation then fills it from the server when
        /// LabelAllXlinks is set. Because this is a class, that list stays on the caller's object.
        /// </summary>
        public List<ClientXlink> XlinksToLabel;

        public ChangesetLabelData()
        {
            Result = false;
        }

        public ChangesetLabelData(
            RepositorySpec repSpec,
            string labelName,
            long changesetId,
            string comments,
            bool labelAllXlinks,
            List<ClientXlink> xlinksToLabel)
        {
            Result = false;
            RepSpec = repSpec;
            LabelName = labelName;
            ChangesetId = changesetId;
            Comments = comments;
            LabelAllXlinks = labelAllXlinks;
            XlinksToLabel = xlinksToLabel;
        }
    }
}
