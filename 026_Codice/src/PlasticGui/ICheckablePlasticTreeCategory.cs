/*
 * A checkable category node with header text and a count of its checked changes.
 */
namespace PlasticGui
{
    public interface ICheckablePlasticTreeCategory : IPlasticTreeNode
    {
        void UpdateCheckedState(bool isChecked);

        string GetHeaderText();
        int GetCheckedChangesCount();
    }
}
