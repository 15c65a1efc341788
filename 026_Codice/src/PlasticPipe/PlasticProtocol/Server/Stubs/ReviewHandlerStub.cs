/*
 * Serves code review requests on the server by decoding each binary request, signalling that
 * reading is done, and forwarding the call to an IReviewHandler. Handles checks a fixed method
 * range set in the constructor. ProcessMessage maps each method to a private reader that
 * deserializes its message, calls finished.Notify after the last read, then invokes the handler.
 * Results come back as review info, comment info, a 64-bit id or an empty VoidMessage.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Interfaces;
using PlasticPipe.PlasticProtocol.Messages;

namespace PlasticPipe.PlasticProtocol.Server.Stubs
{
    internal class ReviewHandlerStub : IStub
    {
        /// <summary>
        /// The bounds CreateReview..SetCodeReviewCommentAppliedInChangeset decide what Handles
        /// reports for this stub. A review method added outside them would get false from Handles
        /// even with a case in the switch.
        /// </summary>
        internal ReviewHandlerStub(IReviewHandler handler)
        { 
            mReviewHandler = handler;

            mMethodRange = new MethodRange();
            mMethodRange.Begin = PlasticMethods.CreateReview;
            mMethodRange.End = PlasticMethods.SetCodeReviewCommentAppliedInChangeset;
        }

        public bool Handles(PlasticMethods method)
        {
            return mMethodRange.Contains(method);
        }

        public INetworkMessage ProcessMessage(
            PlasticMethods method,
            PlasticBinaryReader reader,
            IStubReadFinished finished)
        {
            // Methods with no case here return null instead of a message.
            switch (method)
            {
                case PlasticMethods.CreateReview:
                    return CreateReview(
                        reader, finished);
                case PlasticMethods.DeleteReview:
                    return DeleteReview(
                        reader, finished);
                case PlasticMethods.EditReview:
                    return EditReview(
                        reader, finished);
                case PlasticMethods.CreateComment:
                    return CreateComment(
                        reader, finished);
                case PlasticMethods.DeleteComment:
                    return DeleteComment(
                        reader, finished);
                case PlasticMethods.EditComment:
                    return EditComment(
                        reader, finished);
                case PlasticMethods.CreateCodeReviewComment:
                    return CreateCodeReviewComment(
                        reader, finished);
                case PlasticMethods.CreateCodeReviewCommentReply:
                    return CreateCodeReviewCommentReply(
                        reader, finished);
                case PlasticMethods.SetCodeReviewCommentAppliedInChangeset:
                    return SetCodeReviewCommentAppliedInChangeset(
                        reader, finished);
            }

            return null;
        }

        INetworkMessage CreateReview(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            // As in every method here, Notify is called only after Deserialize, so the handler
            // runs once the whole request has been read.
            var msg = new CreateReviewMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Both the repository id and the review data come from the request, and the created
            // ReviewInfo is sent back.
            var reviewInfo = mReviewHandler.CreateReview(msg.RepId, msg.ReviewInfo);

            return new ReviewInfoResponseMessage { ReviewInfo = reviewInfo };
        }

        INetworkMessage DeleteReview(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            var msg = new DeleteReviewMessage();
            msg.Deserialize(reader);

            finished.Notify();

            mReviewHandler.DeleteReview(msg.RepId, msg.ReviewId);

            return new VoidMessage();
        }

        INetworkMessage EditReview(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            var msg = new EditReviewMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // EditReview requests are served by EditLegacyReview on the handler, and the resulting
            // ReviewInfo uses the same response type as CreateReview.
            var reviewInfo = mReviewHandler.EditLegacyReview(msg.RepId, msg.EditedReview);

            return new ReviewInfoResponseMessage { ReviewInfo = reviewInfo };
         }

        INetworkMessage CreateComment(PlasticBinaryReader reader, IStubReadFinished finished)
        { 
            var msg = new CreateCommentMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // The CommentInfo returned by the handler is sent back, and EditComment replies with
            // the same response type.
            var commentInfo = mReviewHandler.CreateComment(msg.RepId, msg.CommentInfo);

            return new ReviewCommentInfoResponseMessage { CommentInfo = commentInfo };
        }

        INetworkMessage DeleteComment(PlasticBinaryReader reader, IStubReadFinished finished)
        { 
            var msg = new DeleteCommentMessage();
            msg.Deserialize(reader);

            finished.Notify();

            mReviewHandler.DeleteComment(msg.RepId, msg.CommentId);

            return new VoidMessage();
        }

        INetworkMessage EditComment(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            var msg = new EditCommentMessage();
            msg.Deserialize(reader);

            finished.Notify();

            var editedComment = mReviewHandler.EditComment(msg.RepId, msg.EditedComment);

            return new ReviewCommentInfoResponseMessage { CommentInfo = editedComment };
        }

        INetworkMessage CreateCodeReviewComment(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            var msg = new CreateCodeReviewCommentMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // All seven values are read from the request and passed in this order. The long the
            // handler returns is the only data in the reply.
            long id = mReviewHandler.CreateCodeReviewComment(
                msg.RepId,
                msg.ReviewId,
                msg.Comment,
                msg.Type,
                msg.RevisionId,
                msg.LocationSpec,
                msg.ChangesetId);

            return new Int64ResponseMessage { Response = id };
        }

        INetworkMessage CreateCodeReviewCommentReply(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            var msg = new CreateCodeReviewCommentReplyMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // A reply is tied to ParentCommentId rather than to a review id, and like
            // CreateCodeReviewComment it returns a long.
            long id = mReviewHandler.CreateCodeReviewCommentReply(
                msg.RepId,
                msg.ParentCommentId,
                msg.Comment,
                msg.Type);

            return new Int64ResponseMessage { Response = id };
        }

        INetworkMessage SetCodeReviewCommentAppliedInChangeset(PlasticBinaryReader reader, IStubReadFinished finished)
        {
            var msg = new SetCodeReviewCommentAppliedInChangesetMessage();
            msg.Deserialize(reader);

            finished.Notify();

            // Records the changeset id against the comment id in the given repository. The client
            // gets only an empty VoidMessage back.
            mReviewHandler.SetCodeReviewCommentAppliedInChangeset(
                msg.RepId,
                msg.CodeReviewCommentId,
                msg.ChangesetId);

            return new VoidMessage();
        }

        /// <summary>
        /// Both fields are set only in the constructor and shared by every request this stub
        /// processes.
        /// </summary>
        IReviewHandler mReviewHandler;
        MethodRange mMethodRange;
    }
}
