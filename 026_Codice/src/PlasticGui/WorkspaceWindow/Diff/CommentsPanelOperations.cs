/*
 * Saves a new comment on a repository object and then informs a listener. SaveComments runs the
 * update inside the waiter's thread operation delegate. Its after-operation delegate either
 * displays the exception or calls CommentUpdated, so the listener hears only about updates that
 * did not throw.
 */
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class CommentsPanelOperations
    {
        public interface IUpdateCommentListener
        {
            void CommentUpdated(
                RepositorySpec repSpec, RepObjectInfo repObject);
        }

        public static void SaveComments(
            RepositorySpec repSpec,
            RepObjectInfo repObject,
            IUpdateCommentListener updateCommentListener,
            string newComment)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    Plastic.API.UpdateObjectComment(repSpec, repObject, newComment);
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    updateCommentListener.CommentUpdated(repSpec, repObject);
                });
        }
    }
}
