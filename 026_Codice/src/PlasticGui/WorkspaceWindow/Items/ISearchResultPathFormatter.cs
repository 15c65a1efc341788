using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Items
{
    /// <summary>
    /// Gives the path that a search results list shows for a found item.
    /// </summary>
    public interface ISearchResultPathFormatter
    {
        string GetPath(PathSearchResult searchResult);
    }
}
