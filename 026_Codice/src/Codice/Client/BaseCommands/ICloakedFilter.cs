/*
 * Declares two checks on a full path: whether it is cloaked, and whether rules are defined for it.
 */
namespace Codice.Client.BaseCommands
{
    public interface ICloakedFilter
    {
        bool IsCloaked(string fullPath);
        bool AreRulesDefinedForPath(string fullPath);
    }
}
