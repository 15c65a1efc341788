/*
 * Exception for a merge needed during an update: the inner exception, both changeset ids, the
 * mount and the workspace go to the base class, and this class also keeps the merge source and
 * merge result, which it exposes through two read-only properties.
 */
using Codice.CM.Common;
using Codice.Client.Commands;

namespace Codice.Client.Common
{
    public class CmClientUpdateMergeNeededException : CmClientMergeNeededException
    {
        public CmClientUpdateMergeNeededException(
            System.Exception innerException,
            long srcCsetId,
            long dstCsetId,
            MountPointWithPath mount,
            MergeSource mergeSource,
            MergeResult mergeResult,
            WorkspaceInfo wkInfo)
            : base(innerException, srcCsetId, dstCsetId, mount, wkInfo)
        {
            mMergeSource = mergeSource;
            mMergeResult = mergeResult;
        }

        public MergeSource MergeSource
        { get { return mMergeSource; } }

        public MergeResult MergeResult
        { get { return mMergeResult; } }

        MergeSource mMergeSource;
        MergeResult mMergeResult;
    }
}
