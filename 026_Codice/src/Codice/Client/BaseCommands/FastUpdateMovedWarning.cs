namespace Codice.Client.BaseCommands
{
    /// <summary>
    /// A move a fast update could not apply: the item's source path besides its destination.
    /// </summary>
    public class FastUpdateMovedWarning : FastUpdateWarning
    {
        public FastUpdateMovedWarning(string srcPath, string dstPath)
            : base(FastUpdateWarningOperation.Move, dstPath)
        {
            SrcPath = srcPath;
        }

        public readonly string SrcPath;
    }
}
