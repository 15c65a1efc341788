/*
 * A view that shows its help through a single ShowHelp call.
 */
namespace PlasticGui
{
    public interface IHelpView
    {
        void ShowHelp();
    }
}
