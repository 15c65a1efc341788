/*
 * A tree node that can be checked or unchecked and asked for its state.
 */
namespace PlasticGui
{
    public interface ICheckablePlasticTreeNode : IPlasticTreeNode
    {
        void UpdateCheckedState(bool isChecked);
        bool IsChecked();
    }
}
