/*
 * Collects replication output from a command in place of writing it to a console. It keeps only
 * the most recent ReplicationStatus and the most recent message, and the caller polls these
 * through the two getters. Encoding, plain writes and exceptions are discarded.
 */
using System;
using System.Text;

using Codice.Client.Commands;
using Codice.CM.Common.Replication;

namespace Codice.Client.BaseCommands
{
    public class ReplicationNotifier : ICmdNotifier
    {
        public ReplicationNotifier()
        {
        }

        #region ICmdNotifier Members

        public void SetEncoding(Encoding encoding)
        {
        }

        public void NotifyMessageWrite(string msg)
        {
        }

        public void NotifyException(Exception ex, object obj)
        {
        }

        /// <summary>
        /// Objects that are not a ReplicationStatus are ignored, leaving the last stored status in
        /// place.
        /// </summary>
        public void DisplayObject(object obj)
        {
            if (!(obj is ReplicationStatus)) 
                return;

            mStatus = (ReplicationStatus)obj;
        }

        /// <summary>
        /// Errors and raw variants all route here, so each new message or error replaces the
        /// previous one with no record of which kind it was.
        /// </summary>
        public void NotifyMessage(string msg)
        {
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

        #endregion

        /// <summary>
        /// Null until the first ReplicationStatus is displayed.
        /// </summary>
        public ReplicationStatus GetReplicationStatus()
        {
            return mStatus;
        }

        public string GetNotificationMessage()
        {
            return mNotificationMessage;
        }

        string mNotificationMessage;
        ReplicationStatus mStatus;
    }
}
