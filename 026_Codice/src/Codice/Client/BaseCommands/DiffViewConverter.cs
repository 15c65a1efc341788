using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Turns a viewer entry into the two members a diff tool compares. A side with local data is
    /// the file at the entry's path; any other side is its revision, downloaded when the diff
    /// runs, named "path#br:branch#changeset" (or "path#cs:changeset" when the branch cannot be
    /// read). A side without a mount (the missing side of an added or deleted item) has no
    /// repository and no revision. The diff's type is the right side's, or the left's when there
    /// is no right revision.
    /// </summary>
    public class DiffViewConverter
    {
        public DiffViewConverter(BranchResolver brResolver)
        {
            mBrResolver = brResolver;
        }

        public DiffInfo Convert(DiffViewEntry entry, string fileExt)
        {
            DiffInfo result = new DiffInfo();
            result.Left = BuildMember(entry.Left, entry.Path, fileExt);
            result.Right = BuildMember(entry.Right, entry.Path, fileExt);
            result.Type = entry.Right != null && (entry.Right.Revision != null || entry.Right.bLocalData) ?
                result.Right.type : result.Left.type;
            return result;
        }

        DiffMember BuildMember(CodeReviewData data, string path, string fileExt)
        {
            DiffMember result = new DiffMember();
            result.path = path;
            result.fileExt = fileExt;

            if (data == null)
                return result;

            result.type = data.DataType;
            result.revInfo = data.Revision;
            result.bLocal = data.bLocalData;
            result.FsProtection = data.FsProtection;

            RepositorySpec repSpec = data.RepositorySpec;
            if (repSpec != null)
                result.repInfo = RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            result.symbolicName = result.bLocal || data.Revision == null ?
                path : GetSymbolicName(path, repSpec, data.Revision);

            return result;
        }

        string GetSymbolicName(string path, RepositorySpec repSpec, RevisionInfo revInfo)
        {
            BranchInfo branch = null;

            if (repSpec != null && mBrResolver != null)
            {
                try
                {
                    branch = mBrResolver.GetBranchInfo(repSpec, revInfo.BranchId);
                }
                catch (System.Exception)
                {
                    // The branch only names the side; without it the changeset is enough.
                    branch = null;
                }
            }

            if (branch == null)
                return string.Format("{0}#cs:{1}", path, revInfo.ChangesetToString());

            return string.Format("{0}#br:{1}#{2}",
                path, branch.BranchName, revInfo.ChangesetToString());
        }

        readonly BranchResolver mBrResolver;
    }
}
