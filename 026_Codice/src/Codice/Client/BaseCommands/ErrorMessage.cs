namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// An error of one item of an operation: the item's path and the error text.
    /// </summary>
    public class ErrorMessage
    {
        public ErrorMessage(string path, string error)
        {
            Path = path;
            Error = error;
        }

        public string Path { get; private set; }
        public string Error { get; private set; }

        public void UpdatePath(string path)
        {
            Path = path;
        }
    }
}
