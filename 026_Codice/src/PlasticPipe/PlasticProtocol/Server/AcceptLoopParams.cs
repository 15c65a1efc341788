/*
 * Holds the action that stops a server's main loop and the number of times the accept loop may be
 * relaunched.
 */
using System;

namespace PlasticPipe.PlasticProtocol.Server
{
    public class AcceptLoopParams
    {
        /// <summary>
        /// A no-op stop action with Int32.MaxValue relaunches, for callers that need neither.
        /// </summary>
        public static readonly AcceptLoopParams None =
            new AcceptLoopParams(() => { }, Int32.MaxValue);

        /// <summary>
        /// Uses the default of 3 relaunches.
        /// </summary>
        public AcceptLoopParams(Action stopMainAction)
            : this(stopMainAction, DEFAULT_MAX_ACCEPT_LOOP_LAUNCH_RETRIES)
        {
        }

        public AcceptLoopParams(
            Action stopMainLoopAction,
            int maxAcceptLoopLaunchRetries)
        {
            mStopMainLoopAction = stopMainLoopAction;
            mMaxAcceptLoopLaunchRetries = maxAcceptLoopLaunchRetries;
        }

        public Action StopMainLoopAction
        {
            get { return mStopMainLoopAction; }
        }

        public int MaxAcceptLoopLaunchRetries
        {
            get { return mMaxAcceptLoopLaunchRetries; }
        }

        public const int DEFAULT_MAX_ACCEPT_LOOP_LAUNCH_RETRIES = 3;

        private readonly Action mStopMainLoopAction;
        private readonly int mMaxAcceptLoopLaunchRetries;
    }
}
