/*
 * Mutable record of the details of a repository event: author, server, repository, changeset,
 * branch, item, label, review target, link and trigger action, plus whether it is an attribute and
 * whether it happens after the action. Each property is a plain get and set over a private field,
 * with no checks or derived values.
 */
using System;

namespace Codice.CM.Common
{
    public class HumanReadableMessage
    {
        public string Author
        {
            get { return mAuthor; }
            set { mAuthor = value; }
        }

        public string Server
        {
            get { return mServer; }
            set { mServer = value; }
        }

        public string Repository
        {
            get { return mRepository; }
            set { mRepository = value; }
        }

        /// <summary>
        /// Changeset and DestinationChangeset read 0 while unset, not -1 as the ids in BranchInfo.
        /// </summary>
        public long Changeset
        {
            get { return mChangeset; }
            set { mChangeset = value; }
        }

        public string Comment
        {
            get { return mComment; }
            set { mComment = value; }
        }

        public string Branch
        {
            get { return mBranch; }
            set { mBranch = value; }
        }

        public EnumTriggerType Action
        {
            get { return mAction; }
            set { mAction = value; }
        }

        public bool IsAfterAction
        {
            get { return mIsAfterAction; }
            set { mIsAfterAction = value; }
        }

        public string ItemName
        {
            get { return mItemName; }
            set { mItemName = value; }
        }

        public string ReviewTarget
        {
            get { return mReviewTarget; }
            set { mReviewTarget = value; }
        }

        public string PlasticLink
        {
            get { return mPlasticLink; }
            set { mPlasticLink = value; }
        }

        public long DestinationChangeset
        {
            get { return mDestinationChangeset; }
            set { mDestinationChangeset = value; }
        }

        public bool IsAttribute
        {
            get { return mIsAttribute; }
            set { mIsAttribute = value; }
        }

        public string Label
        {
            get { return mLabel; }
            set { mLabel = value; }
        }

        /// <summary>
        /// No field has an initializer, so strings start null, longs 0, booleans false and mAction
        /// at the enum's zero value.
        /// </summary>
        string mAuthor;
        string mServer;
        string mRepository;
        long mChangeset;
        string mComment;
        string mBranch;
        EnumTriggerType mAction;
        bool mIsAfterAction;
        string mItemName;
        string mReviewTarget;
        string mPlasticLink;
        long mDestinationChangeset;
        bool mIsAttribute;
        string mLabel;
    }
}
