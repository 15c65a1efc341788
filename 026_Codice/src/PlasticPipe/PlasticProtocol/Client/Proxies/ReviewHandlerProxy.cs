/*
 * Implements the review handler interface on the client side. Each supported call fills a request
 * message with the repository id and its arguments, pairs it with a PlasticMethods identifier and
 * an empty response message, and passes them with the server to the shared invoker. The result is
 * read from the response after Invoke returns: a comment, a review, a long from an
 * Int64ResponseMessage, or nothing for void calls. The reviewer calls, the lookup of reviews by
 * type and id, and title editing throw NotSupportedException without contacting the server. The
 * only state is the server and invoker stored by the constructor.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Interfaces;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Client.Proxies
{
    /// <summary>
    /// Each operation takes a RepId first and copies it into its request, so the proxy holds no
    /// default repository between calls.
    /// </summary>
    public class ReviewHandlerProxy : IReviewHandler, IPlasticProtocolProxy
    {
        /// <summary>
        /// Stores both arguments unchecked; a null invoker fails only when a supported method first
        /// calls Invoke.
        /// </summary>
        public ReviewHandlerProxy(PlasticServer server, IInvokeMethod invokeMethod)
        {
            mServer = server;
            mInvokeMethod = invokeMethod;
        }

        /// <summary>
        /// The result is read from the response message after Invoke, not from the commentInfo
        /// argument passed in.
        /// </summary>
        ReviewCommentInfo IReviewHandler.CreateComment(RepId repId, ReviewCommentInfo commentInfo)
        {
            CreateCommentMessage message = new CreateCommentMessage();
            message.RepId = repId;
            message.CommentInfo = commentInfo;

            ReviewCommentInfoResponseMessage responseMessage = new ReviewCommentInfoResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CreateComment, message, responseMessage);

            return responseMessage.CommentInfo;
        }

        ReviewInfo IReviewHandler.CreateReview(RepId repId, ReviewInfo rwInfo)
        {
            CreateReviewMessage message = new CreateReviewMessage();
            message.RepId = repId;
            message.ReviewInfo = rwInfo;

            ReviewInfoResponseMessage responseMessage = new ReviewInfoResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CreateReview, message, responseMessage);

            return responseMessage.ReviewInfo;
        }

        /// <summary>
        /// Deletes by the long comment id inside the given repository; the VoidMessage reply
        /// carries no data, so success is the absence of an exception from Invoke.
        /// </summary>
        void IReviewHandler.DeleteComment(RepId repId, long commentId)
        {
            DeleteCommentMessage message = new DeleteCommentMessage();
            message.RepId = repId;
            message.CommentId = commentId;

            VoidMessage responseMessage = new VoidMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.DeleteComment, message, responseMessage);
        }

        void IReviewHandler.DeleteReview(RepId repId, long reviewId)
        {
            DeleteReviewMessage message = new DeleteReviewMessage();
            message.RepId = repId;
            message.ReviewId = reviewId;

            VoidMessage responseMessage = new VoidMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.DeleteReview, message, responseMessage);
        }

        ReviewCommentInfo IReviewHandler.EditComment(RepId repId, ReviewCommentInfo editedComment)
        {
            EditCommentMessage message = new EditCommentMessage();
            message.RepId = repId;
            message.EditedComment = editedComment;

            ReviewCommentInfoResponseMessage responseMessage = new ReviewCommentInfoResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.EditComment, message, responseMessage);

            return responseMessage.CommentInfo;
        }

        /// <summary>
        /// The interface name says EditLegacyReview, but the request is EditReviewMessage sent
        /// under PlasticMethods.EditReview; renaming either side has to keep this pairing.
        /// </summary>
        ReviewInfo IReviewHandler.EditLegacyReview(RepId repId, ReviewInfo editedReview)
        {
            EditReviewMessage message = new EditReviewMessage();
            message.RepId = repId;
            message.EditedReview = editedReview;

            ReviewInfoResponseMessage responseMessage = new ReviewInfoResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.EditReview, message, responseMessage);

            return responseMessage.ReviewInfo;
        }

        /// <summary>
        /// All seven arguments are copied into the request unchanged; the long returned is the
        /// Response field of the Int64ResponseMessage after Invoke fills it.
        /// </summary>
        long IReviewHandler.CreateCodeReviewComment(
            RepId repId, long reviewId, string comment, CodeReviewCommentType type,
            long revisionId, string locationSpec, long changesetId)
        {
            CreateCodeReviewCommentMessage message = new CreateCodeReviewCommentMessage();
            message.RepId = repId;
            message.ReviewId = reviewId;
            message.Comment = comment;
            message.Type = type;
            message.RevisionId = revisionId;
            message.LocationSpec = locationSpec;
            message.ChangesetId = changesetId;

            Int64ResponseMessage responseMessage = new Int64ResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CreateCodeReviewComment, message, responseMessage);

            return responseMessage.Response;
        }

        /// <summary>
        /// Only the parent comment id, text and type are sent besides the RepId; the review,
        /// revision, location and changeset fields of CreateCodeReviewComment have no counterpart
        /// here.
        /// </summary>
        long IReviewHandler.CreateCodeReviewCommentReply(RepId repId, long parentCommentId, string comment, CodeReviewCommentType type)
        {
            CreateCodeReviewCommentReplyMessage message = new CreateCodeReviewCommentReplyMessage();
            message.RepId = repId;
            message.ParentCommentId = parentCommentId;
            message.Comment = comment;
            message.Type = type;

            Int64ResponseMessage responseMessage = new Int64ResponseMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.CreateCodeReviewCommentReply, message, responseMessage);

            return responseMessage.Response;
        }

        /// <summary>
        /// Links a comment id to a changeset id as given; the void reply leaves nothing to check
        /// beyond Invoke completing.
        /// </summary>
        void IReviewHandler.SetCodeReviewCommentAppliedInChangeset(RepId repId, long codeReviewCommentId, long changesetId)
        {
            SetCodeReviewCommentAppliedInChangesetMessage message = new SetCodeReviewCommentAppliedInChangesetMessage();
            message.RepId = repId;
            message.CodeReviewCommentId = codeReviewCommentId;
            message.ChangesetId = changesetId;

            VoidMessage responseMessage = new VoidMessage();

            mInvokeMethod.Invoke(mServer,
                PlasticMethods.SetCodeReviewCommentAppliedInChangeset, message, responseMessage);
        }

        // The protocol of this client has no messages for the reviewer calls nor for
        // EditReviewTitle, and nothing in the client calls them.
        void IReviewHandler.EditReviewTitle(RepId repId, long reviewId, String title)
        {
            throw new NotSupportedException("EditReviewTitle");
        }

        System.Collections.Generic.List<CodeReviewerInfo> IReviewHandler.GetReviewers(RepId repId, long reviewId)
        {
            // Throws before any message is built, so the arguments are never used and nothing
            // reaches the server.
            throw new NotSupportedException("GetReviewers");
        }

        System.Collections.Generic.List<ReviewInfo> IReviewHandler.GetReviewsByTypeId(RepId repId, ObjectType type, long id)
        {
            // Same as the reviewer calls: the type and id are ignored and the exception text names
            // the method called.
            throw new NotSupportedException("GetReviewsByTypeId");
        }

        CodeReviewerInfo IReviewHandler.AddReviewer(RepId repId, long reviewId, SEID reviewer)
        {
            // AddReviewer, RemoveReviewer and UpdateReviewer all throw, so reviewer changes cannot
            // be made through this proxy.
            throw new NotSupportedException("AddReviewer");
        }

        void IReviewHandler.RemoveReviewer(RepId repId, long reviewId, SEID reviewer)
        {
            throw new NotSupportedException("RemoveReviewer");
        }

        CodeReviewerInfo IReviewHandler.UpdateReviewer(
            RepId repId, long reviewId, SEID reviewer, CodeReviewStatus status)
        {
            throw new NotSupportedException("UpdateReviewer");
        }

        /// <summary>
        /// Returns the invoker given to the constructor, so other code can send further calls over
        /// the same invoker.
        /// </summary>
        IInvokeMethod IPlasticProtocolProxy.GetInvokeMethod()
        {
            return mInvokeMethod;
        }

        /// <summary>
        /// Set only in the constructor; every supported call passes this server to mInvokeMethod.
        /// </summary>
        PlasticServer mServer;
        IInvokeMethod mInvokeMethod;
    }
}
