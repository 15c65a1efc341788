/*
 * Reports errors in one place: it logs them, shows a message through GuiMessage, and records each
 * exception object once in a shared list guarded by mSyncLock. Callers can check HasExceptions or
 * drain the list with GetThrownExceptionsAndClear. For display, a CmException whose KeyMessage is
 * UNEXPECTED_ERROR keeps its own message, and any other exception uses its inner exception's
 * localized message if there is one. A NullReferenceException becomes a generic localized text,
 * and the stack trace is appended when the client config asks for it.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.Common.Threading
{
    public static class ExceptionsHandler
    {
        public static Exception[] GetThrownExceptionsAndClear()
        {
            lock (mSyncLock)
            {
                // The copy and the clear happen under one lock, so an exception registered at the
                // same time lands either in this result or in the next call's result.
                Exception[] result = mExceptionsThrown.ToArray();

                mExceptionsThrown.Clear();

                return result;
            }
        }

        public static bool HasExceptions()
        {
            lock (mSyncLock)
            {
                return mExceptionsThrown.Count > 0;
            }
        }

        public static void HandleException(string invoker, Exception ex)
        {
            LogException(invoker, ex);
            // LogException records ex and DisplayException records its inner exception, so a
            // wrapped exception adds two entries to the list.
            DisplayException(ex.InnerException ?? ex);
        }

        public static void HandleError(string error)
        {
            mLog.ErrorFormat("Error: {0}", error);
            mLog.DebugFormat("Stack trace: {0}", Environment.StackTrace);

            // ShowError swallows any failure from GuiMessage, so a broken GUI does not turn error
            // reporting into a new exception.
            ShowError(error);
        }

        public static void LogException(string invoker, Exception ex)
        {
            RegisterAsExceptionThrown(ex);

            mLog.ErrorFormat("[{0}] Unexpected error: {1}", invoker, ex.Message);
            mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);

            if (ex.InnerException == null)
                return;

            mLog.DebugFormat(
                "Inner exception. Error message: {0}",
                ex.InnerException.Message);

            mLog.DebugFormat(
                "Inner exception. Stack trace: {0}",
                ex.InnerException.StackTrace);
        }

        public static void DisplayException(Exception ex)
        {
            RegisterAsExceptionThrown(ex);

            ShowError(GetCorrectExceptionMessage(ex));
        }

        public static bool IsNewCodeReviewVersionIncompatibility(Exception e)
        {
            // Only server-side CmExceptions are checked for this text.
            if (IsServerException(e) && GetServerExceptionMessage(e).Contains("find is not supported for object '19'"))
            {
                return true;
            }

            // Only the listed method ids count; any other missing method returns false.
            if (e is PlasticPipe.PlasticProtocol.Messages.MethodVersion.MethodNotFoundException)
            {
                switch (((PlasticPipe.PlasticProtocol.Messages.MethodVersion.MethodNotFoundException)e).MethodNotFound)
                {
                    case 9007:
                    case 9008:
                    case 9009:
                        return true;
                    default:
                        return false;
                }
            }

            // A CmException that did not match above is never put through the message checks
            // below.
            if (e is CmException)
                return false;

            // All three substrings must be present.
            return e.Message.StartsWith("There has been an unexpected error")
            && e.Message.Contains("For more information check the server log")
            && e.Message.Contains("WHERE");
        }

        /// <summary>
        /// Unlike the single-argument overload, this one does not record the exception, and it
        /// ignores failures from the given guiMessage.
        /// </summary>
        public static void DisplayException(GuiMessage.IGuiMessage guiMessage, Exception ex)
        {
            try
            {
                guiMessage.ShowError(GetCorrectExceptionMessage(ex));
            }
            catch { }
        }

        public static string GetCorrectExceptionMessage(Exception ex)
        {
            string exMessage = GetExceptionMessage(ex);

            if (DumpStackTrace())
                exMessage += Environment.NewLine + ex.StackTrace;

            return exMessage;
        }

        public static bool DumpStackTrace()
        {
            try
            {
                // If reading the client config fails, that counts as not dumping the stack trace.
                if (ClientConfig.Get().DumpStackTrace())
                    return true;
            }
            catch { }

            return false;
        }

        static void ShowError(string error)
        {
            try
            {
                GuiMessage.ShowError(error);
            }
            catch { }
        }

        static void RegisterAsExceptionThrown(Exception ex)
        {
            lock (mSyncLock)
            {
                // Exception does not override Equals, so this is a reference check, and the same
                // object is only stored once.
                if (mExceptionsThrown.Contains(ex))
                    return;

                mExceptionsThrown.Add(ex);
            }
        }

        static string GetExceptionMessage(Exception exception)
        {
            if (IsServerException(exception))
                return GetServerExceptionMessage(exception);

            // Only one level of inner exception is looked at, not the whole chain.
            if (exception.InnerException != null)
                return DoGetExceptionMessage(exception.InnerException);

            return DoGetExceptionMessage(exception);
        }

        static bool IsServerException(Exception exception)
        {
            if (!(exception is CmException))
                return false;

            return ((CmException)exception).KeyMessage == "UNEXPECTED_ERROR";
        }

        static string GetServerExceptionMessage(Exception exception)
        {
            if (exception.InnerException == null)
                return exception.Message;

            // A server error wrapping a NullReferenceException gets a generic localized text; any
            // other keeps the server's own message.
            if (!(exception.InnerException is NullReferenceException))
                return exception.Message;

            return ClientCommonLocalization.GetString(
                ClientCommonLocalization.Name.UnexpectedErrorOnServer);
        }

        static string DoGetExceptionMessage(Exception exception)
        {
            if (exception is NullReferenceException)
                return ClientCommonLocalization.GetString(
                    ClientCommonLocalization.Name.UnexpectedError);

            return Localization.GetCorrectExceptionMessage(exception.Message);
        }

        static readonly ILog mLog = LogManager.GetLogger("ExceptionHandler");

        static readonly object mSyncLock = new object();
        static readonly List<Exception> mExceptionsThrown = new List<Exception>();
    }
}
