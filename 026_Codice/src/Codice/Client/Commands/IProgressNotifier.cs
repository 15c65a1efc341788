namespace Codice.Client.Commands
{
    /// <summary>
    /// This allows to define a "platform-agnostic" progress controller
    /// </summary>
    public interface IProgressNotifier
    {
        /// <summary>
        /// Sets the element being reported; NotifyProgress then publishes it.
        /// </summary>
        void SetProgressElement(ProgressEventArgs e);
        void NotifyProgress();
        /// <summary>
        /// The total is an int, so more than int.MaxValue elements cannot be counted here.
        /// </summary>
        void SetProgressTotalWork(int totalElements);
    }
}
