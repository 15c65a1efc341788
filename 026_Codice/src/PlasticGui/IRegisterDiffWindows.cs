/*
 * Contract for adding and removing IDiffWindow instances from whatever holds them.
 */
namespace PlasticGui
{
    public interface IRegisterDiffWindows
    {
        void AddDiffWindow(IDiffWindow diffWindow);
        void RemoveDiffWindow(IDiffWindow diffWindow);
    }
}
