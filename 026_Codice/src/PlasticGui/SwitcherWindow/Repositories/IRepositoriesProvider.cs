/*
 * Supplies the repositories of a server, optionally filtering out deleted ones.
 */
namespace PlasticGui.SwitcherWindow.Repositories
{
    public interface IRepositoriesProvider
    {
        System.Collections.IList GetRepositories(string server, bool bFilterDeleted);
    }
}
