/*
 * Base for command implementations that forwards messages, raw messages, objects, errors and
 * exceptions to an optional notifier given at construction. Each forwarder does nothing when there
 * is no notifier, except NotifyException, which then rethrows the exception.
 */
using System;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.BaseCommands
{
    public class CmdImpl
    {
        protected ICmdNotifier mCmdNotifier = null;

        public CmdImpl(ICmdNotifier notifier)
        {
            mCmdNotifier = notifier;
        }

        protected void NotifyMessage(string msg)
        {
            if (mCmdNotifier == null)
                return;

            mCmdNotifier.NotifyMessage(msg);
        }

        protected void NotifyRawMessage(string msg, params object[] rawFields)
        {
            if (mCmdNotifier == null)
                return;

            mCmdNotifier.NotifyRawMessage(msg, rawFields);
        }

        protected void DisplayObject(object obj)
        {
            if (mCmdNotifier == null)
                return;

            mCmdNotifier.DisplayObject(obj);
        }

        /// <summary>
        /// With no notifier the exception is thrown again, so it is not silently lost. Using "throw
        /// ex" starts its stack trace again at this method.
        /// </summary>
        protected void NotifyException(Exception ex, object obj)
        {
            if (mCmdNotifier == null)
            {
                throw ex;
            }

            mCmdNotifier.NotifyException(ex, obj);
        }

        protected void NotifyError(string msg)
        {
            if (mCmdNotifier == null)
                return;

            mCmdNotifier.NotifyError(msg);
        }
    
        protected void NotifyRawError(string msg, params object[] rawFields)
        {
            if (mCmdNotifier == null)
                return;

            mCmdNotifier.NotifyRawError(msg, rawFields);
        }
    }
}
