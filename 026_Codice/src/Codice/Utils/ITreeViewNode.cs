namespace Codice.Utils
{
    /// <summary>
    /// Interface for implementing TreeView nodes.<br></br>
    /// The two first functions are for interating the structure.<br></br>
    /// The <c>GetChildren</c> and <c>GetChildPositioin</c> funcitons are
    /// needed for preserving the selection when the content changes in the current folder.
    /// </summary>
    public interface ITreeViewNode
    {
        ITreeViewNode GetParent();
        int GetChildrenCount();
        ITreeViewNode GetChild(int position);
        /// <summary>
        /// For the selection to survive a refresh, GetChild(GetChildPosition(c)) should return c.
        /// </summary>
        int GetChildPosition(ITreeViewNode child);
    }
}
