/*
 * Declares a factory that answers whether an extension is supported.
 */
namespace Codice.Client.BaseCommands.Differences
{
    public interface IPreviewGeneratorFactory
    {
        bool IsSupportedExtension(string extension);
    }
}
