namespace Codice.Client.Common
{
    /// <summary>
    /// What a finished command wrote and the exit code it ended with.
    /// </summary>
    public class ProcessResult
    {
        public readonly string Output;
        public readonly string Error;
        public readonly int ErrorCode;

        public ProcessResult(string output, string error, int errorCode)
        {
            Output = output;
            Error = error;
            ErrorCode = errorCode;
        }
    }
}
