/*
 * Given two file paths and the commands, sets source, destination and a rename flag through ref
 * parameters.
 */
namespace Codice.Client.Commands
{
    public interface IMoveRenameDetector
    {
        void CalculateSourceAndDestinationRealPath(
            IBaseCommands cmd,
            string file1,
            string file2,
            ref string source,
            ref string destination,
            ref bool IsRenameOperation);
    }
}
