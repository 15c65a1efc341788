/*
 * Central error handling for the merge tool: it logs exceptions, shows them to the user and
 * records each distinct exception in a static list shared across threads. Callers can poll
 * HasExceptions or drain the list with GetThrownExceptionsAndClear. A single lock guards every
 * access to the list.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.LogWrapper;

namespace MergetoolGui
{
    public static class MergetoolExceptionsHandler
    {

        public static Exception[] GetThrownExceptionsAndClear()
        {
            Exception[] exceptionsThrown;
            lock (mSyncLock)
            {
                // The list is copied and then emptied under the same lock, so each recorded
                // exception is handed out only once.
                exceptionsThrown = mExceptionsThrown.ToArray();

                mExceptionsThrown.Clear();

                return exceptionsThrown;
            }
        }

        public static bool HasExceptions()
        {
            lock(mSyncLock)
            {
                return mExceptionsThrown.Count > 0;
            }
        }

        public static void HandleException(
            string invoker,
            Exception ex)
        {
            LogException(invoker, ex);

            // Logging records the outer exception, while the display records and shows the inner
            // one when present, so both can end up in the list.
            DisplayException(ex.InnerException != null ? 
                ex.InnerException : ex);
        }

        public static void LogException(
            string invoker,
            Exception ex)
        {
            RegisterAsExceptionThrown(ex);

            mLog.ErrorFormat("[{0}] Unexpected error: {1}",
                invoker,
                ex.Message);
            mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);
 
            if (ex.InnerException == null)
                return;
            
            mLog.DebugFormat("Inner exception. Error message: {0}", 
                ex.InnerException.Message);
            mLog.DebugFormat("Inner exception. Stack trace: {0}",
                ex.InnerException.StackTrace);
        }

        public static void DisplayException(Exception ex)
        {
            // Exceptions are registered even when only DisplayException is called, so shown errors
            // are always recorded.
            RegisterAsExceptionThrown(ex);

            try
            {
                GuiMessage.ShowError(GetExceptionMessage(ex));   
            }
            catch(Exception)
            {
                //try to display the error but it cannot be done
                //within the current thread 
            }
        }

        static void RegisterAsExceptionThrown(Exception ex)
        {
            lock (mSyncLock)
            {
                // Exception does not override Equals, so Contains matches the same instance only;
                // this keeps an exception that passes through both logging and display from being
                // stored twice.
                if (mExceptionsThrown.Contains(ex))
                    return;

                mExceptionsThrown.Add(ex);
            }
        }

        static string GetExceptionMessage(Exception exception)
        {
            // A null reference message is replaced by a localized generic error text, and any
            // other exception shows its own message.
            if (exception is NullReferenceException)
                return MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.UnexpectedError);

            return exception.Message;
        }		

        static readonly ILog mLog = LogManager.GetLogger("ExceptionHandler");

        static readonly object mSyncLock = new object();
        static readonly List<Exception> mExceptionsThrown = new List<Exception>();
    }
}
