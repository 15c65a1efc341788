/*
 * Contract that maps a changed tree node to its client path.
 */
namespace Codice.Client.Commands.Tree
{
    public interface ICheckinChangedPathResolver
    {
        string GetClientPath(TreeChangedNode chg);
    }
}
