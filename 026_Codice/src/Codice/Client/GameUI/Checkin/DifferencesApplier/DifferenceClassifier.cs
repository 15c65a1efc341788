/*
 * Maps a Difference's status, together with a few of its properties, onto an OperationType. Added
 * items become copied or added, and changed items become replaced, protection-only or plain
 * changed; any other status throws NotSupportedException.
 */
namespace Codice.Client.GameUI.Checkin.DifferencesApplier
{
    using System;

    using Codice.CM.Common.Merge;

    public static class DifferenceClassifier
    {
        public static OperationType GetOperationType(Difference diff)
        {
            switch (diff.Status)
            {
                case Difference.DiffNodeStatus.Added: return IsCopied(diff) ? 
                    OperationType.Copied : OperationType.Added;

                case Difference.DiffNodeStatus.Changed:
                    // A non-null Base gives Replaced even when protections also changed; the
                    // protection-only case is checked only after that.
                    return IsReplaced(diff) ?
                        OperationType.Replaced :
                        (IsChangedFsProtection(diff)) ?
                            OperationType.ChangedFsProtection :
                            OperationType.Changed;

                case Difference.DiffNodeStatus.Deleted: return OperationType.Deleted;

                case Difference.DiffNodeStatus.Moved: return OperationType.Moved;

                default: throw new System.NotSupportedException(string.Format("Difference type {0} is not supported", diff.Status));
            }
        }

        /// <summary>
        /// Xlink changes and differences with no revision are never copies; otherwise a positive
        /// revision ItemId, such as 5, means copied, and 0 or less means added.
        /// </summary>
        static bool IsCopied(Difference diff)
        {
            if (diff is DiffXlinkChanged)
                return false;

            if (diff.RevInfo == null)
                return false;

            return diff.RevInfo.ItemId > 0;
        }

        static bool IsReplaced(Difference diff)
        {
            return !(diff.Base == null);
        }

        static bool IsChangedFsProtection(Difference diff)
        {
            return diff.IsItemFSProtectionChanged;
        }
    }
}
