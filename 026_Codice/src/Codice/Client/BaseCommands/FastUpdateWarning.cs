namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// An item a fast update could not apply as the server asked: what it had to do and where.
    /// </summary>
    public class FastUpdateWarning
    {
        public FastUpdateWarning(FastUpdateWarningOperation operation, string path)
        {
            Operation = operation;
            Path = path;
        }

        public readonly FastUpdateWarningOperation Operation;
        public readonly string Path;
    }
}
