/*
 * Holds the status flags worked out for one workspace tree node, along with the lock owner name
 * and unresolved xlink that some of those flags carry. The constructor sets the starting flags,
 * and the internal setters can only add more, since every change uses a bitwise OR and nothing
 * clears a flag. Each public Is property tests one bit of the combined value.
 */
using System;
using Codice.Client.Commands.Xlinks;
using Codice.CM.Common;

namespace Codice.Client.GameUI.Status
{
    public class LocalConfigurationNodeStatus
    {
        public bool IsCheckedOut { get { return IsStatusSet(Statuses.CheckedOut); } }
        public bool IsChanged { get { return IsStatusSet(Statuses.Changed); } }
        public bool IsOutOfDate { get { return IsStatusSet(Statuses.OutOfDate); } }
        public bool IsDeletedOnServer { get { return IsStatusSet(Statuses.DeletedOnServer); } }
        public bool IsLocked { get { return IsStatusSet(Statuses.Locked); } }
        public bool IsRetained { get { return IsStatusSet(Statuses.Retained); } }
        public bool IsCopied { get { return IsStatusSet(Statuses.Copied); } }
        public bool IsReplaced { get { return IsStatusSet(Statuses.Replaced); } }
        public bool IsUnderUnresolvedXlink { get { return IsStatusSet(Statuses.UnderUnresolvedXlink); } }
        public bool IsNotOnDisk { get { return IsStatusSet(Statuses.NotOnDisk); } }
        public bool IsAdded { get { return IsStatusSet(Statuses.Added); } }
        public bool IsIgnored { get { return IsStatusSet(Statuses.Ignored); } }
        public bool IsCannotMerge { get { return IsStatusSet(Statuses.CannotMerge); } }
        public string LockOwnerName { get { return mLockOwnerName; } }
        public ClientXlink UnresolvedXlink { get { return mUnresolvedXlink; } }

        internal LocalConfigurationNodeStatus(Statuses status)
        {
            mStatus = status;
        }

        internal void SetUnresolvedXlink(ClientXlink unresolvedXlink)
        {
            // The flag and the xlink are set together, so IsUnderUnresolvedXlink and
            // UnresolvedXlink always change at the same time.
            mStatus |= Statuses.UnderUnresolvedXlink;
            mUnresolvedXlink = unresolvedXlink;
        }

        internal void AddLockInfo(LockInfo.LockStatus lockStatus, string lockOwnerName)
        {
            // Any lock status other than Locked is recorded as Retained. A second call ORs in its
            // flag and overwrites the owner name, so a node can end up with both Locked and
            // Retained set.
            mStatus |= lockStatus == LockInfo.LockStatus.Locked ? Statuses.Locked : Statuses.Retained;
            mLockOwnerName = lockOwnerName;
        }

        internal void SetCannotMerge()
        {
            mStatus |= Statuses.CannotMerge;
        }

        bool IsStatusSet(Statuses status)
        {
            // Returns true only when all bits of the argument are set. Every caller passes a
            // single flag, so in practice this is a one-bit test. Passing None would always return
            // true.
            return (mStatus & status) == status;
        }

        [Flags]
        internal enum Statuses
        {
            None = 0,
            /// <summary>
            /// Each member is its own bit, so flags combine. For example, a changed, out-of-date
            /// file holds Changed | OutOfDate = 2 | 8 = 10.
            /// </summary>
            CheckedOut = 1 << 0,
            Changed = 1 << 1,
            Locked = 1 << 2,
            OutOfDate = 1 << 3,
            UnderUnresolvedXlink = 1 << 4,
            DeletedOnServer = 1 << 5,
            Copied = 1 << 6,
            Replaced = 1 << 7,
            NotOnDisk = 1 << 8,
            Added = 1 << 9,
            Ignored = 1 << 10,
            CannotMerge = 1 << 11,
            Retained = 1 << 12,
        }

        /// <summary>
        /// Starts from the constructor value and only grows through |=.
        /// </summary>
        Statuses mStatus;
        ClientXlink mUnresolvedXlink;
        string mLockOwnerName;
    }
}
