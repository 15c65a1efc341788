/*
 * Turns move records into rows of text fields. The base formatter first fills the fields that all
 * repository objects share. Resolve then fills the move-specific columns, casting each result
 * object to MoveRealizationInfo. Branch ids become names through one resolver, built per formatter
 * from the repository info.
 */
using System.Collections;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// Formats the moves a query finds: item, source and destination paths, and the branch
    /// and changeset of the destination directory revision.
    /// </summary>
    public class MoveRealizationFormater : RepObjectFormatter
    {
        public MoveRealizationFormater(RepositoryInfo repInfo, WorkspaceInfo wkInfo,
            IList result, string[] fields, string dateFormat)
            : base(repInfo, result, fields, dateFormat)
        {
            mBrNameResolver = new BranchNameResolver(repInfo);
        }

        public override string[][] Resolve()
        {
            base.Resolve();

            // Each requested field is matched by name, and names not listed here are left to the
            // base class. Both "dstpath" and "path" resolve to the destination path.
            for (int i = 0; i < mFields.Length; i++)
            {
                switch (mFields[i])
                {
                    case "itemid":
                        ResolveAllFieldInstances(i, ItemResolver);
                        break;
                    case "srcpath":
                        ResolveAllFieldInstances(i, SrcPathResolver);
                        break;
                    case "dstpath":
                    case "path":
                        ResolveAllFieldInstances(i, DstPathResolver);
                        break;
                    case "branch":
                        ResolveAllFieldInstances(i, BranchResolver);
                        break;
                    case "changeset":
                        ResolveAllFieldInstances(i, ChangesetResolver);
                        break;
                }
            }

            return mSolvedFields;
        }

        static string ItemResolver(object obj)
        {
            return ((MoveRealizationInfo)obj).ItemId.ToString();
        }

        static string SrcPathResolver(object obj)
        {
            return ((MoveRealizationInfo)obj).SrcCmPath;
        }

        static string DstPathResolver(object obj)
        {
            return ((MoveRealizationInfo)obj).DstCmPath;
        }

        /// <summary>
        /// Unlike its sibling resolvers this is an instance method, because it uses the formatter's
        /// branch name resolver. The branch id is read from the destination directory revision.
        /// </summary>
        string BranchResolver(object obj)
        {
            return mBrNameResolver.GetBranchName(((MoveRealizationInfo)obj).DstDirRev.BranchId);
        }

        static string ChangesetResolver(object obj)
        {
            // Passes the destination directory revision to the revision formatter's changeset
            // resolver, so the changeset is worked out the same way as for revisions.
            return RevisionFormatter.ChangesetResolver(((MoveRealizationInfo)obj).DstDirRev);
        }

        readonly BranchNameResolver mBrNameResolver;
    }
}
