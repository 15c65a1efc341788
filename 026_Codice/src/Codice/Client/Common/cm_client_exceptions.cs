/*
 * Client-side exceptions built on CmClientException, each passing a fixed message key to the base
 * constructor. Those that carry context keep it in fields and override GetExceptionArguments to
 * return it as an object array. Some also expose that context through read-only properties.
 * PendingChangesException and IncorrectSelectorException take their key from the caller instead.
 */
using System;

using Codice.Client.Commands;
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class CannotUpdateWithPendingChangesException : CmClientException
    {
        public CannotUpdateWithPendingChangesException() :
            base("CANNOT_UPDATE_WORKSPACE_CONTAINS_CHANGES")
        {
        }
    }

    public class CmClientMergeNeededException : CmClientException
    {
        /// <summary>
        /// Passes the triggering exception to the base constructor together with the MERGE_NEEDED
        /// key. It also stores the source and destination changeset ids and the mount and workspace
        /// involved.
        /// </summary>
        public CmClientMergeNeededException(
            Exception innerException,
            long srcCsetId,
            long dstCsetId,
            MountPointWithPath mount,
            WorkspaceInfo wkInfo)
            : base(innerException, "MERGE_NEEDED")
        {
            mSrcCsetId = srcCsetId;
            mDstCsetId = dstCsetId;
            mMount = mount;
            mWkInfo = wkInfo;
        }

        public WorkspaceInfo WorkpaceInfo
        {
            get { return mWkInfo; }
        }

        public MountPointWithPath Mount
        {
            get { return mMount; }
        }

        public long SrcCset
        {
            get { return mSrcCsetId; }
        }

        public long DstCset
        {
            get { return mDstCsetId; }
        }

        /// <summary>
        /// Returns six values in a fixed order: both changeset ids, repository name, repository
        /// server, mount path and workspace client path. It dereferences mMount.RepSpec and
        /// mWkInfo, so a null mount or workspace given to the constructor throws here, not at
        /// construction.
        /// </summary>
        public override object[] GetExceptionArguments()
        {
            return new object[]{
                mSrcCsetId, mDstCsetId, mMount.RepSpec.Name, mMount.RepSpec.Server, mMount.MountPath,
                mWkInfo.ClientPath};
        }

        readonly long mSrcCsetId;
        readonly long mDstCsetId;
        readonly MountPointWithPath mMount;
        readonly WorkspaceInfo mWkInfo;
    }

    public class CmNoContentToCompareException : CmClientException
    {
        public CmNoContentToCompareException() :
            base("NO_CONTENT_TO_COMPARE")
        {
        }
    }

    public class PendingChangesException : CmClientException
    {
        public PendingChangesException(string messageId)
            : base(messageId)
        {
        }
    }

    public class IncorrectSelectorException : CmClientException
    {
        /// <summary>
        /// Forwards args to the base along with the key, instead of overriding
        /// GetExceptionArguments.
        /// </summary>
        public IncorrectSelectorException(string messageId, params object[] args)
            : base(messageId, args)
        {
        }
    }

    public class RepositoryLoadedTwiceException : CmClientException
    {
        public RepositoryLoadedTwiceException(
            MountPointWithPath mount1, MountPointWithPath mount2) :
            base("REPOSITORY_LOADED_TWICE_ON_WK")
        {
            mMount1 = mount1;
            mMount2 = mount2;
        }

        /// <summary>
        /// Passes the first mount's RepSpec followed by both mount paths; the second mount's
        /// RepSpec is not included.
        /// </summary>
        public override object[] GetExceptionArguments()
        {
            return new object[]{
                mMount1.RepSpec, mMount1.MountPath,
                mMount2.MountPath };
        }

        MountPointWithPath mMount1;
        MountPointWithPath mMount2;
    }

    public class InvalidMountPointException : CmClientException
    {
        public InvalidMountPointException(
            MountPointWithPath mount, WorkspaceInfo wkInfo) :
            base("INVALID_MOUNT_POINT")
        {
            mMount = mount;
            mWkInfo = wkInfo;
        }

        /// <summary>
        /// Order is mount path, repository spec, then workspace client path.
        /// </summary>
        public override object[] GetExceptionArguments()
        {
            return new object[]{
                mMount.MountPath, mMount.RepSpec, mWkInfo.ClientPath};
        }

        MountPointWithPath mMount;
        WorkspaceInfo mWkInfo;
    }

    public class RepositoryLoadedInsideItselfException : CmClientException
    {
        public RepositoryLoadedInsideItselfException(
            RepositorySpec repSpec, string newCmPath, string parentLoadedCmPath) :
            base("REP_CANNOT_BE_LOADED_INSIDE_ITSELF")
        {
            mRepSpec = repSpec;
            mNewCmPath = newCmPath;
            mParentLoadedCmPath = parentLoadedCmPath;
        }

        public RepositorySpec RepSpec
        {
            get { return mRepSpec; }
        }

        public string NewCmPath
        {
            get { return mNewCmPath; }
        }

        public string ParentLoadedCmPath
        {
            get { return mParentLoadedCmPath; }
        }

        /// <summary>
        /// Returns the same three values as the properties, in constructor order.
        /// </summary>
        public override object[] GetExceptionArguments()
        {
            return new object[]{
                mRepSpec, mNewCmPath,
                mParentLoadedCmPath
            };
        }

        RepositorySpec mRepSpec;
        string mNewCmPath;
        string mParentLoadedCmPath;
    }

    public class CannotPerformPartialCheckinException : CmClientException
    {
        /// <summary>
        /// Carries only its message key, with no arguments.
        /// </summary>
        public CannotPerformPartialCheckinException() :
            base("CANNOT_PERFORM_PARTIAL_CHECKIN")
        {
        }
    }

    public class CannotPerformPartialUndoException : CmClientException
    {
        public CannotPerformPartialUndoException() :
            base("CANNOT_PERFORM_PARTIAL_UNDO")
        {
        }
    }
}
