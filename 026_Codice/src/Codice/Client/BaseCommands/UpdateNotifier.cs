/*
 * Implements ICmdNotifier as a recorder rather than an output: it keeps the latest
 * UpdateOperationStatus and the latest message so a caller can poll them through GetUpdateStatus
 * and GetNotificationMessage. Encoding changes, message writes and exceptions are dropped.
 */
using System;
using System.Text;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    public class UpdateNotifier : ICmdNotifier
    {
        public UpdateNotifier()
        {
            // Until a status arrives through DisplayObject, the status reports calculating and not
            // finished.
            mStatus.IsCalculating = true;
            mStatus.IsFinished = false;
        }

        public void SetEncoding(Encoding encoding)
        {
        }

        public void NotifyMessageWrite(string msg)
        {
        }

        public void NotifyException(Exception ex,object obj)
        {
        }

        public void DisplayObject(object obj) 
        {
            // Objects of any other type are ignored.
            if (!(obj is UpdateOperationStatus))
                return;

            mStatus = (UpdateOperationStatus)obj;
        }

        public void NotifyMessage(string msg)
        {
            // Each message, error or raw variant overwrites the previous one; raw fields are
            // discarded, and the value is null before the first call.
            mNotificationMessage = msg;
        }

        public void NotifyRawMessage(string msg, params object[] rawFields)
        {
            NotifyMessage(msg);
        }
        
        public void NotifyError(string msg)
        {
            NotifyMessage(msg);
        }

        public void NotifyRawError(string msg, params object[] rawFields)
        {
            NotifyMessage(msg);
        }
       
        public UpdateOperationStatus GetUpdateStatus()
        {
            return mStatus;
        }

        public string GetNotificationMessage()
        {
            return mNotificationMessage;
        }
        
        string mNotificationMessage;
        UpdateOperationStatus mStatus;
    }
}
