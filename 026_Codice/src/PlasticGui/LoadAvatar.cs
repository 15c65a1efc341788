/*
 * Downloads a Gravatar image for an email on a background thread through a thread waiter, then
 * hands the raw bytes to the caller's callback together with the action to run once the avatar is
 * loaded. Exceptions are logged, and a download that reports failure is dropped silently. The
 * callback therefore runs only after a successful download.
 */
using CodiceApp.Gravatar;
using Codice.Client.Common;
using Codice.Client.Common.Threading;

namespace PlasticGui
{
    public static class LoadAvatar
    {
        public delegate void AfterDownloadSucceed(
            string email, byte[] rawGravatar, System.Action avatarLoadedAction);

        public static void ForEmail(
            string email,
            System.Action avatarLoadedAction,
            AfterDownloadSucceed afterDownloadSucceed)
        {
            ForEmail(
                email,
                -1,
                avatarLoadedAction,
                afterDownloadSucceed);
        }

        public static void ForEmail(
            string email,
            int size,
            System.Action avatarLoadedAction,
            AfterDownloadSucceed afterDownloadSucceed)
        {
            // Read on the calling thread and captured by the background delegate.
            bool isFIPSCompliant = ClientConfig.IsFIPSCompliant();

            byte[] rawGravatar = null;
            bool hasDownloadSucceed = false;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                delegate
                {
                    hasDownloadSucceed = GravatarImagesProvider.
                        TryDownloadGravatar(email, size, isFIPSCompliant, out rawGravatar);
                },
                delegate
                {
                    // This second delegate runs after the download delegate finishes. An exception
                    // from it is logged here and ends the call without invoking
                    // afterDownloadSucceed.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.LogException("LoadAvatar", waiter.Exception);
                        return;
                    }

                    if (!hasDownloadSucceed)
                        return;

                    // avatarLoadedAction is not run here; it is handed through so the callback
                    // decides when to invoke it.
                    afterDownloadSucceed(
                        email,
                        rawGravatar,
                        avatarLoadedAction);
                });
        }
    }
}
