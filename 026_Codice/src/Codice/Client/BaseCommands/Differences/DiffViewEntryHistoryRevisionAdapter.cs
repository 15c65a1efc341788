/*
 * Builds a changed DiffViewEntry from two history revisions of one item, always under a
 * workspace-root mount for the given repository. Each HistoryRevision is copied field by field
 * into a RevisionInfo. When no left revision is given, the right revision's parent is fetched from
 * the server and used as the left side. This lets a single revision be diffed against its parent.
 */
using Codice.CM.Common;
using Codice.CM.Common.Merge;

using Codice.Client.Commands;
using Codice.Client.Commands.Mount;

using Codice.Client.Common;
using Codice.Client.BaseCommands.Differences;

namespace Codice.Client.BaseCommands.Differences
{
    public class DiffViewEntryHistoryRevisionAdapter
    {
        public DiffViewEntryHistoryRevisionAdapter(
            Client.Common.BranchResolver brResolver)
        {
            mBuilder = new DiffViewEntryBuilder(brResolver);
        }

        public DiffViewEntry Adapt(
            HistoryRevision leftRevision,
            HistoryRevision rightRevision,
            RepositorySpec repSpec,
            string cmPath,
            long itemId)
        {
            // rightRevision is read unconditionally, so it must not be null. Its Type is passed as
            // the entry's data type.
            DiffViewEntry change = mBuilder.CreateChangedReviewEntry(
                new MountPoint(
                    MountPointId.WORKSPACE_ROOT,
                    repSpec),
                BuildRevisionInfo(rightRevision, itemId),
                leftRevision == null ?
                    GetParentRev(rightRevision, repSpec) :
                    BuildRevisionInfo(leftRevision, itemId),
                cmPath,
                rightRevision.Type,
                false
                );

            return change;
        }

        /// <summary>
        /// The fields are copied one to one, with a few renames: ItemId comes from the argument,
        /// InCheckOut maps to CheckedOut, ChangeSet to Changeset, and ParentRevisionId to ParentId.
        /// </summary>
        public static RevisionInfo BuildRevisionInfo(
            HistoryRevision revision, long itemId)
        {
            return new RevisionInfo
            {
                Id = revision.Id,
                ItemId = itemId,
                Type = revision.Type,
                UtcTimeStamp = revision.UtcTimeStamp,
                Owner = revision.Owner,
                Size = revision.Size,
                RepId = revision.RepId,
                ParentId = revision.ParentRevisionId,
                Hash = revision.Hash,
                GUID = revision.GUID,
                BranchId = revision.BranchId,
                Changeset = revision.ChangeSet,
                Comment = revision.Comment,
                FIdAcl = revision.FIdAcl,
                CheckedOut = revision.InCheckOut,
                FIdOwner = revision.FIdOwner
            };
        }

        RevisionInfo GetParentRev(
            HistoryRevision revInfo, RepositorySpec repSpec)
        {
            // A ParentRevisionId of -1 marks a revision with no parent. In that case null is
            // returned before any server call is made.
            if (revInfo == null ||
                revInfo.ParentRevisionId == -1)
                return null;

            // The repository spec is resolved so the parent revision can be requested from the
            // correct server.
            RepositoryInfo repInfo =
                RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);

            RevisionInfo parentRevInfo = CmConnection.Get().GetItemHandler(repInfo.Server)
                .GetRevisionInfo(revInfo.RepId, revInfo.ParentRevisionId);

            if (parentRevInfo != null)
                return parentRevInfo;

            // A parent id that the server cannot resolve is raised as an error rather than
            // returned as a null left side.
            throw new CmClientException(
                "PARENT_REVISION_NOT_FOUND",
                revInfo.ParentRevisionId, repInfo.GetRepSpec());
        }

        readonly DiffViewEntryBuilder mBuilder;
    }
}
