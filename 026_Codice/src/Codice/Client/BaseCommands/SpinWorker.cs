/*
 * Repeatedly writes the message, a space, a rotating character and a carriage return, then sleeps
 * 150 ms, until RequestStop sets the volatile flag. The flag is checked only after a full cycle of
 * four characters, so the spinner can run up to about 600 ms after the stop request. After the
 * loop, a bare "\r" goes straight to Console rather than through the notifier.
 */
using System;
using System.Threading;

using Codice.Client.Commands;

namespace Codice.Client.BaseCommands
{
    class SpinWorker
    {
        public SpinWorker(ICmdNotifier notifier, string message)
        {
            mMessage = message;
            mNotifier = notifier;
        }

        public void Spin(object stateInfo)
        {
            char[] upDown = new[] { '|', '/', '-', '\\' };

            while (!mShouldStop)
                foreach (char wheel in upDown)
                {
                    // The trailing "\r" returns the cursor to the line start, so each write draws
                    // over the previous frame.
                    mNotifier.NotifyMessageWrite(
                        mMessage + " " + wheel + "\r" );
                    Thread.Sleep( 150 );
                }
            Console.Write( "\r" );
        }

        public void RequestStop()
        {
            mShouldStop = true;
        }

        /// <summary>
        /// volatile makes the flag set by the caller's thread visible to the pool thread running
        /// Spin.
        /// </summary>
        volatile bool mShouldStop = false;
        string mMessage;
        ICmdNotifier mNotifier;
    }
}
