/*
 * Base result for workspace operations that joins messages from after-trigger exceptions into one
 * text. Any non-empty text marks the trigger as failed and can be turned back into a single
 * exception.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Commands.WkTree;

namespace Codice.Client.Commands
{
    public class WkTriggerResult
    {
        public IList<WorkspaceTreeNode> WkNodes;

        /// <summary>
        /// Null is ignored; each message is appended with CRLF, so messages a and b leave
        /// "a\r\nb\r\n".
        /// </summary>
        public void AddTriggerMsg(CmAfterTriggerException ex)
        {
            if (ex == null)
                return;

            mAfterTriggerMsg += ex.Message + "\r\n";
        }

        public bool HasTriggerFailed
        {
            get { return mAfterTriggerMsg != string.Empty; }
        }

        /// <summary>
        /// Builds a new exception on every read, so two reads return different objects.
        /// </summary>
        public CmAfterTriggerException AfterTriggerException
        {
            get
            {
                if (mAfterTriggerMsg == string.Empty)
                    return null;

                return new CmAfterTriggerException("TRIGGER_ERROR_MSG", mAfterTriggerMsg);
            }
        }

        public string AfterTriggerMessage
        {
            get { return mAfterTriggerMsg; }
        }

        string mAfterTriggerMsg = string.Empty;
    }
}
