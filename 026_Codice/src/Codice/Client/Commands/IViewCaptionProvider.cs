/*
 * Builds a view caption string from a variable list of arguments.
 */
namespace Codice.Client.Commands
{
    public interface IViewCaptionProvider
    {
        string GetCaption(params object[] args);
    }
}
