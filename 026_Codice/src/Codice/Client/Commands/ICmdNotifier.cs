using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Codice.Client.Commands
{
    /// <summary>
    /// ICmdNotifier interface for notify the messages sent from the IBaseCommands interface.
    /// </summary>
    [ComVisible(false)]
    public interface ICmdNotifier
    {
        /// <summary>
        /// Specify the Encoging UTF-8 (default encoding) for send any message to the notifier.
        /// </summary>
        /// <param name="encoding">The encoding</param>
        void SetEncoding(Encoding encoding);

        /// <summary>
        /// Sends a message to this notifier.
        /// </summary>
        /// <param name="msg"> The message to be sent</param> 
        void NotifyMessage(string msg);

        /// <summary>
        /// Specifies the message to send to the notifier without newline at the end.
        /// </summary>
        /// <param name="msg">The message to be sent</param>
        void NotifyMessageWrite(string msg);

        /// <summary>
        /// Sends the raw message (message + raw data) to this notifier.
        ///</summary>
        ///<param name="msg">The raw message, can include C# formatting</param>
        ///<param name="rawFields">Optional formatting values</param>
        void NotifyRawMessage(string msg, params object[] rawFields);

        /// <summary>
        /// Sends the error message to this notifier.
        /// </summary>
        /// <param name="msg">The error message to be sent</param>
        void NotifyError(string msg);

        /// <summary>
        ///Sends the raw error message (message + raw data) to this notifier.
        ///</summary>
        ///<param name="msg">The raw message, can include C# formatting</param>
        ///<param name="rawFields">Optional formatting values</param>
        void NotifyRawError(string msg, params object[] rawFields);

        /// <summary>
        /// Sends a specific workspace tree node to this notifier.
        /// </summary>
        /// <param name="obj">The workspacetreenode object</param>
        void DisplayObject(System.Object obj);

        /// <summary>
        /// Sends a exception object to this notifier.
        /// </summary>
        /// <param name="ex">The exception object</param>
        /// <param name="obj">Some aditional information about the exception</param>
        void NotifyException(System.Exception ex, System.Object obj);

    }

}
